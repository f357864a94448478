/*
 * Operand pairings for right shift; operand order matters, so both constant-first and
 * variable-first forms exist.
 */
using System.ComponentModel;

namespace MCComposer.Models
{
    public enum ESetVariableShiftRightOperands
    {
        [Description("Constant >> Variable")]
        ConstantVariable,

        [Description("Variable >> Constant")]
        VariableConstant,

        [Description("Variable1 >> Variable2")]
        VariableVariable
    }
}
