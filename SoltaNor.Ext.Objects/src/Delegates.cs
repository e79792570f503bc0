/*
 * Delegate types that build an INode from a reflected member or type.
 */
using System.Reflection;
using SoltaNor.Core;

namespace SoltaNor.Ext.Objects
{
  public delegate INode MemberInfoNodeCreator(MemberInfo member);
  public delegate INode TypeNodeCreator(System.Type type);
}
