using System;

namespace SoltaNor.Types.Base
{
    /// <summary>
    /// Provides an interface for all DN's multidimensional objects of fix size.
    /// </summary>
    public interface IFixSizeStruct : IMDO
    {
    }
}
