/*
 * Operand pairings for multiplication: a constant times a variable, or two variables.
 */
using System.ComponentModel;

namespace MCComposer.Models
{
    public enum ESetVariableMultiplyOperands
    {
        [Description("Constant * Variable")]
        ConstantVariable,

        [Description("Variable1 * Variable2")]
        VariableVariable
    }
}
