/*
 * Keeps running tallies of how the strings passed to TouchDataTypeC would parse. Each call tries
 * every parser independently, so one value can raise several counters at once. The counters only
 * grow and are never reset within this class. All parsing follows the current culture.
 */
using System;

namespace EvlaTor
{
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
            short int16Value;
            // The tests do not exclude one another: "7" raises the int16, int32, int64, single,
            // decimal, double, bytebb and charbb counts. "300" fails the byte test because it is
            // above 255, but still passes the wider integer tests.
            if (Int16.TryParse(z, out int16Value))

            {
                int16Count++;

            }
            int int32Value;
            if (Int32.TryParse(z, out int32Value))
            {
                int32Count++;

            }
            long int64Value;
            if (Int64.TryParse(z, out int64Value))

            {
                int64Count++;

            }

            float singleValue;
            if (Single.TryParse(z, out singleValue))
            {
                singleCount++;

            }

            decimal decimalValue;
            if (Decimal.TryParse(z, out decimalValue))
            {
                decimalCount++;

            }

            double doubleValue;
            if (Double.TryParse(z, out doubleValue))
            {
                doubleCount++;

            }


            byte byteValue;
            if (Byte.TryParse(z, out byteValue))
            {
                bytebbCount++;

            }

            bool boolValue;
            if (Boolean.TryParse(z, out boolValue))
            {
                boolCount++;

            }

            DateTime dateTimeValue;
            if (DateTime.TryParse(z, out dateTimeValue))
            {
                dateTimeCount++;


            }

            Char charValue;
            // Char.TryParse succeeds only for a string of exactly one character.
            if (Char.TryParse(z, out charValue))
            {
                charbbCount++;

            }

            // Always true for a non-null string, so stringCount counts every call but a null one.
            if (z.Equals(z.ToString()))
                {
                stringCount++;

            }

            // For "" every parse above fails, so an empty string raises only stringCount and this
            // emptyCount.
            if (z == "")
            {
                emptyCount++;
            }
        }
    }
}
