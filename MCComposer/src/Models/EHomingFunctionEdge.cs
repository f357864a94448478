/*
 * Signal edge choice for homing, rising or falling.
 */
namespace MCComposer.Models
{
    public enum EHomingFunctionEdge
    {
        Rising,
        
        Falling
    }
}
