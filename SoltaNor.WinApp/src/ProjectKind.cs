namespace SoltaNor.WinApp
{
    /// <summary>
    /// Project types supported by <see cref="DnpDataModel"/>.
    /// </summary>
    public enum ProjectKind
    {
        Project,
        WorkspaceTemplate,
        WorkspaceModule,
        SystemTemplate,
        SystemModule
    }
}
