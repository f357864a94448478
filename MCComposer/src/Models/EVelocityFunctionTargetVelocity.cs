/*
 * Whether the target velocity is a constant or a variable.
 */
namespace MCComposer.Models
{
    public enum EVelocityFunctionTargetVelocity
    {
        Constant,
        
        Variable
    }
}
