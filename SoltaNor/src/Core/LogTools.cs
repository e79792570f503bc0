/*
 * Builds short log strings. Each Format overload prefixes an object's string form with a localized
 * label, and Location names a stack frame's method together with its parameter types.
 */
using System.Text;
using SoltaNor.Model;
using SoltaNor.Properties;
using System.Reflection;
using System.Diagnostics;

namespace SoltaNor.Core {
  public static class LogTools {
    public static string Format(IGraph graph) {
      return Resources.Graph + ": " + graph;
    }

    public static string Format(INode node) {
      return Resources.Node + ": " + node;
    }

    public static string Format(IExtension<IGraph> ext) {
      return Resources.GraphExtension + ": " + ext;
    }

    public static string Format(IExtension<INode> ext) {
      return Resources.NodeExtension + ": " + ext;
    }

    public static string Format(Assembly assembly) {
      return Resources.Assembly + ": " + assembly.FullName;
    }

    /// <summary>
    /// Frame 0 is Location itself, so depth 1 is its caller. A caller in MessageWriter yields
    /// "MessageWriter.WriteMessage(Message)", plus " [n]" with the frame's line number when
    /// lineNumber is true.
    /// </summary>
    public static string Location(int depth, bool lineNumber) {
      StackFrame sf = new StackTrace().GetFrame(depth);

      MethodBase mb = sf.GetMethod();
      if(mb == null) {
        return "Unknown";
      }
      StringBuilder sb = new StringBuilder();

      // A method with no declaring type is shown as "<External>".
      sb.Append(mb.DeclaringType != null ? mb.DeclaringType.Name : "<External>");
      sb.Append(".");
      Format(sb, mb);

      if(lineNumber) {
        sb.Append(" [");
        sb.Append(sf.GetFileLineNumber());
        sb.Append("]");
      }

      return sb.ToString();
    }

    private static void Format(StringBuilder sb, MethodBase mb) {
      sb.Append(mb.Name);
      sb.Append("(");
      ParameterInfo[] paraminfo = mb.GetParameters();
      for(int i = 0; i < paraminfo.Length; i++) {
        if(i > 0) {
          sb.Append(", ");
        }
        sb.Append(paraminfo[i].ParameterType.Name);
      }
      sb.Append(")");
    }
  }
}
