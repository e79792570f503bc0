using System;

namespace SoltaNor.Core
{
    /// <summary>
    /// Ermöglicht es Typen und Konvertierungen als dynamisch aufzulösen.
    /// </summary>
    public interface IOutPortDataTypeProvider
    {
        /// <summary>
        /// Signalisiert eine Änderung von SupportedDataType.
        /// </summary>
        event EventHandler SupportedDataTypeChanged;

        /// <summary>
        /// Gibt den bereitgestellten Rückgabetyp an.
        /// </summary>
        Type SupportedDataType { get; }
    }
}
