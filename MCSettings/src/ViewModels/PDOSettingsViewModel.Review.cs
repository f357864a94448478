/*
 * Reads the PDO communication and mapping parameters back from the controller into the view
 * model's eight PDO settings. It also compares those settings with their synchronized counterparts
 * and opens a review dialog. OnClosedRead is a window-closed handler that reads object groups in a
 * fixed order. For each read it writes the result's Value into a PDO setting and its SyncValue
 * into the setting returned by GetAssociatedSyncSetting, then refreshes the dependent lists and
 * hands every collected read result to the controller. AreNotSynchedValues and its helpers compare
 * each setting field by field with that counterpart. OnReviewValues puts a save-review context
 * into the main region and shows the review window modally.
 */
using System;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using Microsoft.Practices.Prism.Regions;
using Microsoft.Practices.Unity;
using System.Windows.Controls;
using MCManager.Models;
using MCSettings.Models;
using System.Collections.ObjectModel;
using System.Windows;
using Telerik.Windows.Controls;
using System.Windows.Input;
using System.Linq;

namespace MCSettings.ViewModels
{
    public partial class PDOSettingsViewModel : ViewModelBase, INavigationAware, IRegionMemberLifetime
    {
        #region OnReadValues
        /// <summary>
        /// Performs the full read only when the closed dialog was confirmed. Each group below must
        /// finish before the next, because the mapping loop depends on the counts read earlier. The
        /// results are then split into values and errors after the try block, so reads that
        /// succeeded before an exception still reach the controller.
        /// </summary>
        private void OnClosedRead(object sender, WindowClosedEventArgs e)
        {
            // A null argument is handled like a confirmed dialog, so calling this with null also
            // runs the read. A false or missing DialogResult skips everything, including the final
            // controller update.
            if (e == null || (e.DialogResult != null && (bool)e.DialogResult == true))
            {
                // Collects every read result in call order. Successful values and errors are
                // separated only after the try block, whether or not an exception interrupted the
                // reads.
                var readResults = new ObservableCollection<MCObjectIOResult>();

                try
                {
                    // Pairs each of the four transmit and four receive PDO settings with its
                    // COB-ID object. A null object skips that pair without reading and leaves both
                    // settings unchanged.
                    var tpdoCOBIds = new List<Tuple<SettingsPDO, MCObject>> {new Tuple<SettingsPDO, MCObject>(_tpdo1, tpdo1CobIdObject),
                                                                          new Tuple<SettingsPDO, MCObject>(_tpdo2, tpdo2CobIdObject),
                                                                          new Tuple<SettingsPDO, MCObject>(_tpdo3, tpdo3CobIdObject),
                                                                          new Tuple<SettingsPDO, MCObject>(_tpdo4, tpdo4CobIdObject),
                                                                          new Tuple<SettingsPDO, MCObject>(_rpdo1, rpdo1CobIdObject),
                                                                          new Tuple<SettingsPDO, MCObject>(_rpdo2, rpdo2CobIdObject),
                                                                          new Tuple<SettingsPDO, MCObject>(_rpdo3, rpdo3CobIdObject),
                                                                          new Tuple<SettingsPDO, MCObject>(_rpdo4, rpdo4CobIdObject),
                                                                        };

                    foreach (Tuple<SettingsPDO, MCObject> idPdo in tpdoCOBIds)
                    {
                        var currentPDO = idPdo.Item1;
                        // The associated sync setting receives the SyncValue half of the same
                        // read, so every read below updates two settings at once.
                        var currentSyncPDO = GetAssociatedSyncSetting(idPdo.Item1);
                        var cobIdObject = idPdo.Item2;
                        if (cobIdObject != null)
                        {
                            // One read returns both Value and SyncValue. Value is decoded into the
                            // PDO setting and SyncValue into its sync counterpart, using identical
                            // masks.
                            var cobIdRead = _myMC.readMCObjectFromNetworkConfirmed(cobIdObject);
                            var resultU32 = _dt.getNumericValueU32(cobIdRead.Object.Value);

                            // The PDO counts as active when the PDO_VALID_BIT_FLAG bit is clear,
                            // not when it is set. The identifier is the same 32-bit word masked
                            // with COB_ID_BIT_FLAG and then truncated to 16 bits.
                            currentPDO.IsActive = ((resultU32 & PDO_VALID_BIT_FLAG) == 0);
                            currentPDO.COB_ID = (UInt16)(resultU32 & COB_ID_BIT_FLAG);

                            // Decoded exactly like Value above, but independently, so the sync
                            // setting can end up with a different active state or COB-ID than the
                            // main setting.
                            var resultSyncU32 = _dt.getNumericValueU32(cobIdRead.Object.SyncValue);

                            currentSyncPDO.IsActive = ((resultSyncU32 & PDO_VALID_BIT_FLAG) == 0);
                            currentSyncPDO.COB_ID = (UInt16)(resultSyncU32 & COB_ID_BIT_FLAG);

                            // Added even when the decoded values are unchanged, so every object
                            // read here is passed to the controller at the end.
                            readResults.Add(cobIdRead);
                        }
                    }

                    // The transmission type is read for all eight PDOs, again only where the
                    // object is not null.
                    var tpdoTransmissonTypes = new List<Tuple<SettingsPDO, MCObject>> {new Tuple<SettingsPDO, MCObject>(_tpdo1, tpdo1TransmissionTypeObject),
                                                                          new Tuple<SettingsPDO, MCObject>(_tpdo2, tpdo2TransmissionTypeObject),
                                                                          new Tuple<SettingsPDO, MCObject>(_tpdo3, tpdo3TransmissionTypeObject),
                                                                          new Tuple<SettingsPDO, MCObject>(_tpdo4, tpdo4TransmissionTypeObject),
                                                                          new Tuple<SettingsPDO, MCObject>(_rpdo1, rpdo1TransmissionTypeObject),
                                                                          new Tuple<SettingsPDO, MCObject>(_rpdo2, rpdo2TransmissionTypeObject),
                                                                          new Tuple<SettingsPDO, MCObject>(_rpdo3, rpdo3TransmissionTypeObject),
                                                                          new Tuple<SettingsPDO, MCObject>(_rpdo4, rpdo4TransmissionTypeObject),
                                                                        };

                    foreach (Tuple<SettingsPDO, MCObject> idPdo in tpdoTransmissonTypes)
                    {
                        var currentPDO = idPdo.Item1;
                        var currentSyncPDO = GetAssociatedSyncSetting(idPdo.Item1);
                        var cobIdObject = idPdo.Item2;
                        if (cobIdObject != null)
                        {
                            var transType = _myMC.readMCObjectFromNetworkConfirmed(cobIdObject);

                            // UpdatePDOFromTransmissionTypeObjectValue decodes the raw value into
                            // the setting. It is called once per side so that each side is decoded
                            // from its own half of the read.
                            UpdatePDOFromTransmissionTypeObjectValue(currentPDO, transType.Object.Value);
                            UpdatePDOFromTransmissionTypeObjectValue(currentSyncPDO, transType.Object.SyncValue);

                            readResults.Add(transType);
                        }
                    }

                    // Inhibit time and event timer are read only for the four transmit PDOs. The
                    // receive settings keep whatever values they already held.
                    var tpdoInhibitTimes = new List<Tuple<SettingsPDO, MCObject>> {new Tuple<SettingsPDO, MCObject>(_tpdo1, tpdo1InhibitTimeObject),
                                                                          new Tuple<SettingsPDO, MCObject>(_tpdo2, tpdo2InhibitTimeObject),
                                                                          new Tuple<SettingsPDO, MCObject>(_tpdo3, tpdo3InhibitTimeObject),
                                                                          new Tuple<SettingsPDO, MCObject>(_tpdo4, tpdo4InhibitTimeObject),
                                                                        };

                    foreach (Tuple<SettingsPDO, MCObject> idPdo in tpdoInhibitTimes)
                    {
                        var currentPDO = idPdo.Item1;
                        var currentSyncPDO = GetAssociatedSyncSetting(idPdo.Item1);
                        var cobIdObject = idPdo.Item2;
                        if (cobIdObject != null)
                        {
                            var inhibitTimeRead = _myMC.readMCObjectFromNetworkConfirmed(cobIdObject);

                            // The raw 16-bit value is divided by 10 with integer division before
                            // it is stored. For example, a raw 25 becomes 2 and the remainder is
                            // dropped, so a later write of 2 scaled back by 10 would give 20, not
                            // 25.
                            currentPDO.InhibitTime = (UInt16)(_dt.getNumericValueU16(inhibitTimeRead.Object.Value) / 10);
                            currentSyncPDO.InhibitTime = (UInt16)(_dt.getNumericValueU16(inhibitTimeRead.Object.SyncValue) / 10);

                            readResults.Add(inhibitTimeRead);
                        }
                    }

                    // Event timers are stored exactly as read, without the division applied to
                    // inhibit time.
                    var tpdoEventTimers = new List<Tuple<SettingsPDO, MCObject>> {  new Tuple<SettingsPDO, MCObject>(_tpdo1, tpdo1EventTimeObject),
                                                                          new Tuple<SettingsPDO, MCObject>(_tpdo2, tpdo2EventTimeObject),
                                                                          new Tuple<SettingsPDO, MCObject>(_tpdo3, tpdo3EventTimeObject),
                                                                          new Tuple<SettingsPDO, MCObject>(_tpdo4, tpdo4EventTimeObject),
                                                                        };

                    foreach (Tuple<SettingsPDO, MCObject> idPdo in tpdoEventTimers)
                    {
                        var currentPDO = idPdo.Item1;
                        var currentSyncPDO = GetAssociatedSyncSetting(idPdo.Item1);
                        var cobIdObject = idPdo.Item2;
                        if (cobIdObject != null)
                        {
                            var eventTime = _myMC.readMCObjectFromNetworkConfirmed(cobIdObject);

                            currentPDO.EventTime = _dt.getNumericValueU16(eventTime.Object.Value);
                            currentSyncPDO.EventTime = _dt.getNumericValueU16(eventTime.Object.SyncValue);

                            readResults.Add(eventTime);
                        }
                    }

                    // These counts have to be read before the mapping loop, because they decide
                    // how many mapping slots per PDO are fetched from the network.
                    var numberOfMappedParameters = new List<Tuple<SettingsPDO, MCObject>> {new Tuple<SettingsPDO, MCObject>(_tpdo1, tpdo1NumberOfMappedParametersObject),
                                                                          new Tuple<SettingsPDO, MCObject>(_tpdo2, tpdo2NumberOfMappedParametersObject),
                                                                          new Tuple<SettingsPDO, MCObject>(_tpdo3, tpdo3NumberOfMappedParametersObject),
                                                                          new Tuple<SettingsPDO, MCObject>(_tpdo4, tpdo4NumberOfMappedParametersObject),
                                                                          new Tuple<SettingsPDO, MCObject>(_rpdo1, rpdo1NumberOfMappedParametersObject),
                                                                          new Tuple<SettingsPDO, MCObject>(_rpdo2, rpdo2NumberOfMappedParametersObject),
                                                                          new Tuple<SettingsPDO, MCObject>(_rpdo3, rpdo3NumberOfMappedParametersObject),
                                                                          new Tuple<SettingsPDO, MCObject>(_rpdo4, rpdo4NumberOfMappedParametersObject),
                                                                        };

                    foreach (Tuple<SettingsPDO, MCObject> idPdo in numberOfMappedParameters)
                    {
                        var currentPDO = idPdo.Item1;
                        var currentSyncPDO = GetAssociatedSyncSetting(idPdo.Item1);
                        var cobIdObject = idPdo.Item2;
                        if (cobIdObject != null)
                        {
                            var numOfMapParameters = _myMC.readMCObjectFromNetworkConfirmed(cobIdObject);

                            // Both counts are decoded as 8-bit values. The mapping loop compares
                            // them against the length of each setting's MappedObjects list.
                            currentPDO.NumberOfMappedObjects = _dt.getNumericValueU8(numOfMapParameters.Object.Value);
                            currentSyncPDO.NumberOfMappedObjects = _dt.getNumericValueU8(numOfMapParameters.Object.SyncValue);

                            readResults.Add(numOfMapParameters);
                        }

                    }

                    //Delete old Mapped Objects 
                    _tpdo1.MappedObjects = new List<MCObject>();
                    _tpdo2.MappedObjects = new List<MCObject>();
                    _tpdo3.MappedObjects = new List<MCObject>();
                    _tpdo4.MappedObjects = new List<MCObject>();
                    _rpdo1.MappedObjects = new List<MCObject>();
                    _rpdo2.MappedObjects = new List<MCObject>();
                    _rpdo3.MappedObjects = new List<MCObject>();
                    _rpdo4.MappedObjects = new List<MCObject>();

                    // Lists eight mapping slots per PDO, grouped by PDO in slot order; the eight
                    // main mapping lists were reset to empty just above. Because entries are
                    // appended in this order, MappedObjects.Count grows slot by slot. The loop
                    // stops reading a PDO's slots once both sides reach their mapped-object count.
                    var mappingParameters = new List<Tuple<SettingsPDO, MCObject>>{ new Tuple<SettingsPDO, MCObject>(_tpdo1, tpdo1MappingParameter1Object),
                                                                                    new Tuple<SettingsPDO, MCObject>(_tpdo1, tpdo1MappingParameter2Object),
                                                                                    new Tuple<SettingsPDO, MCObject>(_tpdo1, tpdo1MappingParameter3Object),
                                                                                    new Tuple<SettingsPDO, MCObject>(_tpdo1, tpdo1MappingParameter4Object),
                                                                                    new Tuple<SettingsPDO, MCObject>(_tpdo1, tpdo1MappingParameter5Object),
                                                                                    new Tuple<SettingsPDO, MCObject>(_tpdo1, tpdo1MappingParameter6Object),
                                                                                    new Tuple<SettingsPDO, MCObject>(_tpdo1, tpdo1MappingParameter7Object),
                                                                                    new Tuple<SettingsPDO, MCObject>(_tpdo1, tpdo1MappingParameter8Object),

                                                                                    new Tuple<SettingsPDO, MCObject>(_tpdo2, tpdo2MappingParameter1Object),
                                                                                    new Tuple<SettingsPDO, MCObject>(_tpdo2, tpdo2MappingParameter2Object),
                                                                                    new Tuple<SettingsPDO, MCObject>(_tpdo2, tpdo2MappingParameter3Object),
                                                                                    new Tuple<SettingsPDO, MCObject>(_tpdo2, tpdo2MappingParameter4Object),
                                                                                    new Tuple<SettingsPDO, MCObject>(_tpdo2, tpdo2MappingParameter5Object),
                                                                                    new Tuple<SettingsPDO, MCObject>(_tpdo2, tpdo2MappingParameter6Object),
                                                                                    new Tuple<SettingsPDO, MCObject>(_tpdo2, tpdo2MappingParameter7Object),
                                                                                    new Tuple<SettingsPDO, MCObject>(_tpdo2, tpdo2MappingParameter8Object),

                                                                                    new Tuple<SettingsPDO, MCObject>(_tpdo3, tpdo3MappingParameter1Object),
                                                                                    new Tuple<SettingsPDO, MCObject>(_tpdo3, tpdo3MappingParameter2Object),
                                                                                    new Tuple<SettingsPDO, MCObject>(_tpdo3, tpdo3MappingParameter3Object),
                                                                                    new Tuple<SettingsPDO, MCObject>(_tpdo3, tpdo3MappingParameter4Object),
                                                                                    new Tuple<SettingsPDO, MCObject>(_tpdo3, tpdo3MappingParameter5Object),
                                                                                    new Tuple<SettingsPDO, MCObject>(_tpdo3, tpdo3MappingParameter6Object),
                                                                                    new Tuple<SettingsPDO, MCObject>(_tpdo3, tpdo3MappingParameter7Object),
                                                                                    new Tuple<SettingsPDO, MCObject>(_tpdo3, tpdo3MappingParameter8Object),

                                                                                    new Tuple<SettingsPDO, MCObject>(_tpdo4, tpdo4MappingParameter1Object),
                                                                                    new Tuple<SettingsPDO, MCObject>(_tpdo4, tpdo4MappingParameter2Object),
                                                                                    new Tuple<SettingsPDO, MCObject>(_tpdo4, tpdo4MappingParameter3Object),
                                                                                    new Tuple<SettingsPDO, MCObject>(_tpdo4, tpdo4MappingParameter4Object),
                                                                                    new Tuple<SettingsPDO, MCObject>(_tpdo4, tpdo4MappingParameter5Object),
                                                                                    new Tuple<SettingsPDO, MCObject>(_tpdo4, tpdo4MappingParameter6Object),
                                                                                    new Tuple<SettingsPDO, MCObject>(_tpdo4, tpdo4MappingParameter7Object),
                                                                                    new Tuple<SettingsPDO, MCObject>(_tpdo4, tpdo4MappingParameter8Object),

                                                                                    new Tuple<SettingsPDO, MCObject>(_rpdo1, rpdo1MappingParameter1Object),
                                                                                    new Tuple<SettingsPDO, MCObject>(_rpdo1, rpdo1MappingParameter2Object),
                                                                                    new Tuple<SettingsPDO, MCObject>(_rpdo1, rpdo1MappingParameter3Object),
                                                                                    new Tuple<SettingsPDO, MCObject>(_rpdo1, rpdo1MappingParameter4Object),
                                                                                    new Tuple<SettingsPDO, MCObject>(_rpdo1, rpdo1MappingParameter5Object),
                                                                                    new Tuple<SettingsPDO, MCObject>(_rpdo1, rpdo1MappingParameter6Object),
                                                                                    new Tuple<SettingsPDO, MCObject>(_rpdo1, rpdo1MappingParameter7Object),
                                                                                    new Tuple<SettingsPDO, MCObject>(_rpdo1, rpdo1MappingParameter8Object),

                                                                                    new Tuple<SettingsPDO, MCObject>(_rpdo2, rpdo2MappingParameter1Object),
                                                                                    new Tuple<SettingsPDO, MCObject>(_rpdo2, rpdo2MappingParameter2Object),
                                                                                    new Tuple<SettingsPDO, MCObject>(_rpdo2, rpdo2MappingParameter3Object),
                                                                                    new Tuple<SettingsPDO, MCObject>(_rpdo2, rpdo2MappingParameter4Object),
                                                                                    new Tuple<SettingsPDO, MCObject>(_rpdo2, rpdo2MappingParameter5Object),
                                                                                    new Tuple<SettingsPDO, MCObject>(_rpdo2, rpdo2MappingParameter6Object),
                                                                                    new Tuple<SettingsPDO, MCObject>(_rpdo2, rpdo2MappingParameter7Object),
                                                                                    new Tuple<SettingsPDO, MCObject>(_rpdo2, rpdo2MappingParameter8Object),

                                                                                    new Tuple<SettingsPDO, MCObject>(_rpdo3, rpdo3MappingParameter1Object),
                                                                                    new Tuple<SettingsPDO, MCObject>(_rpdo3, rpdo3MappingParameter2Object),
                                                                                    new Tuple<SettingsPDO, MCObject>(_rpdo3, rpdo3MappingParameter3Object),
                                                                                    new Tuple<SettingsPDO, MCObject>(_rpdo3, rpdo3MappingParameter4Object),
                                                                                    new Tuple<SettingsPDO, MCObject>(_rpdo3, rpdo3MappingParameter5Object),
                                                                                    new Tuple<SettingsPDO, MCObject>(_rpdo3, rpdo3MappingParameter6Object),
                                                                                    new Tuple<SettingsPDO, MCObject>(_rpdo3, rpdo3MappingParameter7Object),
                                                                                    new Tuple<SettingsPDO, MCObject>(_rpdo3, rpdo3MappingParameter8Object),

                                                                                    new Tuple<SettingsPDO, MCObject>(_rpdo4, rpdo4MappingParameter1Object),
                                                                                    new Tuple<SettingsPDO, MCObject>(_rpdo4, rpdo4MappingParameter2Object),
                                                                                    new Tuple<SettingsPDO, MCObject>(_rpdo4, rpdo4MappingParameter3Object),
                                                                                    new Tuple<SettingsPDO, MCObject>(_rpdo4, rpdo4MappingParameter4Object),
                                                                                    new Tuple<SettingsPDO, MCObject>(_rpdo4, rpdo4MappingParameter5Object),
                                                                                    new Tuple<SettingsPDO, MCObject>(_rpdo4, rpdo4MappingParameter6Object),
                                                                                    new Tuple<SettingsPDO, MCObject>(_rpdo4, rpdo4MappingParameter7Object),
                                                                                    new Tuple<SettingsPDO, MCObject>(_rpdo4, rpdo4MappingParameter8Object),
                                                            };

                    // Walks all 64 slots. A slot whose object is null is skipped without a read.
                    foreach (Tuple<SettingsPDO, MCObject> idPdo in mappingParameters)
                    {
                        var currentPDO = idPdo.Item1;
                        var currentSyncPDO = GetAssociatedSyncSetting(idPdo.Item1);

                        var mappingParameter1Object = idPdo.Item2;
                        if (mappingParameter1Object != null)
                        {

                            // A slot is read only while the main or the sync setting still holds
                            // fewer entries than its NumberOfMappedObjects. For example, with a
                            // count of 2 on both sides, slots 1 and 2 are read and slots 3 to 8
                            // cause no network access. If a slot yields no entry, later slots are
                            // still tried, so the count can be filled from them.
                            if (currentPDO.NumberOfMappedObjects > currentPDO.MappedObjects.Count ||
                                currentSyncPDO.NumberOfMappedObjects > currentSyncPDO.MappedObjects.Count)
                            {
                                var mappingParmaterRead = _myMC.readMCObjectFromNetworkConfirmed(mappingParameter1Object);
                                var resultU32 = _dt.getNumericValueU32(mappingParmaterRead.Object.Value);
                                // Splits the 32-bit mapping word into an object index and a
                                // subindex. Each is masked, shifted right by 16 and 8 bits
                                // respectively, and truncated to UInt16 and byte.
                                var index = (UInt16)((resultU32 & MAPPING_PARAMETER_INDEX_BIT_FLAG) >> 16);
                                var subIndex = (byte)((resultU32 & MAPPING_PARAMETER_SUBINDEX_BIT_FLAG) >> 8);

                                // The lookup keys are formatted as uppercase hex without leading
                                // zeros. For example, index 0x2A0 and subindex 1 give "0x2A0" and
                                // "0x1". When getObjectByIndex returns null, nothing is appended
                                // for this side.
                                var mp1 = _myMC.getObjectByIndex("0x" + index.ToString("X"), "0x" + subIndex.ToString("X"));
                                // The count is checked again per side because the outer condition
                                // may have passed only for the sync setting. This keeps the main
                                // list from growing past its own count.
                                if (mp1 != null && currentPDO.NumberOfMappedObjects > currentPDO.MappedObjects.Count)
                                {
                                    // A found object whose own SubIndex is 0 is copied as it is.
                                    // Any other entry is labelled with the name of its parent, the
                                    // RegisterList object with the same numeric index and an empty
                                    // SubIndex, giving "[Parent]", a newline, then the entry's
                                    // name. When no parent exists, the entry is not added.
                                    var Present_subIndex = _dt.getNumericValueU8(mp1.SubIndex);
                                    if (Present_subIndex == 0)
                                    {
                                        currentPDO.MappedObjects.Add(new MCObject(mp1));
                                    }
                                    else
                                    {
                                        var regs = _myMC.RegisterList.Where(mcObject => (index == _dt.getNumericValueU32(mcObject.Index) &&
                                                                                            mcObject.SubIndex == ""));
                                        // FirstOrDefault is checked before First, because First
                                        // throws when the filtered sequence is empty.
                                        if (regs != null && regs.FirstOrDefault() != null)
                                        {
                                            var regt = regs.First();
                                            currentPDO.MappedObjects.Add(new MCObject(mp1) { Name = '[' + regt.Name + ']' + Environment.NewLine + mp1.Name });
                                        }
                                    }
                                }

                                // The SyncValue word is decoded and looked up separately from
                                // Value, so the sync setting can map different objects in the same
                                // slot.
                                var syncResultU32 = _dt.getNumericValueU32(mappingParmaterRead.Object.SyncValue);
                                var indexSync = (UInt16)((syncResultU32 & MAPPING_PARAMETER_INDEX_BIT_FLAG) >> 16);
                                var subIndexSync = (byte)((syncResultU32 & MAPPING_PARAMETER_SUBINDEX_BIT_FLAG) >> 8);

                                var mp1Sync = _myMC.getObjectByIndex("0x" + indexSync.ToString("X"), "0x" + subIndexSync.ToString("X"));
                                // Same per-side count check as for the main setting, using the
                                // sync setting's own list and count.
                                if (mp1Sync != null && currentSyncPDO.NumberOfMappedObjects > currentSyncPDO.MappedObjects.Count)
                                {
                                    var Present_subIndex = _dt.getNumericValueU8(mp1Sync.SubIndex);
                                    if (Present_subIndex == 0)
                                    {
                                        currentSyncPDO.MappedObjects.Add(new MCObject(mp1Sync));
                                    }
                                    else
                                    {
                                        // The parent search matches on indexSync, the index
                                        // decoded from SyncValue, not the one decoded from Value.
                                        var regs = _myMC.RegisterList.Where(mcObjectSync => (indexSync == _dt.getNumericValueU32(mcObjectSync.Index) &&
                                                                                        mcObjectSync.SubIndex == ""));
                                        if (regs != null && regs.FirstOrDefault() != null)
                                        {
                                            var regt = regs.First();
                                            currentSyncPDO.MappedObjects.Add(new MCObject(mp1Sync) { Name = '[' + regt.Name + ']' + Environment.NewLine + mp1Sync.Name });
                                        }
                                    }
                                }

                                // One entry per network read, shared by both sides. Slots skipped
                                // by the count check add nothing.
                                readResults.Add(mappingParmaterRead);
                            }

                        }
                    }

                    // These refreshes run only when every read above succeeded, because an
                    // exception jumps straight to the catch block and bypasses them.
                    UpdateMappableObjectList();
                    UpdateMappedObjectList();
                    UpdatePDOSettings();
                    UpdateParametersColor();
                }
                catch (Exception ex)
                {
                    // Only the exception message is shown. Execution then continues below, so
                    // results gathered before the failure are still processed.
                    ShowError("Error found", ex.Message);
                }

                // Splits the collected read results into successfully read objects and errors. An
                // empty collection still reaches the calls below.
                var objRead = _myMC.getObjectsfromIOResult(readResults);

                var errors = _myMC.getErrorsfromIOResult(readResults);

                // Error reporting happens only when at least one read failed. The successful
                // values are applied afterwards either way.
                if (errors.Count > 0)
                {
                    _myMC.printReadErrors(errors);
                }

                // Hands the read values to the controller. After a partial failure, this includes
                // only the objects read before the exception.
                _myMC.setControllerNetworkValues(objRead);
            }
        }
        #endregion

