/*
 * Turns the text values of dictionary objects into numbers. Text starting with "0x" is read as
 * hexadecimal, with the bits of the target type (so "0xFF" gives -1 as an sbyte); any other text
 * is read as a decimal number.
 */
using System;
using System.Globalization;

namespace MCManager.Models
{
    public class DataTransformer
    {
        /// <summary>
        /// Shift that moves a 16-bit index into the upper half of a 32-bit value.
        /// </summary>
        public const int SHIFT_16_BITS = 16;

        public DataTransformer()
        {
        }

        #region Integer parsing

        public byte getNumericValueU8(string sValue)
        {
            return IsHex(sValue) ? Convert.ToByte(HexDigits(sValue), 16) : (byte)ParseDecimal(sValue, byte.MinValue, byte.MaxValue);
        }

        public UInt16 getNumericValueU16(string sValue)
        {
            return IsHex(sValue) ? Convert.ToUInt16(HexDigits(sValue), 16) : (UInt16)ParseDecimal(sValue, UInt16.MinValue, UInt16.MaxValue);
        }

        public UInt32 getNumericValueU32(string sValue)
        {
            return IsHex(sValue) ? Convert.ToUInt32(HexDigits(sValue), 16) : (UInt32)ParseDecimal(sValue, UInt32.MinValue, UInt32.MaxValue);
        }

        public UInt64 getNumericValueU64(string sValue)
        {
            if (IsHex(sValue))
            {
                return Convert.ToUInt64(HexDigits(sValue), 16);
            }

            UInt64 u64Value;
            if (UInt64.TryParse(sValue.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out u64Value))
            {
                return u64Value;
            }
            return checked((UInt64)ParseDouble(sValue));
        }

        public sbyte getNumericValue8(string sValue)
        {
            return IsHex(sValue) ? Convert.ToSByte(HexDigits(sValue), 16) : (sbyte)ParseDecimal(sValue, sbyte.MinValue, sbyte.MaxValue);
        }

        public Int16 getNumericValue16(string sValue)
        {
            return IsHex(sValue) ? Convert.ToInt16(HexDigits(sValue), 16) : (Int16)ParseDecimal(sValue, Int16.MinValue, Int16.MaxValue);
        }

        public Int32 getNumericValue32(string sValue)
        {
            return IsHex(sValue) ? Convert.ToInt32(HexDigits(sValue), 16) : (Int32)ParseDecimal(sValue, Int32.MinValue, Int32.MaxValue);
        }

        public Int64 getNumericValue64(string sValue)
        {
            return IsHex(sValue) ? Convert.ToInt64(HexDigits(sValue), 16) : ParseDecimal(sValue, Int64.MinValue, Int64.MaxValue);
        }

        /// <summary>
        /// Hex text is read as an unsigned 64-bit number; other text as a decimal number in the
        /// current culture or, failing that, the invariant one.
        /// </summary>
        public double getNumericValueDouble(string sValue)
        {
            return IsHex(sValue) ? (double)Convert.ToUInt64(HexDigits(sValue), 16) : ParseDouble(sValue);
        }

        #endregion

        /// <summary>
        /// Clamps the value to the range of the data type; ALL leaves it unchanged.
        /// </summary>
        public double checkBoundaries(double dValue, DataTypeValue dataType)
        {
            double dMin, dMax;
            if (!GetTypeRange(dataType, out dMin, out dMax))
            {
                return dValue;
            }
            return Math.Max(dMin, Math.Min(dMax, dValue));
        }

        /// <summary>
        /// Range of an integer data type; false for ALL.
        /// </summary>
        internal static bool GetTypeRange(DataTypeValue dataType, out double dMin, out double dMax)
        {
            switch (dataType)
            {
                case DataTypeValue.INTEGER8: dMin = sbyte.MinValue; dMax = sbyte.MaxValue; return true;
                case DataTypeValue.INTEGER16: dMin = Int16.MinValue; dMax = Int16.MaxValue; return true;
                case DataTypeValue.INTEGER32: dMin = Int32.MinValue; dMax = Int32.MaxValue; return true;
                case DataTypeValue.INTEGER64: dMin = Int64.MinValue; dMax = Int64.MaxValue; return true;
                case DataTypeValue.UNSIGNED8: dMin = 0; dMax = byte.MaxValue; return true;
                case DataTypeValue.UNSIGNED16: dMin = 0; dMax = UInt16.MaxValue; return true;
                case DataTypeValue.UNSIGNED32: dMin = 0; dMax = UInt32.MaxValue; return true;
                case DataTypeValue.UNSIGNED64: dMin = 0; dMax = UInt64.MaxValue; return true;
                default: dMin = double.MinValue; dMax = double.MaxValue; return false;
            }
        }

        #region Helpers

        private static bool IsHex(string sValue)
        {
            string s = sValue.Trim();
            return s.StartsWith("0x", StringComparison.OrdinalIgnoreCase);
        }

        private static string HexDigits(string sValue)
        {
            return sValue.Trim().Substring(2);
        }

        /// <summary>
        /// Decimal integer text within [min, max]; text with a fraction or exponent ("12.0",
        /// "1E+3") is rounded. Out of range throws OverflowException.
        /// </summary>
        private static long ParseDecimal(string sValue, long i64Min, long i64Max)
        {
            long i64Value;
            if (!long.TryParse(sValue.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out i64Value))
            {
                i64Value = checked((long)Math.Round(ParseDouble(sValue)));
            }
            if (i64Value < i64Min || i64Value > i64Max)
            {
                throw new OverflowException("Value " + sValue + " is out of range");
            }
            return i64Value;
        }

        private static double ParseDouble(string sValue)
        {
            double dValue;
            if (double.TryParse(sValue, NumberStyles.Float, CultureInfo.CurrentCulture, out dValue)
                || double.TryParse(sValue, NumberStyles.Float, CultureInfo.InvariantCulture, out dValue))
            {
                return dValue;
            }
            throw new FormatException("'" + sValue + "' is not a number");
        }

        #endregion
    }
}
