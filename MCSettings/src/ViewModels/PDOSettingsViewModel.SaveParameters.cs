/*
 * Turns the eight PDO settings, four TPDO and four RPDO, held by the view model into object values
 * on _myMC, and keeps the mapping editor's lists and bound properties in step. SaveParameters
 * walks the settings in a fixed order: the COB-ID word, the transmission type, inhibit time, event
 * time, then the mapping entries and their count, each set through setObjectValue. The mapping
 * editor works on _mappedObjects, which InitializeMappedObjectList pads with eight dummy rows.
 * UpdateMappedObjectList lays the current PDO's objects over those rows, and the
 * collection-changed handler copies the non-dummy rows back into _currentPDO.MappedObjects, with
 * _isInitializingMappedObjectList shared between them so the padding is not copied back.
 * Transmission type codes are converted both ways by GetTransmissionTypeObjectValueFromPDOSetting
 * and UpdatePDOFromTransmissionTypeObjectValue.
 */
#region Using directives
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

using Microsoft.Practices.Prism.Regions;
using Microsoft.Practices.Unity;

using Telerik.Windows.Controls;
using MCManager;
using MCManager.Models;
using MCSettings.Views;
using System.Collections;
#endregion

namespace MCSettings.ViewModels
{
    public partial class PDOSettingsViewModel : ViewModelBase, INavigationAware, IRegionMemberLifetime
    {
        #region Methods

