/*
 * Whether the target position is a constant or a variable.
 */
namespace MCComposer.Models
{
    public enum EPositionFunctionTargetPositon
    {
        Constant,
        Variable
    }
}
