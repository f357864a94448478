/*
 * Digital outputs GPO1 to GPO8, numbered 1 to 8 by implicit increments.
 */
namespace MCComposer.Models
{
    public enum ESetOutputDigitalOutput
    {
        GPO1 = 1,
        GPO2,
        GPO3,
        GPO4,
        GPO5,
        GPO6,
        GPO7,
        GPO8
    }
}
