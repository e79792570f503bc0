/*
 * Exposes a PaintSettings object as flat typed properties, so that a property grid can show and
 * edit theme colors, dimensions, fonts and styles, grouped by their DNCategory attribute. The
 * wrapper keeps no copies: each getter reads from the wrapped PaintSettings and each setter writes
 * straight back to it. Edits therefore land on that same instance at once and are seen by anything
 * else holding it. Colors, dimensions and fonts go through keyed GetX/SetX calls with a
 * ThemeColor, ThemeDimension or ThemeFont key, while the style and flag properties map to members
 * of the same name. GetControl lazily builds one PaintSettingsUI bound to the same settings.
 */
using System.Drawing;
using SoltaNor;
using SoltaNor.Ext.Visual;
using System.Windows.Forms;
using SoltaNor.WinApp.PropertyWrapper;

namespace SoltaNor.WinApp.PropertyWrapper
{
    /// <summary>
    /// Besides the grid properties inherited through AbstractWrapper, it implements
    /// ICustomUIProvider so a caller can also ask it for a dedicated editing control.
    /// </summary>
    class PSWrapper : AbstractWrapper , ICustomUIProvider
    {
        /// <summary>
        /// Null until the first GetControl call, then cached for the lifetime of the wrapper.
        /// </summary>
        private PaintSettingsUI ui;
        /// <summary>
        /// Set once in the constructor and never replaced. It is not null-checked here, so a null
        /// argument fails only when a property is first read or written.
        /// </summary>
        private readonly PaintSettings ps;

        public PSWrapper(PaintSettings ps)
        {
            this.ps = ps;
        }

        #region ICustomUIProvider Members

        /// <summary>
        /// The core passed on the first call is the one the control keeps. Later calls return the
        /// cached control and ignore their argument, so the control and the grid properties both
        /// work on the same PaintSettings.
        /// </summary>
        public Control GetControl(GUICore core)
        {
            return ui ?? (ui = new PaintSettingsUI {GuiCore = core, PaintSettings = ps});
        }

        #endregion

        #region Colors

        /// <summary>
        /// Each color property forwards to GetColor/SetColor with the ThemeColor member of the same
        /// name. The attribute places it in the Colors group, and the value passes through without
        /// any check.
        /// </summary>
        [DNCategory(DNCategoryTyp.Colors)]
        public Color WorkspaceBackground1
        {
            get
            {
                return ps.GetColor(ThemeColor.WorkspaceBackground1);
            }
            set
            {
                ps.SetColor(ThemeColor.WorkspaceBackground1, value);
            }
        }

        /// <summary>
        /// Stored under its own key, so changing it leaves WorkspaceBackground1 as it was.
        /// </summary>
        [DNCategory(DNCategoryTyp.Colors)]
        public Color WorkspaceBackground2
        {
            get
            {
                return ps.GetColor(ThemeColor.WorkspaceBackground2);
            }
            set
            {
                ps.SetColor(ThemeColor.WorkspaceBackground2, value);
            }
        }

        [DNCategory(DNCategoryTyp.Colors)]
        public Color WorkspaceForeground
        {
            get
            {
                return ps.GetColor(ThemeColor.WorkspaceForeground);
            }
            set
            {
                ps.SetColor(ThemeColor.WorkspaceForeground, value);
            }
        }

        /// <summary>
        /// The node colors from here through NodeShaddow each use a separate key, so setting one
        /// never alters another through this wrapper.
        /// </summary>
        [DNCategory(DNCategoryTyp.Colors)]
        public Color NodeBackground
        {
            get
            {
                return ps.GetColor(ThemeColor.NodeBackground);
            }
            set
            {
                ps.SetColor(ThemeColor.NodeBackground, value);
            }
        }

        [DNCategory(DNCategoryTyp.Colors)]
        public Color NodeBorder1
        {
            get
            {
                return ps.GetColor(ThemeColor.NodeBorder1);
            }
            set
            {
                ps.SetColor(ThemeColor.NodeBorder1, value);
            }
        }

