/*
 * One object of a drive's object dictionary: its place (index and subindex as "0x" text), name,
 * data type, access and limits, the value edited in the program (Value) and the value last known
 * to be in the drive (SyncValue). A record object (SubIndex "") holds its entries in SubObjects.
 */
using System.Collections.Generic;

namespace MCManager.Models
{
    public class MCObject
    {
        private List<MCObject> _subObjects;

        public MCObject()
        {
            _subObjects = new List<MCObject>();
            Index = "";
            SubIndex = "";
            Name = "";
            DataByteSize = "";
            AccessType = AccessTypeValue.RW;
        }

        /// <summary>
        /// Copy of another object; the copy shares its entries' list.
        /// </summary>
        public MCObject(MCObject other)
        {
            Index = other.Index;
            SubIndex = other.SubIndex;
            Name = other.Name;
            DataType = other.DataType;
            DataByteSize = other.DataByteSize;
            AccessType = other.AccessType;
            IsPDOMappable = other.IsPDOMappable;
            Minimum = other.Minimum;
            Maximum = other.Maximum;
            Value = other.Value;
            SyncValue = other.SyncValue;
            _subObjects = other._subObjects;
        }

        #region Properties

        /// <summary>
        /// Index as "0x" text, e.g. "0x6041".
        /// </summary>
        public string Index { get; set; }

        /// <summary>
        /// Subindex as "0x" text, e.g. "0x00"; "" for a record holding SubObjects.
        /// </summary>
        public string SubIndex { get; set; }

        public string Name { get; set; }

        public DataTypeValue DataType { get; set; }

        /// <summary>
        /// Data type as shown in grids.
        /// </summary>
        public string DataTypeGrid
        {
            get { return DataType.ToString(); }
        }

        /// <summary>
        /// Size of the value in bytes, as decimal text ("" for a placeholder).
        /// </summary>
        public string DataByteSize { get; set; }

        public AccessTypeValue AccessType { get; set; }

        public bool IsPDOMappable { get; set; }

        /// <summary>
        /// Lowest and highest value a write may set, as text ("" = the data type's range).
        /// </summary>
        public string Minimum { get; set; }

        public string Maximum { get; set; }

        /// <summary>
        /// Value edited in the program, decimal or "0x" text.
        /// </summary>
        public string Value { get; set; }

        /// <summary>
        /// Value last read from or confirmed in the drive.
        /// </summary>
        public string SyncValue { get; set; }

        /// <summary>
        /// Number of entries of a record; 0 for a plain object.
        /// </summary>
        public int SubNumber
        {
            get { return _subObjects.Count; }
        }

        public IEnumerable<MCObject> SubObjects
        {
            get { return _subObjects; }
        }

        #endregion

        internal void AddSubObject(MCObject subObject)
        {
            _subObjects.Add(subObject);
        }
    }
}
