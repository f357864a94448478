/*
 * Operand pairings for bitwise OR: a constant with a variable, or two variables.
 */
using System.ComponentModel;

namespace MCComposer.Models
{
    public enum ESetVariableOrOperands
    {
        [Description("Constant OR Variable")]
        ConstantVariable,

        [Description("Variable1 OR Variable2")]
        VariableVariable
    }
}
