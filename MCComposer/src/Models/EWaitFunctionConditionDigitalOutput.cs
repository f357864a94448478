/*
 * On/off state checked by a Wait condition, where On is value 0.
 */
namespace MCComposer.Models
{
    public enum EWaitFunctionConditionDigitalOutput
    {
        On,
        Off
    }
}
