/*
 * Lets a multidimensional MDO holding one numeric element type be read as an MDO of another type,
 * converting each element when it is read. MDOConverter maps NumericDataType values to CLR types
 * and back. Its Convert method takes the input and output types, picks one of thirty pair classes,
 * hands it the source through SetSource and returns it. Each pair class derives from
 * AConverter<S,R>, which passes dimension queries and reads on to the wrapped source and reports
 * zeros while no source is attached. The pair classes only implement GetValue: narrowing casts are
 * clamped to the target range, and widening ones convert directly.
 */
using System;
using SoltaNor.Types.Base;

namespace SoltaNor.Types.Converter
{
    public static class MDOConverter
    {
        #region Typ Behandlung

        /// <summary>
        /// Maps each listed NumericDataType to its CLR type, e.g. Int16 to System.Int16; any other
        /// enum value falls through to null.
        /// </summary>
        public static Type GetNumericType(NumericDataType ndt)
        {
            switch (ndt)
            {
                case NumericDataType.Int64:
                    return typeof(Int64);
                case NumericDataType.Int32:
                    return typeof(Int32);
                case NumericDataType.Int16:
                    return typeof(Int16);
                case NumericDataType.Byte:
                    return typeof(Byte);
                case NumericDataType.Single:
                    return typeof(Single);
                case NumericDataType.Double:
                    return typeof(Double);
            }
            return null;
        }

        /// <summary>
        /// Same mapping as GetNumericType but yields the closed IMDO&lt;T&gt; interface type, e.g.
        /// Double to IMDO&lt;Double&gt;, which is the source type the matching converters in
        /// Convert accept; unlisted values give null.
        /// </summary>
        public static Type GetNumericMDOType(NumericDataType ndt)
        {
            switch (ndt)
            {
                case NumericDataType.Int64:
                    return typeof(IMDO<Int64>);
                case NumericDataType.Int32:
                    return typeof(IMDO<Int32>);
                case NumericDataType.Int16:
                    return typeof(IMDO<Int16>);
                case NumericDataType.Byte:
                    return typeof(IMDO<Byte>);
                case NumericDataType.Single:
                    return typeof(IMDO<Single>);
                case NumericDataType.Double:
                    return typeof(IMDO<Double>);
            }
            return null;
        }

        /// <summary>
        /// Inverse of GetNumericType, matched by exact type equality, so a type such as
        /// Nullable&lt;Int32&gt; matches none of the branches.
        /// </summary>
        public static NumericDataType GetNumericConst(Type t)
        {
            if (t == typeof (Int64))
                return NumericDataType.Int64;
            if (t == typeof(Int32))
                return NumericDataType.Int32;
            if (t == typeof(Int16))
                return NumericDataType.Int16;
            if (t == typeof(Byte))
                return NumericDataType.Byte;
            if (t == typeof(Double))
                return NumericDataType.Double;
            if (t == typeof(Single))
                return NumericDataType.Single;
            // Any type outside the six numeric ones is rejected rather than mapped to a default
            // constant.
            throw new ArgumentException();
        }

        /// <summary>
        /// Returns the first type argument of a closed generic type, e.g. Double for
        /// IMDO&lt;Double&gt;, so the result can be passed to GetNumericConst to get the element
        /// constant of a typed MDO.
        /// </summary>
        public static Type GetFirstGenericParameter(Type type)
        {
            // Open definitions such as IMDO<> are excluded because their arguments are only
            // placeholders, and non-generic types have none; both give null.
            if (type.IsGenericType && !type.IsGenericTypeDefinition)
                return type.GetGenericArguments()[0];
            return null;
        }


        #endregion
        
