/*
 * Whether a force target is given as a constant or a variable.
 */
namespace MCComposer.Models
{
    public enum EForceFunctionTargetForce
    {
        Constant,
        
        Variable
    }
}
