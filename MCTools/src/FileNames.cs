/*
 * File names for the position, velocity, torque, homing and oscillation macros, all with the .mlm
 * extension and no directory part.
 */
using System;
namespace MCTools
{
    class FileNames
    {
        internal const String PositionMacroFile = "PositionMacro.mlm";
        internal const String VelocityMacroFile = "VelocityMacro.mlm";
        internal const String TorqueMacroFile = "TorqueMacro.mlm";
        internal const String HomingMacroFile = "HomingMacro.mlm";
        internal const String OscillationMacroFile = "OscillationMacro.mlm";
    }
}
