/*
 * Whether Set Output drives a digital or an analog output.
 */
namespace MCComposer.Models
{
    public enum ESetOutputType
    {
        DigitalOutput,
        AnalogOutput
    }
}
