/*
 * On/off choice, where On is the default value 0.
 */
namespace MCComposer.Models
{
    public enum EMotorPosition
    {
        On,
        Off,
    }
}