        /// <summary>
        /// Returns the source itself when input and output types match, otherwise a new converter
        /// wrapping it as an IMDO of the output type; the caller gets an object and must cast it,
        /// e.g. Int32 to Double yields an Int32ToDouble reading through the given
        /// IMDO&lt;Int32&gt;.
        /// </summary>
        public static object Convert(NumericDataType inputDT, NumericDataType outputDT, object source)
        {
            // A null source yields null rather than a converter with nothing attached.
            if (source == null)
                return null;
            // Stays null when inputDT or outputDT is not one of the six listed values, and that
            // null is then what Convert returns.
            AConverter converter = null;
            switch (inputDT)
            {
                case NumericDataType.Int64:
                    switch (outputDT)
                    {
                        // Identity pairs skip wrapping, so the caller receives the very object
                        // that was passed in.
                        case NumericDataType.Int64:
                            return source;
                        case NumericDataType.Int32:
                            converter = new Int64ToInt32();
                            break;
                        case NumericDataType.Int16:
                            converter = new Int64ToInt16();
                            break;
                        case NumericDataType.Byte:
                            converter = new Int64ToByte();
                            break;
                        case NumericDataType.Double:
                            converter = new Int64ToDouble();
                            break;
                        case NumericDataType.Single:
                            converter = new Int64ToSingle();
                            break;
                    }
                    break;
                case NumericDataType.Int32:
                    switch (outputDT)
                    {
                        case NumericDataType.Int64:
                            converter = new Int32ToInt64();
                            break;
                        case NumericDataType.Int32:
                            return source;
                        case NumericDataType.Int16:
                            converter = new Int32ToInt16();
                            break;
                        case NumericDataType.Byte:
                            converter = new Int32ToByte();
                            break;
                        case NumericDataType.Double:
                            converter = new Int32ToDouble();
                            break;
                        case NumericDataType.Single:
                            converter = new Int32ToSingle();
                            break;
                    }
                    break;
                case NumericDataType.Int16:
                    switch (outputDT)
                    {
                        case NumericDataType.Int64:
                            converter = new Int16ToInt64();
                            break;
                        case NumericDataType.Int32:
                            converter = new Int16ToInt32();
                            break;
                        case NumericDataType.Int16:
                            return source;
                        case NumericDataType.Byte:
                            converter = new Int16ToByte();
                            break;
                        case NumericDataType.Double:
                            converter = new Int16ToDouble();
                            break;
                        case NumericDataType.Single:
                            converter = new Int16ToSingle();
                            break;
                    }
                    break;
                case NumericDataType.Byte:
                    switch (outputDT)
                    {
                        case NumericDataType.Int64:
                            converter = new ByteToInt64();
                            break;
                        case NumericDataType.Int32:
                            converter = new ByteToInt32();
                            break;
                        case NumericDataType.Int16:
                            converter = new ByteToInt16();
                            break;
                        case NumericDataType.Byte:
                            return source;
                        case NumericDataType.Double:
                            converter = new ByteToDouble();
                            break;
                        case NumericDataType.Single:
                            converter = new ByteToSingle();
                            break;
                    }
                    break;
                case NumericDataType.Double:
                    switch (outputDT)
                    {
                        case NumericDataType.Int64:
                            converter = new DoubleToInt64();
                            break;
                        case NumericDataType.Int32:
                            converter = new DoubleToInt32();
                            break;
                        case NumericDataType.Int16:
                            converter = new DoubleToInt16();
                            break;
                        case NumericDataType.Byte:
                            converter = new DoubleToByte();
                            break;
                        case NumericDataType.Double:
                            return source;
                        case NumericDataType.Single:
                            converter = new DoubleToSingle();
                            break;
                    }
                    break;
                case NumericDataType.Single:
                    switch (outputDT)
                    {
                        case NumericDataType.Int64:
                            converter = new SingleToInt64();
                            break;
                        case NumericDataType.Int32:
                            converter = new SingleToInt32();
                            break;
                        case NumericDataType.Int16:
                            converter = new SingleToInt16();
                            break;
                        case NumericDataType.Byte:
                            converter = new SingleToByte();
                            break;
                        case NumericDataType.Double:
                            converter = new SingleToDouble();
                            break;
                        case NumericDataType.Single:
                            return source;
                    }
                    break;
            }
            // SetSource checks the source against the converter's IMDO<S> type, so passing an
            // IMDO<Single> with inputDT Double throws ArgumentException here instead of failing on
            // a later read.
            if (converter != null)
                converter.SetSource(source);
            return converter;
        }

    }

