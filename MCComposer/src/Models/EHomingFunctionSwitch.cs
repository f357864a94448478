/*
 * Homing switch types, whose Description text differs from the names; for example, MechanicalLimit
 * is described as "Limit Switch".
 */
using System;
using System.ComponentModel;

namespace MCComposer.Models
{
    public enum EHomingFunctionSwitch
    {
        [Description("Home Switch")]
        Home,

        [Description("Limit Switch")]
        MechanicalLimit,

        [Description("Home Switch And Index")]
        HomeAndIndex,

        [Description("Limit Switch And Index")]
        MechanicalLimitAndIndex
    }
}
