/*
 * Conditions a Wait function can wait on. Compared with the If conditions, this list adds
 * IndexPulse, leaves out MotorStatus and puts the values in a different order. The two enums'
 * numeric values therefore do not line up.
 */
using System;
using System.ComponentModel;

namespace MCComposer.Models
{
    public enum EWaitFunctionCondition
    {
        [Description("Target Reached")]
        TargetReached,

        [Description("Set Point Acknowledge")]
        SetPointAck,

        [Description("Index Pulse")]
        IndexPulse,

        [Description("Actual Position (c)")]
        ActualPosition,

        [Description("Actual Velocity (c/s)")]
        ActualVelocity,

        [Description("Actual Force (‰r)")]
        ActualForce,

        [Description("Register Value")]
        Register,

        [Description("Analog Input")]
        AnalogInput,

        [Description("Digital Input")]
        DigitalInput,
    }
}
