/*
 * Reads the object dictionary file (ObjectDictionary.csv beside the program) once, and gives each
 * drive its own copy of the objects. Each line is
 *     index;subindex;name;data type;access;min;max;default;pdo mappable
 * with index and subindex as "0x" text. A line with an empty subindex names a record: the lines
 * of the same index then become its entries; an index without such a line is a plain object.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace MCManager.Models
{
    internal static class ObjectDictionary
    {
        public const string FILE_NAME = "ObjectDictionary.csv";

        private static List<string[]> _rows;

        /// <summary>
        /// New objects for one drive: the top-level list (records and plain objects, in file
        /// order) and every plain object or record entry by (index, subindex).
        /// </summary>
        public static void CreateObjects(out List<MCObject> registers, out Dictionary<uint, MCObject> objectsByKey)
        {
            DataTransformer dt = new DataTransformer();
            registers = new List<MCObject>();
            objectsByKey = new Dictionary<uint, MCObject>();
            Dictionary<uint, MCObject> records = new Dictionary<uint, MCObject>();

            foreach (string[] row in GetRows())
            {
                uint u32Index = dt.getNumericValueU32(row[0]);
                MCObject obj = new MCObject();
                obj.Index = "0x" + u32Index.ToString("X4");
                obj.Name = row[2];

                if (row[1].Length == 0)
                {
                    records[u32Index] = obj;
                    registers.Add(obj);
                    continue;
                }

                byte u8SubIndex = dt.getNumericValueU8(row[1]);
                obj.SubIndex = "0x" + u8SubIndex.ToString("X2");
                obj.DataType = (DataTypeValue)Enum.Parse(typeof(DataTypeValue), row[3]);
                obj.DataByteSize = ByteSize(obj.DataType).ToString();
                obj.AccessType = (AccessTypeValue)Enum.Parse(typeof(AccessTypeValue), row[4]);
                obj.Minimum = row[5];
                obj.Maximum = row[6];
                obj.IsPDOMappable = row[8] == "1";
                obj.Value = row[7];
                obj.SyncValue = row[7];

                MCObject record;
                if (records.TryGetValue(u32Index, out record))
                {
                    record.AddSubObject(obj);
                }
                else
                {
                    registers.Add(obj);
                }
                objectsByKey[Key(u32Index, u8SubIndex)] = obj;
            }
        }

        public static uint Key(uint u32Index, byte u8SubIndex)
        {
            return (u32Index << 8) | u8SubIndex;
        }

        public static int ByteSize(DataTypeValue dataType)
        {
            switch (dataType)
            {
                case DataTypeValue.INTEGER8:
                case DataTypeValue.UNSIGNED8:
                    return 1;
                case DataTypeValue.INTEGER16:
                case DataTypeValue.UNSIGNED16:
                    return 2;
                case DataTypeValue.INTEGER32:
                case DataTypeValue.UNSIGNED32:
                    return 4;
                default:
                    return 8;
            }
        }

        private static List<string[]> GetRows()
        {
            if (_rows == null)
            {
                List<string[]> rows = new List<string[]>();
                string sPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, FILE_NAME);
                foreach (string sLine in File.ReadAllLines(sPath))
                {
                    if (sLine.Trim().Length == 0 || sLine.StartsWith("#"))
                    {
                        continue;
                    }
                    string[] fields = sLine.Split(';');
                    if (fields.Length < 9)
                    {
                        throw new FormatException(FILE_NAME + ": line '" + sLine + "' needs 9 fields");
                    }
                    for (int i = 0; i < fields.Length; i++)
                    {
                        fields[i] = fields[i].Trim();
                    }
                    rows.Add(fields);
                }
                _rows = rows;
            }
            return _rows;
        }
    }
}
