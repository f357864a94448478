/*
 * Operand pairings for subtraction; order matters, so constant minus variable and variable minus
 * constant are separate values.
 */
using System.ComponentModel;

namespace MCComposer.Models
{
    public enum ESetVariableSubtractOperands
    {
        [Description("Constant - Variable")]
        ConstantVariable,

        [Description("Variable - Constant")]
        VariableConstant,

        [Description("Variable1 - Variable2")]
        VariableVariable
    }
}
