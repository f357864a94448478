/*
 * Whether a Wait comparison threshold is a register or a constant.
 */
using System.ComponentModel;

namespace MCComposer.Models
{
    public enum EWaitFunctionThreshold
    {
        [Description("Register Value")]
        Register,

        Constant
    }
}
