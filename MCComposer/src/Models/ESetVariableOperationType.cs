/*
 * Operations a Set Variable function can perform, from plain assignment of a constant or variable
 * to arithmetic, bitwise logic and shifts.
 */
using System.ComponentModel;

namespace MCComposer.Models
{
    public enum ESetVariableOperationType
    {
        Constant,
        
        Variable,

        Add,

        Subtract,

        Divide,

        Multiply,

        Absolute,

        Complement,

        AND,

        OR,

        XOR,

        [Description("Shift Left")]
        ShiftLeft,

        [Description("Shift Right")]
        ShiftRight
    }
}
