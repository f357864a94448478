/*
 * Digital input state an If condition compares against, On or Off.
 */
namespace MCComposer.Models
{
    public enum EIfFunctionConditionDigitalInput
    {
        On,
        Off
    }
}
