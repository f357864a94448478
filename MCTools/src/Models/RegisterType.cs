/*
 * Kinds of controller register a channel can plot, kept per AvailableChannel.
 */
namespace MCTools.Models
{
    public enum RegisterType
    {
        Regular,
        Position,
        Velocity,
        Acceleration,
        Torque,
        Current
    };
}