    #region Basisklassen

    /// <summary>
    /// Nicht generische Basisklasse.
    /// </summary>
    public abstract class AConverter
    {
        /// <summary>
        /// Untyped access to the wrapped source, which lets Convert attach a source without knowing
        /// S.
        /// </summary>
        public abstract object GetSource();
        public abstract void SetSource(object newSource);
       
    }

    /// <summary>
    /// Adapts an IMDO&lt;S&gt; to IMDO&lt;R&gt;: shape queries go straight to the source and each
    /// subclass turns one source element into R inside GetValue; with no source it acts as an empty
    /// object with zero dimensions.
    /// </summary>
    public abstract class AConverter<S,R> : AConverter, IMDO<R>
    {
        /// <summary>
        /// Value reported for any address while no source is attached; every converter in this file
        /// passes 0.
        /// </summary>
        private readonly S defValue;
        private IMDO<S> source;

        /// <summary>
        /// Creates a converter without a source; Convert uses this form and attaches the source
        /// afterwards through SetSource.
        /// </summary>
        protected AConverter(S defValue) : this(null, defValue)
        {
        }

        protected AConverter(IMDO<S> source, S defValue)
        {
            this.source = source;
            this.defValue = defValue;
        }

        /// <summary>
        /// Typisierte Quelle
        /// </summary>
        public IMDO<S> Source { get { return source;} set { source = value; } }

        public override object GetSource()
        {
            return source;
        }

        /// <summary>
        /// Accepts any object whose runtime type implements IMDO&lt;S&gt;; null detaches the
        /// source, and an object of any other type throws while leaving the current source in
        /// place.
        /// </summary>
        public override void SetSource(object newSource)
        {
            if (newSource != null)
            {
                if (typeof (IMDO<S>).IsAssignableFrom(newSource.GetType()))
                    source = (IMDO<S>) newSource;
                else
                   throw new ArgumentException("Das als Quelle übergebene MDO ist von einem falschen Datentyp."); 
            }
            else
                source = null;
        }

        /// <summary>
        /// Reports 0 while detached, so a loop over dimensions such as MDOTools.GetSize yields an
        /// empty array.
        /// </summary>
        public int DimensionCount
        {
            get
            {
                if (source == null)
                    return 0;
                return source.DimensionCount;
            }
        }

        /// <summary>
        /// Dimension numbering is whatever the source uses; this only passes it on, and reports 0
        /// for every dimension while detached.
        /// </summary>
        public int GetSize(int dimension)
        {
            if (source == null)
                return 0;
            return source.GetSize(dimension);
        }

        /// <summary>
        /// Reads the unconverted element; while detached it returns defValue for any address
        /// without checking that address.
        /// </summary>
        public S GetSourceValue(params int[] addr)
        {
            if (source == null)
                return defValue;
            return source.GetValue(addr);
        }

        /// <summary>
        /// Boxes the converted R value, so callers holding only the non-generic view still see
        /// converted data, e.g. a boxed Double from an Int32ToDouble.
        /// </summary>
        public object GetValueAsObject(params int[] addr)
        {
            return GetValue(addr);
        }

        /// <summary>
        /// Implemented by each pair class and called on every read, so results reflect the source's
        /// contents at the moment of the call.
        /// </summary>
        public abstract R GetValue(params int[] addr);
    }

    #endregion

