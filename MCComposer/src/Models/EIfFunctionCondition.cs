/*
 * What an If function can test: motion status flags, the actual position, velocity and force, a
 * digital or analog input, a register or the motor status. The Descriptions for the measured
 * values end with a unit marker in parentheses.
 */
using System.ComponentModel;

namespace MCComposer.Models
{
    public enum EIfFunctionCondition
    {
        [Description("Target Reached")]
        TargetReached,

        [Description("Set Point Acknowledge")]
        SetPointAck,

        [Description("Actual Position (c)")]
        ActualPosition,

        [Description("Actual Velocity (c/s)")]
        ActualVelocity,

        [Description("Actual Force (‰r)")]
        ActualForce,

        [Description("Digital Input")]
        DigitalInput,

        [Description("Analog Input")]
        AnalogInput,

        [Description("Register Value")]
        Register,

        [Description("Motor Status")]
        MotorStatus,
    }
}
