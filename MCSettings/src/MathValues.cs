/*
 * Holds one shared numeric constant, TargetVoltageCorrector, for settings code.
 */
namespace MCSettings
{
    internal class MathValues
    {
        internal const double TargetVoltageCorrector = 0.25;
    }
}