    /// <summary>
    /// Int64 values narrowed to Int32; its constructors are internal, so code outside this assembly
    /// obtains it through MDOConverter.Convert rather than new.
    /// </summary>
    public class Int64ToInt32 : AConverter<Int64, Int32>
    {
        internal Int64ToInt32()
            : base(0)
        {
        }

        internal Int64ToInt32(IMDO<Int64> source)
            : base(source, 0)
        {
        }

        public override Int32 GetValue(params int[] addr)
        {
            var value = GetSourceValue(addr);
            // Clamping instead of wrapping: an unchecked cast of 3,000,000,000 would give
            // -1,294,967,296, while this returns 2,147,483,647.
            if (value > Int32.MaxValue)
                value = Int32.MaxValue;
            if (value < Int32.MinValue)
                value = Int32.MinValue;
            // After clamping, the value lies within the Int32 range, so the cast is exact.
            return (Int32)value;
        }
    }

    class Int64ToInt16 : AConverter<Int64, Int16>
    {
        internal Int64ToInt16() : base(0) {}
        internal Int64ToInt16(IMDO<Int64> source) : base(source, 0) { }

        /// <summary>
        /// Same clamping scheme as Int64ToInt32 with Int16 bounds, e.g. 40000 becomes 32767 and
        /// -40000 becomes -32768.
        /// </summary>
        public override Int16 GetValue(params int[] addr)
        {
            var value = GetSourceValue(addr);
            if (value > Int16.MaxValue)
                value = Int16.MaxValue;
            if (value < Int16.MinValue)
                value = Int16.MinValue;
            return (Int16)value;
        }
    }

    class Int64ToByte : AConverter<Int64, Byte>
    {
        internal Int64ToByte() : base(0) {}
        internal Int64ToByte(IMDO<Int64> source) : base(source, 0) { }

        public override Byte GetValue(params int[] addr)
        {
            var value = GetSourceValue(addr);
            if (value > Byte.MaxValue)
                value = Byte.MaxValue;
            // Byte.MinValue is 0, so every negative source value becomes 0, e.g. -5 gives 0 while
            // 300 gives 255.
            if (value < Byte.MinValue)
                value = Byte.MinValue;
            return (Byte)value;
        }
    }

    class Int64ToDouble : AConverter<Int64, Double>
    {
        internal Int64ToDouble() : base(0) {}
        internal Int64ToDouble(IMDO<Int64> source) : base(source, 0) { }

        public override Double GetValue(params int[] addr)
        {
            // Exact up to 2^53 in magnitude; larger Int64 values round to the nearest double, e.g.
            // 9,007,199,254,740,993 becomes 9,007,199,254,740,992.
            return (Double)GetSourceValue(addr);
        }
    }

    class Int64ToSingle : AConverter<Int64, Single>
    {
        internal Int64ToSingle() : base(0) {}
        internal Int64ToSingle(IMDO<Int64> source) : base(source, 0) { }

        public override Single GetValue(params int[] addr)
        {
            // Single keeps a 24-bit mantissa, so integers above 16,777,216 in magnitude may round,
            // e.g. 16,777,217 reads as 16,777,216.
            return (Single)GetSourceValue(addr);
        }
    }

    class Int32ToInt64 : AConverter<Int32, Int64>
    {
        internal Int32ToInt64() : base(0) {}
        internal Int32ToInt64(IMDO<Int32> source) : base(source, 0) { }

        public override Int64 GetValue(params int[] addr)
        {
            // Widening, so every Int32 value is kept exactly.
            return (Int64)GetSourceValue(addr);
        }
    }

    class Int32ToInt16 : AConverter<Int32, Int16>
    {
        internal Int32ToInt16() : base(0) {}
        internal Int32ToInt16(IMDO<Int32> source) : base(source, 0) { }

