namespace MCComposer.Models
{
    /// <summary>
    /// Digital input tested by the function; its number goes into the instruction.
    /// </summary>
    public enum EIfFunctionDigitalInput
    {
        GPI1 = 1,
        GPI2,
        GPI3,
        GPI4,
        GPI5,
        GPI6,
        GPI7,
        GPI8
    }
}