        [DNCategory(DNCategoryTyp.Colors)]
        public Color NodeBorder2
        {
            get
            {
                return ps.GetColor(ThemeColor.NodeBorder2);
            }
            set
            {
                ps.SetColor(ThemeColor.NodeBorder2, value);
            }
        }

        [DNCategory(DNCategoryTyp.Colors)]
        public Color NodeForeground
        {
            get
            {
                return ps.GetColor(ThemeColor.NodeForeground);
            }
            set
            {
                ps.SetColor(ThemeColor.NodeForeground, value);
            }
        }

        [DNCategory(DNCategoryTyp.Colors)]
        public Color NodeSelection
        {
            get
            {
                return ps.GetColor(ThemeColor.NodeSelection);
            }
            set
            {
                ps.SetColor(ThemeColor.NodeSelection, value);
            }
        }

        [DNCategory(DNCategoryTyp.Colors)]
        public Color NodeSelection2
        {
            get
            {
                return ps.GetColor(ThemeColor.NodeSelection2);
            }
            set
            {
                ps.SetColor(ThemeColor.NodeSelection2, value);
            }
        }

        [DNCategory(DNCategoryTyp.Colors)]
        public Color NodeLocked
        {
            get
            {
                return ps.GetColor(ThemeColor.NodeLocked);
            }
            set
            {
                ps.SetColor(ThemeColor.NodeLocked, value);
            }
        }

        [DNCategory(DNCategoryTyp.Colors)]
        public Color NodeProgressBar
        {
            get
            {
                return ps.GetColor(ThemeColor.NodeProgressBar);
            }
            set
            {
                ps.SetColor(ThemeColor.NodeProgressBar, value);
            }
        }

        [DNCategory(DNCategoryTyp.Colors)]
        public Color NodeShaddow
        {
            get
            {
                return ps.GetColor(ThemeColor.NodeShaddow);
            }
            set
            {
                ps.SetColor(ThemeColor.NodeShaddow, value);
            }
        }


        /// <summary>
        /// The custom-area colors follow the same pattern and have their own border width and font
        /// under the Dimensions and Fonts groups below.
        /// </summary>
        [DNCategory(DNCategoryTyp.Colors)]
        public Color CustomAreaBackground
        {
            get
            {
                return ps.GetColor(ThemeColor.CustomAreaBackground);
            }
            set
            {
                ps.SetColor(ThemeColor.CustomAreaBackground, value);
            }
        }

        [DNCategory(DNCategoryTyp.Colors)]
        public Color CustomAreaBorder1
        {
            get
            {
                return ps.GetColor(ThemeColor.CustomAreaBorder1);
            }
            set
            {
                ps.SetColor(ThemeColor.CustomAreaBorder1, value);
            }
        }

        [DNCategory(DNCategoryTyp.Colors)]
        public Color CustomAreaBorder2
        {
            get
            {
                return ps.GetColor(ThemeColor.CustomAreaBorder2);
            }
            set
            {
                ps.SetColor(ThemeColor.CustomAreaBorder2, value);
            }
        }

        [DNCategory(DNCategoryTyp.Colors)]
        public Color CustomAreaForeground
        {
            get
            {
                return ps.GetColor(ThemeColor.CustomAreaForeground);
            }
            set
            {
                ps.SetColor(ThemeColor.CustomAreaForeground, value);
            }
        }

        /// <summary>
        /// Pairs with InfoFont below; both read and write separate keys of the same settings
        /// object.
        /// </summary>
        [DNCategory(DNCategoryTyp.Colors)]
        public Color InfoBackground
        {
            get
            {
                return ps.GetColor(ThemeColor.InfoBackground);
            }
            set
            {
                ps.SetColor(ThemeColor.InfoBackground, value);
            }
        }

        [DNCategory(DNCategoryTyp.Colors)]
        public Color InfoForeground
        {
            get
            {
                return ps.GetColor(ThemeColor.InfoForeground);
            }
            set
            {
                ps.SetColor(ThemeColor.InfoForeground, value);
            }
        }

        /// <summary>
        /// The port colors from here through DisabledPort, together with PortStyle and PortsOnTop
        /// under Others, are the port-related entries in this wrapper.
        /// </summary>
        [DNCategory(DNCategoryTyp.Colors)]
        public Color InPort
        {
            get
            {
                return ps.GetColor(ThemeColor.InPort);
            }
            set
            {
                ps.SetColor(ThemeColor.InPort, value);
            }
        }

