/*
 * Kinds of composer function, and StopFunction reports Stop. TypeString takes its text from a
 * value's Description when there is one, so ProfilePosition gives "Profile Position". Values
 * without a Description, such as Stop, fall back to the enum name.
 */
using System.ComponentModel;

namespace MCComposer.Models
{
    public enum EFunctionType
    {
        Macro,

        [Description("Profile Position")]
        ProfilePosition,

        [Description("Profile Velocity")]
        ProfileVelocity,

        [Description("Profile Force")]
        ProfileForce,

        Position,

        Velocity,

        Force,

        Homing,

        Oscillation,

        Motor,

        Wait,
        
        Stop,

        If,

        Jump,

        [Description("Get Variable")]
        GetVariable,

        [Description("Set Variable")]
        SetVariable,

        [Description("Set Output")]
        SetOutput
    }
}
