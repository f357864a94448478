/*
 * Homing methods, each with its Description text, such as "Endstop and indexpulse" for
 * EndstopAndIndexpulse.
 */
using System.ComponentModel;

namespace MCComposer.Models
{
    public enum EHomingFunctionMethod
    {
        [Description("Endstop")]
        Endstop,
        
        [Description("Endstop and indexpulse")]
        EndstopAndIndexpulse,

        [Description("Indexpulse")]
        Indexpulse,

        [Description("Use current position")]
        UseCurrentPosition,

        [Description("Switch")]
        Switch,
    }
}
