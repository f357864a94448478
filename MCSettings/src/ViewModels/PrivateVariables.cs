/*
 * Declares two parameterless void delegate types for callbacks that update or disable tooltips.
 */
using MCManager;

namespace MCSettings.ViewModels
{
    public delegate void UpdateTooltipsDelegate();
    public delegate void DisableTooltipsDelegate();
}
