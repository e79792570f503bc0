/*
 * Declares one node class per cockpit element kind, and each constructor hands a freshly created
 * element extension to a generic cockpit base class. Input nodes derive from CockpitInputNode<T>,
 * and output nodes derive from CockpitOutputNode<T>. The type argument fixes the data type each
 * node works with: ControlTrigger, bool, double, string, Enum, FileInfo and DirectoryInfo on the
 * input side, and object and Image on the output side. The enum node is the only one with extra
 * wiring, because its out port type is decided at run time by its extension.
 */
using System;
using System.Drawing;
using System.IO;
using SoltaNor.Core;
using SoltaNor.Ext.Cockpit;
using SoltaNor.Ext.Cockpit.Model;

namespace SoltaNor.Lib.Cockpit
{
    // One node per cockpit element kind: each attaches its element extension, so a cockpit
    // (editor view Cockpit, web cockpit) shows a control for it.

    [NodeInfo("Trigger", "Cockpit", "Sends a trigger when the cockpit button is pressed.")]
    public class NCockpitTrigger : CockpitInputNode<ControlTrigger>
    {
        /// <summary>
        /// Every node instance builds its own extension, so no two nodes share one element's
        /// settings.
        /// </summary>
        public NCockpitTrigger() : base(new TriggerCockpitExtension(), false) { }
    }

    [NodeInfo("Boolean", "Cockpit", "Sends the value of a cockpit check box.")]
    public class NCockpitBoolean : CockpitInputNode<bool>
    {
        public NCockpitBoolean() : base(new BooleanCockpitExtension(), false) { }
    }

    [NodeInfo("Numeric", "Cockpit", "Sends the number set on the cockpit.")]
    public class NCockpitNumeric : CockpitInputNode<double>
    {
        public NCockpitNumeric() : base(new NumericCockpitExtension(), false) { }
    }

    [NodeInfo("String", "Cockpit", "Sends the text entered on the cockpit.")]
    public class NCockpitString : CockpitInputNode<string>
    {
        public NCockpitString() : base(new StringCockpitExtension(), false) { }
    }

    [NodeInfo("Enum", "Cockpit", "Sends the enum value chosen on the cockpit; the enum type is taken from the first enum port it is connected to.")]
    public class NCockpitEnum : CockpitInputNode<Enum>
    {
        public NCockpitEnum() : base(new EnumCockpitExtension(), false)
        {
            // The cast relies on CockpitExtension returning the EnumCockpitExtension that was
            // passed to the base constructor just above.
            var ext = (EnumCockpitExtension)CockpitExtension;
            var op = (OutPort)this["value"];
            // The out port takes its type from the extension's EnumType.
            op.DataTypeProvider = ext;
            // On every connection change all connected in ports are scanned. EnumType is adopted
            // only while it is still null, so the first enum port found wins and is never
            // replaced, and a disconnect does not clear it. Ports with a null or non-enum
            // SupportedDataType are skipped. For example, if the node is linked to an int port and
            // then to a DayOfWeek port, the int is skipped and DayOfWeek is adopted; a later
            // second enum port changes nothing.
            op.ConnectionChange += (port, count) =>
            {
                foreach (InPort ip in op.ConnectedPorts)
                    if (ext.EnumType == null && ip.SupportedDataType != null && ip.SupportedDataType.IsEnum)
                        ext.EnumType = ip.SupportedDataType;
            };
        }
    }

    [NodeInfo("File", "Cockpit", "Sends the file chosen on the cockpit.")]
    public class NCockpitFile : CockpitInputNode<FileInfo>
    {
        public NCockpitFile() : base(new FileCockpitExtension(), false) { }
    }

    [NodeInfo("Directory", "Cockpit", "Sends the directory chosen on the cockpit.")]
    public class NCockpitDirectory : CockpitInputNode<DirectoryInfo>
    {
        public NCockpitDirectory() : base(new DirectoryCockpitExtension(), false) { }
    }

    [NodeInfo("Text display", "Cockpit", "Shows the value it receives as text on the cockpit.")]
    public class NCockpitTextDisplay : CockpitOutputNode<object>
    {
        /// <summary>
        /// Output nodes pass only the extension. The object type argument lets the text display
        /// accept a value of any type.
        /// </summary>
        public NCockpitTextDisplay() : base(new TextDisplayCockpitExtension()) { }
    }

    [NodeInfo("Image display", "Cockpit", "Shows the image it receives on the cockpit.")]
    public class NCockpitImageDisplay : CockpitOutputNode<Image>
    {
        public NCockpitImageDisplay() : base(new ImageDisplayCockpitExtension()) { }
    }
}
