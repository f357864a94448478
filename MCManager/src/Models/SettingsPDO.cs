/*
 * One PDO as edited on the PDO page: whether it is active, its COB-ID, transmission type, SYNC
 * count, inhibit and event times (ms) and the objects mapped into its 8 bytes.
 */
using System.Collections.Generic;

namespace MCManager.Models
{
    public class SettingsPDO
    {
        /// <summary>Bytes a PDO can carry.</summary>
        private const int iCMaximumMappingCapacity = 8;

        public SettingsPDO(PDOType type)
        {
            PDOType = type;
            MappedObjects = new List<MCObject>();
        }

        public PDOType PDOType { get; private set; }

        public bool IsActive { get; set; }

        public ushort COB_ID { get; set; }

        public PDOTransmissionType TransmissionType { get; set; }

        /// <summary>SYNC messages between two transmissions of a cyclic PDO.</summary>
        public byte NumberOfSYNCToSendPDO { get; set; }

        /// <summary>Inhibit time in ms (the drive holds multiples of 100 µs).</summary>
        public ushort InhibitTime { get; set; }

        /// <summary>Event time in ms.</summary>
        public ushort EventTime { get; set; }

        public byte NumberOfMappedObjects { get; set; }

        public List<MCObject> MappedObjects { get; set; }

        public int MaximumMappingCapacity
        {
            get { return iCMaximumMappingCapacity; }
        }

        /// <summary>Bytes taken by the mapped objects.</summary>
        public byte UsedMappingCapacity { get; set; }
    }
}
