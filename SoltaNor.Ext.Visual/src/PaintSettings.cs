/*
 * Holds the colors, fonts, dimensions and style choices used to paint the graph workspace, and
 * persists them as named properties. The constructor seeds every dictionary entry and style field.
 * The setters, and one full restore, raise the Changed event. OnStore and OnRestore map each enum
 * member to a property key: colors become "#AARRGGBB" strings, and each font becomes five
 * sub-properties. SaveToFile and LoadFromFile wrap those properties in a Style/PaintSettings XML
 * element pair, and restoring keeps the current value for any key that is missing.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Xml;
using System.IO;
using System.Globalization;
using SoltaNor.Persistence;

namespace SoltaNor.Ext.Visual
{
    /// <summary>
    /// Painting settings that can be stored through IStorable and that notify listeners when a
    /// value actually changes.
    /// </summary>
    public class PaintSettings : IStorable
    {
        /// <summary>
        /// Keyed by ThemeColor. GetColor, SetColor, OnStore and OnRestore all use the indexer, so
        /// they expect an entry for each value they are asked about. The constructor seeds these
        /// entries.
        /// </summary>
        private readonly Dictionary<ThemeColor, Color> colors = new Dictionary<ThemeColor, Color>();
        /// <summary>
        /// Font objects are held by reference. SetFont and OnRestore replace an entry but do not
        /// dispose the previous font.
        /// </summary>
        private readonly Dictionary<ThemeFont, Font> fonts = new Dictionary<ThemeFont, Font>();
        /// <summary>
        /// Widths and distances as floats, keyed by ThemeDimension and seeded in the constructor.
        /// </summary>
        private readonly Dictionary<ThemeDimension, float> dimensions = new Dictionary<ThemeDimension, float>();

        private WorkspaceBackgroundStyle workspaceBackgroundStyle;
        private NodeShaddowStyle nodeShaddowStyle;
        private PortStyle portStyle;
        private ConnectionStyle connectionStyle;
        private bool portsOnTop;

        /// <summary>
        /// Seeds the defaults, mostly from system colors, so that a fresh instance can be read,
        /// stored or restored without any missing keys. These values also serve as the fallbacks
        /// OnRestore uses when a stored key is absent.
        /// </summary>
        public PaintSettings()
        {
            colors[ThemeColor.WorkspaceBackground1] = SystemColors.Window;
            colors[ThemeColor.WorkspaceBackground2] = SystemColors.Window;
            colors[ThemeColor.WorkspaceForeground] = SystemColors.WindowText;

            colors[ThemeColor.NodeBackground] = SystemColors.Control;
            colors[ThemeColor.NodeBorder1] = SystemColors.ControlLightLight;
            colors[ThemeColor.NodeBorder2] = SystemColors.ControlDark;
            colors[ThemeColor.NodeForeground] = SystemColors.ControlText;
            // Black at alpha 96 of 255, so shadows are partly transparent.
            colors[ThemeColor.NodeShaddow] = Color.FromArgb(96, Color.Black);
            colors[ThemeColor.NodeSelection] = SystemColors.Highlight;
            // The highlight color at alpha 127, about half opacity.
            colors[ThemeColor.NodeSelection2] = Color.FromArgb(127, SystemColors.Highlight);
            colors[ThemeColor.NodeLocked] = SystemColors.ControlDark;

            colors[ThemeColor.CustomAreaBackground] = SystemColors.Window;
            colors[ThemeColor.CustomAreaBorder1] = SystemColors.ControlDark;
            colors[ThemeColor.CustomAreaBorder2] = SystemColors.ControlLightLight;
            colors[ThemeColor.CustomAreaForeground] = SystemColors.WindowText;

            colors[ThemeColor.NodeProgressBar] = SystemColors.Highlight;

            colors[ThemeColor.InPort] = Color.FromArgb(0, 192, 0);
            colors[ThemeColor.OptionalInPort] = Color.FromArgb(128, 236, 128);
            colors[ThemeColor.SuperInPortAdornment] = Color.White;

            colors[ThemeColor.OutPort] = Color.FromArgb(0, 0, 192);
            colors[ThemeColor.SuperOutPortAdornment] = Color.White;

            colors[ThemeColor.DisabledPort] = SystemColors.ControlDark;
            colors[ThemeColor.Connection] = SystemColors.WindowText;
            colors[ThemeColor.SelectedConnection] = SystemColors.Highlight;
            colors[ThemeColor.Pin] = Color.FromArgb(255, 96, 0);
            colors[ThemeColor.SelectedPin] = Color.FromArgb(255, 192, 0);

            colors[ThemeColor.InfoBackground] = SystemColors.Info;
            colors[ThemeColor.InfoForeground] = SystemColors.InfoText;

            colors[ThemeColor.SelectionRectangle] = SystemColors.Highlight;

            fonts[ThemeFont.Workspace] = new Font("Tahoma", 10);
            fonts[ThemeFont.NodeTitle] = new Font("Tahoma", 8);
            fonts[ThemeFont.Info] = new Font("Tahoma", 8, FontStyle.Italic);
            fonts[ThemeFont.CustomArea] = new Font("Tahoma", 7);

            dimensions[ThemeDimension.NodeBorderWidth] = 1;
            dimensions[ThemeDimension.NodeSelectionWidth] = 2;
            dimensions[ThemeDimension.CustomAreaBorderWidth] = 1;
            dimensions[ThemeDimension.ConnectionWidth] = 3;
            dimensions[ThemeDimension.PortDistance] = 20;

            workspaceBackgroundStyle = WorkspaceBackgroundStyle.Plain;
            nodeShaddowStyle = NodeShaddowStyle.CastLinearRounded;
            portStyle = PortStyle.Square;
            connectionStyle = ConnectionStyle.BezierCurve;
            portsOnTop = true;
        }

        public event EventHandler Changed;

        /// <summary>
        /// Raises Changed only when at least one handler is attached. The sender is this instance
        /// and the arguments are empty.
        /// </summary>
        private void OnChange()
        {
            if (Changed != null)
                Changed(this, EventArgs.Empty);
        }

        /// <summary>
        /// Like the other style properties, the setter raises Changed only when the new value
        /// differs from the stored one, so assigning the same value stays silent.
        /// </summary>
        public WorkspaceBackgroundStyle WorkspaceBackgroundStyle
        {
            get { return workspaceBackgroundStyle; }
            set
            {
                if (workspaceBackgroundStyle != value)
                {
                    workspaceBackgroundStyle = value;
                    OnChange();
                }
            }
        }

        public NodeShaddowStyle NodeShaddowStyle
        {
            get { return nodeShaddowStyle; }
            set
            {
                if (nodeShaddowStyle != value)
                {
                    nodeShaddowStyle = value;
                    OnChange();
                }
            }
        }

        public PortStyle PortStyle
        {
            get { return portStyle; }
            set
            {
                if (portStyle != value)
                {
                    portStyle = value;
                    OnChange();
                }
            }
        }

        public ConnectionStyle ConnectionStyle
        {
            get { return connectionStyle; }
            set
            {
                if (connectionStyle != value)
                {
                    connectionStyle = value;
                    OnChange();
                }
            }
        }

        public bool PortsOnTop
        {
            get { return portsOnTop; }
            set
            {
                if (portsOnTop != value)
                {
                    portsOnTop = value;
                    OnChange();
                }
            }
        }

        public Color GetColor(ThemeColor color)
        {
            // Throws KeyNotFoundException when the dictionary has no entry for the requested
            // color.
            return colors[color];
        }

        public void SetColor(ThemeColor color, Color value)
        {
            // Uses Color equality, which compares the ARGB value together with the color's name
            // state. No event is raised when the value is unchanged.
            if (colors[color] == value) return;
            colors[color] = value;
            OnChange();
        }

        public Font GetFont(ThemeFont font)
        {
            return fonts[font];
        }

        public void SetFont(ThemeFont font, Font value)
        {
            // Uses Font.Equals, so a new Font with matching properties is treated as no change and
            // is not stored.
            if (fonts[font].Equals(value)) return;
            fonts[font] = value;
            OnChange();
        }

        public float GetDimension(ThemeDimension dimension)
        {
            return dimensions[dimension];
        }

        public void SetDimension(ThemeDimension dimension, float value)
        {
            // Treats values closer than float.Epsilon as equal, which in practice skips only exact
            // matches.
            if (Math.Abs(dimensions[dimension] - value) < float.Epsilon) return;
            dimensions[dimension] = value;
            OnChange();
        }

        #region IStorable Members

        /// <summary>
        /// Writes one property per enum member, with the member name plus a suffix as the key. For
        /// example, ThemeColor.InPort becomes "InPortColor", ThemeFont.NodeTitle becomes the
        /// "NodeTitleFont_" keys, and ThemeDimension.PortDistance becomes "PortDistanceValue". The
        /// five style fields are written last under their own names.
        /// </summary>
        public void OnStore(IPropertyWriter pw)
        {
            #region Colors
            foreach (ThemeColor color in Enum.GetValues(typeof(ThemeColor)))
                pw.WriteProperty(color + "Color", ColorToString(colors[color]));
            #endregion
            #region Fonts
            foreach (ThemeFont font in Enum.GetValues(typeof(ThemeFont)))
                StoreFont(pw, font + "Font", fonts[font]);
            #endregion
            #region Dimensions
            foreach (ThemeDimension dimension in Enum.GetValues(typeof(ThemeDimension)))
                pw.WriteProperty(dimension + "Value", dimensions[dimension]);
            #endregion

            pw.WritePropertyEnum("WorkspaceBackgroundStyle", workspaceBackgroundStyle);
            pw.WritePropertyEnum("NodeShaddowStyle", nodeShaddowStyle);
            pw.WritePropertyEnum("PortStyle", portStyle);
            pw.WritePropertyEnum("ConnectionStyle", connectionStyle);
            pw.WriteProperty("PortsOnTop", portsOnTop);
        }

        /// <summary>
        /// Reads back the same keys OnStore writes. For each key it passes the current value as the
        /// default, so any absent key keeps its current setting.
        /// </summary>
        public void OnRestore(IPropertyReader pr)
        {
            #region Colors
            foreach (ThemeColor color in Enum.GetValues(typeof(ThemeColor)))
                colors[color] = ColorFromString(pr.ReadPropertyAsString(color + "Color", ColorToString(colors[color])));
            #endregion
            #region Fonts
            foreach (ThemeFont font in Enum.GetValues(typeof(ThemeFont)))
                fonts[font] = RestoreFont(pr, font + "Font", fonts[font]);
            #endregion
            #region Dimensions
            foreach (ThemeDimension dimension in Enum.GetValues(typeof(ThemeDimension)))
                dimensions[dimension] = pr.ReadPropertyAsSingle(dimension + "Value", GetDimension(dimension));
            #endregion

            workspaceBackgroundStyle = pr.ReadPropertyAsEnum<WorkspaceBackgroundStyle>("WorkspaceBackgroundStyle", workspaceBackgroundStyle);
            nodeShaddowStyle = pr.ReadPropertyAsEnum<NodeShaddowStyle>("NodeShaddowStyle", nodeShaddowStyle);
            portStyle = pr.ReadPropertyAsEnum<PortStyle>("PortStyle", portStyle);
            connectionStyle = pr.ReadPropertyAsEnum<ConnectionStyle>("ConnectionStyle", connectionStyle);
            portsOnTop = pr.ReadPropertyAsBoolean("PortsOnTop", portsOnTop);

            // Fields are assigned directly rather than through the setters, so Changed fires
            // exactly once after the whole restore, whether or not anything changed.
            OnChange();
        }

        #endregion

        #region Private helpers
        private static string ColorToString(Color c)
        {
            // Formats the color as "#" plus two uppercase hex digits each for A, R, G and B. For
            // example, Color.FromArgb(96, Color.Black) gives "#60000000".
            return string.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", c.A, c.R, c.G, c.B);
        }

        private static Color ColorFromString(string c)
        {
            // Any string that is null or not exactly nine characters long falls back to opaque
            // black. A nine-character string with non-hex digits makes int.Parse throw a
            // FormatException.
            if (c == null || c.Length != 9)
                return Color.Black;

            // Skips the leading character and reads fixed two-digit pairs at offsets 1, 3, 5 and 7
            // in A, R, G, B order, the reverse of ColorToString.
            int a = int.Parse(c.Substring(1, 2), NumberStyles.AllowHexSpecifier);
            int r = int.Parse(c.Substring(3, 2), NumberStyles.AllowHexSpecifier);
            int g = int.Parse(c.Substring(5, 2), NumberStyles.AllowHexSpecifier);
            int b = int.Parse(c.Substring(7, 2), NumberStyles.AllowHexSpecifier);

            return Color.FromArgb(a, r, g, b);
        }

        /// <summary>
        /// Stores only the family name, size and three style flags. The font's unit and any other
        /// style flags are not written.
        /// </summary>
        private static void StoreFont(IPropertyWriter pw, string namePrefix, Font f)
        {
            pw.WriteProperty(namePrefix + "_Family", f.FontFamily.Name);
            pw.WriteProperty(namePrefix + "_Size", f.Size);
            pw.WriteProperty(namePrefix + "_Bold", f.Bold);
            pw.WriteProperty(namePrefix + "_Italic", f.Italic);
            pw.WriteProperty(namePrefix + "_Underline", f.Underline);
        }

        private static Font RestoreFont(IPropertyReader pr, string namePrefix, Font def)
        {
            // Returns the default unless all five sub-properties exist, so a partial font record
            // is never combined with default values.
            if (!(
                pr.ContainsProperty(namePrefix + "_Family") &&
                pr.ContainsProperty(namePrefix + "_Size") &&
                pr.ContainsProperty(namePrefix + "_Bold") &&
                pr.ContainsProperty(namePrefix + "_Italic") &&
                pr.ContainsProperty(namePrefix + "_Underline")))
            {
                return def;
            }

            // The per-key defaults cannot come into play here because each key was checked above.
            // The style flags are combined with bitwise OR, and zero stands for Regular.
            Font f = new Font(
                pr.ReadPropertyAsString(namePrefix + "_Family", def.FontFamily.Name),
                pr.ReadPropertyAsSingle(namePrefix + "_Size", def.Size),
                (pr.ReadPropertyAsBoolean(namePrefix + "_Bold", def.Bold) ? FontStyle.Bold : 0) |
                (pr.ReadPropertyAsBoolean(namePrefix + "_Italic", def.Italic) ? FontStyle.Italic : 0) |
                (pr.ReadPropertyAsBoolean(namePrefix + "_Underline", def.Underline) ? FontStyle.Underline : 0)
                );
            return f;
        }
        #endregion

        #region StyleSerializer
        /// <summary>
        /// Serializes through OnStore into an in-memory property writer first, and only then opens
        /// the file. XmlWriter.Create overwrites any existing file.
        /// </summary>
        public void SaveToFile(string file)
        {
            XmlPropertyWriter writer = new XmlPropertyWriter();
            OnStore(writer);
            using (XmlWriter xw = XmlWriter.Create(file))
            {
                xw.WriteStartDocument();

                // Nests the properties in Style and then PaintSettings. LoadFromFile selects this
                // same path, so the two element names must stay in step.
                Xml.StartEl(xw, "Style");
                Xml.StartEl(xw, "PaintSettings");
                writer.WriteToXml(xw);
                Xml.EndEl(xw);
                Xml.EndEl(xw);

                xw.WriteEndDocument();
            }
        }

        public void LoadFromFile(string file)
        {
            // Checks for the file explicitly and throws FileNotFoundException with no message or
            // file name.
            if (!File.Exists(file))
                throw new FileNotFoundException();

            XmlDocument doc = new XmlDocument();
            using (XmlReader xr = XmlReader.Create(file))
            {
                doc.Load(xr);
            }
            // The element path must match what SaveToFile writes. The reader built from it then
            // drives OnRestore, which raises Changed once.
            XmlElement rootElem = Xml.SelectElement(doc, "/dn:Style/dn:PaintSettings");
            XmlPropertyReader reader = new XmlPropertyReader();
            reader.ReadFromXml(rootElem);
            OnRestore(reader);
        }
        #endregion
    }
}