        /// <summary>
        /// Sets every PDO setting into its object's value through _myMC.setObjectValue, not through
        /// the confirmed network writes that OnSaveValues uses. Each loop skips a PDO whose target
        /// object is null, so an object the device lacks is passed over. Any exception, from
        /// parsing or from indexing the mapping slots, stops the remaining steps and is shown by
        /// ShowError; values set before it stay set.
        /// </summary>
        private void SaveParameters()
        {
            try
            {
                // Pairs each working setting with the object that holds its COB-ID word; the tuple
                // order ties _tpdoN to tpdoNCobIdObject, so the pairs must stay aligned when this
                // list is edited.
                List<Tuple<SettingsPDO, MCObject>> newPdoCobIdSettings = new List<Tuple<SettingsPDO, MCObject>>();
                newPdoCobIdSettings.Add(new Tuple<SettingsPDO, MCObject>(_tpdo1, tpdo1CobIdObject));
                newPdoCobIdSettings.Add(new Tuple<SettingsPDO, MCObject>(_tpdo2, tpdo2CobIdObject));
                newPdoCobIdSettings.Add(new Tuple<SettingsPDO, MCObject>(_tpdo3, tpdo3CobIdObject));
                newPdoCobIdSettings.Add(new Tuple<SettingsPDO, MCObject>(_tpdo4, tpdo4CobIdObject));
                newPdoCobIdSettings.Add(new Tuple<SettingsPDO, MCObject>(_rpdo1, rpdo1CobIdObject));
                newPdoCobIdSettings.Add(new Tuple<SettingsPDO, MCObject>(_rpdo2, rpdo2CobIdObject));
                newPdoCobIdSettings.Add(new Tuple<SettingsPDO, MCObject>(_rpdo3, rpdo3CobIdObject));
                newPdoCobIdSettings.Add(new Tuple<SettingsPDO, MCObject>(_rpdo4, rpdo4CobIdObject));

                foreach (var pdoCobIdSettings in newPdoCobIdSettings)
                {
                    SettingsPDO newPdoSet = pdoCobIdSettings.Item1;
                    MCObject pdoCobIdObj = pdoCobIdSettings.Item2;
                    if (pdoCobIdObj != null)
                    {
                        // Starts from the object's current value so bits above the identifier
                        // field are kept rather than rebuilt from the setting.
                        UInt32 cobIdObjVal = _dt.getNumericValueU32(pdoCobIdObj.Value);
                        // 0xFFFFF800 clears the low 11 bits, the identifier field, before the new
                        // COB_ID is ORed in. Example: 0x80000181 becomes 0x80000000, then with
                        // COB_ID 0x200 it becomes 0x80000200.
                        cobIdObjVal = cobIdObjVal & 0xFFFFF800;
                        // COB_ID passes through its string form and UInt16.Parse, so a value above
                        // 65535 throws and ends the save in the catch; a COB_ID wider than 11 bits
                        // is ORed in unmasked and sets bits above the identifier field.
                        UInt32 newCobIdObjVal = cobIdObjVal | UInt16.Parse(newPdoSet.COB_ID.ToString());
                        // Bit 31 follows IsActive: it is cleared for an active PDO, and
                        // PDO_VALID_BIT_FLAG is set otherwise. Continuing the example, an active
                        // PDO gives 0x00000200.
                        if (newPdoSet.IsActive)
                        {
                            newCobIdObjVal = newCobIdObjVal & 0x7FFFFFFF;
                        }
                        else
                        {
                            newCobIdObjVal = newCobIdObjVal | PDO_VALID_BIT_FLAG;
                        }

                        // FirstEventRemote clears bit 30 with 0xBFFFFFFF; for every other type bit
                        // 30 keeps whatever the object already held.
                        if(newPdoSet.TransmissionType == PDOTransmissionType.FirstEventRemote)
                        {
                            newCobIdObjVal = newCobIdObjVal & 0xBFFFFFFF;
                        }

                        // The value is passed as a decimal string.
                        _myMC.setObjectValue(pdoCobIdObj, newCobIdObjVal.ToString());
                    }
                }

                // This pass also carries the COB-ID object so the FirstEventRemote case can clear
                // bit 30 of the COB-ID word again after the transmission type is set.
                List<Tuple<SettingsPDO, MCObject, MCObject>> newPdoCommSettings = new List<Tuple<SettingsPDO, MCObject, MCObject>>();
                newPdoCommSettings.Add(new Tuple<SettingsPDO, MCObject, MCObject>(_tpdo1, tpdo1TransmissionTypeObject, tpdo1CobIdObject));
                newPdoCommSettings.Add(new Tuple<SettingsPDO, MCObject, MCObject>(_tpdo2, tpdo2TransmissionTypeObject, tpdo2CobIdObject));
                newPdoCommSettings.Add(new Tuple<SettingsPDO, MCObject, MCObject>(_tpdo3, tpdo3TransmissionTypeObject, tpdo3CobIdObject));
                newPdoCommSettings.Add(new Tuple<SettingsPDO, MCObject, MCObject>(_tpdo4, tpdo4TransmissionTypeObject, tpdo4CobIdObject));
                newPdoCommSettings.Add(new Tuple<SettingsPDO, MCObject, MCObject>(_rpdo1, rpdo1TransmissionTypeObject, rpdo1CobIdObject));
                newPdoCommSettings.Add(new Tuple<SettingsPDO, MCObject, MCObject>(_rpdo2, rpdo2TransmissionTypeObject, rpdo2CobIdObject));
                newPdoCommSettings.Add(new Tuple<SettingsPDO, MCObject, MCObject>(_rpdo3, rpdo3TransmissionTypeObject, rpdo3CobIdObject));
                newPdoCommSettings.Add(new Tuple<SettingsPDO, MCObject, MCObject>(_rpdo4, rpdo4TransmissionTypeObject, rpdo4CobIdObject));

                foreach (var pdoCommSettings in newPdoCommSettings)
                {
                    SettingsPDO newPdoSet = pdoCommSettings.Item1;
                    MCObject pdoTransTypeObj = pdoCommSettings.Item2;
                    MCObject pdoCobIdObj = pdoCommSettings.Item3;
                    if (pdoTransTypeObj != null)
                    {
                        // The code comes from GetTransmissionTypeObjectValueFromPDOSetting, for
                        // example CyclicSynchronous with NumberOfSYNCToSendPDO 10 gives "10" and
                        // FirstEventRemote gives "253".
                        string transmissionTypeValue = GetTransmissionTypeObjectValueFromPDOSetting(newPdoSet);
                        _myMC.setObjectValue(pdoTransTypeObj, transmissionTypeValue);

                        // A null COB-ID object skips only this bit-30 step; the transmission type
                        // has already been set.
                        if (newPdoSet.TransmissionType == PDOTransmissionType.FirstEventRemote && pdoCobIdObj != null)
                        {
                            UInt32 cobIdObjVal = _dt.getNumericValueU32(pdoCobIdObj.Value);
                            cobIdObjVal = cobIdObjVal & 0xBFFFFFFF;
                            _myMC.setObjectValue(pdoCobIdObj, cobIdObjVal.ToString());
                        }
                    }
                }

                // Inhibit and event times exist only for the four TPDOs; the RPDOs have no entries
                // in this pass or the next.
                List<Tuple<SettingsPDO, MCObject>> newPdoCommInhibitTimeSettings = new List<Tuple<SettingsPDO, MCObject>>();
                newPdoCommInhibitTimeSettings.Add(new Tuple<SettingsPDO, MCObject>(_tpdo1, tpdo1InhibitTimeObject));
                newPdoCommInhibitTimeSettings.Add(new Tuple<SettingsPDO, MCObject>(_tpdo2, tpdo2InhibitTimeObject));
                newPdoCommInhibitTimeSettings.Add(new Tuple<SettingsPDO, MCObject>(_tpdo3, tpdo3InhibitTimeObject));
                newPdoCommInhibitTimeSettings.Add(new Tuple<SettingsPDO, MCObject>(_tpdo4, tpdo4InhibitTimeObject));

                foreach (var pdoCommInhibitTimeSettings in newPdoCommInhibitTimeSettings)
                {
                    SettingsPDO newPdoSet = pdoCommInhibitTimeSettings.Item1;
                    MCObject pdoInhibitTimeObj = pdoCommInhibitTimeSettings.Item2;
                    if (pdoInhibitTimeObj != null)
                    {
                        // InhibitTime is multiplied by 10 before it is set, so 5 becomes "50";
                        // OnSaveValues divides the read-back value by 10 in the same way.
                        _myMC.setObjectValue(pdoInhibitTimeObj, (newPdoSet.InhibitTime * 10).ToString());
                    }
                }

                List<Tuple<SettingsPDO, MCObject>> newPdoCommEventTimeSettings = new List<Tuple<SettingsPDO, MCObject>>();
                newPdoCommEventTimeSettings.Add(new Tuple<SettingsPDO, MCObject>(_tpdo1, tpdo1EventTimeObject));
                newPdoCommEventTimeSettings.Add(new Tuple<SettingsPDO, MCObject>(_tpdo2, tpdo2EventTimeObject));
                newPdoCommEventTimeSettings.Add(new Tuple<SettingsPDO, MCObject>(_tpdo3, tpdo3EventTimeObject));
                newPdoCommEventTimeSettings.Add(new Tuple<SettingsPDO, MCObject>(_tpdo4, tpdo4EventTimeObject));

                foreach (var pdoCommEventTimeSettings in newPdoCommEventTimeSettings)
                {
                    SettingsPDO newPdoSet = pdoCommEventTimeSettings.Item1;
                    MCObject pdoEventTimeObj = pdoCommEventTimeSettings.Item2;
                    if (pdoEventTimeObj != null)
                    {
                        // Event time is set as it stands, with no scaling.
                        _myMC.setObjectValue(pdoEventTimeObj, newPdoSet.EventTime.ToString());
                    }
                }

                // Each inner list holds the eight mapping-entry objects of one PDO in slot order;
                // its position, 0 to 3 for TPDOs and 4 to 7 for RPDOs, must match the index used
                // in the tuples below.
                List<List<MCObject>> newPdoMappedObjects = new List<List<MCObject>>();
                newPdoMappedObjects.Add(new List<MCObject>{ tpdo1MappingParameter1Object, tpdo1MappingParameter2Object, tpdo1MappingParameter3Object, tpdo1MappingParameter4Object, tpdo1MappingParameter5Object, tpdo1MappingParameter6Object, tpdo1MappingParameter7Object, tpdo1MappingParameter8Object });
                newPdoMappedObjects.Add(new List<MCObject> { tpdo2MappingParameter1Object, tpdo2MappingParameter2Object, tpdo2MappingParameter3Object, tpdo2MappingParameter4Object, tpdo2MappingParameter5Object, tpdo2MappingParameter6Object, tpdo2MappingParameter7Object, tpdo2MappingParameter8Object });
                newPdoMappedObjects.Add(new List<MCObject> { tpdo3MappingParameter1Object, tpdo3MappingParameter2Object, tpdo3MappingParameter3Object, tpdo3MappingParameter4Object, tpdo3MappingParameter5Object, tpdo3MappingParameter6Object, tpdo3MappingParameter7Object, tpdo3MappingParameter8Object });
                newPdoMappedObjects.Add(new List<MCObject> { tpdo4MappingParameter1Object, tpdo4MappingParameter2Object, tpdo4MappingParameter3Object, tpdo4MappingParameter4Object, tpdo4MappingParameter5Object, tpdo4MappingParameter6Object, tpdo4MappingParameter7Object, tpdo4MappingParameter8Object });
                newPdoMappedObjects.Add(new List<MCObject> { rpdo1MappingParameter1Object, rpdo1MappingParameter2Object, rpdo1MappingParameter3Object, rpdo1MappingParameter4Object, rpdo1MappingParameter5Object, rpdo1MappingParameter6Object, rpdo1MappingParameter7Object, rpdo1MappingParameter8Object });
                newPdoMappedObjects.Add(new List<MCObject> { rpdo2MappingParameter1Object, rpdo2MappingParameter2Object, rpdo2MappingParameter3Object, rpdo2MappingParameter4Object, rpdo2MappingParameter5Object, rpdo2MappingParameter6Object, rpdo2MappingParameter7Object, rpdo2MappingParameter8Object });
                newPdoMappedObjects.Add(new List<MCObject> { rpdo3MappingParameter1Object, rpdo3MappingParameter2Object, rpdo3MappingParameter3Object, rpdo3MappingParameter4Object, rpdo3MappingParameter5Object, rpdo3MappingParameter6Object, rpdo3MappingParameter7Object, rpdo3MappingParameter8Object });
                newPdoMappedObjects.Add(new List<MCObject> { rpdo4MappingParameter1Object, rpdo4MappingParameter2Object, rpdo4MappingParameter3Object, rpdo4MappingParameter4Object, rpdo4MappingParameter5Object, rpdo4MappingParameter6Object, rpdo4MappingParameter7Object, rpdo4MappingParameter8Object });

                List<Tuple<SettingsPDO, MCObject, List<MCObject>>> newPdoNumberOfMappedObjectsSettings = new List<Tuple<SettingsPDO, MCObject, List<MCObject>>>();
                newPdoNumberOfMappedObjectsSettings.Add(new Tuple<SettingsPDO, MCObject, List<MCObject>>(_tpdo1, tpdo1NumberOfMappedParametersObject, newPdoMappedObjects[0]));
                newPdoNumberOfMappedObjectsSettings.Add(new Tuple<SettingsPDO, MCObject, List<MCObject>>(_tpdo2, tpdo2NumberOfMappedParametersObject, newPdoMappedObjects[1]));
                newPdoNumberOfMappedObjectsSettings.Add(new Tuple<SettingsPDO, MCObject, List<MCObject>>(_tpdo3, tpdo3NumberOfMappedParametersObject, newPdoMappedObjects[2]));
                newPdoNumberOfMappedObjectsSettings.Add(new Tuple<SettingsPDO, MCObject, List<MCObject>>(_tpdo4, tpdo4NumberOfMappedParametersObject, newPdoMappedObjects[3]));
                newPdoNumberOfMappedObjectsSettings.Add(new Tuple<SettingsPDO, MCObject, List<MCObject>>(_rpdo1, rpdo1NumberOfMappedParametersObject, newPdoMappedObjects[4]));
                newPdoNumberOfMappedObjectsSettings.Add(new Tuple<SettingsPDO, MCObject, List<MCObject>>(_rpdo2, rpdo2NumberOfMappedParametersObject, newPdoMappedObjects[5]));
                newPdoNumberOfMappedObjectsSettings.Add(new Tuple<SettingsPDO, MCObject, List<MCObject>>(_rpdo3, rpdo3NumberOfMappedParametersObject, newPdoMappedObjects[6]));
                newPdoNumberOfMappedObjectsSettings.Add(new Tuple<SettingsPDO, MCObject, List<MCObject>>(_rpdo4, rpdo4NumberOfMappedParametersObject, newPdoMappedObjects[7]));

                foreach (var newPdoNumberOfMappedObjects in newPdoNumberOfMappedObjectsSettings)
                {
                    SettingsPDO newPdoSet = newPdoNumberOfMappedObjects.Item1;
                    MCObject pdoNumberOfMappedObjects = newPdoNumberOfMappedObjects.Item2;
                    List<MCObject> pdoMappedObjects = newPdoNumberOfMappedObjects.Item3;

                    // objCount is both the next slot to fill and, after the loop, the number of
                    // entries written.
                    byte objCount = 0;
                    // MappedObjects must hold at most eight objects; a ninth would index past
                    // pdoMappedObjects, throw, and end the whole save in the catch.
                    foreach (MCObject mcObject in newPdoSet.MappedObjects)
                    {
                        UInt16 index = _dt.getNumericValueU16(mcObject.Index);
                        byte subIndex = _dt.getNumericValueU8(mcObject.SubIndex);
                        // By default, the data nb of bits of the objects is equal to its data nb of bytes * 8
                        byte numberOfMappedBits = (byte)(_dt.getNumericValueU8(mcObject.DataByteSize) * 8);
                        // Packs one mapping entry with the index in bits 16 to 31, the subindex in
                        // bits 8 to 15 and the bit length in bits 0 to 7. Example: index 0x2001,
                        // subindex 3 and DataByteSize 4 give 32 bits, so 0x20010000 + 0x300 + 0x20
                        // = 0x20010320. The byte cast keeps only the low 8 bits of the length, so
                        // a DataByteSize of 32 or more wraps.
                        UInt32 objValue = (numberOfMappedBits) + ((UInt32)subIndex << 8) + ((UInt32)index << 16);
                        _myMC.setObjectValue(pdoMappedObjects[objCount], objValue.ToString());

                        objCount++;
                    }
                    // Update the number of mapped objects
                    _myMC.setObjectValue(pdoNumberOfMappedObjects, objCount.ToString());

                    // Reinitialize the other PDO mapped objects
                    for (; objCount < pdoMappedObjects.Count; objCount++)
                    {
                        // Slots after the written count are set back to their SyncValue, not
                        // cleared.
                        _myMC.setObjectValue(pdoMappedObjects[objCount], pdoMappedObjects[objCount].SyncValue);
                    }
                }
            }
            catch (Exception ex)
            {
                // Shows only the exception message; no value set before the failure is undone.
                ShowError("Error found", ex.Message);
            }
        }