        [DNCategory(DNCategoryTyp.Colors)]
        public Color OptionalInPort
        {
            get
            {
                return ps.GetColor(ThemeColor.OptionalInPort);
            }
            set
            {
                ps.SetColor(ThemeColor.OptionalInPort, value);
            }
        }

        [DNCategory(DNCategoryTyp.Colors)]
        public Color SuperInPortAdornment
        {
            get
            {
                return ps.GetColor(ThemeColor.SuperInPortAdornment);
            }
            set
            {
                ps.SetColor(ThemeColor.SuperInPortAdornment, value);
            }
        }

        [DNCategory(DNCategoryTyp.Colors)]
        public Color OutPort
        {
            get
            {
                return ps.GetColor(ThemeColor.OutPort);
            }
            set
            {
                ps.SetColor(ThemeColor.OutPort, value);
            }
        }

        [DNCategory(DNCategoryTyp.Colors)]
        public Color SuperOutPortAdornment
        {
            get
            {
                return ps.GetColor(ThemeColor.SuperOutPortAdornment);
            }
            set
            {
                ps.SetColor(ThemeColor.SuperOutPortAdornment, value);
            }
        }

        [DNCategory(DNCategoryTyp.Colors)]
        public Color DisabledPort
        {
            get
            {
                return ps.GetColor(ThemeColor.DisabledPort);
            }
            set
            {
                ps.SetColor(ThemeColor.DisabledPort, value);
            }
        }

        /// <summary>
        /// Pin and SelectedPin are two separate keys, so normal and selected pins can differ.
        /// </summary>
        [DNCategory(DNCategoryTyp.Colors)]
        public Color Pin
        {
            get
            {
                return ps.GetColor(ThemeColor.Pin);
            }
            set
            {
                ps.SetColor(ThemeColor.Pin, value);
            }
        }

        [DNCategory(DNCategoryTyp.Colors)]
        public Color SelectedPin
        {
            get
            {
                return ps.GetColor(ThemeColor.SelectedPin);
            }
            set
            {
                ps.SetColor(ThemeColor.SelectedPin, value);
            }
        }

        /// <summary>
        /// Pairs with ConnectionWidth under Dimensions and ConnectionStyle under Others.
        /// </summary>
        [DNCategory(DNCategoryTyp.Colors)]
        public Color Connection
        {
            get
            {
                return ps.GetColor(ThemeColor.Connection);
            }
            set
            {
                ps.SetColor(ThemeColor.Connection, value);
            }
        }

        [DNCategory(DNCategoryTyp.Colors)]
        public Color SelectedConnection
        {
            get
            {
                return ps.GetColor(ThemeColor.SelectedConnection);
            }
            set
            {
                ps.SetColor(ThemeColor.SelectedConnection, value);
            }
        }

        /// <summary>
        /// The last color property. A new ThemeColor entry appears in the grid only once a matching
        /// property is added here in the same way.
        /// </summary>
        [DNCategory(DNCategoryTyp.Colors)]
        public Color SelectionRectangle
        {
            get
            {
                return ps.GetColor(ThemeColor.SelectionRectangle);
            }
            set
            {
                ps.SetColor(ThemeColor.SelectionRectangle, value);
            }
        }

        #endregion

        #region Dimensionen

        /// <summary>
        /// The dimension properties forward to GetDimension/SetDimension. No range check is made
        /// here, so zero or negative widths reach SetDimension as given.
        /// </summary>
        [DNCategory(DNCategoryTyp.Dimensions)]
        public float ConnectionWidth
        {
            get
            {
                return ps.GetDimension(ThemeDimension.ConnectionWidth);
            }
            set
            {
                ps.SetDimension(ThemeDimension.ConnectionWidth, value);
            }
        }

        [DNCategory(DNCategoryTyp.Dimensions)]
        public float NodeBorderWidth
        {
            get
            {
                return ps.GetDimension(ThemeDimension.NodeBorderWidth);
            }
            set
            {
                ps.SetDimension(ThemeDimension.NodeBorderWidth, value);
            }
        }

