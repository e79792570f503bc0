/*
 * Names six numeric types as enum values 0 to 5, Int64 first.
 */
using System;

namespace SoltaNor.Types.Converter
{
    public enum NumericDataType
    {
        Int64 = 0,
        Int32,
        Int16,
        Byte,
        Double,
        Single,
    }
}
