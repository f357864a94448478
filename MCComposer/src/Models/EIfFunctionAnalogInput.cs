/*
 * Analog inputs AN1 to AN8 numbered from 1, so 0 names no input.
 */
namespace MCComposer.Models
{
    public enum EIfFunctionAnalogInput
    {
        AN1 = 1,
        AN2 = 2,
        AN3 = 3,
        AN4 = 4,
        AN5 = 5,
        AN6 = 6,
        AN7 = 7,
        AN8= 8
    }
}
