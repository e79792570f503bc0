namespace SoltaNor.Persistence
{
    /// <summary>
    /// Schnittstelle für Persistente Objekte 
    /// </summary>
    /// <remarks>
    /// Mit der Factory wird der Sinn des HasForm Parameters durch die Existenz des Objektes erfüllt.
    /// </remarks>
    public interface IStorable
    {
        /// <summary>
        /// OnRestore has to read the same property names and types that OnStore wrote.
        /// </summary>
        void OnStore(IPropertyWriter pw);
        void OnRestore(IPropertyReader pr);
    }
}
