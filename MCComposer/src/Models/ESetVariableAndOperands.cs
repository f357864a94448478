/*
 * Operand pairings for bitwise AND: a constant with a variable, or two variables.
 */
using System.ComponentModel;

namespace MCComposer.Models
{
    public enum ESetVariableAndOperands
    {

        [Description("Constant AND Variable")]
        ConstantVariable,

        [Description("Variable1 AND Variable2")]
        VariableVariable
    }
}