        /// <summary>
        /// Raises change notifications for the per-field color properties, then for the per-PDO
        /// ones through UpdatePDOColor, so bound views re-read them; the getters decide the colors.
        /// </summary>
        private void UpdateParametersColor()
        {
            OnPropertyChanged("PDOActiveColor");
            OnPropertyChanged("COBIdColor");
            OnPropertyChanged("TransmissionTypeColor");
            OnPropertyChanged("NumberOfSYNCToSendPDOColor");
            OnPropertyChanged("EventTimeColor");
            OnPropertyChanged("InhibitTimeColor");
            UpdatePDOColor();
        }

        /// <summary>
        /// Raises change notifications for every property that reads from the current PDO so the
        /// editor re-reads its fields; it changes no data itself.
        /// </summary>
        private void UpdatePDOSettings()
        {
            OnPropertyChanged("IsPDOActive");
            OnPropertyChanged("CurrentPDOCOB_ID");
            OnPropertyChanged("CurrentPDONumberOfSYNCToSendPDO");
            OnPropertyChanged("CurrentPDOInhibitTime");
            OnPropertyChanged("CurrentPDOEventTime");
            OnPropertyChanged("CurrentPDOTransmissionTypeIndex");
            OnPropertyChanged("CurrentPDOEventModeIndex");
            
            OnPropertyChanged("CurrentPDOMaximumMappingCapacity");
            OnPropertyChanged("CurrentPDOUsedMappingCapacity");
            OnPropertyChanged("CurrentPDO");
            OnPropertyChanged("TPDOTransmissionTypesVisibility");
            OnPropertyChanged("RPDOTransmissionTypesVisibility");
        }

