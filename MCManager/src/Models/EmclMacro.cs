/*
 * Code of one drive macro as written to the drive's macro objects: the macro number to 0x2C05/01,
 * then for each instruction its slot to 0x2C05/02 and its 64-bit code to 0x2C05/03.
 */
using System.Collections.Generic;

namespace MCManager.Models
{
    public class EmclMacro
    {
        public EmclMacro()
        {
            Instructions = new List<MacroInstruction>();
        }

        public List<MacroInstruction> Instructions { get; private set; }
    }
}