        [DNCategory(DNCategoryTyp.Dimensions)]
        public float NodeSelectionWidth
        {
            get
            {
                return ps.GetDimension(ThemeDimension.NodeSelectionWidth);
            }
            set
            {
                ps.SetDimension(ThemeDimension.NodeSelectionWidth, value);
            }
        }

        [DNCategory(DNCategoryTyp.Dimensions)]
        public float CustomAreaBorderWidth
        {
            get
            {
                return ps.GetDimension(ThemeDimension.CustomAreaBorderWidth);
            }
            set
            {
                ps.SetDimension(ThemeDimension.CustomAreaBorderWidth, value);
            }
        }

        /// <summary>
        /// Uses the same float pass-through as the widths above, with no limit applied by the
        /// wrapper.
        /// </summary>
        [DNCategory(DNCategoryTyp.Dimensions)]
        public float PortDistance
        {
            get
            {
                return ps.GetDimension(ThemeDimension.PortDistance);
            }
            set
            {
                ps.SetDimension(ThemeDimension.PortDistance, value);
            }
        }

        #endregion
      
        #region Fonts

        /// <summary>
        /// The font properties add a Font suffix to the key name: WorkspaceFont uses
        /// ThemeFont.Workspace, and likewise CustomArea, NodeTitle and Info. The Font reference is
        /// passed on as is, and the wrapper neither copies nor disposes it.
        /// </summary>
        [DNCategory(DNCategoryTyp.Fonts)]
        public Font WorkspaceFont
        {
            get
            {
                return ps.GetFont(ThemeFont.Workspace);
            }
            set
            {
                ps.SetFont(ThemeFont.Workspace, value);
            }
        }

        [DNCategory(DNCategoryTyp.Fonts)]
        public Font CustomAreaFont
        {
            get
            {
                return ps.GetFont(ThemeFont.CustomArea);
            }
            set
            {
                ps.SetFont(ThemeFont.CustomArea, value);
            }
        }

        [DNCategory(DNCategoryTyp.Fonts)]
        public Font NodeTitleFont
        {
            get
            {
                return ps.GetFont(ThemeFont.NodeTitle);
            }
            set
            {
                ps.SetFont(ThemeFont.NodeTitle, value);
            }
        }

        [DNCategory(DNCategoryTyp.Fonts)]
        public Font InfoFont
        {
            get
            {
                return ps.GetFont(ThemeFont.Info);
            }
            set
            {
                ps.SetFont(ThemeFont.Info, value);
            }
        }
        
        #endregion

        #region Others

        /// <summary>
        /// These map to plain PaintSettings properties rather than keyed lookups. Because the types
        /// are enums, the grid can offer their named values for selection.
        /// </summary>
        [DNCategory(DNCategoryTyp.Others)]
        public WorkspaceBackgroundStyle WorkspaceBackgroundStyle
        {
            get
            {
                return ps.WorkspaceBackgroundStyle;
            }
            set
            {
                ps.WorkspaceBackgroundStyle = value;
            }
        }

        [DNCategory(DNCategoryTyp.Others)]
        public NodeShaddowStyle NodeShaddowStyle
        {
            get
            {
                return ps.NodeShaddowStyle;
            }
            set
            {
                ps.NodeShaddowStyle = value;
            }
        }

        [DNCategory(DNCategoryTyp.Others)]
        public PortStyle PortStyle
        {
            get
            {
                return ps.PortStyle;
            }
            set
            {
                ps.PortStyle = value;
            }
        }

        [DNCategory(DNCategoryTyp.Others)]
        public ConnectionStyle ConnectionStyle
        {
            get
            {
                return ps.ConnectionStyle;
            }
            set
            {
                ps.ConnectionStyle = value;
            }
        }

        /// <summary>
        /// A plain bool forwarded unchanged, shown in the Others group.
        /// </summary>
        [DNCategory(DNCategoryTyp.Others)]
        public bool PortsOnTop
        {
            get
            {
                return ps.PortsOnTop;
            }
            set
            {
                ps.PortsOnTop = value;
            }
        }

        #endregion
    }
}
