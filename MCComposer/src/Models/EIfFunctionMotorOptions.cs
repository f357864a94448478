/*
 * Motor states an If function can check: on, off or error.
 */
namespace MCComposer.Models
{
    public enum EIfFunctionMotorOptions
    {
        On,

        Off,

        Error
    }
}