        /// <summary>
        /// Notifies the color of the selected PDO and then of each of the eight PDOs.
        /// </summary>
        private void UpdatePDOColor()
        {
            OnPropertyChanged("CurrentPDOColor");

            OnPropertyChanged("TPDO1Color");
            OnPropertyChanged("TPDO2Color");
            OnPropertyChanged("TPDO3Color");
            OnPropertyChanged("TPDO4Color");
            OnPropertyChanged("RPDO1Color");
            OnPropertyChanged("RPDO2Color");
            OnPropertyChanged("RPDO3Color");
            OnPropertyChanged("RPDO4Color");
        }

        /// <summary>
        /// Rebuilds _mappableObjects from the register list, adding an object when it is
        /// PDO-mappable and its access type fits the direction of _currentPDO. The list is cleared
        /// first, so a null _myMC or RegisterList leaves it empty.
        /// </summary>
        private void UpdateMappableObjectList()
        {
            _mappableObjects.Clear();
            if (_myMC != null && _myMC.RegisterList != null)
            {
                foreach (MCObject mcObject in _myMC.RegisterList)
                {
                    // _currentPDO is read for each mappable object, so it must be set before this
                    // runs whenever the register list has mappable entries.
                    if (mcObject.IsPDOMappable)
                    {
                        if ((_currentPDO.PDOType == PDOType.TPDO && IsTPDOMappable(mcObject)) ||
                            (_currentPDO.PDOType == PDOType.RPDO && IsRPDOMappable(mcObject)))
                        {
                            // Adds a new MCObject built from the register entry, not the entry
                            // itself.
                            _mappableObjects.Add(new MCObject(mcObject));
                        }
                    }

                    // Add the pdo mappable subobjects as a single mappable object
                    if (mcObject.SubNumber > 0)
                    {
                        // Subobjects are checked even when the parent itself is not mappable.
                        foreach (MCObject mcSubObject in mcObject.SubObjects)
                        {
                            if (mcSubObject.IsPDOMappable)
                            {
                                if ((_currentPDO.PDOType == PDOType.TPDO && IsTPDOMappable(mcSubObject)) ||
                                    (_currentPDO.PDOType == PDOType.RPDO && IsRPDOMappable(mcSubObject)))
                                {
                                    // The display name puts the parent name in brackets on one
                                    // line and the subobject name on the next; OnSaveValues builds
                                    // the same form when it reads mappings back.
                                    _mappableObjects.Add(new MCObject(mcSubObject) { Name= "[" + mcObject.Name + "]" + Environment.NewLine + mcSubObject.Name });
                                }
                            }
                        }
                    }
                }
            }

            OnPropertyChanged("MappableObjects");
        }

