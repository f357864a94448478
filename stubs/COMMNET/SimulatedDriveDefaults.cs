/*
 * Stand-in for the native drive-communication library (COMMNET) and the drive behind it: part of
 * the simulated drive, written for this project, not the maker's code. The drive's own identity
 * and configuration as it comes from the factory, for the objects the program reads to learn its
 * hardware and motor: 4 digital inputs, 2 digital outputs, 2 analog inputs, 1 analog output, a
 * 48 V bus and a 2 A motor of 1.2 Ohm and 1.2 mH with a 4000 counts/rev encoder; the power stage
 * as the power page reads it (4 A continuous, 8 A peak, current measured to +-10 A in 20 mA steps
 * with half and quarter ranges, gauges 0-60 V and -20-100 degC); units in counts (0x60A8 is 0,
 * the code of counts). A new node holds these values; every other object starts at 0.
 */
namespace COMMNETAPI
{
    internal static class SimulatedDriveDefaults
    {
        /// <summary>
        /// Index, subindex and value of each object.
        /// </summary>
        internal static readonly long[][] Values =
        {
            new long[] { 0x2FF0, 0x1E, 0x000F },    // digital inputs mask: GPI1-4
            new long[] { 0x2FF0, 0x1F, 0x0003 },    // digital outputs mask: GPO1-2
            new long[] { 0x2FF0, 0x20, 0x0003 },    // analog inputs mask: AIN1-2
            new long[] { 0x2FF0, 0x21, 0x0001 },    // analog outputs mask: AOUT1
            new long[] { 0x2FF0, 0x01, 1000 },      // half current parameter: the page's gain 100000 / 1000 A/V (10 mOhm)
            new long[] { 0x2FF0, 0x02, 1500 },      // quarter current parameter: the page's rate 100 / 1500 (amplifier gain 15)
            new long[] { 0x2FF0, 0x03, 1 },         // duty used: the half and quarter current ranges exist
            new long[] { 0x2FF0, 0x05, 100000 },    // temperature gauge maximum, m degC
            new long[] { 0x2FF0, 0x06, -20000 },    // temperature gauge minimum, m degC
            new long[] { 0x2FF0, 0x08, 60000 },     // bus voltage gauge maximum, mV
            new long[] { 0x2FF0, 0x09, 0 },         // bus voltage gauge minimum, mV (the factory under-voltage 0x2101/03 is 0)
            new long[] { 0x2FF0, 0x0A, 4000 },      // drive continuous (nominal) current, mA
            new long[] { 0x2FF0, 0x0B, 8000 },      // drive peak current, mA
            new long[] { 0x2A03, 0x00, 2 },         // number of analog inputs
            new long[] { 0x2A04, 0x00, 1 },         // number of analog outputs
            new long[] { 0x2A10, 0x00, 4 },         // GPI mapping entries, one per input
            new long[] { 0x2A11, 0x00, 2 },         // GPO mapping entries, one per output
            new long[] { 0x2701, 0x01, 1200 },      // motor phase resistance, mOhm
            new long[] { 0x2701, 0x02, 120 },       // motor phase inductance, 10 uH
            new long[] { 0x6075, 0x00, 2000 },      // motor rated current, mA
            new long[] { 0x6079, 0x00, 48000 },     // DC bus voltage, mV
            new long[] { 0x2101, 0x01, 48000 },     // bus actual voltage (power page), mV
            new long[] { 0x608F, 0x01, 4000 },      // position encoder: increments
            new long[] { 0x608F, 0x02, 1 },         // per motor revolution
            new long[] { 0x6090, 0x01, 4000 },      // velocity encoder: increments per second
            new long[] { 0x6090, 0x02, 1 },         // per motor revolution per second
            new long[] { 0x60A9, 0x00, 0x00000300 }, // velocity unit: counts per second (c/s)
            new long[] { 0x60AA, 0x00, 0x00005700 }  // acceleration unit: counts per second squared (c/s2)
        };
    }
}
