using System;

namespace EvlaTor
{
    /// <summary>
    /// Counters for how many input strings each type could parse; one string can raise several
    /// counters.
    /// </summary>
    public class DataType
    {
        public int stringCount { get; set; }
        public int bytebbCount { get; set; }
        public int byteCount { get; set; }
        public int int64Count { get; set; }
        public int int32Count { get; set; }
        public int int16Count { get; set; }
        public int dateTimeCount { get; set; }
        public int singleCount { get; set; }
        public int decimalCount {get; set; }
        public int doubleCount { get; set; }
        public int boolCount { get; set; }
        public int charbbCount { get; set; }

        public int nullCount { get; set; }

        public int emptyCount { get; set; }

        /// <summary>
        /// A null argument raises nullCount alone.
        /// </summary>
        public void TouchDataTypeC(string z)
        {
            if (z == null)
            {
                nullCount++;
                return;
            }
            short int16Value1;
            // Counts nest: "5" raises the int16, int32, int64, single, decimal, double and byte
            // counters, and also char since it is one character.
            if (Int16.TryParse(z.ToString(), out int16Value1))

            {
                int16Count++;

            }
            int int16Value2;
            if (Int32.TryParse(z.ToString(), out int16Value2))
            {
                int32Count++;

            }
            long int64Value12;
            if (Int64.TryParse(z.ToString(), out int64Value12))

            {
                int64Count++;

            }

            float byteValue5;
            if (Single.TryParse(z.ToString(), out byteValue5))
            {
                singleCount++;

            }

            decimal int64Value2;
            if (Decimal.TryParse(z.ToString(), out int64Value2))
            {
                decimalCount++;

            }

            double doubleValue2;
            if (Double.TryParse(z.ToString(), out doubleValue2))
            {
                doubleCount++;

            }


            byte byteValue3;
            if (Byte.TryParse(z.ToString(), out byteValue3))
            {
                bytebbCount++;

            }

            bool boolValue;
            if (Boolean.TryParse(z.ToString(), out boolValue))
            {
                boolCount++;

            }

            DateTime posted;
            if (DateTime.TryParse(z.ToString(), out posted))
            {
                dateTimeCount++;


            }

            Char charValue;
            if (Char.TryParse(z.ToString(), out charValue))
            {
                charbbCount++;

            }

            // Always true for a non-null string, so stringCount counts every call but a null one.
            if (z.Equals(z.ToString()))
                {
                stringCount++;

            }

            if (z == "")
            {
                emptyCount++;
            }
        }
    }
}