        /// <summary>
        /// Lays the current PDO's mapped objects over the eight dummy rows. Each object is inserted
        /// at the next slot and, while the count is within MaximumMappingCapacity, the last row is
        /// removed so the length stays the same. Example: with capacity 8 and three mapped objects
        /// the result is three real rows followed by five dummies.
        /// </summary>
        private void UpdateMappedObjectList()
        {
            InitializeMappedObjectList();

            int objCount = 0;
            foreach (var mappedObject in _currentPDO.MappedObjects)
            {
                // _isInitializingMappedObjectList is already false here, so the collection-changed
                // handler's guard does not skip these inserts and removals.
                _mappedObjects.Insert(objCount++, new MCObject(mappedObject));

                // To avoid refresh issue (bug if a mapping object is dropped at the last place)
                if (objCount <= _currentPDO.MaximumMappingCapacity)
                {
                    _mappedObjects.RemoveAt(_mappedObjects.Count - 1);
                }

            }

            // Used capacity is the sum of DataByteSize over all rows; rows whose size does not
            // parse as a byte add nothing.
            _currentPDO.UsedMappingCapacity = GetCollectionByteSize(_mappedObjects);
            OnPropertyChanged("CurrentPDOUsedMappingCapacity");

            OnPropertyChanged("MappedObjects");
        }

