/*
 * Operand pairings for bitwise XOR: a constant with a variable, or two variables.
 */
using System.ComponentModel;

namespace MCComposer.Models
{
    public enum ESetVariableXorOperands
    {
        [Description("Constant XOR Variable")]
        ConstantVariable,

        [Description("Variable1 XOR Variable2")]
        VariableVariable
    }
}
