/*
 * Whether an If comparison threshold comes from a register or a constant.
 */
using System.ComponentModel;

namespace MCComposer.Models
{
    public enum EIFFunctionThreshold
    {
        [Description("Register Value")]
        Register,

        [Description("Constant")]
        Constant
    }
}
