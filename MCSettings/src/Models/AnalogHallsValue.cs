/*
 * Holds three signed 16-bit analog readings in public fields, which start at zero.
 */
using System.Runtime.CompilerServices;

namespace MCSettings.Models
{
    public class AnalogHallsValue
    {
        public short Analog1;
        public short Analog2;
        public short Analog3;

        public AnalogHallsValue()
        {
            
        }
    }
}