        public override Int16 GetValue(params int[] addr)
        {
            // Clamped to the Int16 bounds before the cast, e.g. 70000 gives 32767 and -70000 gives
            // -32768.
            var value = GetSourceValue(addr);
            if (value > Int16.MaxValue)
                value = Int16.MaxValue;
            if (value < Int16.MinValue)
                value = Int16.MinValue;
            return (Int16)value;
        }
    }

    class Int32ToByte : AConverter<Int32, Byte>
    {
        internal Int32ToByte() : base(0) {}
        internal Int32ToByte(IMDO<Int32> source) : base(source, 0) { }

        public override Byte GetValue(params int[] addr)
        {
            // Range 0 to 255: 256 gives 255 and -1 gives 0, never the wrapped 0 or 255 an
            // unchecked cast would produce.
            var value = GetSourceValue(addr);
            if (value > Byte.MaxValue)
                value = Byte.MaxValue;
            if (value < Byte.MinValue)
                value = Byte.MinValue;
            return (Byte)value;
        }
    }

    class Int32ToDouble : AConverter<Int32, Double>
    {
        internal Int32ToDouble() : base(0) {}
        internal Int32ToDouble(IMDO<Int32> source) : base(source, 0) { }

        public override Double GetValue(params int[] addr)
        {
            // Implicit Int32 to Double conversion, exact for every Int32 value.
            return GetSourceValue(addr);
        }
    }

    class Int32ToSingle : AConverter<Int32, Single>
    {
        internal Int32ToSingle() : base(0) {}
        internal Int32ToSingle(IMDO<Int32> source) : base(source, 0) { }

        public override Single GetValue(params int[] addr)
        {
            // Implicit conversion that can round Int32 values beyond 2^24 in magnitude, as in
            // Int64ToSingle.
            return GetSourceValue(addr);
        }
    }

    class Int16ToInt64 : AConverter<Int16, Int64>
    {
        internal Int16ToInt64() : base(0) {}
        internal Int16ToInt64(IMDO<Int16> source) : base(source, 0) { }

        public override Int64 GetValue(params int[] addr)
        {
            // Widening conversions from Int16 keep every value exactly.
            return GetSourceValue(addr);
        }
    }

    class Int16ToInt32 : AConverter<Int16, Int32>
    {
        internal Int16ToInt32() : base(0) {}
        internal Int16ToInt32(IMDO<Int16> source) : base(source, 0) { }

        public override Int32 GetValue(params int[] addr)
        {
            return GetSourceValue(addr);
        }
    }

    class Int16ToByte : AConverter<Int16, Byte>
    {
        internal Int16ToByte() : base(0) {}
        internal Int16ToByte(IMDO<Int16> source) : base(source, 0) { }

        public override Byte GetValue(params int[] addr)
        {
            // Only the 0 to 255 part of the Int16 range passes through unchanged; e.g. 1000 gives
            // 255 and -1000 gives 0.
            var value = GetSourceValue(addr);
            if (value > Byte.MaxValue)
                value = Byte.MaxValue;
            if (value < Byte.MinValue)
                value = Byte.MinValue;
            return (Byte)value;
        }
    }

    class Int16ToDouble : AConverter<Int16, Double>
    {
        internal Int16ToDouble() : base(0) {}
        internal Int16ToDouble(IMDO<Int16> source) : base(source, 0) { }

        public override Double GetValue(params int[] addr)
        {
            // Every Int16 value fits exactly in both Double and Single, so this cast and the
            // Single one below lose nothing.
            return (Double)GetSourceValue(addr);
        }
    }

    class Int16ToSingle : AConverter<Int16, Single>
    {
        internal Int16ToSingle() : base(0) {}
        internal Int16ToSingle(IMDO<Int16> source) : base(source, 0) { }

        public override Single GetValue(params int[] addr)
        {
            return (Single)GetSourceValue(addr);
        }
    }

    class ByteToInt64 : AConverter<Byte, Int64>
    {
        internal ByteToInt64() : base(0) {}
        internal ByteToInt64(IMDO<Byte> source) : base(source, 0) { }

