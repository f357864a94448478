/*
 * Reads and writes macro code files (.mlm, "MotionLab Macro"): UTF-8 text, one instruction per
 * line as index, subindex, value and comment separated by tabs (a comment line has empty
 * fields before its comment), and an empty line after each macro. The first instruction of each
 * macro writes its number (0x2C05/01).
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Text;

namespace MCManager.Models
{
    public class MacroFileSerializer
    {
        private const char cCSeparator = '\t';

        /// <summary>
        /// Writes the macros to the file (path ends with the directory separator).
        /// </summary>
        public void SaveMacrosToMlmFile(string path, string file, ObservableCollection<EmclMacro> macros)
        {
            using (StreamWriter writer = new StreamWriter(path + file, false, Encoding.UTF8))
            {
                foreach (EmclMacro macro in macros)
                {
                    if (macro != null)
                    {
                        writeMacro(writer, macro);
                    }
                }
            }
        }

        /// <summary>
        /// Writes one macro to the file (path ends with the directory separator).
        /// </summary>
        public void SaveSingleMacroToMlmFile(string path, string file, EmclMacro macro)
        {
            SaveMacrosToMlmFile(path, file, new ObservableCollection<EmclMacro> { macro });
        }

        /// <summary>
        /// Reads the macros of the file (directory ends with the directory separator).
        /// </summary>
        public List<EmclMacro> LoadMacrosFromMlmFile(string directory, string file)
        {
            List<EmclMacro> macros = new List<EmclMacro>();
            EmclMacro macro = null;
            int lineNumber = 0;
            foreach (string line in File.ReadAllLines(directory + file, Encoding.UTF8))
            {
                lineNumber++;
                // Only an empty line ends a macro: a comment line with no comment is all tabs.
                if (line.Length == 0)
                {
                    macro = null;
                    continue;
                }
                string[] fields = line.Split(new char[] { cCSeparator }, 4);
                if (fields.Length < 3)
                {
                    throw new FormatException("Macro file " + file + ", line " + lineNumber + ": instruction expected");
                }
                if (macro == null)
                {
                    macro = new EmclMacro();
                    macros.Add(macro);
                }
                macro.Instructions.Add(new MacroInstruction(fields[0], fields[1], fields[2], (fields.Length > 3) ? fields[3] : ""));
            }
            return macros;
        }

        private static void writeMacro(StreamWriter writer, EmclMacro macro)
        {
            foreach (MacroInstruction instruction in macro.Instructions)
            {
                writer.WriteLine(string.Join(cCSeparator.ToString(), instruction.Index, instruction.Subindex, instruction.Value, instruction.Comment));
            }
            writer.WriteLine();
        }
    }
}
