/*
 * Comparison operators for If conditions: higher, lower, equal and unequal.
 */
namespace MCComposer.Models
{
    public enum EIfFunctionConditionValue
    {
        Higher,
        Lower,
        Equal,
        Unequal
    }
}