        public override Int64 GetValue(params int[] addr)
        {
            // Byte covers 0 to 255, which every target type holds exactly, so the Byte converters
            // need no range checks.
            return GetSourceValue(addr);
        }
    }

    class ByteToInt32 : AConverter<Byte, Int32>
    {
        internal ByteToInt32() : base(0) {}
        internal ByteToInt32(IMDO<Byte> source) : base(source, 0) { }

        public override Int32 GetValue(params int[] addr)
        {
            return GetSourceValue(addr);
        }
    }

    class ByteToInt16 : AConverter<Byte, Int16>
    {
        internal ByteToInt16() : base(0) {}
        internal ByteToInt16(IMDO<Byte> source) : base(source, 0) { }

        public override Int16 GetValue(params int[] addr)
        {
            return GetSourceValue(addr);
        }
    }

    class ByteToDouble : AConverter<Byte, Double>
    {
        internal ByteToDouble() : base(0) {}
        internal ByteToDouble(IMDO<Byte> source) : base(source, 0) { }

        public override Double GetValue(params int[] addr)
        {
            return GetSourceValue(addr);
        }
    }

    class ByteToSingle : AConverter<Byte, Single>
    {
        internal ByteToSingle() : base(0) {}
        internal ByteToSingle(IMDO<Byte> source) : base(source, 0) { }

        public override Single GetValue(params int[] addr)
        {
            return GetSourceValue(addr);
        }
    }

    class DoubleToInt64 : AConverter<Double, Int64>
    {
        internal DoubleToInt64() : base(0) {}
        internal DoubleToInt64(IMDO<Double> source) : base(source, 0) { }

        public override Int64 GetValue(params int[] addr)
        {
            double value = GetSourceValue(addr);
            // (double)Int64.MaxValue rounds up to 2^63, one past the Int64 range, so this branch
            // returns Int64.MaxValue directly instead of storing the clamp in value and casting an
            // out-of-range double.
            if (value >= Int64.MaxValue)
                return Int64.MaxValue;
            // Int64.MinValue is -2^63, which a double represents exactly, so clamping to it and
            // then casting stays in range.
            if (value < Int64.MinValue)
                value = Int64.MinValue;
            // The cast truncates toward zero, e.g. 2.9 gives 2 and -2.9 gives -2.
            return (Int64)value;
        }
    }

    class DoubleToInt32 : AConverter<Double, Int32>
    {
        internal DoubleToInt32() : base(0) {}
        internal DoubleToInt32(IMDO<Double> source) : base(source, 0) { }

        public override Int32 GetValue(params int[] addr)
        {
            double value = GetSourceValue(addr);
            // Both Int32 bounds are exact doubles, so a plain clamp with > and < is enough here,
            // unlike the Int64 case.
            if (value > Int32.MaxValue)
                value = Int32.MaxValue;
            if (value < Int32.MinValue)
                value = Int32.MinValue;
            // Truncation toward zero follows the clamp, e.g. 3e9 gives 2,147,483,647 and -7.5
            // gives -7.
            return (Int32)value;
        }
    }

    class DoubleToInt16 : AConverter<Double, Int16>
    {
        internal DoubleToInt16() : base(0) {}
        internal DoubleToInt16(IMDO<Double> source) : base(source, 0) { }

        public override Int16 GetValue(params int[] addr)
        {
            double value = GetSourceValue(addr);
            if (value > Int16.MaxValue)
                value = Int16.MaxValue;
            if (value < Int16.MinValue)
                value = Int16.MinValue;
            return (Int16)value;
        }
    }

    class DoubleToByte : AConverter<Double, Byte>
    {
        internal DoubleToByte() : base(0) {}
        internal DoubleToByte(IMDO<Double> source) : base(source, 0) { }

