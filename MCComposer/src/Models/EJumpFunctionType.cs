/*
 * Whether a Jump function targets a label or an instruction number.
 */
namespace MCComposer.Models
{
    public enum EJumpFunctionType
    {
        Label,

        Instruction
    }
}