        /// <summary>
        /// Initialize the mapped object list with dummy MCObjects (since the DataControl use the first row to get the proper width, height...).
        /// </summary>
        private void InitializeMappedObjectList()
        {
            // To avoid our flag is raised when we update the mapped object GUI list (Optimization issue)
            _isInitializingMappedObjectList = true;

            _mappedObjects.Clear();

            // The first dummy is added as it is and the other seven are new MCObjects built from
            // it; IsDummyObject recognises each of them by its empty Index, SubIndex and Name.
            MCObject mcObject = new MCObject()
            {
                Index = "",
                SubIndex = "",
                Name = "",
                DataType = DataTypeValue.ALL
            };

            _mappedObjects.Add(mcObject);
            _mappedObjects.Add(new MCObject(mcObject));
            _mappedObjects.Add(new MCObject(mcObject));
            _mappedObjects.Add(new MCObject(mcObject));
            _mappedObjects.Add(new MCObject(mcObject));
            _mappedObjects.Add(new MCObject(mcObject));
            _mappedObjects.Add(new MCObject(mcObject));
            _mappedObjects.Add(new MCObject(mcObject));

            // Cleared again so later changes to the list reach the handler.
            _isInitializingMappedObjectList = false;
        }

        private bool IsTPDOMappable(MCObject mcobject)
        {
            // Any access type other than WO may go into a TPDO.
            bool isTPDOMappable = mcobject.AccessType != AccessTypeValue.WO; // Not write only

            return isTPDOMappable;
        }

