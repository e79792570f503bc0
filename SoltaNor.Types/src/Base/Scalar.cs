/*
 * Wraps a single value as a zero-dimensional object: DimensionCount is 0 and every dimension size
 * is 1. Every GetValue overload ignores any address and returns the stored value. Implicit
 * conversions go to and from T, and Apply replaces the value with the transfer result.
 */
using System;

namespace SoltaNor.Types.Base
{
    [Serializable]
    public class Scalar<T> : IScalar<T>, IMDO<T>
    {
        #region Felder / Feldzugriff
        protected T value;

        public static implicit operator T(Scalar<T> source)
        {
            return source.value;
        }

        public static implicit operator Scalar<T>(T source)
        {
            return new Scalar<T>(source);
        }
        #endregion Felder / Feldzugriff

        #region Konstruktion / Objektinitialisierung / Copy
        public Scalar(T value)
        {
            this.value = value;
        }

        public Scalar()
            : this(default(T))
        { }

        /// <summary>
        /// Calls ToString on the stored value, so a null value of a reference type T throws.
        /// </summary>
        public override string ToString()
        {
            return value.ToString();
        }

        public T Value
        {
            get { return this.value; }
            set { this.value = value; }
        }

        /// <summary>
        /// The new wrapper holds the same value; for a reference type T, both wrappers refer to the
        /// same object.
        /// </summary>
        public Scalar<T> Copy()
        {
            return new Scalar<T>(value);
        }
        #endregion Konstruktion / Objektinitialisierung / Copy

        #region IMDO
        public int DimensionCount
        {
            get { return 0; }
        }

        public int GetSize(int dimension)
        {
            return 1;
        }

        /// <summary>
        /// The address is ignored, so any addr, including an empty one, yields the stored value.
        /// </summary>
        public T GetValue(params int[] addr)
        {
            return value;
        }

        public object GetValueAsObject(params int[] addr)
        {
            return GetValue(addr);
        }

        public void Apply(Func<T, T> transfer)
        {
            if (transfer == null)
                throw new ArgumentNullException("transfer");
            value = transfer(value);
        }
        #endregion IMDO

        #region RepIL spezifische Funktionen
        public T GetValue()
        {
            return value;
        }

        public object GetValueAsObject()
        {
            return value;
        }
        #endregion RepIL spezifische Funktionen
    }
}
