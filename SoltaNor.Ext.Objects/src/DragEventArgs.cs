using System;
using System.Reflection;
using System.Windows.Forms;

namespace SoltaNor.Ext.Objects
{
    /// <summary>
    /// A type dragged from the <see cref="ClrLibraryBrowser"/>.
    /// </summary>
    public class TypeDragEventArgs : EventArgs
    {
        public Type Type { get; private set; }

        public Control Control { get; private set; }

        public TypeDragEventArgs(Type type, Control control)
        {
            Type = type;
            Control = control;
        }
    }

    /// <summary>
    /// A member dragged from the <see cref="ClrLibraryBrowser"/>.
    /// </summary>
    public class MemberDragEventArgs : EventArgs
    {
        public MemberInfo MemberInfo { get; private set; }

        public Control Control { get; private set; }

        public MemberDragEventArgs(MemberInfo memberInfo, Control control)
        {
            MemberInfo = memberInfo;
            Control = control;
        }
    }

    /// <summary>
    /// A documentation note on a type or member.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public class DnDocAttribute : Attribute
    {
        public DnDocAttribute(string text)
        {
            Text = text;
        }

        public string Text { get; }

        public string Topic { get; set; }

        public Type SeeAlso { get; set; }
    }
}
