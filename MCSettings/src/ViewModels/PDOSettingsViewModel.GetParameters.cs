/*
 * Reads the communication and mapping parameters of four transmit and four receive PDOs from _myMC
 * into the view model's PDO settings, then refreshes the view state. GetParameters first fetches
 * each needed MCObject into a field, then walks lists of (PDO, object) pairs, one list per
 * parameter. For each pair it decodes the object's Value into the PDO and its SyncValue into the
 * setting returned by GetAssociatedSyncSetting. Mapping counts are decoded before mapping entries,
 * because the mapping pass stops filling a list once it reaches its count. An exception ends
 * decoding and is shown through ShowError, after which the four Update calls still run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telerik.Windows.Controls;
using System.Timers;
using Microsoft.Practices.Prism.Regions;
using MCManager;
using MCManager.Models;
using MCLocalization;

namespace MCSettings.ViewModels
{
    public partial class PDOSettingsViewModel : ViewModelBase, INavigationAware, IRegionMemberLifetime
    {
        #region Private Methods
        
        /// <summary>
        /// Each PDO gets a COB-ID, a transmission type, a mapped-object count and up to eight
        /// mapping entries; inhibit time and event time are read for TPDO1 to TPDO4 only. The
        /// lookups store into fields of the class, so other members of the partial class can use
        /// the fetched objects, and a field assigned before a failure keeps its new value.
        /// </summary>
        private void GetParameters()
        {
            // One try covers every lookup and decode step, so a failure at any point skips all
            // steps after it while values already written to the PDO settings stay.
            try
            {
                // The COB-ID sub-index is the same for all eight PDOs and only the communication
                // index changes. A null result is tolerated, because each decoding loop below
                // skips pairs whose object is null.
                tpdo1CobIdObject = _myMC.getObjectByIndex(REGISTER_TPDO1_INDEX, REGISTER_PDO_SUBINDEX_COB_ID);
                tpdo2CobIdObject = _myMC.getObjectByIndex(REGISTER_TPDO2_INDEX, REGISTER_PDO_SUBINDEX_COB_ID);
                tpdo3CobIdObject = _myMC.getObjectByIndex(REGISTER_TPDO3_INDEX, REGISTER_PDO_SUBINDEX_COB_ID);
                tpdo4CobIdObject = _myMC.getObjectByIndex(REGISTER_TPDO4_INDEX, REGISTER_PDO_SUBINDEX_COB_ID);
                rpdo1CobIdObject = _myMC.getObjectByIndex(REGISTER_RPDO1_INDEX, REGISTER_PDO_SUBINDEX_COB_ID);
                rpdo2CobIdObject = _myMC.getObjectByIndex(REGISTER_RPDO2_INDEX, REGISTER_PDO_SUBINDEX_COB_ID);
                rpdo3CobIdObject = _myMC.getObjectByIndex(REGISTER_RPDO3_INDEX, REGISTER_PDO_SUBINDEX_COB_ID);
                rpdo4CobIdObject = _myMC.getObjectByIndex(REGISTER_RPDO4_INDEX, REGISTER_PDO_SUBINDEX_COB_ID);

                // Transmission type is read from the same communication index as the COB-ID, at
                // its own sub-index, for both transmit and receive PDOs.
                tpdo1TransmissionTypeObject = _myMC.getObjectByIndex(REGISTER_TPDO1_INDEX, REGISTER_PDO_SUBINDEX_TRANSMISSION_TYPE);
                tpdo2TransmissionTypeObject = _myMC.getObjectByIndex(REGISTER_TPDO2_INDEX, REGISTER_PDO_SUBINDEX_TRANSMISSION_TYPE);
                tpdo3TransmissionTypeObject = _myMC.getObjectByIndex(REGISTER_TPDO3_INDEX, REGISTER_PDO_SUBINDEX_TRANSMISSION_TYPE);
                tpdo4TransmissionTypeObject = _myMC.getObjectByIndex(REGISTER_TPDO4_INDEX, REGISTER_PDO_SUBINDEX_TRANSMISSION_TYPE);
                rpdo1TransmissionTypeObject = _myMC.getObjectByIndex(REGISTER_RPDO1_INDEX, REGISTER_PDO_SUBINDEX_TRANSMISSION_TYPE);
                rpdo2TransmissionTypeObject = _myMC.getObjectByIndex(REGISTER_RPDO2_INDEX, REGISTER_PDO_SUBINDEX_TRANSMISSION_TYPE);
                rpdo3TransmissionTypeObject = _myMC.getObjectByIndex(REGISTER_RPDO3_INDEX, REGISTER_PDO_SUBINDEX_TRANSMISSION_TYPE);
                rpdo4TransmissionTypeObject = _myMC.getObjectByIndex(REGISTER_RPDO4_INDEX, REGISTER_PDO_SUBINDEX_TRANSMISSION_TYPE);

                // Only the four transmit PDOs get an inhibit-time lookup, so the receive PDO
                // settings keep whatever InhibitTime they already held.
                tpdo1InhibitTimeObject = _myMC.getObjectByIndex(REGISTER_TPDO1_INDEX, REGISTER_PDO_SUBINDEX_INHIBIT_TIME);
                tpdo2InhibitTimeObject = _myMC.getObjectByIndex(REGISTER_TPDO2_INDEX, REGISTER_PDO_SUBINDEX_INHIBIT_TIME);
                tpdo3InhibitTimeObject = _myMC.getObjectByIndex(REGISTER_TPDO3_INDEX, REGISTER_PDO_SUBINDEX_INHIBIT_TIME);
                tpdo4InhibitTimeObject = _myMC.getObjectByIndex(REGISTER_TPDO4_INDEX, REGISTER_PDO_SUBINDEX_INHIBIT_TIME);

                // Event time is also fetched for the transmit PDOs only, from the same
                // communication index as above.
                tpdo1EventTimeObject = _myMC.getObjectByIndex(REGISTER_TPDO1_INDEX, REGISTER_PDO_SUBINDEX_EVENT_TIME);
                tpdo2EventTimeObject = _myMC.getObjectByIndex(REGISTER_TPDO2_INDEX, REGISTER_PDO_SUBINDEX_EVENT_TIME);
                tpdo3EventTimeObject = _myMC.getObjectByIndex(REGISTER_TPDO3_INDEX, REGISTER_PDO_SUBINDEX_EVENT_TIME);
                tpdo4EventTimeObject = _myMC.getObjectByIndex(REGISTER_TPDO4_INDEX, REGISTER_PDO_SUBINDEX_EVENT_TIME);

                // Counts come from each PDO's mapping parameter index, which is separate from the
                // communication index used for the lookups above.
                tpdo1NumberOfMappedParametersObject = _myMC.getObjectByIndex(REGISTER_TPDO1_MAPPING_PARAMETER_INDEX, REGISTER_PDO_MAPPING_PARAMETER_SUBINDEX_NUMBER_OF_MAPPED_OBJECTS);
                tpdo2NumberOfMappedParametersObject = _myMC.getObjectByIndex(REGISTER_TPDO2_MAPPING_PARAMETER_INDEX, REGISTER_PDO_MAPPING_PARAMETER_SUBINDEX_NUMBER_OF_MAPPED_OBJECTS);
                tpdo3NumberOfMappedParametersObject = _myMC.getObjectByIndex(REGISTER_TPDO3_MAPPING_PARAMETER_INDEX, REGISTER_PDO_MAPPING_PARAMETER_SUBINDEX_NUMBER_OF_MAPPED_OBJECTS);
                tpdo4NumberOfMappedParametersObject = _myMC.getObjectByIndex(REGISTER_TPDO4_MAPPING_PARAMETER_INDEX, REGISTER_PDO_MAPPING_PARAMETER_SUBINDEX_NUMBER_OF_MAPPED_OBJECTS);
                rpdo1NumberOfMappedParametersObject = _myMC.getObjectByIndex(REGISTER_RPDO1_MAPPING_PARAMETER_INDEX, REGISTER_PDO_MAPPING_PARAMETER_SUBINDEX_NUMBER_OF_MAPPED_OBJECTS);
                rpdo2NumberOfMappedParametersObject = _myMC.getObjectByIndex(REGISTER_RPDO2_MAPPING_PARAMETER_INDEX, REGISTER_PDO_MAPPING_PARAMETER_SUBINDEX_NUMBER_OF_MAPPED_OBJECTS);
                rpdo3NumberOfMappedParametersObject = _myMC.getObjectByIndex(REGISTER_RPDO3_MAPPING_PARAMETER_INDEX, REGISTER_PDO_MAPPING_PARAMETER_SUBINDEX_NUMBER_OF_MAPPED_OBJECTS);
                rpdo4NumberOfMappedParametersObject = _myMC.getObjectByIndex(REGISTER_RPDO4_MAPPING_PARAMETER_INDEX, REGISTER_PDO_MAPPING_PARAMETER_SUBINDEX_NUMBER_OF_MAPPED_OBJECTS);

                // Every PDO has eight mapping slots, at sub-indices OBJECT_1 to OBJECT_8. The same
                // block repeats for each PDO below, for 64 slot lookups in all.
                tpdo1MappingParameter1Object = _myMC.getObjectByIndex(REGISTER_TPDO1_MAPPING_PARAMETER_INDEX, REGISTER_PDO_MAPPING_PARAMETER_SUBINDEX_OBJECT_1);
                tpdo1MappingParameter2Object = _myMC.getObjectByIndex(REGISTER_TPDO1_MAPPING_PARAMETER_INDEX, REGISTER_PDO_MAPPING_PARAMETER_SUBINDEX_OBJECT_2);
                tpdo1MappingParameter3Object = _myMC.getObjectByIndex(REGISTER_TPDO1_MAPPING_PARAMETER_INDEX, REGISTER_PDO_MAPPING_PARAMETER_SUBINDEX_OBJECT_3);
                tpdo1MappingParameter4Object = _myMC.getObjectByIndex(REGISTER_TPDO1_MAPPING_PARAMETER_INDEX, REGISTER_PDO_MAPPING_PARAMETER_SUBINDEX_OBJECT_4);
                tpdo1MappingParameter5Object = _myMC.getObjectByIndex(REGISTER_TPDO1_MAPPING_PARAMETER_INDEX, REGISTER_PDO_MAPPING_PARAMETER_SUBINDEX_OBJECT_5);
                tpdo1MappingParameter6Object = _myMC.getObjectByIndex(REGISTER_TPDO1_MAPPING_PARAMETER_INDEX, REGISTER_PDO_MAPPING_PARAMETER_SUBINDEX_OBJECT_6);
                tpdo1MappingParameter7Object = _myMC.getObjectByIndex(REGISTER_TPDO1_MAPPING_PARAMETER_INDEX, REGISTER_PDO_MAPPING_PARAMETER_SUBINDEX_OBJECT_7);
                tpdo1MappingParameter8Object = _myMC.getObjectByIndex(REGISTER_TPDO1_MAPPING_PARAMETER_INDEX, REGISTER_PDO_MAPPING_PARAMETER_SUBINDEX_OBJECT_8);
                
                tpdo2MappingParameter1Object = _myMC.getObjectByIndex(REGISTER_TPDO2_MAPPING_PARAMETER_INDEX, REGISTER_PDO_MAPPING_PARAMETER_SUBINDEX_OBJECT_1);
                tpdo2MappingParameter2Object = _myMC.getObjectByIndex(REGISTER_TPDO2_MAPPING_PARAMETER_INDEX, REGISTER_PDO_MAPPING_PARAMETER_SUBINDEX_OBJECT_2);
                tpdo2MappingParameter3Object = _myMC.getObjectByIndex(REGISTER_TPDO2_MAPPING_PARAMETER_INDEX, REGISTER_PDO_MAPPING_PARAMETER_SUBINDEX_OBJECT_3);
                tpdo2MappingParameter4Object = _myMC.getObjectByIndex(REGISTER_TPDO2_MAPPING_PARAMETER_INDEX, REGISTER_PDO_MAPPING_PARAMETER_SUBINDEX_OBJECT_4);
                tpdo2MappingParameter5Object = _myMC.getObjectByIndex(REGISTER_TPDO2_MAPPING_PARAMETER_INDEX, REGISTER_PDO_MAPPING_PARAMETER_SUBINDEX_OBJECT_5);
                tpdo2MappingParameter6Object = _myMC.getObjectByIndex(REGISTER_TPDO2_MAPPING_PARAMETER_INDEX, REGISTER_PDO_MAPPING_PARAMETER_SUBINDEX_OBJECT_6);
                tpdo2MappingParameter7Object = _myMC.getObjectByIndex(REGISTER_TPDO2_MAPPING_PARAMETER_INDEX, REGISTER_PDO_MAPPING_PARAMETER_SUBINDEX_OBJECT_7);
                tpdo2MappingParameter8Object = _myMC.getObjectByIndex(REGISTER_TPDO2_MAPPING_PARAMETER_INDEX, REGISTER_PDO_MAPPING_PARAMETER_SUBINDEX_OBJECT_8);

                tpdo3MappingParameter1Object = _myMC.getObjectByIndex(REGISTER_TPDO3_MAPPING_PARAMETER_INDEX, REGISTER_PDO_MAPPING_PARAMETER_SUBINDEX_OBJECT_1);
                tpdo3MappingParameter2Object = _myMC.getObjectByIndex(REGISTER_TPDO3_MAPPING_PARAMETER_INDEX, REGISTER_PDO_MAPPING_PARAMETER_SUBINDEX_OBJECT_2);
                tpdo3MappingParameter3Object = _myMC.getObjectByIndex(REGISTER_TPDO3_MAPPING_PARAMETER_INDEX, REGISTER_PDO_MAPPING_PARAMETER_SUBINDEX_OBJECT_3);
                tpdo3MappingParameter4Object = _myMC.getObjectByIndex(REGISTER_TPDO3_MAPPING_PARAMETER_INDEX, REGISTER_PDO_MAPPING_PARAMETER_SUBINDEX_OBJECT_4);
                tpdo3MappingParameter5Object = _myMC.getObjectByIndex(REGISTER_TPDO3_MAPPING_PARAMETER_INDEX, REGISTER_PDO_MAPPING_PARAMETER_SUBINDEX_OBJECT_5);
                tpdo3MappingParameter6Object = _myMC.getObjectByIndex(REGISTER_TPDO3_MAPPING_PARAMETER_INDEX, REGISTER_PDO_MAPPING_PARAMETER_SUBINDEX_OBJECT_6);
                tpdo3MappingParameter7Object = _myMC.getObjectByIndex(REGISTER_TPDO3_MAPPING_PARAMETER_INDEX, REGISTER_PDO_MAPPING_PARAMETER_SUBINDEX_OBJECT_7);
                tpdo3MappingParameter8Object = _myMC.getObjectByIndex(REGISTER_TPDO3_MAPPING_PARAMETER_INDEX, REGISTER_PDO_MAPPING_PARAMETER_SUBINDEX_OBJECT_8);

                tpdo4MappingParameter1Object = _myMC.getObjectByIndex(REGISTER_TPDO4_MAPPING_PARAMETER_INDEX, REGISTER_PDO_MAPPING_PARAMETER_SUBINDEX_OBJECT_1);
                tpdo4MappingParameter2Object = _myMC.getObjectByIndex(REGISTER_TPDO4_MAPPING_PARAMETER_INDEX, REGISTER_PDO_MAPPING_PARAMETER_SUBINDEX_OBJECT_2);
                tpdo4MappingParameter3Object = _myMC.getObjectByIndex(REGISTER_TPDO4_MAPPING_PARAMETER_INDEX, REGISTER_PDO_MAPPING_PARAMETER_SUBINDEX_OBJECT_3);
                tpdo4MappingParameter4Object = _myMC.getObjectByIndex(REGISTER_TPDO4_MAPPING_PARAMETER_INDEX, REGISTER_PDO_MAPPING_PARAMETER_SUBINDEX_OBJECT_4);
                tpdo4MappingParameter5Object = _myMC.getObjectByIndex(REGISTER_TPDO4_MAPPING_PARAMETER_INDEX, REGISTER_PDO_MAPPING_PARAMETER_SUBINDEX_OBJECT_5);
                tpdo4MappingParameter6Object = _myMC.getObjectByIndex(REGISTER_TPDO4_MAPPING_PARAMETER_INDEX, REGISTER_PDO_MAPPING_PARAMETER_SUBINDEX_OBJECT_6);
                tpdo4MappingParameter7Object = _myMC.getObjectByIndex(REGISTER_TPDO4_MAPPING_PARAMETER_INDEX, REGISTER_PDO_MAPPING_PARAMETER_SUBINDEX_OBJECT_7);
                tpdo4MappingParameter8Object = _myMC.getObjectByIndex(REGISTER_TPDO4_MAPPING_PARAMETER_INDEX, REGISTER_PDO_MAPPING_PARAMETER_SUBINDEX_OBJECT_8);

                // Receive PDOs use their own mapping parameter indices with the same eight slot
                // sub-indices as the transmit PDOs.
                rpdo1MappingParameter1Object = _myMC.getObjectByIndex(REGISTER_RPDO1_MAPPING_PARAMETER_INDEX, REGISTER_PDO_MAPPING_PARAMETER_SUBINDEX_OBJECT_1);
                rpdo1MappingParameter2Object = _myMC.getObjectByIndex(REGISTER_RPDO1_MAPPING_PARAMETER_INDEX, REGISTER_PDO_MAPPING_PARAMETER_SUBINDEX_OBJECT_2);
                rpdo1MappingParameter3Object = _myMC.getObjectByIndex(REGISTER_RPDO1_MAPPING_PARAMETER_INDEX, REGISTER_PDO_MAPPING_PARAMETER_SUBINDEX_OBJECT_3);
                rpdo1MappingParameter4Object = _myMC.getObjectByIndex(REGISTER_RPDO1_MAPPING_PARAMETER_INDEX, REGISTER_PDO_MAPPING_PARAMETER_SUBINDEX_OBJECT_4);
                rpdo1MappingParameter5Object = _myMC.getObjectByIndex(REGISTER_RPDO1_MAPPING_PARAMETER_INDEX, REGISTER_PDO_MAPPING_PARAMETER_SUBINDEX_OBJECT_5);
                rpdo1MappingParameter6Object = _myMC.getObjectByIndex(REGISTER_RPDO1_MAPPING_PARAMETER_INDEX, REGISTER_PDO_MAPPING_PARAMETER_SUBINDEX_OBJECT_6);
                rpdo1MappingParameter7Object = _myMC.getObjectByIndex(REGISTER_RPDO1_MAPPING_PARAMETER_INDEX, REGISTER_PDO_MAPPING_PARAMETER_SUBINDEX_OBJECT_7);
                rpdo1MappingParameter8Object = _myMC.getObjectByIndex(REGISTER_RPDO1_MAPPING_PARAMETER_INDEX, REGISTER_PDO_MAPPING_PARAMETER_SUBINDEX_OBJECT_8);

                rpdo2MappingParameter1Object = _myMC.getObjectByIndex(REGISTER_RPDO2_MAPPING_PARAMETER_INDEX, REGISTER_PDO_MAPPING_PARAMETER_SUBINDEX_OBJECT_1);
                rpdo2MappingParameter2Object = _myMC.getObjectByIndex(REGISTER_RPDO2_MAPPING_PARAMETER_INDEX, REGISTER_PDO_MAPPING_PARAMETER_SUBINDEX_OBJECT_2);
                rpdo2MappingParameter3Object = _myMC.getObjectByIndex(REGISTER_RPDO2_MAPPING_PARAMETER_INDEX, REGISTER_PDO_MAPPING_PARAMETER_SUBINDEX_OBJECT_3);
                rpdo2MappingParameter4Object = _myMC.getObjectByIndex(REGISTER_RPDO2_MAPPING_PARAMETER_INDEX, REGISTER_PDO_MAPPING_PARAMETER_SUBINDEX_OBJECT_4);
                rpdo2MappingParameter5Object = _myMC.getObjectByIndex(REGISTER_RPDO2_MAPPING_PARAMETER_INDEX, REGISTER_PDO_MAPPING_PARAMETER_SUBINDEX_OBJECT_5);
                rpdo2MappingParameter6Object = _myMC.getObjectByIndex(REGISTER_RPDO2_MAPPING_PARAMETER_INDEX, REGISTER_PDO_MAPPING_PARAMETER_SUBINDEX_OBJECT_6);
                rpdo2MappingParameter7Object = _myMC.getObjectByIndex(REGISTER_RPDO2_MAPPING_PARAMETER_INDEX, REGISTER_PDO_MAPPING_PARAMETER_SUBINDEX_OBJECT_7);
                rpdo2MappingParameter8Object = _myMC.getObjectByIndex(REGISTER_RPDO2_MAPPING_PARAMETER_INDEX, REGISTER_PDO_MAPPING_PARAMETER_SUBINDEX_OBJECT_8);

                rpdo3MappingParameter1Object = _myMC.getObjectByIndex(REGISTER_RPDO3_MAPPING_PARAMETER_INDEX, REGISTER_PDO_MAPPING_PARAMETER_SUBINDEX_OBJECT_1);
                rpdo3MappingParameter2Object = _myMC.getObjectByIndex(REGISTER_RPDO3_MAPPING_PARAMETER_INDEX, REGISTER_PDO_MAPPING_PARAMETER_SUBINDEX_OBJECT_2);
                rpdo3MappingParameter3Object = _myMC.getObjectByIndex(REGISTER_RPDO3_MAPPING_PARAMETER_INDEX, REGISTER_PDO_MAPPING_PARAMETER_SUBINDEX_OBJECT_3);
                rpdo3MappingParameter4Object = _myMC.getObjectByIndex(REGISTER_RPDO3_MAPPING_PARAMETER_INDEX, REGISTER_PDO_MAPPING_PARAMETER_SUBINDEX_OBJECT_4);
                rpdo3MappingParameter5Object = _myMC.getObjectByIndex(REGISTER_RPDO3_MAPPING_PARAMETER_INDEX, REGISTER_PDO_MAPPING_PARAMETER_SUBINDEX_OBJECT_5);
                rpdo3MappingParameter6Object = _myMC.getObjectByIndex(REGISTER_RPDO3_MAPPING_PARAMETER_INDEX, REGISTER_PDO_MAPPING_PARAMETER_SUBINDEX_OBJECT_6);
                rpdo3MappingParameter7Object = _myMC.getObjectByIndex(REGISTER_RPDO3_MAPPING_PARAMETER_INDEX, REGISTER_PDO_MAPPING_PARAMETER_SUBINDEX_OBJECT_7);
                rpdo3MappingParameter8Object = _myMC.getObjectByIndex(REGISTER_RPDO3_MAPPING_PARAMETER_INDEX, REGISTER_PDO_MAPPING_PARAMETER_SUBINDEX_OBJECT_8);

                rpdo4MappingParameter1Object = _myMC.getObjectByIndex(REGISTER_RPDO4_MAPPING_PARAMETER_INDEX, REGISTER_PDO_MAPPING_PARAMETER_SUBINDEX_OBJECT_1);
                rpdo4MappingParameter2Object = _myMC.getObjectByIndex(REGISTER_RPDO4_MAPPING_PARAMETER_INDEX, REGISTER_PDO_MAPPING_PARAMETER_SUBINDEX_OBJECT_2);
                rpdo4MappingParameter3Object = _myMC.getObjectByIndex(REGISTER_RPDO4_MAPPING_PARAMETER_INDEX, REGISTER_PDO_MAPPING_PARAMETER_SUBINDEX_OBJECT_3);
                rpdo4MappingParameter4Object = _myMC.getObjectByIndex(REGISTER_RPDO4_MAPPING_PARAMETER_INDEX, REGISTER_PDO_MAPPING_PARAMETER_SUBINDEX_OBJECT_4);
                rpdo4MappingParameter5Object = _myMC.getObjectByIndex(REGISTER_RPDO4_MAPPING_PARAMETER_INDEX, REGISTER_PDO_MAPPING_PARAMETER_SUBINDEX_OBJECT_5);
                rpdo4MappingParameter6Object = _myMC.getObjectByIndex(REGISTER_RPDO4_MAPPING_PARAMETER_INDEX, REGISTER_PDO_MAPPING_PARAMETER_SUBINDEX_OBJECT_6);
                rpdo4MappingParameter7Object = _myMC.getObjectByIndex(REGISTER_RPDO4_MAPPING_PARAMETER_INDEX, REGISTER_PDO_MAPPING_PARAMETER_SUBINDEX_OBJECT_7);
                rpdo4MappingParameter8Object = _myMC.getObjectByIndex(REGISTER_RPDO4_MAPPING_PARAMETER_INDEX, REGISTER_PDO_MAPPING_PARAMETER_SUBINDEX_OBJECT_8);

                // Pairs each PDO setting with its COB-ID object so that one loop can decode all
                // eight, in order from TPDO1 to RPDO4.
                List<Tuple<SettingsPDO, MCObject>> tuplePDOCOBIDObjectList= new List<Tuple<SettingsPDO, MCObject>>();
                tuplePDOCOBIDObjectList.Add(new Tuple<SettingsPDO, MCObject>(_tpdo1, tpdo1CobIdObject));
                tuplePDOCOBIDObjectList.Add(new Tuple<SettingsPDO, MCObject>(_tpdo2, tpdo2CobIdObject));
                tuplePDOCOBIDObjectList.Add(new Tuple<SettingsPDO, MCObject>(_tpdo3, tpdo3CobIdObject));
                tuplePDOCOBIDObjectList.Add(new Tuple<SettingsPDO, MCObject>(_tpdo4, tpdo4CobIdObject));
                tuplePDOCOBIDObjectList.Add(new Tuple<SettingsPDO, MCObject>(_rpdo1, rpdo1CobIdObject));
                tuplePDOCOBIDObjectList.Add(new Tuple<SettingsPDO, MCObject>(_rpdo2, rpdo2CobIdObject));
                tuplePDOCOBIDObjectList.Add(new Tuple<SettingsPDO, MCObject>(_rpdo3, rpdo3CobIdObject));
                tuplePDOCOBIDObjectList.Add(new Tuple<SettingsPDO, MCObject>(_rpdo4, rpdo4CobIdObject));

                // Each pass writes two settings from one object: the PDO from Value and its sync
                // counterpart from SyncValue.
                foreach (Tuple<SettingsPDO, MCObject> tuplePDOCOBIDObject in tuplePDOCOBIDObjectList)
                {
                    SettingsPDO pdo = tuplePDOCOBIDObject.Item1;
			                // The sync counterpart is fetched even when the COB-ID object is null,
			                // but it is written only inside the null check below.
			                SettingsPDO pdoSync = GetAssociatedSyncSetting(tuplePDOCOBIDObject.Item1);
                    MCObject cobIDObject = tuplePDOCOBIDObject.Item2;
                    // A missing COB-ID object leaves IsActive and COB_ID unchanged on both the PDO
                    // and its sync setting.
                    if (cobIDObject != null)
                    {
                        // Value is converted through _dt to an unsigned 32-bit number so the masks
                        // below can be applied to it.
                        uint uintPDOValue = _dt.getNumericValueU32(cobIDObject.Value);
                        // The PDO counts as active when the bit selected by PDO_VALID_BIT_FLAG is
                        // clear, and inactive when that bit is set.
                        pdo.IsActive = ((uintPDOValue & PDO_VALID_BIT_FLAG) == 0) ? true : false;
                        // Only the bits kept by COB_ID_BIT_FLAG are stored, narrowed to ushort, so
                        // the valid bit never appears in COB_ID.
                        pdo.COB_ID = (ushort)(uintPDOValue & COB_ID_BIT_FLAG);

                        // SyncValue of the same object goes through the same two masks, so the
                        // sync setting's IsActive and COB_ID follow the same rules as the PDO's.
                        uint uintPDOSyncValue = _dt.getNumericValueU32(cobIDObject.SyncValue);
                        pdoSync.IsActive = ((uintPDOSyncValue & PDO_VALID_BIT_FLAG) == 0) ? true : false;
                        pdoSync.COB_ID = (ushort)(uintPDOSyncValue & COB_ID_BIT_FLAG);
                    }
                }

                // Unlike inhibit time and event time, transmission type is decoded for all eight
                // PDOs.
                List<Tuple<SettingsPDO, MCObject>> tuplePDOTransmissionTypeObjectList = new List<Tuple<SettingsPDO, MCObject>>();
                tuplePDOTransmissionTypeObjectList.Add(new Tuple<SettingsPDO, MCObject>(_tpdo1, tpdo1TransmissionTypeObject));
                tuplePDOTransmissionTypeObjectList.Add(new Tuple<SettingsPDO, MCObject>(_tpdo2, tpdo2TransmissionTypeObject));
                tuplePDOTransmissionTypeObjectList.Add(new Tuple<SettingsPDO, MCObject>(_tpdo3, tpdo3TransmissionTypeObject));
                tuplePDOTransmissionTypeObjectList.Add(new Tuple<SettingsPDO, MCObject>(_tpdo4, tpdo4TransmissionTypeObject));
                tuplePDOTransmissionTypeObjectList.Add(new Tuple<SettingsPDO, MCObject>(_rpdo1, rpdo1TransmissionTypeObject));
                tuplePDOTransmissionTypeObjectList.Add(new Tuple<SettingsPDO, MCObject>(_rpdo2, rpdo2TransmissionTypeObject));
                tuplePDOTransmissionTypeObjectList.Add(new Tuple<SettingsPDO, MCObject>(_rpdo3, rpdo3TransmissionTypeObject));
                tuplePDOTransmissionTypeObjectList.Add(new Tuple<SettingsPDO, MCObject>(_rpdo4, rpdo4TransmissionTypeObject));

                foreach (Tuple<SettingsPDO, MCObject> tuplePDOTransmissionTypeObject in tuplePDOTransmissionTypeObjectList)
                {
                    // Decoding is left to UpdatePDOFromTransmissionTypeObjectValue, called once
                    // with Value for the PDO and once with SyncValue for its sync setting.
                    SettingsPDO pdo = tuplePDOTransmissionTypeObject.Item1;
                    SettingsPDO pdoSync = GetAssociatedSyncSetting(tuplePDOTransmissionTypeObject.Item1);
                    MCObject transmissionTypeObject = tuplePDOTransmissionTypeObject.Item2;
                    // A null transmission-type object leaves both settings' previous transmission
                    // state untouched.
                    if (transmissionTypeObject != null)
                    {
                        // Update the PDO
                        UpdatePDOFromTransmissionTypeObjectValue(pdo, transmissionTypeObject.Value);
                        // Update the sync PDO
                        UpdatePDOFromTransmissionTypeObjectValue(pdoSync, transmissionTypeObject.SyncValue);
                    }
                }

                // Only the four transmit PDOs are paired here, matching the four inhibit-time
                // lookups above.
                List<Tuple<SettingsPDO, MCObject>> tuplePDOInhibitTimeObjectList = new List<Tuple<SettingsPDO, MCObject>>();
                tuplePDOInhibitTimeObjectList.Add(new Tuple<SettingsPDO, MCObject>(_tpdo1, tpdo1InhibitTimeObject));
                tuplePDOInhibitTimeObjectList.Add(new Tuple<SettingsPDO, MCObject>(_tpdo2, tpdo2InhibitTimeObject));
                tuplePDOInhibitTimeObjectList.Add(new Tuple<SettingsPDO, MCObject>(_tpdo3, tpdo3InhibitTimeObject));
                tuplePDOInhibitTimeObjectList.Add(new Tuple<SettingsPDO, MCObject>(_tpdo4, tpdo4InhibitTimeObject));

                // The raw 16-bit value is divided by 10 with integer division before it is stored.
                // For example, a raw 125 becomes 12, and raw values 0 to 9 all become 0.
                foreach (Tuple<SettingsPDO, MCObject> tuplePDOInhibitTimeObject in tuplePDOInhibitTimeObjectList)
                {
                    SettingsPDO pdo = tuplePDOInhibitTimeObject.Item1;
                    SettingsPDO pdoSync = GetAssociatedSyncSetting(tuplePDOInhibitTimeObject.Item1);
                    MCObject inhibitTimeObject = tuplePDOInhibitTimeObject.Item2;
                    if (inhibitTimeObject != null)
                    {
                        // Update the PDO
                        pdo.InhibitTime = (ushort)(_dt.getNumericValueU16(inhibitTimeObject.Value) / 10);

                        // Update the sync PDO
                        pdoSync.InhibitTime = (ushort)(_dt.getNumericValueU16(inhibitTimeObject.SyncValue) / 10);
                    }
                }

                // Event time is paired for the transmit PDOs only and, unlike inhibit time, is
                // stored exactly as read with no scaling.
                List<Tuple<SettingsPDO, MCObject>> tuplePDOEventTimeObjectList = new List<Tuple<SettingsPDO, MCObject>>();
                tuplePDOEventTimeObjectList.Add(new Tuple<SettingsPDO, MCObject>(_tpdo1, tpdo1EventTimeObject));
                tuplePDOEventTimeObjectList.Add(new Tuple<SettingsPDO, MCObject>(_tpdo2, tpdo2EventTimeObject));
                tuplePDOEventTimeObjectList.Add(new Tuple<SettingsPDO, MCObject>(_tpdo3, tpdo3EventTimeObject));
                tuplePDOEventTimeObjectList.Add(new Tuple<SettingsPDO, MCObject>(_tpdo4, tpdo4EventTimeObject));

                // A null event-time object keeps the old EventTime on both the PDO and its sync
                // setting.
                foreach (Tuple<SettingsPDO, MCObject> tuplePDOEventTimeObject in tuplePDOEventTimeObjectList)
                {
                    SettingsPDO pdo = tuplePDOEventTimeObject.Item1;
                    SettingsPDO pdoSync = GetAssociatedSyncSetting(tuplePDOEventTimeObject.Item1);
                    MCObject eventTimeObject = tuplePDOEventTimeObject.Item2;
                    if (eventTimeObject != null)
                    {
                        // Update the PDO
                        pdo.EventTime = _dt.getNumericValueU16(eventTimeObject.Value);

                        // Update the sync PDO
                        pdoSync.EventTime = _dt.getNumericValueU16(eventTimeObject.SyncValue);
                    }
                }

                // These counts limit the mapping pass further down, so this loop has to run before
                // the mapping entries are decoded.
                List<Tuple<SettingsPDO, MCObject>> tuplePDONumberOfMappedParametersObjectList = new List<Tuple<SettingsPDO, MCObject>>();
                tuplePDONumberOfMappedParametersObjectList.Add(new Tuple<SettingsPDO, MCObject>(_tpdo1, tpdo1NumberOfMappedParametersObject));
                tuplePDONumberOfMappedParametersObjectList.Add(new Tuple<SettingsPDO, MCObject>(_tpdo2, tpdo2NumberOfMappedParametersObject));
                tuplePDONumberOfMappedParametersObjectList.Add(new Tuple<SettingsPDO, MCObject>(_tpdo3, tpdo3NumberOfMappedParametersObject));
                tuplePDONumberOfMappedParametersObjectList.Add(new Tuple<SettingsPDO, MCObject>(_tpdo4, tpdo4NumberOfMappedParametersObject));
                tuplePDONumberOfMappedParametersObjectList.Add(new Tuple<SettingsPDO, MCObject>(_rpdo1, rpdo1NumberOfMappedParametersObject));
                tuplePDONumberOfMappedParametersObjectList.Add(new Tuple<SettingsPDO, MCObject>(_rpdo2, rpdo2NumberOfMappedParametersObject));
                tuplePDONumberOfMappedParametersObjectList.Add(new Tuple<SettingsPDO, MCObject>(_rpdo3, rpdo3NumberOfMappedParametersObject));
                tuplePDONumberOfMappedParametersObjectList.Add(new Tuple<SettingsPDO, MCObject>(_rpdo4, rpdo4NumberOfMappedParametersObject));

                // Counts are read as 8-bit values. A null object keeps the previous count, and
                // that stale count then still limits how many mapping entries are taken.
                foreach (Tuple<SettingsPDO, MCObject> tuplePDONumberOfMappedParametersObject in tuplePDONumberOfMappedParametersObjectList)
                {
                    SettingsPDO pdo = tuplePDONumberOfMappedParametersObject.Item1;
                    SettingsPDO pdoSync = GetAssociatedSyncSetting(tuplePDONumberOfMappedParametersObject.Item1);
                    MCObject numberOfMappedParametersObject = tuplePDONumberOfMappedParametersObject.Item2;
                    if (numberOfMappedParametersObject != null)
                    {
                        // Update the PDO
                        pdo.NumberOfMappedObjects = _dt.getNumericValueU8(numberOfMappedParametersObject.Value);

                        // Update the sync PDO
                        pdoSync.NumberOfMappedObjects = _dt.getNumericValueU8(numberOfMappedParametersObject.SyncValue);
                    }
                }

                // On every call, each PDO's mapped list is replaced with an empty one. The loop
                // below fills these lists by comparing their Count with NumberOfMappedObjects, so
                // entries left from an earlier call would make that comparison stop too early.
                _tpdo1.MappedObjects = new List<MCObject>();
                _tpdo2.MappedObjects = new List<MCObject>();
                _tpdo3.MappedObjects = new List<MCObject>();
                _tpdo4.MappedObjects = new List<MCObject>();

                _rpdo1.MappedObjects = new List<MCObject>();
                _rpdo2.MappedObjects = new List<MCObject>();
                _rpdo3.MappedObjects = new List<MCObject>();
                _rpdo4.MappedObjects = new List<MCObject>();

                // Entries are listed PDO by PDO, slots 1 to 8 in turn, so each MappedObjects list
                // is filled in slot order.
                List<Tuple<SettingsPDO, MCObject>> tuplePDOMappedObjectsList = new List<Tuple<SettingsPDO, MCObject>>();
                tuplePDOMappedObjectsList.Add(new Tuple<SettingsPDO, MCObject>(_tpdo1, tpdo1MappingParameter1Object));
                tuplePDOMappedObjectsList.Add(new Tuple<SettingsPDO, MCObject>(_tpdo1, tpdo1MappingParameter2Object));
                tuplePDOMappedObjectsList.Add(new Tuple<SettingsPDO, MCObject>(_tpdo1, tpdo1MappingParameter3Object));
                tuplePDOMappedObjectsList.Add(new Tuple<SettingsPDO, MCObject>(_tpdo1, tpdo1MappingParameter4Object));
                tuplePDOMappedObjectsList.Add(new Tuple<SettingsPDO, MCObject>(_tpdo1, tpdo1MappingParameter5Object));
                tuplePDOMappedObjectsList.Add(new Tuple<SettingsPDO, MCObject>(_tpdo1, tpdo1MappingParameter6Object));
                tuplePDOMappedObjectsList.Add(new Tuple<SettingsPDO, MCObject>(_tpdo1, tpdo1MappingParameter7Object));
                tuplePDOMappedObjectsList.Add(new Tuple<SettingsPDO, MCObject>(_tpdo1, tpdo1MappingParameter8Object));
                tuplePDOMappedObjectsList.Add(new Tuple<SettingsPDO, MCObject>(_tpdo2, tpdo2MappingParameter1Object));
                tuplePDOMappedObjectsList.Add(new Tuple<SettingsPDO, MCObject>(_tpdo2, tpdo2MappingParameter2Object));
                tuplePDOMappedObjectsList.Add(new Tuple<SettingsPDO, MCObject>(_tpdo2, tpdo2MappingParameter3Object));
                tuplePDOMappedObjectsList.Add(new Tuple<SettingsPDO, MCObject>(_tpdo2, tpdo2MappingParameter4Object));
                tuplePDOMappedObjectsList.Add(new Tuple<SettingsPDO, MCObject>(_tpdo2, tpdo2MappingParameter5Object));
                tuplePDOMappedObjectsList.Add(new Tuple<SettingsPDO, MCObject>(_tpdo2, tpdo2MappingParameter6Object));
                tuplePDOMappedObjectsList.Add(new Tuple<SettingsPDO, MCObject>(_tpdo2, tpdo2MappingParameter7Object));
                tuplePDOMappedObjectsList.Add(new Tuple<SettingsPDO, MCObject>(_tpdo2, tpdo2MappingParameter8Object));
                tuplePDOMappedObjectsList.Add(new Tuple<SettingsPDO, MCObject>(_tpdo3, tpdo3MappingParameter1Object));
                tuplePDOMappedObjectsList.Add(new Tuple<SettingsPDO, MCObject>(_tpdo3, tpdo3MappingParameter2Object));
                tuplePDOMappedObjectsList.Add(new Tuple<SettingsPDO, MCObject>(_tpdo3, tpdo3MappingParameter3Object));
                tuplePDOMappedObjectsList.Add(new Tuple<SettingsPDO, MCObject>(_tpdo3, tpdo3MappingParameter4Object));
                tuplePDOMappedObjectsList.Add(new Tuple<SettingsPDO, MCObject>(_tpdo3, tpdo3MappingParameter5Object));
                tuplePDOMappedObjectsList.Add(new Tuple<SettingsPDO, MCObject>(_tpdo3, tpdo3MappingParameter6Object));
                tuplePDOMappedObjectsList.Add(new Tuple<SettingsPDO, MCObject>(_tpdo3, tpdo3MappingParameter7Object));
                tuplePDOMappedObjectsList.Add(new Tuple<SettingsPDO, MCObject>(_tpdo3, tpdo3MappingParameter8Object));
                tuplePDOMappedObjectsList.Add(new Tuple<SettingsPDO, MCObject>(_tpdo4, tpdo4MappingParameter1Object));
                tuplePDOMappedObjectsList.Add(new Tuple<SettingsPDO, MCObject>(_tpdo4, tpdo4MappingParameter2Object));
                tuplePDOMappedObjectsList.Add(new Tuple<SettingsPDO, MCObject>(_tpdo4, tpdo4MappingParameter3Object));
                tuplePDOMappedObjectsList.Add(new Tuple<SettingsPDO, MCObject>(_tpdo4, tpdo4MappingParameter4Object));
                tuplePDOMappedObjectsList.Add(new Tuple<SettingsPDO, MCObject>(_tpdo4, tpdo4MappingParameter5Object));
                tuplePDOMappedObjectsList.Add(new Tuple<SettingsPDO, MCObject>(_tpdo4, tpdo4MappingParameter6Object));
                tuplePDOMappedObjectsList.Add(new Tuple<SettingsPDO, MCObject>(_tpdo4, tpdo4MappingParameter7Object));
                tuplePDOMappedObjectsList.Add(new Tuple<SettingsPDO, MCObject>(_tpdo4, tpdo4MappingParameter8Object));
                tuplePDOMappedObjectsList.Add(new Tuple<SettingsPDO, MCObject>(_rpdo1, rpdo1MappingParameter1Object));
                tuplePDOMappedObjectsList.Add(new Tuple<SettingsPDO, MCObject>(_rpdo1, rpdo1MappingParameter2Object));
                tuplePDOMappedObjectsList.Add(new Tuple<SettingsPDO, MCObject>(_rpdo1, rpdo1MappingParameter3Object));
                tuplePDOMappedObjectsList.Add(new Tuple<SettingsPDO, MCObject>(_rpdo1, rpdo1MappingParameter4Object));
                tuplePDOMappedObjectsList.Add(new Tuple<SettingsPDO, MCObject>(_rpdo1, rpdo1MappingParameter5Object));
                tuplePDOMappedObjectsList.Add(new Tuple<SettingsPDO, MCObject>(_rpdo1, rpdo1MappingParameter6Object));
                tuplePDOMappedObjectsList.Add(new Tuple<SettingsPDO, MCObject>(_rpdo1, rpdo1MappingParameter7Object));
                tuplePDOMappedObjectsList.Add(new Tuple<SettingsPDO, MCObject>(_rpdo1, rpdo1MappingParameter8Object));
                tuplePDOMappedObjectsList.Add(new Tuple<SettingsPDO, MCObject>(_rpdo2, rpdo2MappingParameter1Object));
                tuplePDOMappedObjectsList.Add(new Tuple<SettingsPDO, MCObject>(_rpdo2, rpdo2MappingParameter2Object));
                tuplePDOMappedObjectsList.Add(new Tuple<SettingsPDO, MCObject>(_rpdo2, rpdo2MappingParameter3Object));
                tuplePDOMappedObjectsList.Add(new Tuple<SettingsPDO, MCObject>(_rpdo2, rpdo2MappingParameter4Object));
                tuplePDOMappedObjectsList.Add(new Tuple<SettingsPDO, MCObject>(_rpdo2, rpdo2MappingParameter5Object));
                tuplePDOMappedObjectsList.Add(new Tuple<SettingsPDO, MCObject>(_rpdo2, rpdo2MappingParameter6Object));
                tuplePDOMappedObjectsList.Add(new Tuple<SettingsPDO, MCObject>(_rpdo2, rpdo2MappingParameter7Object));
                tuplePDOMappedObjectsList.Add(new Tuple<SettingsPDO, MCObject>(_rpdo2, rpdo2MappingParameter8Object));
                tuplePDOMappedObjectsList.Add(new Tuple<SettingsPDO, MCObject>(_rpdo3, rpdo3MappingParameter1Object));
                tuplePDOMappedObjectsList.Add(new Tuple<SettingsPDO, MCObject>(_rpdo3, rpdo3MappingParameter2Object));
                tuplePDOMappedObjectsList.Add(new Tuple<SettingsPDO, MCObject>(_rpdo3, rpdo3MappingParameter3Object));
                tuplePDOMappedObjectsList.Add(new Tuple<SettingsPDO, MCObject>(_rpdo3, rpdo3MappingParameter4Object));
                tuplePDOMappedObjectsList.Add(new Tuple<SettingsPDO, MCObject>(_rpdo3, rpdo3MappingParameter5Object));
                tuplePDOMappedObjectsList.Add(new Tuple<SettingsPDO, MCObject>(_rpdo3, rpdo3MappingParameter6Object));
                tuplePDOMappedObjectsList.Add(new Tuple<SettingsPDO, MCObject>(_rpdo3, rpdo3MappingParameter7Object));
                tuplePDOMappedObjectsList.Add(new Tuple<SettingsPDO, MCObject>(_rpdo3, rpdo3MappingParameter8Object));
                tuplePDOMappedObjectsList.Add(new Tuple<SettingsPDO, MCObject>(_rpdo4, rpdo4MappingParameter1Object));
                tuplePDOMappedObjectsList.Add(new Tuple<SettingsPDO, MCObject>(_rpdo4, rpdo4MappingParameter2Object));
                tuplePDOMappedObjectsList.Add(new Tuple<SettingsPDO, MCObject>(_rpdo4, rpdo4MappingParameter3Object));
                tuplePDOMappedObjectsList.Add(new Tuple<SettingsPDO, MCObject>(_rpdo4, rpdo4MappingParameter4Object));
                tuplePDOMappedObjectsList.Add(new Tuple<SettingsPDO, MCObject>(_rpdo4, rpdo4MappingParameter5Object));
                tuplePDOMappedObjectsList.Add(new Tuple<SettingsPDO, MCObject>(_rpdo4, rpdo4MappingParameter6Object));
                tuplePDOMappedObjectsList.Add(new Tuple<SettingsPDO, MCObject>(_rpdo4, rpdo4MappingParameter7Object));
                tuplePDOMappedObjectsList.Add(new Tuple<SettingsPDO, MCObject>(_rpdo4, rpdo4MappingParameter8Object));

                // All 64 slots are visited, but a slot adds entries only while a list still has
                // room under its count.
                foreach (Tuple<SettingsPDO, MCObject> tuplePDOMappedObject in tuplePDOMappedObjectsList)
                {
                    SettingsPDO pdo = tuplePDOMappedObject.Item1;
                    SettingsPDO pdoSync = GetAssociatedSyncSetting(tuplePDOMappedObject.Item1);
                    MCObject mappedObject = tuplePDOMappedObject.Item2;
                    // A slot is handled while either the PDO or its sync setting still needs
                    // entries. For example, if every lookup succeeds and the counts are 2 for the
                    // PDO and 3 for the sync setting, slots 1 and 2 fill both lists, slot 3 fills
                    // only the sync list, and slots 4 to 8 are skipped.
                    if (mappedObject != null && (pdo.NumberOfMappedObjects > pdo.MappedObjects.Count || pdoSync.NumberOfMappedObjects > pdoSync.MappedObjects.Count))
                    {
                        // Update the PDO
                        uint uintValue = _dt.getNumericValueU32(mappedObject.Value);
                        // The upper 16 bits of the masked entry give the dictionary index. For
                        // example, a masked value of 0x20010000 shifted right by 16 gives 0x2001.
                        UInt16 index = (UInt16)((uintValue & MAPPING_PARAMETER_INDEX_BIT_FLAG) >> 16);
                        // The shifted value is cast to byte, which keeps its lowest 8 bits as the
                        // sub-index. For example, a masked 0x00000300 shifted right by 8 gives 3.
                        byte subIndex = (byte)((uintValue & MAPPING_PARAMETER_SUBINDEX_BIT_FLAG) >> 8);
                        // Both parts are rebuilt as hex strings with ToString("X"), which adds no
                        // leading zeros. For example, index 0x2001 and sub-index 3 are looked up
                        // as "0x2001" and "0x3".
                        MCObject dictionaryObject = _myMC.getObjectByIndex("0x" + index.ToString("X"), "0x" + subIndex.ToString("X"));
                        // The PDO gains an entry only if the dictionary lookup found an object and
                        // the PDO's list is still below its count. Otherwise this slot can still
                        // add to the sync list below.
                        if (dictionaryObject != null && pdo.NumberOfMappedObjects > pdo.MappedObjects.Count)
                        {
                            // SubIndex of the found object is read as an 8-bit number to choose
                            // between the two ways of adding it.
                            byte subIndexValue = _dt.getNumericValueU8(dictionaryObject.SubIndex);
                            // Sub-index 0 adds a copy of the object as it is. Any other sub-index
                            // takes the branch that prefixes the parent's name.
                            if (subIndexValue == 0)
                            {
                                pdo.MappedObjects.Add(new MCObject(dictionaryObject));
                            }
                            else
                            {
                                // The parent is the RegisterList entry whose numeric Index equals
                                // the mapped index and whose SubIndex is the empty string.
                                var objectList = _myMC.RegisterList.Where(mcObject => index == _dt.getNumericValueU32(mcObject.Index) && mcObject.SubIndex == "");
                                if (objectList != null)
                                {
                                    // If no parent matches, this slot adds nothing to the PDO. Its
                                    // list then stays one short of NumberOfMappedObjects unless a
                                    // later slot fills the gap.
                                    if (objectList.FirstOrDefault() != null)
                                    {
                                        MCObject parentObject = objectList.First();
                                        // The copy's Name is set to the parent's name in square
                                        // brackets, then a line break, then the entry's own name,
                                        // so a view shows the two names on two lines.
                                        pdo.MappedObjects.Add(new MCObject(dictionaryObject)
                                        {
                                            Name = "[" + parentObject.Name + "]" + Environment.NewLine + dictionaryObject.Name
                                        });
                                    }
                                }
                            }
                        }

                        // Update the sync PDO
                        uint uintValueSync = _dt.getNumericValueU32(mappedObject.SyncValue);
                        // The sync side repeats the same decoding on SyncValue. It runs whether or
                        // not the PDO side above added anything.
                        UInt16 indexSync = (UInt16)((uintValueSync & MAPPING_PARAMETER_INDEX_BIT_FLAG) >> 16);
                        byte subIndexSync = (byte)((uintValueSync & MAPPING_PARAMETER_SUBINDEX_BIT_FLAG) >> 8);
                        // The sync lookup key is built with the same short hex form as the PDO
                        // lookup above.
                        MCObject dictionaryObjectSync = _myMC.getObjectByIndex("0x" + indexSync.ToString("X"), "0x" + subIndexSync.ToString("X"));
                        // Room is checked against the sync setting's own count and list, not the
                        // PDO's.
                        if (dictionaryObjectSync != null && pdoSync.NumberOfMappedObjects > pdoSync.MappedObjects.Count)
                        {
                            // Sub-index 0 again adds a plain copy, and any other value takes the
                            // parent-name branch.
                            byte subIndexValue = _dt.getNumericValueU8(dictionaryObjectSync.SubIndex);
                            if (subIndexValue == 0)
                            {
                                pdoSync.MappedObjects.Add(new MCObject(dictionaryObjectSync));
                            }
                            else
                            {
                                // The parent is searched for in the same way as above, keyed on
                                // indexSync.
                                var objectList = _myMC.RegisterList.Where(mcObjectSync => indexSync == _dt.getNumericValueU32(mcObjectSync.Index) && mcObjectSync.SubIndex == "");
                                if (objectList != null)
                                {
                                    if (objectList.FirstOrDefault() != null)
                                    {
                                        MCObject parentObject = objectList.First();
                                        // The sync copy gets the same bracketed parent name and
                                        // line break as the PDO copy above.
                                        pdoSync.MappedObjects.Add(new MCObject(dictionaryObjectSync)
                                        {
                                            Name = "[" + parentObject.Name + "]" + Environment.NewLine + dictionaryObjectSync.Name
                                        });
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Only the exception's message is shown, and the exception is not rethrown, so the
                // caller cannot tell that decoding stopped early.
                ShowError("Error found", ex.Message);
            }

            // These refresh calls sit outside the try, so they run after both a complete read and
            // a failed one, using whatever state the PDO settings reached.
            UpdateMappableObjectList();
            UpdateMappedObjectList();
            UpdatePDOSettings();
            UpdateParametersColor();
        }
        #endregion
    }
}