        #region OnReviewValues

        /// <summary>
        /// Returns true as soon as any of the eight PDO settings differs from its sync counterpart.
        /// The remaining PDOs are not checked once a difference is found.
        /// </summary>
        private bool AreNotSynchedValues()
        {
            if (IsNotPDOSynched(_tpdo1) || IsNotPDOSynched(_tpdo2) || IsNotPDOSynched(_tpdo3) || IsNotPDOSynched(_tpdo4) ||
                IsNotPDOSynched(_rpdo1) || IsNotPDOSynched(_rpdo2) || IsNotPDOSynched(_rpdo3) || IsNotPDOSynched(_rpdo4))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Compares every scalar field, including NumberOfSYNCToSendPDO, which the read handler
        /// does not set directly. The mapping lists are compared last, and only when all the scalar
        /// fields match.
        /// </summary>
        private bool IsNotPDOSynched(SettingsPDO pdo)
        {
            SettingsPDO syncPDO = GetAssociatedSyncSetting(pdo);

            return pdo.IsActive != syncPDO.IsActive ||
                   pdo.COB_ID != syncPDO.COB_ID ||
                   pdo.TransmissionType != syncPDO.TransmissionType ||
                   pdo.NumberOfSYNCToSendPDO != syncPDO.NumberOfSYNCToSendPDO ||
                   pdo.EventTime != syncPDO.EventTime ||
                   pdo.InhibitTime != syncPDO.InhibitTime ||
                   IsNotMappedParametersSynched(pdo);
        }

        /// <summary>
        /// Mapped objects are compared by position, so the same objects in a different order count
        /// as not synchronized.
        /// </summary>
        private bool IsNotMappedParametersSynched(SettingsPDO pdo)
        {
            SettingsPDO syncPDO = GetAssociatedSyncSetting(pdo);

            // Different list lengths settle the result without comparing any entries. For example,
            // two mapped objects against three returns true immediately.
            var isNotSync = (pdo.MappedObjects.Count != syncPDO.MappedObjects.Count);
            if (!isNotSync)
            {
                for (var i = 0; i < pdo.MappedObjects.Count; i++)
                {
                    // Index and subindex are compared as numbers decoded by _dt rather than as
                    // strings. Once a mismatch is found, the short-circuit keeps isNotSync true
                    // for the remaining positions.
                    isNotSync = isNotSync || (_dt.getNumericValueU32(pdo.MappedObjects[i].Index) != _dt.getNumericValueU32(syncPDO.MappedObjects[i].Index)
                                              || _dt.getNumericValueU32(pdo.MappedObjects[i].SubIndex) != _dt.getNumericValueU8(syncPDO.MappedObjects[i].SubIndex));
                }
            }
            return isNotSync;
        }

        /// <summary>
        /// The setter is private, so the command can only be assigned from inside this class.
        /// </summary>
        public ICommand ReviewValuesCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Prepares the review data and then blocks on a modal window. Code after ShowDialog, if
        /// any is added, runs only after the window closes.
        /// </summary>
        public void OnReviewValues(object arg)
        {
            // The review receives the values from CreateSavingValues(false) together with
            // SaveValuesCommand.
            SaveValuesReview review = new SaveValuesReview(CreateSavingValues(false), SaveValuesCommand);
            // The region context is assigned before the window is created, so it is already in
            // place when the modal window opens.
            _regionManager.Regions["MainRegion"].Context = review;

            MCSettings.Views.Save2DriveReviewWindow rev = new MCSettings.Views.Save2DriveReviewWindow();
            rev.Header = "Values Review";
            rev.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            // The owner has to be set for CenterOwner to centre the window over the application's
            // main window.
            rev.Owner = System.Windows.Application.Current.MainWindow;
            rev.ResizeMode = ResizeMode.NoResize;
            // ShowDialog blocks the caller until the review window is closed.
            rev.ShowDialog();
        }
        #endregion

        #region OnSaveValues

        /// <summary>
        /// Read-only from outside, like ReviewValuesCommand. The review built in OnReviewValues
        /// receives this same instance.
        /// </summary>
        public ICommand SaveValuesCommand { get; private set; }

        #endregion
    }
}
