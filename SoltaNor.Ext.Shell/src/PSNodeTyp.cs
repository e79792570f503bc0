namespace SoltaNor.Ext.Shell
{
    /// <summary>
    /// An enumeration of the possible type of shell commands, that correspond to a DN node.
    /// </summary>
    public enum PSNodeTyp
    {
        /// <summary>
        /// A cmdlet command as <see cref="System.Management.Automation.CmdletInfo"/>.
        /// </summary>
        Commandlet,

        /// <summary>
        /// A function command as <see cref="System.Management.Automation.FunctionInfo"/>.
        /// </summary>
        Function,

        /// <summary>
        /// An external script command as <see cref="System.Management.Automation.ExternalScriptInfo"/>.
        /// </summary>
        ExternalScript,

        /// <summary>
        /// Any other type of shell command.
        /// </summary>
        Other
    }
}
