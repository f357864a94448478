/*
 * Fixed English texts warning that a profile's velocity, acceleration or deceleration is out of
 * limits; they are plain constants, not localized resources.
 */
using System;
namespace MCTools
{
    class WarningMessages
    {
        internal const String ProfileVelocityWarningMessage = "Velocity is out of limits. Check System Limits setting.";
        internal const String ProfileAccelerationWarningMessage = "Acceleration is out of limits. Check System Limits setting.";
        internal const String ProfileDecelerationWarningMessage = "Deceleration is out of limits. Check System Limits setting.";
    }
}
