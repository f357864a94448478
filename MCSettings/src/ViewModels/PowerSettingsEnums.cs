namespace MCSettings.ViewModels
{
    /// <summary>
    /// Drive numbering of the general purpose inputs: GPI1..GPI8, then the high-speed inputs.
    /// </summary>
    public enum InternalGPIIndex : byte
    {
        GPI1 = 1,
        GPI2 = 2,
        GPI3 = 3,
        GPI4 = 4,
        GPI5 = 5,
        GPI6 = 6,
        GPI7 = 7,
        GPI8 = 8,
        HS_GPI1 = 9,
        HS_GPI2 = 10
    }

    /// <summary>
    /// Power stage enable signal.
    /// </summary>
    public enum EStageMode : byte
    {
        STAGE_MODE_DISABLED = 0,
        STAGE_MODE_ENABLED = 1
    }

    /// <summary>
    /// Regeneration on or off.
    /// </summary>
    public enum ERegenerationModes : byte
    {
        REGENERATION_MODE_DISABLED = 0,
        REGENERATION_MODE_ENABLED = 1
    }

    /// <summary>
    /// Where the regeneration (shunt) resistor is.
    /// </summary>
    public enum ESwitchResistor : byte
    {
        SR_ONBOARD = 0,
        SR_EXTERNAL = 1
    }
}
