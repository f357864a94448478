/*
 * Comparison operators for Wait conditions: higher, lower, equal and unequal.
 */
namespace MCComposer.Models
{
    public enum EWaitFunctionConditionValue
    {
        Higher,
        Lower,
        Equal,
        Unequal
    }
}
