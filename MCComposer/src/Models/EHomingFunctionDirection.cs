/*
 * Direction for a homing search, positive or negative.
 */
namespace MCComposer.Models
{
    public enum EHomingFunctionDirection
    {
        Positive,
        
        Negative
    }
}
