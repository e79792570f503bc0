namespace SoltaNor.Remoting
{
    /// <summary>
    /// Enumeration der unterstützten Wahrheitswerte.
    /// </summary>
    [System.Serializable]
    public enum RemoteTokenState
    {
        /// <summary>
        /// Valid is 0, so a default-initialized value reads Valid, not NotSet.
        /// </summary>
        Valid,
        Invalid,
        NotSet
    }
}
