/*
 * Digital output level; Off is 0, so it is the default value.
 */
using MCLocalization;
namespace MCComposer.Models
{
    public enum ESetOutputDigitalValue
    {
        On = 1,
        Off = 0
    }
}
