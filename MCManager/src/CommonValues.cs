/*
 * Values the program writes into the files it saves.
 */
namespace MCManager
{
    /// <summary>
    /// The program's own version, written into the macro files (.ximf) it saves.
    /// </summary>
    public static class CommonValues
    {
        public static readonly string sCSoftwareVersion = typeof(CommonValues).Assembly.GetName().Version.ToString();
    }
}
