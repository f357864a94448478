/*
 * Operand pairings for addition: a constant plus a variable, or two variables.
 */
using System.ComponentModel;

namespace MCComposer.Models
{
    public enum ESetVariableAddOperands
    {
        [Description("Constant + Variable")]
        ConstantVariable,

        [Description("Variable1 + Variable2")]
        VariableVariable
    }
}
