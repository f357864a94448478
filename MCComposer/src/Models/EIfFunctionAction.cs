/*
 * Actions an If function can take; the macro actions carry spaced Description text, while Jump has
 * none.
 */
using System.ComponentModel;

namespace MCComposer.Models
{
    public enum EIfFunctionAction
    {
        [Description("Macro Call")]
        MacroCall,

        [Description("Macro Jump")]
        MacroJump,

        [Description("Macro Return")]
        MacroReturn,

        [Description("Macro Continue")]
        MacroContinue,

        Jump
    }
}