        private bool IsRPDOMappable(MCObject mcobject)
        {
            // CONST and RO objects are kept out of RPDOs; every other access type is accepted.
            bool isRPDOMappable = mcobject.AccessType != AccessTypeValue.CONST
                && mcobject.AccessType != AccessTypeValue.RO; // Not a constant / not a read only

            return isRPDOMappable;
        }

        /// <summary>
        /// Maps each of the eight working settings to its Sync counterpart by reference equality;
        /// any other object, or null, gives null. OnSaveValues stores the values the device reports
        /// back in the returned setting.
        /// </summary>
        private SettingsPDO GetAssociatedSyncSetting(SettingsPDO nonSyncPDOSetting)
        {
            SettingsPDO syncPDOSetting = null;

            if (nonSyncPDOSetting != null)
            {
                if (nonSyncPDOSetting == _tpdo1)
                {
                    syncPDOSetting = _tpdo1Sync;
                }
                else if (nonSyncPDOSetting == _tpdo2)
                {
                    syncPDOSetting = _tpdo2Sync;
                }
                else if (nonSyncPDOSetting == _tpdo3)
                {
                    syncPDOSetting = _tpdo3Sync;
                }
                else if (nonSyncPDOSetting == _tpdo4)
                {
                    syncPDOSetting = _tpdo4Sync;
                }
                else if (nonSyncPDOSetting == _rpdo1)
                {
                    syncPDOSetting = _rpdo1Sync;
                }
                else if (nonSyncPDOSetting == _rpdo2)
                {
                    syncPDOSetting = _rpdo2Sync;
                }
                else if (nonSyncPDOSetting == _rpdo3)
                {
                    syncPDOSetting = _rpdo3Sync;
                }
                else if (nonSyncPDOSetting == _rpdo4)
                {
                    syncPDOSetting = _rpdo4Sync;
                }
            }

            return syncPDOSetting;
        }

