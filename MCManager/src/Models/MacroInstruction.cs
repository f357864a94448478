/*
 * One line of a drive macro: a write of a value to a drive object (index, subindex), or, with an
 * empty index, a comment line that is never written.
 */
namespace MCManager.Models
{
    public class MacroInstruction
    {
        public MacroInstruction(string index, string subindex, string value)
            : this(index, subindex, value, "")
        {
        }

        public MacroInstruction(string index, string subindex, string value, string comment)
        {
            Index = index;
            Subindex = subindex;
            Value = value;
            Comment = comment;
        }

        /// <summary>Object index, e.g. "0x2c05"; "" for a comment line.</summary>
        public string Index { get; private set; }

        public string Subindex { get; private set; }

        /// <summary>Value written, decimal or "0x.." text.</summary>
        public string Value { get; set; }

        public string Comment { get; private set; }
    }
}
