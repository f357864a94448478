/*
 * Amplitude source choices, with Constant as the single defined value.
 */
namespace MCComposer.Models
{
    public enum EAmplitude
    {
        Constant,
    }
}