        public override Byte GetValue(params int[] addr)
        {
            double value = GetSourceValue(addr);
            // e.g. 255.7 is clamped to 255 and 254.9 truncates to 254; any value below 0 becomes
            // 0.
            if (value > Byte.MaxValue)
                value = Byte.MaxValue;
            if (value < Byte.MinValue)
                value = Byte.MinValue;
            return (Byte)value;
        }
    }

    class DoubleToSingle : AConverter<Double, Single>
    {
        internal DoubleToSingle() : base(0) {}
        internal DoubleToSingle(IMDO<Double> source) : base(source, 0) { }

        public override Single GetValue(params int[] addr)
        {
            double value = GetSourceValue(addr);
            // Values beyond the Single range, infinities included, are clamped to plus or minus
            // Single.MaxValue, so the cast never turns them into infinity.
            if (value > Single.MaxValue)
                value = Single.MaxValue;
            if (value < Single.MinValue)
                value = Single.MinValue;
            // Within range the cast rounds to the nearest float, so a value such as 0.1 changes
            // slightly.
            return (Single)value;
        }
    }

    class SingleToInt64 : AConverter<Single, Int64>
    {
        internal SingleToInt64() : base(0) {}
        internal SingleToInt64(IMDO<Single> source) : base(source, 0) { }

        public override Int64 GetValue(params int[] addr)
        {
            float value = GetSourceValue(addr);
            // (float)Int64.MaxValue is 2^63, so as in DoubleToInt64 the upper clamp returns
            // directly; -2^63 is exact in float, so the lower clamp can be cast.
            if (value >= Int64.MaxValue)
                return Int64.MaxValue;
            if (value < Int64.MinValue)
                value = Int64.MinValue;
            return (Int64)value;
        }
    }

    class SingleToInt32 : AConverter<Single, Int32>
    {
        internal SingleToInt32() : base(0) {}
        internal SingleToInt32(IMDO<Single> source) : base(source, 0) { }

        public override Int32 GetValue(params int[] addr)
        {
            float value = GetSourceValue(addr);
            // Int32.MaxValue becomes 2,147,483,648f when compared with a float, so >= catches that
            // value too and returns without casting it.
            if (value >= Int32.MaxValue)
                return Int32.MaxValue;
            // Int32.MinValue, -2^31, is exact in float, so clamping to it and then casting stays
            // in range.
            if (value < Int32.MinValue)
                value = Int32.MinValue;
            return (Int32)value;
        }
    }

    class SingleToInt16 : AConverter<Single, Int16>
    {
        internal SingleToInt16() : base(0) {}
        internal SingleToInt16(IMDO<Single> source) : base(source, 0) { }

        public override Int16 GetValue(params int[] addr)
        {
            float value = GetSourceValue(addr);
            // Int16 bounds are exact floats, so a plain clamp works, e.g. 1e6 gives 32767.
            if (value > Int16.MaxValue)
                value = Int16.MaxValue;
            if (value < Int16.MinValue)
                value = Int16.MinValue;
            return (Int16)value;
        }
    }

    class SingleToByte : AConverter<Single, Byte>
    {
        internal SingleToByte() : base(0) {}
        internal SingleToByte(IMDO<Single> source) : base(source, 0) { }

        public override Byte GetValue(params int[] addr)
        {
            float value = GetSourceValue(addr);
            // Clamps to 0 to 255 and then truncates, e.g. 12.8 gives 12 and 300.5 gives 255.
            if (value > Byte.MaxValue)
                value = Byte.MaxValue;
            if (value < Byte.MinValue)
                value = Byte.MinValue;
            return (Byte)value;
        }
    }

    class SingleToDouble : AConverter<Single, Double>
    {
        internal SingleToDouble() : base(0) {}
        internal SingleToDouble(IMDO<Single> source) : base(source, 0) { }

        public override Double GetValue(params int[] addr)
        {
            // Every float is exactly representable as a double, so this widening loses nothing.
            return (Double)GetSourceValue(addr);
        }
    }
}
