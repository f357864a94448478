/*
 * Whether a position target is absolute or relative.
 */
namespace MCComposer.Models
{
    public enum EPositionFunctionMethod
    {
        Absolute,
        Relative,
    }
}
