/*
 * Analog output resolution; A11Bits starts at 1, so A16Bits is 2 and 0 names nothing.
 */
using System.ComponentModel;
using MCLocalization;
namespace MCComposer.Models
{
    public enum ESetOutputAnalogOutput
    {
        [Description("11 bits")]
        A11Bits = 1,
       
        [Description("16 bits")]
        A16Bits,
    }
}
