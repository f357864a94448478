/*
 * Motor actions for If functions: switch on, switch off or reset an error.
 */
using System.ComponentModel;

namespace MCComposer.Models
{
    public  enum EIfFunctionMotorActions
    {
        [Description("Motor On")]
        MotorOn,

        [Description("Motor Off")]
        MotorOff,

        [Description("Reset Error")]
        ResetError
    }
}
