/*
 * Keys that IPaintProperties.GetColor and GetBrush take to look up a theme's colours and brushes
 * for the workspace, nodes, custom areas, info text, shadows, ports, connections, pins and the
 * selection rectangle.
 */
namespace SoltaNor.Ext.Visual {
  public enum ThemeColor {
    WorkspaceBackground1,
    WorkspaceBackground2,
    WorkspaceForeground,

    NodeBackground,
    NodeForeground,
    NodeBorder1,
    NodeBorder2,

    NodeSelection,
    NodeSelection2,

    NodeLocked,

    CustomAreaBackground,
    CustomAreaForeground,
    CustomAreaBorder1,
    CustomAreaBorder2,

    NodeProgressBar,

    InfoBackground,
    InfoForeground,

    NodeShaddow,

    InPort,
    OptionalInPort,
    SuperInPortAdornment,
    OutPort,
    SuperOutPortAdornment,
    DisabledPort,

    Connection,
    SelectedConnection,

    Pin,
    SelectedPin,

    SelectionRectangle
  }
}
