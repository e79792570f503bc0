using System;

namespace SoltaNor.Core
{
    /// <summary>
    /// Der Gültigkeitszustand von Daten.
    /// </summary>
    [Serializable]
    public enum TokenState { Valid = 100, Invalid = 10, NotSet = 0 }
}
