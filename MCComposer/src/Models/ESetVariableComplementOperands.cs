/*
 * Whether the complement operates on a constant or a variable.
 */
using System.ComponentModel;

namespace MCComposer.Models
{
    public enum ESetVariableComplementOperands
    {
        [Description("Constant")]
        Constant,

        [Description("Variable")]
        Variable
    }
}