        /// <summary>
        /// Sets pdo.TransmissionType from a numeric code read as UInt16; a code outside the ranges
        /// below leaves the setting unchanged.
        /// </summary>
        private void UpdatePDOFromTransmissionTypeObjectValue(SettingsPDO pdo, string transmissionTypeObjectValue)
        {
            UInt16 transmissionTypeObjValue = _dt.getNumericValueU16(transmissionTypeObjectValue);
            switch (pdo.PDOType)
            {
                case PDOType.TPDO:
                    {
                        // TPDO ranges: 0 is acyclic, 1 to 240 is cyclic with the code as the SYNC
                        // count, 252 to 253 is FirstEventRemote and 254 to 255 is FirstEventMC;
                        // 241 to 251 and anything above 255 match nothing. Example: 10 gives
                        // CyclicSynchronous with NumberOfSYNCToSendPDO 10.
                        if (transmissionTypeObjValue == 0)
                        {
                            pdo.TransmissionType = PDOTransmissionType.AcyclicUncSynchronous;

                            return;
                        }
                        if (transmissionTypeObjValue >= 1 && transmissionTypeObjValue <= 240)
                        {
                            pdo.TransmissionType = PDOTransmissionType.CyclicSynchronous;
                            // The byte cast is exact because the value is at most 240 here.
                            pdo.NumberOfSYNCToSendPDO = (byte)transmissionTypeObjValue;
                            
                            return;
                        }
                        if (transmissionTypeObjValue >= 252 && transmissionTypeObjValue <= 253)
                        {
                            pdo.TransmissionType = PDOTransmissionType.FirstEventRemote;
                            
                            return;
                        }
                        if (transmissionTypeObjValue >= 254 && transmissionTypeObjValue <= 255)
                        {
                            pdo.TransmissionType = PDOTransmissionType.FirstEventMC;
                            
                            return;
                        }
                    }

                    break;
                case PDOType.RPDO:
                    {
                        // For RPDOs every code from 0 to 240 maps to CyclicSemiSynchronous and the
                        // SYNC count is not read; the lower bound test always holds for an
                        // unsigned value.
                        if (transmissionTypeObjValue >= 0 && transmissionTypeObjValue <= 240)
                        {
                            pdo.TransmissionType = PDOTransmissionType.CyclicSemiSynchronous;

                            return;
                        }
                        // RPDO codes 241 to 253 match nothing and leave the type unchanged.
                        if (transmissionTypeObjValue >= 254 && transmissionTypeObjValue <= 255)
                        {
                            pdo.TransmissionType = PDOTransmissionType.CyclicAsynchronous;

                            return;
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Inverse of UpdatePDOFromTransmissionTypeObjectValue: each type gives one code inside its
        /// own range, so a round trip keeps the type. A type not listed falls through with 0.
        /// </summary>
        private string GetTransmissionTypeObjectValueFromPDOSetting(SettingsPDO pdo)
        {
            byte transmissionTypeObjectValue = 0;

            switch (pdo.TransmissionType)
            {
                case PDOTransmissionType.AcyclicUncSynchronous:
                    transmissionTypeObjectValue = 0;
                    break;
                case PDOTransmissionType.CyclicSynchronous:
                    // NumberOfSYNCToSendPDO is used unchecked; a value of 0 would read back as
                    // AcyclicUncSynchronous and one from 241 to 251 would match no TPDO type.
                    transmissionTypeObjectValue = pdo.NumberOfSYNCToSendPDO;
                    break;
                case PDOTransmissionType.FirstEventRemote:
                    // 253 and 255 are the upper codes of the ranges 252 to 253 and 254 to 255.
                    transmissionTypeObjectValue = 253;
                    break;
                case PDOTransmissionType.FirstEventMC:
                    transmissionTypeObjectValue = 255;
                    break;
                case PDOTransmissionType.CyclicSemiSynchronous:
                    transmissionTypeObjectValue = 0;
                    break;
                case PDOTransmissionType.CyclicAsynchronous:
                    transmissionTypeObjectValue = 255;
                    break;
            }

            return transmissionTypeObjectValue.ToString();
        }
        #endregion

        #region Events

        /// <summary>
        /// Copies the grid rows back into _currentPDO whenever _mappedObjects changes, except while
        /// it is being padded. Dummy rows are dropped, the others are rebuilt as new MCObjects in a
        /// fresh list, and the used capacity is recomputed before notifications are raised.
        /// </summary>
        private void _mappedObjects_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (_currentPDO != null && !_isInitializingMappedObjectList)
            {
                // Update the used mapping capacity
                _currentPDO.UsedMappingCapacity = GetCollectionByteSize(_mappedObjects);

                // Any row with empty Index, SubIndex and Name counts as a dummy and is not stored,
                // wherever it sits in the grid.
                List<MCObject> filteredMCObjectList = new List<MCObject>(_mappedObjects.Where(mcObject => !IsDummyObject(mcObject)));
                _currentPDO.MappedObjects = new List<MCObject>();
                foreach (var mcObject in filteredMCObjectList)
                {
                    _currentPDO.MappedObjects.Add(new MCObject(mcObject));
                }


                OnPropertyChanged("CurrentPDOUsedMappingCapacity");
                OnPropertyChanged("CurrentPDO");
                UpdatePDOColor();
            }
        }
        #endregion

        #region Check methods

        private bool IsDummyObject(MCObject mcObject)
        {
            // A row is a dummy only when all three fields are empty strings; a null field does not
            // match.
            return mcObject.Index == "" && mcObject.SubIndex == "" && mcObject.Name == "";
        }

        /// <summary>
        /// Adds DataByteSize values in byte arithmetic, so a total over 255 wraps, for example 200
        /// + 100 gives 44. An item that is not an MCObject makes the foreach cast throw; a size
        /// that fails byte.TryParse adds 0.
        /// </summary>
        private byte GetCollectionByteSize(IList collection)
        {
            byte dataByteSizeSum = 0;

            foreach (MCObject mcObj in collection)
            {
                byte dataByteSize = 0;

                if (byte.TryParse(mcObj.DataByteSize, out dataByteSize))
                {
                    dataByteSizeSum += dataByteSize;
                }
            }

            return dataByteSizeSum;
        }
        #endregion
    }
}
