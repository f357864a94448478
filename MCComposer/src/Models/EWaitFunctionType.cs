/*
 * Wait kinds: a fixed timer, a register value timer or a condition.
 */
using System.ComponentModel;

namespace MCComposer.Models
{
    public enum EWaitFunctionType
    {
        [Description("Timer")]
        Timer,

        [Description("Register Value Timer")]
        RegisterTimer,

        [Description("Conditional")]
        Conditional
    }
}
