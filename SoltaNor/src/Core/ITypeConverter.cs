using System;

namespace SoltaNor.Core
{
    /// <summary>
    /// Schnittstelle für Datentypkonverter
    /// </summary>
    public interface ITypeConverter
    {
        /// <summary>
        /// Zuständigkeit des Wandlers anfragen. Der Wandler wird von der Topologie genutzt, um zu prüfen,
        /// ob der Quelldatentyp from in den Zieldatentyp to konvertiert werden kann
        /// </summary>
        /// <param name="to">Zieldatentyp</param>
        /// <param name="from">Quelldatentyp</param>
        bool CheckSupport(Type to, Type from);

        /// <summary>
        /// Anfrage zum Konvertieren. Es müssen keine geprüfte Parameter angenommen werden, aber
        /// es ist nötig diese aufzulösen, sonst ist ein Wert null.
        /// </summary>
        /// <param name="o">Quelldatum</param>
        /// <param name="to">Zieldatentyp</param>
        object DoConversion(object o, Type to);
    }
}
