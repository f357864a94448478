/*
 * Whether an If function's jump target is a label or an instruction.
 */
namespace MCComposer.Models
{
    public enum EIFFunctionJumpType
    {
        Label,

        Instruction
    }
}
