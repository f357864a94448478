/*
 * The test-motion macros the Motion window downloads to the drive, one per motion mode, read from
 * the .mlm files named in FileNames in the program's "macros" folder (as the Composer reads
 * bios.mlm). A file that is missing or unreadable gives an empty macro.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MCManager.Models;

namespace MCTools.Models
{
    public class MotionMacros
    {
        public MotionMacros()
        {
            PositionMacro = LoadMacro(FileNames.PositionMacroFile);
            VelocityMacro = LoadMacro(FileNames.VelocityMacroFile);
            TorqueMacro = LoadMacro(FileNames.TorqueMacroFile);
            HomingMacro = LoadMacro(FileNames.HomingMacroFile);
            OscillationMacro = LoadMacro(FileNames.OscillationMacroFile);
        }

        public EmclMacro PositionMacro { get; private set; }

        public EmclMacro VelocityMacro { get; private set; }

        public EmclMacro TorqueMacro { get; private set; }

        public EmclMacro HomingMacro { get; private set; }

        public EmclMacro OscillationMacro { get; private set; }

        /// <summary>
        /// First macro of the file, or an empty macro when the file can't be read.
        /// </summary>
        private static EmclMacro LoadMacro(string sFileName)
        {
            try
            {
                string sMacrosDir = Path.Combine(MCManagerClass.Instance.GetCurrentDirectory(), "macros") + Path.DirectorySeparatorChar;
                List<EmclMacro> macros = new MacroFileSerializer().LoadMacrosFromMlmFile(sMacrosDir, sFileName);
                if (macros.Count > 0)
                {
                    return macros[0];
                }
            }
            catch (Exception)
            {
            }
            return new EmclMacro();
        }
    }
}
