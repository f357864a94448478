/*
 * Callbacks the drive model keeps for its pages and windows.
 */
namespace MCManager.Models
{
    /// <summary>
    /// A drive is renamed from current_name to future_name.
    /// </summary>
    public delegate void NameChangedDelegate(string current_name, string future_name);

    /// <summary>
    /// A tool window of the given type ("Motion", "Scope", "Composer", "UnitsConverter") closed
    /// for the named drive.
    /// </summary>
    public delegate void WindowClosedDelegate(string type, string name);

    /// <summary>
    /// The enabled state of the drive's settings changed.
    /// </summary>
    public delegate void SettingEnabledChangedDelegate();

    /// <summary>
    /// Values of the drive were read elsewhere; the open settings page reloads them.
    /// </summary>
    public delegate void UpdateSettingDelegate();

    /// <summary>
    /// The drive closes its settings pages (its connection is lost).
    /// </summary>
    public delegate void CloseSettingDelegate();

    /// <summary>
    /// The warnings of the current drive changed; the argument names the drive.
    /// </summary>
    public delegate void UpdateWarningsDelegate(string name);
}
