/*
 * Whether a new set point applies immediately or is queued.
 */
namespace MCComposer.Models
{
    public enum EPositionFunctionSetPointMode
    {
        Immediate,
        Queue,
    }
}
