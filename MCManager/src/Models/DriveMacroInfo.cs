/*
 * What the program knows of one of the drive's macros: its number, how many instructions the
 * drive holds for it and their code as read from the drive.
 */
namespace MCManager.Models
{
    public class DriveMacroInfo
    {
        public DriveMacroInfo(ushort macroNumber)
        {
            MacroNumber = macroNumber;
            MacroCode = new EmclMacro();
        }

        public ushort MacroNumber { get; private set; }

        public int MacroInstructionsCount { get; set; }

        public EmclMacro MacroCode { get; set; }
    }
}
