/*
 * A mutable pair of signed 16-bit sine and cosine components; the parameterless constructor starts
 * both at zero.
 */
using System;

namespace MCSettings.Models
{
    public class SinCosValue
    {
        public Int16 Sinus;
        public Int16 Cosinus;

        public SinCosValue()
        {
            this.Sinus = 0;
            this.Cosinus = 0;
        }

        public SinCosValue(Int16 sinus, Int16 cosinus)
        {
            this.Sinus = sinus;
            this.Cosinus = cosinus;
        }
    }
}
