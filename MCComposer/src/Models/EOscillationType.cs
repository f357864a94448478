/*
 * Oscillation waveform choices, with Sinusoidal as the single defined value.
 */
using System.ComponentModel;

namespace MCComposer.Models
{
    public enum EOscillationType
    {
        [Description("Sinusoidal")]
        Sinusoidal
    }
}
