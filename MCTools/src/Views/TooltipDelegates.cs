/*
 * Parameterless callback signatures for disabling and refreshing tooltips.
 */
namespace MCTools.Views
{
    public delegate void DisableTooltipsDelegate();

    public delegate void UpdateTooltipsDelegate();
}
