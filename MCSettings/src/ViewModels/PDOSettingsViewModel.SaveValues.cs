/*
 * Writes the reviewed subset of PDO settings to the device with confirmed network writes, then
 * stores what the device reports back in the Sync settings. The argument carries a commit flag and
 * a list of ValueInfo entries, and each group of settings (activation, COB-ID, transmission type,
 * inhibit time, event time, mapping) is written only for the PDOs whose named entry is present and
 * IsActive. The MCObjectIOResult of every write is collected so that, once the writes end, errors
 * are printed and the controller's network values are set from all results in one step, even after
 * a write has thrown. Inhibit time and mapping writes first put the PDO's COB-ID word into the
 * state an inactive setting would write, and restore the setting's own state afterwards. The
 * mapping group also reads the entries back and refreshes the mapping lists and bound properties.
 */
using MCLocalization;
using MCManager;
using MCManager.Models;
using MCSettings.Models;
using Microsoft.Practices.Prism.Regions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using Telerik.Windows.Controls;

namespace MCSettings.ViewModels
{
    public partial class PDOSettingsViewModel : ViewModelBase, INavigationAware, IRegionMemberLifetime
    {
        /// <summary>
        /// arg must be a List&lt;object&gt; whose element 0 converts to bool and whose element 1 is
        /// an ObservableCollection&lt;ValueInfo&gt;; a null arg returns at once. These casts run
        /// before the try, so an argument of the wrong shape throws to the caller instead of
        /// reaching ShowError.
        /// </summary>
        public void OnSaveValues(Object arg)
        {
            if (arg == null)
                return;

            var arguments = ((List<object>)arg);

            // Element 0 decides whether CommitParameters runs at the end.
            bool commitParameters = Convert.ToBoolean(arguments.ElementAt<object>(0));
            ObservableCollection<ValueInfo> valuesToSave = (ObservableCollection<ValueInfo>)(arguments.ElementAt<object>(1));
            // Collects the result of every confirmed write in the order made; it is used after the
            // try even when a step failed.
            ObservableCollection<MCObjectIOResult> iOResults = new ObservableCollection<MCObjectIOResult>();

            try
            {
                // Each lookup returns the first entry with the matching name, or null; a null
                // entry skips that PDO for this group.
                var tpdo1ActiveValue = valuesToSave.FirstOrDefault(value => value.Name == TPDO_1_ACTIVE_REVIEW_VALUE_TEXT);
                var tpdo2ActiveValue = valuesToSave.FirstOrDefault(value => value.Name == TPDO_2_ACTIVE_REVIEW_VALUE_TEXT);
                var tpdo3ActiveValue = valuesToSave.FirstOrDefault(value => value.Name == TPDO_3_ACTIVE_REVIEW_VALUE_TEXT);
                var tpdo4ActiveValue = valuesToSave.FirstOrDefault(value => value.Name == TPDO_4_ACTIVE_REVIEW_VALUE_TEXT);

                var rpdo1ActiveValue = valuesToSave.FirstOrDefault(value => value.Name == RPDO_1_ACTIVE_REVIEW_VALUE_TEXT);
                var rpdo2ActiveValue = valuesToSave.FirstOrDefault(value => value.Name == RPDO_2_ACTIVE_REVIEW_VALUE_TEXT);
                var rpdo3ActiveValue = valuesToSave.FirstOrDefault(value => value.Name == RPDO_3_ACTIVE_REVIEW_VALUE_TEXT);
                var rpdo4ActiveValue = valuesToSave.FirstOrDefault(value => value.Name == RPDO_4_ACTIVE_REVIEW_VALUE_TEXT);

                // Each tuple ties a working setting to its COB-ID object and its review entry; the
                // order must match across the three items.
                var pdoActiveTuples = new List<Tuple<SettingsPDO, MCObject, ValueInfo>>();
                pdoActiveTuples.Add(new Tuple<SettingsPDO, MCObject, ValueInfo>(_tpdo1, tpdo1CobIdObject, tpdo1ActiveValue));
                pdoActiveTuples.Add(new Tuple<SettingsPDO, MCObject, ValueInfo>(_tpdo2, tpdo2CobIdObject, tpdo2ActiveValue));
                pdoActiveTuples.Add(new Tuple<SettingsPDO, MCObject, ValueInfo>(_tpdo3, tpdo3CobIdObject, tpdo3ActiveValue));
                pdoActiveTuples.Add(new Tuple<SettingsPDO, MCObject, ValueInfo>(_tpdo4, tpdo4CobIdObject, tpdo4ActiveValue));
                pdoActiveTuples.Add(new Tuple<SettingsPDO, MCObject, ValueInfo>(_rpdo1, rpdo1CobIdObject, rpdo1ActiveValue));
                pdoActiveTuples.Add(new Tuple<SettingsPDO, MCObject, ValueInfo>(_rpdo2, rpdo2CobIdObject, rpdo2ActiveValue));
                pdoActiveTuples.Add(new Tuple<SettingsPDO, MCObject, ValueInfo>(_rpdo3, rpdo3CobIdObject, rpdo3ActiveValue));
                pdoActiveTuples.Add(new Tuple<SettingsPDO, MCObject, ValueInfo>(_rpdo4, rpdo4CobIdObject, rpdo4ActiveValue));

                foreach (Tuple<SettingsPDO, MCObject, ValueInfo> pdo in pdoActiveTuples)
                {
                    SettingsPDO settingPDO         = pdo.Item1;
                    // The Sync setting receives the device's read-back state;
                    // GetAssociatedSyncSetting returns it by reference.
                    SettingsPDO syncSettingPDO     = GetAssociatedSyncSetting(pdo.Item1);
                    MCObject    pdoActivationObj   = pdo.Item2;
                    ValueInfo   pdoActivationValue = pdo.Item3;

                    if (pdoActivationValue != null && pdoActivationValue.IsActive && pdoActivationObj != null)
                    {
                        // Only the flag bits change in this group; the identifier bits are sent
                        // back as the object already holds them.
                        UInt32 pdoActivationObjValue = _dt.getNumericValueU32(pdoActivationObj.Value);
                        // Same bit rules as SaveParameters: an active setting clears bit 31, an
                        // inactive one sets PDO_VALID_BIT_FLAG, and FirstEventRemote also clears
                        // bit 30. Example: 0x80000181 on an active setting becomes 0x00000181.
                        if (settingPDO.IsActive)
                        {
                            pdoActivationObjValue &= 0x7FFFFFFF;
                        }
                        else
                        {
                            pdoActivationObjValue |= PDO_VALID_BIT_FLAG;
                        }
                        if (settingPDO.TransmissionType == PDOTransmissionType.FirstEventRemote)
                        {
                            pdoActivationObjValue &= 0xBFFFFFFF;
                        }
                        // The write takes the object itself, so its Value is set first.
                        pdoActivationObj.Value = pdoActivationObjValue.ToString();
                        MCObjectIOResult ioResult = _myMC.writeMCObjectToNetworkConfirmed(pdoActivationObj);
                        UInt32 pdoActivationObjSyncValue = _dt.getNumericValueU32(ioResult.Object.SyncValue);
                        // The Sync setting is active when PDO_VALID_BIT_FLAG is clear in the value
                        // the device reports back, not in the value requested.
                        syncSettingPDO.IsActive = ((pdoActivationObjSyncValue & PDO_VALID_BIT_FLAG) == 0);
                        iOResults.Add(ioResult);
                    }
                }

                var tpdo1COB_IDValue = valuesToSave.FirstOrDefault(value => value.Name == TPDO_1_COB_ID_REVIEW_VALUE_TEXT);
                var tpdo2COB_IDValue = valuesToSave.FirstOrDefault(value => value.Name == TPDO_2_COB_ID_REVIEW_VALUE_TEXT);
                var tpdo3COB_IDValue = valuesToSave.FirstOrDefault(value => value.Name == TPDO_3_COB_ID_REVIEW_VALUE_TEXT);
                var tpdo4COB_IDValue = valuesToSave.FirstOrDefault(value => value.Name == TPDO_4_COB_ID_REVIEW_VALUE_TEXT);

                var rpdo1COB_IDValue = valuesToSave.FirstOrDefault(value => value.Name == RPDO_1_COB_ID_REVIEW_VALUE_TEXT);
                var rpdo2COB_IDValue = valuesToSave.FirstOrDefault(value => value.Name == RPDO_2_COB_ID_REVIEW_VALUE_TEXT);
                var rpdo3COB_IDValue = valuesToSave.FirstOrDefault(value => value.Name == RPDO_3_COB_ID_REVIEW_VALUE_TEXT);
                var rpdo4COB_IDValue = valuesToSave.FirstOrDefault(value => value.Name == RPDO_4_COB_ID_REVIEW_VALUE_TEXT);

                var pdoCobIdTuples = new List<Tuple<SettingsPDO, MCObject, ValueInfo>>();
                pdoCobIdTuples.Add(new Tuple<SettingsPDO, MCObject, ValueInfo>(_tpdo1, tpdo1CobIdObject, tpdo1COB_IDValue));
                pdoCobIdTuples.Add(new Tuple<SettingsPDO, MCObject, ValueInfo>(_tpdo2, tpdo2CobIdObject, tpdo2COB_IDValue));
                pdoCobIdTuples.Add(new Tuple<SettingsPDO, MCObject, ValueInfo>(_tpdo3, tpdo3CobIdObject, tpdo3COB_IDValue));
                pdoCobIdTuples.Add(new Tuple<SettingsPDO, MCObject, ValueInfo>(_tpdo4, tpdo4CobIdObject, tpdo4COB_IDValue));
                pdoCobIdTuples.Add(new Tuple<SettingsPDO, MCObject, ValueInfo>(_rpdo1, rpdo1CobIdObject, rpdo1COB_IDValue));
                pdoCobIdTuples.Add(new Tuple<SettingsPDO, MCObject, ValueInfo>(_rpdo2, rpdo2CobIdObject, rpdo2COB_IDValue));
                pdoCobIdTuples.Add(new Tuple<SettingsPDO, MCObject, ValueInfo>(_rpdo3, rpdo3CobIdObject, rpdo3COB_IDValue));
                pdoCobIdTuples.Add(new Tuple<SettingsPDO, MCObject, ValueInfo>(_rpdo4, rpdo4CobIdObject, rpdo4COB_IDValue));

                foreach (Tuple<SettingsPDO, MCObject, ValueInfo> pdo in pdoCobIdTuples)
                {
                    SettingsPDO settingPDO            = pdo.Item1;
                    SettingsPDO syncSettingPDO        = GetAssociatedSyncSetting(pdo.Item1);
                    MCObject    pdoCobIdObj           = pdo.Item2;
                    ValueInfo   pdoCobIdValue         = pdo.Item3;

                    if (pdoCobIdValue != null && pdoCobIdValue.IsActive && pdoCobIdObj != null)
                    {
                        // Keeps the flag bits and replaces the low 11 bits with COB_ID. Example:
                        // 0x80000181 with COB_ID 0x182 gives 0x80000182.
                        UInt32 pdoCobIdObjValue = _dt.getNumericValueU32(pdoCobIdObj.Value);
                        pdoCobIdObjValue &= 0xFFFFF800;
                        pdoCobIdObjValue |= settingPDO.COB_ID;
                        pdoCobIdObj.Value = pdoCobIdObjValue.ToString();
                        MCObjectIOResult ioResult = _myMC.writeMCObjectToNetworkConfirmed(pdoCobIdObj);
                        UInt32 pdoCobIdObjSyncValue = _dt.getNumericValueU32(ioResult.Object.SyncValue);
                        // The Sync COB_ID is the read-back value masked with COB_ID_BIT_FLAG and
                        // cut to 16 bits.
                        syncSettingPDO.COB_ID = (UInt16)(pdoCobIdObjSyncValue & COB_ID_BIT_FLAG);
                        iOResults.Add(ioResult);
                    }
                }

                var tpdo1TransmissionTypeValue = valuesToSave.FirstOrDefault(value => value.Name == TPDO_1_TRANSMISSION_TYPE_REVIEW_VALUE_TEXT);
                var tpdo2TransmissionTypeValue = valuesToSave.FirstOrDefault(value => value.Name == TPDO_2_TRANSMISSION_TYPE_REVIEW_VALUE_TEXT);
                var tpdo3TransmissionTypeValue = valuesToSave.FirstOrDefault(value => value.Name == TPDO_3_TRANSMISSION_TYPE_REVIEW_VALUE_TEXT);
                var tpdo4TransmissionTypeValue = valuesToSave.FirstOrDefault(value => value.Name == TPDO_4_TRANSMISSION_TYPE_REVIEW_VALUE_TEXT);

                var rpdo1TransmissionTypeValue = valuesToSave.FirstOrDefault(value => value.Name == RPDO_1_TRANSMISSION_TYPE_REVIEW_VALUE_TEXT);
                var rpdo2TransmissionTypeValue = valuesToSave.FirstOrDefault(value => value.Name == RPDO_2_TRANSMISSION_TYPE_REVIEW_VALUE_TEXT);
                var rpdo3TransmissionTypeValue = valuesToSave.FirstOrDefault(value => value.Name == RPDO_3_TRANSMISSION_TYPE_REVIEW_VALUE_TEXT);
                var rpdo4TransmissionTypeValue = valuesToSave.FirstOrDefault(value => value.Name == RPDO_4_TRANSMISSION_TYPE_REVIEW_VALUE_TEXT);

                // The fourth item is the COB-ID object, used by the bit-30 step for
                // FirstEventRemote.
                var pdoTransmissionTypeTuples = new List<Tuple<SettingsPDO, MCObject, ValueInfo, MCObject>>();
                pdoTransmissionTypeTuples.Add(new Tuple<SettingsPDO, MCObject, ValueInfo, MCObject>(_tpdo1, tpdo1TransmissionTypeObject, tpdo1TransmissionTypeValue, tpdo1CobIdObject));
                pdoTransmissionTypeTuples.Add(new Tuple<SettingsPDO, MCObject, ValueInfo, MCObject>(_tpdo2, tpdo2TransmissionTypeObject, tpdo2TransmissionTypeValue, tpdo2CobIdObject));
                pdoTransmissionTypeTuples.Add(new Tuple<SettingsPDO, MCObject, ValueInfo, MCObject>(_tpdo3, tpdo3TransmissionTypeObject, tpdo3TransmissionTypeValue, tpdo3CobIdObject));
                pdoTransmissionTypeTuples.Add(new Tuple<SettingsPDO, MCObject, ValueInfo, MCObject>(_tpdo4, tpdo4TransmissionTypeObject, tpdo4TransmissionTypeValue, tpdo4CobIdObject));
                pdoTransmissionTypeTuples.Add(new Tuple<SettingsPDO, MCObject, ValueInfo, MCObject>(_rpdo1, rpdo1TransmissionTypeObject, rpdo1TransmissionTypeValue, rpdo1CobIdObject));
                pdoTransmissionTypeTuples.Add(new Tuple<SettingsPDO, MCObject, ValueInfo, MCObject>(_rpdo2, rpdo2TransmissionTypeObject, rpdo2TransmissionTypeValue, rpdo2CobIdObject));
                pdoTransmissionTypeTuples.Add(new Tuple<SettingsPDO, MCObject, ValueInfo, MCObject>(_rpdo3, rpdo3TransmissionTypeObject, rpdo3TransmissionTypeValue, rpdo3CobIdObject));
                pdoTransmissionTypeTuples.Add(new Tuple<SettingsPDO, MCObject, ValueInfo, MCObject>(_rpdo4, rpdo4TransmissionTypeObject, rpdo4TransmissionTypeValue, rpdo4CobIdObject));

                foreach (Tuple<SettingsPDO, MCObject, ValueInfo, MCObject> pdo in pdoTransmissionTypeTuples)
                {
                    SettingsPDO settingPDO                      = pdo.Item1;
                    SettingsPDO syncSettingPDO                  = GetAssociatedSyncSetting(pdo.Item1);
                    MCObject    pdoTransmissionTypeObj          = pdo.Item2;
                    ValueInfo   pdoTransmissionTypeValueInfo    = pdo.Item3;
                    MCObject    pdoCobIdObj                     = pdo.Item4;

                    if (pdoTransmissionTypeValueInfo != null && pdoTransmissionTypeValueInfo.IsActive && pdoTransmissionTypeObj != null)
                    {
                        // Same code table as SaveParameters; for example FirstEventMC sends "255".
                        string pdoTransmissionTypeObjectValue = GetTransmissionTypeObjectValueFromPDOSetting(settingPDO);
                        pdoTransmissionTypeObj.Value = pdoTransmissionTypeObjectValue;
                        MCObjectIOResult ioResult = _myMC.writeMCObjectToNetworkConfirmed(pdoTransmissionTypeObj);
                        // The COB-ID write comes after the transmission type write is confirmed,
                        // and its result is added to the list before the transmission type's own
                        // result.
                        if (settingPDO.TransmissionType == PDOTransmissionType.FirstEventRemote && pdoTransmissionTypeObj != null)
                        {
                            UInt32 pdoCobIdObjValue = _dt.getNumericValueU32(pdoCobIdObj.Value);
                            pdoCobIdObjValue &= 0xBFFFFFFF;
                            pdoCobIdObj.Value = pdoCobIdObjValue.ToString();
                            MCObjectIOResult ioResult2 = _myMC.writeMCObjectToNetworkConfirmed(pdoCobIdObj);
                            iOResults.Add(ioResult2);
                        }
                        // The Sync type is decoded from the read-back code, so any code within the
                        // same range gives the same type, and a code outside every range leaves
                        // the Sync type unchanged.
                        UpdatePDOFromTransmissionTypeObjectValue(syncSettingPDO, ioResult.Object.SyncValue);
                        iOResults.Add(ioResult);
                    }
                }

                var tpdo1InhibitTimeValue = valuesToSave.FirstOrDefault(value => value.Name == TPDO_1_INHIBIT_TIME_REVIEW_VALUE_TEXT);
                var tpdo2InhibitTimeValue = valuesToSave.FirstOrDefault(value => value.Name == TPDO_2_INHIBIT_TIME_REVIEW_VALUE_TEXT);
                var tpdo3InhibitTimeValue = valuesToSave.FirstOrDefault(value => value.Name == TPDO_3_INHIBIT_TIME_REVIEW_VALUE_TEXT);
                var tpdo4InhibitTimeValue = valuesToSave.FirstOrDefault(value => value.Name == TPDO_4_INHIBIT_TIME_REVIEW_VALUE_TEXT);

                // Inhibit time exists only for TPDOs; the COB-ID object is required too, and a
                // null one skips the PDO.
                var pdoInhibitTimeTuples = new List<Tuple<SettingsPDO, MCObject, ValueInfo, MCObject>>();
                pdoInhibitTimeTuples.Add(new Tuple<SettingsPDO, MCObject, ValueInfo, MCObject>(_tpdo1, tpdo1InhibitTimeObject, tpdo1InhibitTimeValue, tpdo1CobIdObject));
                pdoInhibitTimeTuples.Add(new Tuple<SettingsPDO, MCObject, ValueInfo, MCObject>(_tpdo2, tpdo2InhibitTimeObject, tpdo2InhibitTimeValue, tpdo2CobIdObject));
                pdoInhibitTimeTuples.Add(new Tuple<SettingsPDO, MCObject, ValueInfo, MCObject>(_tpdo3, tpdo3InhibitTimeObject, tpdo3InhibitTimeValue, tpdo3CobIdObject));
                pdoInhibitTimeTuples.Add(new Tuple<SettingsPDO, MCObject, ValueInfo, MCObject>(_tpdo4, tpdo4InhibitTimeObject, tpdo4InhibitTimeValue, tpdo4CobIdObject));

                foreach (Tuple<SettingsPDO, MCObject, ValueInfo, MCObject> pdo in pdoInhibitTimeTuples)
                {
                    SettingsPDO settingPDO              = pdo.Item1;
                    SettingsPDO syncSettingPDO          = GetAssociatedSyncSetting(pdo.Item1);
                    MCObject    inhibitTimeObj          = pdo.Item2;
                    ValueInfo   pdoInhibitTimeValueInfo = pdo.Item3;
                    MCObject    pdoCobIdObj             = pdo.Item4;

                    if (pdoInhibitTimeValueInfo != null && pdoInhibitTimeValueInfo.IsActive && inhibitTimeObj != null && pdoCobIdObj != null)
                    {
                        // The COB-ID word goes out first with PDO_VALID_BIT_FLAG set, the value an
                        // inactive setting writes, before the inhibit time is changed.
                        UInt32 pdoCobIdObjValue = _dt.getNumericValueU32(pdoCobIdObj.Value);
                        pdoCobIdObjValue |= PDO_VALID_BIT_FLAG;
                        pdoCobIdObj.Value = pdoCobIdObjValue.ToString();
                        MCObjectIOResult ioResult1 = _myMC.writeMCObjectToNetworkConfirmed(pdoCobIdObj);
                        iOResults.Add(ioResult1);

                        // Scaled by 10 as in SaveParameters, so InhibitTime 5 sends "50".
                        inhibitTimeObj.Value = (settingPDO.InhibitTime * 10).ToString();
                        MCObjectIOResult ioResult2 = _myMC.writeMCObjectToNetworkConfirmed(inhibitTimeObj);
                        // The read-back value is divided by 10 with integer division, so a device
                        // value of 55 gives 5.
                        syncSettingPDO.InhibitTime = (UInt16)(_dt.getNumericValueU16(ioResult2.Object.SyncValue) / 10);
                        iOResults.Add(ioResult2);

                        // The COB-ID value is reread from the object and the setting's own active
                        // state is reapplied; bit 30 is not touched in this restore.
                        pdoCobIdObjValue = _dt.getNumericValueU32(pdoCobIdObj.Value);
                        if (settingPDO.IsActive)
                        {
                            pdoCobIdObjValue &= 0x7FFFFFFF;
                        }
                        else
                        {
                            pdoCobIdObjValue |= PDO_VALID_BIT_FLAG;
                        }
                        pdoCobIdObj.Value = pdoCobIdObjValue.ToString();
                        MCObjectIOResult ioResult3 = _myMC.writeMCObjectToNetworkConfirmed(pdoCobIdObj);
                        // Each PDO adds three results here: the flagged COB-ID, the inhibit time
                        // and the restored COB-ID.
                        iOResults.Add(ioResult3);
                    }
                }

                var tpdo1EventTimeValue = valuesToSave.FirstOrDefault(value => value.Name == TPDO_1_EVENT_TIME_REVIEW_VALUE_TEXT);
                var tpdo2EventTimeValue = valuesToSave.FirstOrDefault(value => value.Name == TPDO_2_EVENT_TIME_REVIEW_VALUE_TEXT);
                var tpdo3EventTimeValue = valuesToSave.FirstOrDefault(value => value.Name == TPDO_3_EVENT_TIME_REVIEW_VALUE_TEXT);
                var tpdo4EventTimeValue = valuesToSave.FirstOrDefault(value => value.Name == TPDO_4_EVENT_TIME_REVIEW_VALUE_TEXT);

                var pdoEventTimeTuples = new List<Tuple<SettingsPDO, MCObject, ValueInfo>>();
                pdoEventTimeTuples.Add(new Tuple<SettingsPDO, MCObject, ValueInfo>(_tpdo1, tpdo1EventTimeObject, tpdo1EventTimeValue));
                pdoEventTimeTuples.Add(new Tuple<SettingsPDO, MCObject, ValueInfo>(_tpdo2, tpdo2EventTimeObject, tpdo2EventTimeValue));
                pdoEventTimeTuples.Add(new Tuple<SettingsPDO, MCObject, ValueInfo>(_tpdo3, tpdo3EventTimeObject, tpdo3EventTimeValue));
                pdoEventTimeTuples.Add(new Tuple<SettingsPDO, MCObject, ValueInfo>(_tpdo4, tpdo4EventTimeObject, tpdo4EventTimeValue));

                foreach (Tuple<SettingsPDO, MCObject, ValueInfo> pdo in pdoEventTimeTuples)
                {
                    SettingsPDO settingPDO          = pdo.Item1;
                    SettingsPDO syncSettingPDO      = GetAssociatedSyncSetting(pdo.Item1);
                    MCObject    eventTimeObj        = pdo.Item2;
                    ValueInfo   pdoEventTimeValue   = pdo.Item3;

                    // Event time needs no COB-ID step, and the Sync event time is the read-back
                    // value without scaling.
                    if (pdoEventTimeValue != null && pdoEventTimeValue.IsActive && eventTimeObj != null)
                    {
                        eventTimeObj.Value = settingPDO.EventTime.ToString();
                        MCObjectIOResult ioResult = _myMC.writeMCObjectToNetworkConfirmed(eventTimeObj);
                        syncSettingPDO.EventTime = _dt.getNumericValueU16(ioResult.Object.SyncValue);
                        iOResults.Add(ioResult);
                    }
                }

                var tpdo1MappingValue = valuesToSave.FirstOrDefault(value => value.Name == TPDO_1_MAPPING_OBJECT_REVIEW_VALUE_TEXT);
                var tpdo2MappingValue = valuesToSave.FirstOrDefault(value => value.Name == TPDO_2_MAPPING_OBJECT_REVIEW_VALUE_TEXT);
                var tpdo3MappingValue = valuesToSave.FirstOrDefault(value => value.Name == TPDO_3_MAPPING_OBJECT_REVIEW_VALUE_TEXT);
                var tpdo4MappingValue = valuesToSave.FirstOrDefault(value => value.Name == TPDO_4_MAPPING_OBJECT_REVIEW_VALUE_TEXT);

                var rpdo1MappingValue = valuesToSave.FirstOrDefault(value => value.Name == RPDO_1_MAPPING_OBJECT_REVIEW_VALUE_TEXT);
                var rpdo2MappingValue = valuesToSave.FirstOrDefault(value => value.Name == RPDO_2_MAPPING_OBJECT_REVIEW_VALUE_TEXT);
                var rpdo3MappingValue = valuesToSave.FirstOrDefault(value => value.Name == RPDO_3_MAPPING_OBJECT_REVIEW_VALUE_TEXT);
                var rpdo4MappingValue = valuesToSave.FirstOrDefault(value => value.Name == RPDO_4_MAPPING_OBJECT_REVIEW_VALUE_TEXT);

                // Eight mapping-entry objects per PDO in slot order; the loop below indexes them
                // by position.
                var tpdo1MappingParameters = new List<MCObject>()
                {
                    tpdo1MappingParameter1Object,
                    tpdo1MappingParameter2Object,
                    tpdo1MappingParameter3Object,
                    tpdo1MappingParameter4Object,
                    tpdo1MappingParameter5Object,
                    tpdo1MappingParameter6Object,
                    tpdo1MappingParameter7Object,
                    tpdo1MappingParameter8Object
                };
                var tpdo2MappingParameters = new List<MCObject>()
                {
                    tpdo2MappingParameter1Object,
                    tpdo2MappingParameter2Object,
                    tpdo2MappingParameter3Object,
                    tpdo2MappingParameter4Object,
                    tpdo2MappingParameter5Object,
                    tpdo2MappingParameter6Object,
                    tpdo2MappingParameter7Object,
                    tpdo2MappingParameter8Object
                };
                var tpdo3MappingParameters = new List<MCObject>()
                {
                    tpdo3MappingParameter1Object,
                    tpdo3MappingParameter2Object,
                    tpdo3MappingParameter3Object,
                    tpdo3MappingParameter4Object,
                    tpdo3MappingParameter5Object,
                    tpdo3MappingParameter6Object,
                    tpdo3MappingParameter7Object,
                    tpdo3MappingParameter8Object
                };
                var tpdo4MappingParameters = new List<MCObject>()
                {
                    tpdo4MappingParameter1Object,
                    tpdo4MappingParameter2Object,
                    tpdo4MappingParameter3Object,
                    tpdo4MappingParameter4Object,
                    tpdo4MappingParameter5Object,
                    tpdo4MappingParameter6Object,
                    tpdo4MappingParameter7Object,
                    tpdo4MappingParameter8Object
                };
                var rpdo1MappingParameters = new List<MCObject>()
                {
                    rpdo1MappingParameter1Object,
                    rpdo1MappingParameter2Object,
                    rpdo1MappingParameter3Object,
                    rpdo1MappingParameter4Object,
                    rpdo1MappingParameter5Object,
                    rpdo1MappingParameter6Object,
                    rpdo1MappingParameter7Object,
                    rpdo1MappingParameter8Object
                };
                var rpdo2MappingParameters = new List<MCObject>()
                {
                    rpdo2MappingParameter1Object,
                    rpdo2MappingParameter2Object,
                    rpdo2MappingParameter3Object,
                    rpdo2MappingParameter4Object,
                    rpdo2MappingParameter5Object,
                    rpdo2MappingParameter6Object,
                    rpdo2MappingParameter7Object,
                    rpdo2MappingParameter8Object
                };
                var rpdo3MappingParameters = new List<MCObject>()
                {
                    rpdo3MappingParameter1Object,
                    rpdo3MappingParameter2Object,
                    rpdo3MappingParameter3Object,
                    rpdo3MappingParameter4Object,
                    rpdo3MappingParameter5Object,
                    rpdo3MappingParameter6Object,
                    rpdo3MappingParameter7Object,
                    rpdo3MappingParameter8Object
                };
                var rpdo4MappingParameters = new List<MCObject>()
                {
                    rpdo4MappingParameter1Object,
                    rpdo4MappingParameter2Object,
                    rpdo4MappingParameter3Object,
                    rpdo4MappingParameter4Object,
                    rpdo4MappingParameter5Object,
                    rpdo4MappingParameter6Object,
                    rpdo4MappingParameter7Object,
                    rpdo4MappingParameter8Object
                };

                // Each tuple carries the setting, its count object, its eight slots, its COB-ID
                // object and its review entry.
                var pdoMappingTuples = new List<Tuple<SettingsPDO, MCObject, List<MCObject>, MCObject, ValueInfo>>();
                pdoMappingTuples.Add(new Tuple<SettingsPDO, MCObject, List<MCObject>, MCObject, ValueInfo>(_tpdo1, tpdo1NumberOfMappedParametersObject, tpdo1MappingParameters, tpdo1CobIdObject, tpdo1MappingValue));
                pdoMappingTuples.Add(new Tuple<SettingsPDO, MCObject, List<MCObject>, MCObject, ValueInfo>(_tpdo2, tpdo2NumberOfMappedParametersObject, tpdo2MappingParameters, tpdo2CobIdObject, tpdo2MappingValue));
                pdoMappingTuples.Add(new Tuple<SettingsPDO, MCObject, List<MCObject>, MCObject, ValueInfo>(_tpdo3, tpdo3NumberOfMappedParametersObject, tpdo3MappingParameters, tpdo3CobIdObject, tpdo3MappingValue));
                pdoMappingTuples.Add(new Tuple<SettingsPDO, MCObject, List<MCObject>, MCObject, ValueInfo>(_tpdo4, tpdo4NumberOfMappedParametersObject, tpdo4MappingParameters, tpdo4CobIdObject, tpdo4MappingValue));
                pdoMappingTuples.Add(new Tuple<SettingsPDO, MCObject, List<MCObject>, MCObject, ValueInfo>(_rpdo1, rpdo1NumberOfMappedParametersObject, rpdo1MappingParameters, rpdo1CobIdObject, rpdo1MappingValue));
                pdoMappingTuples.Add(new Tuple<SettingsPDO, MCObject, List<MCObject>, MCObject, ValueInfo>(_rpdo2, rpdo2NumberOfMappedParametersObject, rpdo2MappingParameters, rpdo2CobIdObject, rpdo2MappingValue));
                pdoMappingTuples.Add(new Tuple<SettingsPDO, MCObject, List<MCObject>, MCObject, ValueInfo>(_rpdo3, rpdo3NumberOfMappedParametersObject, rpdo3MappingParameters, rpdo3CobIdObject, rpdo3MappingValue));
                pdoMappingTuples.Add(new Tuple<SettingsPDO, MCObject, List<MCObject>, MCObject, ValueInfo>(_rpdo4, rpdo4NumberOfMappedParametersObject, rpdo4MappingParameters, rpdo4CobIdObject, rpdo4MappingValue));

                foreach (Tuple<SettingsPDO, MCObject, List<MCObject>, MCObject, ValueInfo> pdo in pdoMappingTuples)
                {
                    SettingsPDO         settingPDO                   = pdo.Item1;
                    SettingsPDO         syncSettingPDO               = GetAssociatedSyncSetting(pdo.Item1);
                    MCObject            numberOfParametersObj        = pdo.Item2;
                    List<MCObject>      pdoMappingParameters         = pdo.Item3;
                    MCObject            pdoCobIdObj                  = pdo.Item4;
                    ValueInfo           pdoMappingValue              = pdo.Item5;

                    // Mapping is written only when both the count object and the COB-ID object
                    // exist.
                    if (pdoMappingValue != null && pdoMappingValue.IsActive && numberOfParametersObj != null && pdoCobIdObj != null)
                    {
                        // First step: the COB-ID word is written with PDO_VALID_BIT_FLAG set.
                        UInt32 pdoCobIdObjValue = _dt.getNumericValueU32(pdoCobIdObj.Value);
                        pdoCobIdObjValue |= PDO_VALID_BIT_FLAG;
                        pdoCobIdObj.Value = pdoCobIdObjValue.ToString();
                        MCObjectIOResult ioResult1 = _myMC.writeMCObjectToNetworkConfirmed(pdoCobIdObj);
                        iOResults.Add(ioResult1);

                        // Second step: the entry count is set to 0 before any slot is written; the
                        // slots then follow in order.
                        numberOfParametersObj.Value = "0".ToString();
                        MCObjectIOResult ioResult2 = _myMC.writeMCObjectToNetworkConfirmed(numberOfParametersObj);
                        iOResults.Add(ioResult2);

                        Byte i = 0;
                        // More than eight mapped objects would index past the slot list and throw
                        // into the catch, leaving the PDO in the state written so far.
                        foreach (MCObject mappingObject in settingPDO.MappedObjects)
                        {
                            UInt16 objectIndex      = _dt.getNumericValueU16(mappingObject.Index);
                            Byte objectSubIndex     = _dt.getNumericValueU8(mappingObject.SubIndex);
                            Byte objectDataSize     = (Byte)(_dt.getNumericValueU8(mappingObject.DataByteSize) * 8);
                            // Packs index, subindex and bit length as in SaveParameters. Example:
                            // index 0x2001, subindex 3 and 4 bytes give 0x20010320.
                            UInt32 mappingValue     = objectDataSize + ((UInt32)(objectSubIndex << 8)) + ((UInt32)(objectIndex << 16));
                            pdoMappingParameters[i].Value = mappingValue.ToString();
                            MCObjectIOResult ioResult = _myMC.writeMCObjectToNetworkConfirmed(pdoMappingParameters[i]);
                            iOResults.Add(ioResult);
                            i++;
                        }
                        // The count is then written as the number of slots filled.
                        numberOfParametersObj.Value = i.ToString();
                        MCObjectIOResult ioResult3 = _myMC.writeMCObjectToNetworkConfirmed(numberOfParametersObj);
                        // The working count comes from the object's Value and the Sync count from
                        // its SyncValue, both after the confirmed write.
                        settingPDO.NumberOfMappedObjects = _dt.getNumericValueU8(ioResult3.Object.Value);
                        syncSettingPDO.NumberOfMappedObjects = _dt.getNumericValueU8(ioResult3.Object.SyncValue);
                        iOResults.Add(ioResult3);
                        // Slots beyond the count are not written; only their local Value is set
                        // back to SyncValue.
                        for (; i < pdoMappingParameters.Count; i++)
                        {
                            pdoMappingParameters[i].Value = pdoMappingParameters[i].SyncValue;
                        }

                        // Last write: the setting's active state is reapplied, starting from the
                        // COB-ID value held after the first step.
                        pdoCobIdObjValue = _dt.getNumericValueU32(pdoCobIdObj.Value);
                        if (settingPDO.IsActive)
                        {
                            pdoCobIdObjValue &= 0x7FFFFFFF;
                        }
                        else
                        {
                            pdoCobIdObjValue |= PDO_VALID_BIT_FLAG;
                        }
                        pdoCobIdObj.Value = pdoCobIdObjValue.ToString();
                        MCObjectIOResult ioResult4 = _myMC.writeMCObjectToNetworkConfirmed(pdoCobIdObj);
                        iOResults.Add(ioResult4);

                        // Rebuilds the Sync mapping list from the device, reading the slots in
                        // order while fewer entries have been collected than the Sync count.
                        syncSettingPDO.MappedObjects.Clear();
                        foreach (MCObject mappingObject in pdoMappingParameters)
                        {
                            if (syncSettingPDO.NumberOfMappedObjects > syncSettingPDO.MappedObjects.Count)
                            {
                                MCObjectIOResult readResult = _myMC.readMCObjectFromNetworkConfirmed(mappingObject);
                                UInt32 mappingValue = _dt.getNumericValueU32(readResult.Object.SyncValue);
                                // Index and subindex are unpacked with
                                // MAPPING_PARAMETER_INDEX_BIT_FLAG and
                                // MAPPING_PARAMETER_SUBINDEX_BIT_FLAG, shifted right by 16 and 8
                                // to undo the packing; the bit-length byte is not used.
                                UInt16 indexSync = (UInt16)((mappingValue & MAPPING_PARAMETER_INDEX_BIT_FLAG) >> 16);
                                Byte subIndexSync = (Byte)((mappingValue & MAPPING_PARAMETER_SUBINDEX_BIT_FLAG) >> 8);
                                // The lookup uses uppercase hex strings without padding, so index
                                // 0x2001 and subindex 3 become "0x2001" and "0x3".
                                MCObject mcObject = _myMC.getObjectByIndex("0x" + indexSync.ToString("X"), "0x" + subIndexSync.ToString("X"));
                                // A slot whose object is not found adds nothing, so the loop keeps
                                // reading later slots while the count is still short.
                                if (mcObject != null)
                                {
                                    Byte subIndex = _dt.getNumericValueU8(mcObject.SubIndex);
                                    // An object with subindex 0 is added as found; any other gets
                                    // the bracketed parent name that UpdateMappableObjectList also
                                    // builds.
                                    if (subIndex == 0)
                                    {
                                        syncSettingPDO.MappedObjects.Add(new MCObject(mcObject));
                                    }
                                    else
                                    {
                                        ObservableCollection<MCObject> registerList = _myMC.RegisterList;
                                        // The parent is the register entry with the same index and
                                        // an empty SubIndex; if there is none, the subobject is
                                        // skipped.
                                        var resultList = from mcObjectSync in registerList where ((indexSync == _dt.getNumericValueU32(mcObjectSync.Index)) && (mcObjectSync.SubIndex == "")) select mcObjectSync;
                                        if (resultList != null && resultList.FirstOrDefault() != null)
                                        {
                                            MCObject parentMCObject = resultList.First();
                                            MCObject subObject = new MCObject(mcObject);
                                            subObject.Name = "[" + parentMCObject.Name + "]" + Environment.NewLine + mcObject.Name;
                                            syncSettingPDO.MappedObjects.Add(subObject);
                                        }
                                    }
                                }
                            }
                        }

                        // These refreshes run inside the loop, once for each PDO whose mapping was
                        // written.
                        UpdateMappableObjectList();
                        UpdateMappedObjectList();
                        UpdatePDOSettings();
                        UpdateParametersColor();
                    }
                }
            }
            catch (Exception e)
            {
                // A failure stops all later groups and PDOs; results already collected are still
                // processed below.
                this.ShowError("Error found", e.Message);
            }

            // Objects and errors are taken from every collected result.
            ObservableCollection<MCObject> mcObjects            = _myMC.getObjectsfromIOResult(iOResults);
            ObservableCollection<MCObjectErrorInfo> mcErrors    = _myMC.getErrorsfromIOResult(iOResults);

            if (mcErrors.Count > 0)
            {
                _myMC.printWriteErrors(mcErrors);
            }
            // Network values are set whether or not errors were found.
            _myMC.setControllerNetworkValues(mcObjects);

            // Commit runs only when requested and after the network values are set; a failure is
            // reported with a fixed message.
            if (commitParameters)
            {
                try
                {
                    _myMC.CommitParameters();
                }
                catch (Exception)
                {
                    this.ShowError("Save Values", "Unable to Commit Parameters to Drive");
                }
            }
        }
    }
}
