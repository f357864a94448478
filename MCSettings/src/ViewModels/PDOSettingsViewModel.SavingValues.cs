/*
 * Builds the rows of a save-review list that compares each of the four transmit and four receive
 * PDO settings held in `_tpdoN`/`_rpdoN` against the matching `_tpdoNSync`/`_rpdoNSync` objects,
 * one row per parameter plus one row for the mapped objects. A PDO whose rows all match is
 * collapsed into a single "no changes" row, and the caller can ask for only the rows that differ.
 * The same class fills the shared `Toolbar` singleton when the view is shown: drive tool buttons,
 * enable or disable and fault-reset buttons chosen from the drive's current state, and
 * upload/download buttons for the PDO settings. It restores the earlier toolbar on removal. Error
 * dialogs are shown only while the drive connection is not lost.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;
using Microsoft.Practices.Prism.Regions;
using MCManager;
using MCManager.Models;
using COMMNETAPI;
using MCSettings.Models;
using MCLocalization.Resources;
using System.Collections.ObjectModel;

namespace MCSettings.ViewModels
{
    public partial class PDOSettingsViewModel : ViewModelBase, INavigationAware, IRegionMemberLifetime
    {
        /// <summary>
        /// Numbers the eight PDOs so that values 0 to 3 are the transmit PDOs and 4 to 7 are the
        /// receive PDOs.
        /// </summary>
        public enum AvailablePDOs
        {
            TPDO1 = 0,
            TPDO2 = 1,
            TPDO3 = 2,
            TPDO4 = 3,
            RPDO1 = 4,
            RPDO2 = 5,
            RPDO3 = 6,
            RPDO4 = 7,
        }

        #region Creating Saving Values

        /// <summary>
        /// Rows are added PDO by PDO in a fixed order, and each PDO's block ends with its mapping
        /// row, which is the layout `RegroupSavingValuesIfPossible` depends on. In every row the
        /// first value is taken from the Sync object, the second from the other object, and the
        /// last argument is true when the two are equal. When `bOnlyChanged` is true, only rows
        /// with that flag false are returned.
        /// </summary>
        private ObservableCollection<MCSettings.Models.ValueInfo> CreateSavingValues(bool bOnlyChanged)
        {
            ObservableCollection<MCSettings.Models.ValueInfo> saving_values = new ObservableCollection<MCSettings.Models.ValueInfo>();

            saving_values.Add(new MCSettings.Models.ValueInfo(TPDO_1_ACTIVE_REVIEW_VALUE_TEXT, GetYesNoValueFromBool(_tpdo1Sync.IsActive), GetYesNoValueFromBool(_tpdo1.IsActive), "-", _tpdo1Sync.IsActive == _tpdo1.IsActive));
            // COB-IDs are shown as uppercase hexadecimal without a prefix, e.g. 385 becomes "181";
            // the equality flag compares the numbers, not the text.
            saving_values.Add(new MCSettings.Models.ValueInfo(TPDO_1_COB_ID_REVIEW_VALUE_TEXT, _tpdo1Sync.COB_ID.ToString("X"), _tpdo1.COB_ID.ToString("X"), "-", _tpdo1Sync.COB_ID == _tpdo1.COB_ID));
            saving_values.Add(new MCSettings.Models.ValueInfo(TPDO_1_TRANSMISSION_TYPE_REVIEW_VALUE_TEXT, GetTextFromTransmissionType(_tpdo1Sync.TransmissionType), GetTextFromTransmissionType(_tpdo1.TransmissionType), "-", _tpdo1Sync.TransmissionType == _tpdo1.TransmissionType));
            // Inhibit and event times get the millisecond unit; the other rows use "-" as their
            // unit.
            saving_values.Add(new MCSettings.Models.ValueInfo(TPDO_1_INHIBIT_TIME_REVIEW_VALUE_TEXT, _tpdo1Sync.InhibitTime.ToString(), _tpdo1.InhibitTime.ToString(), MILLISECONDS_UNIT_TEXT, _tpdo1Sync.InhibitTime == _tpdo1.InhibitTime));
            saving_values.Add(new MCSettings.Models.ValueInfo(TPDO_1_EVENT_TIME_REVIEW_VALUE_TEXT, _tpdo1Sync.EventTime.ToString(), _tpdo1.EventTime.ToString(), MILLISECONDS_UNIT_TEXT, _tpdo1Sync.EventTime == _tpdo1.EventTime));
            // Appends one row comparing the mapped-object lists, named after this PDO's mapping
            // label.
            AddMappingParameterToSavingValues(saving_values, _tpdo1);

            saving_values.Add(new MCSettings.Models.ValueInfo(TPDO_2_ACTIVE_REVIEW_VALUE_TEXT, GetYesNoValueFromBool(_tpdo2Sync.IsActive), GetYesNoValueFromBool(_tpdo2.IsActive), "-", _tpdo2Sync.IsActive == _tpdo2.IsActive));
            saving_values.Add(new MCSettings.Models.ValueInfo(TPDO_2_COB_ID_REVIEW_VALUE_TEXT, _tpdo2Sync.COB_ID.ToString("X"), _tpdo2.COB_ID.ToString("X"), "-", _tpdo2Sync.COB_ID == _tpdo2.COB_ID));
            saving_values.Add(new MCSettings.Models.ValueInfo(TPDO_2_TRANSMISSION_TYPE_REVIEW_VALUE_TEXT, GetTextFromTransmissionType(_tpdo2Sync.TransmissionType), GetTextFromTransmissionType(_tpdo2.TransmissionType), "-", _tpdo2Sync.TransmissionType == _tpdo2.TransmissionType));
            saving_values.Add(new MCSettings.Models.ValueInfo(TPDO_2_INHIBIT_TIME_REVIEW_VALUE_TEXT, _tpdo2Sync.InhibitTime.ToString(), _tpdo2.InhibitTime.ToString(), MILLISECONDS_UNIT_TEXT, _tpdo2Sync.InhibitTime == _tpdo2.InhibitTime));
            saving_values.Add(new MCSettings.Models.ValueInfo(TPDO_2_EVENT_TIME_REVIEW_VALUE_TEXT, _tpdo2Sync.EventTime.ToString(), _tpdo2.EventTime.ToString(), MILLISECONDS_UNIT_TEXT, _tpdo2Sync.EventTime == _tpdo2.EventTime));
            AddMappingParameterToSavingValues(saving_values, _tpdo2);

            saving_values.Add(new MCSettings.Models.ValueInfo(TPDO_3_ACTIVE_REVIEW_VALUE_TEXT, GetYesNoValueFromBool(_tpdo3Sync.IsActive), GetYesNoValueFromBool(_tpdo3.IsActive), "-", _tpdo3Sync.IsActive == _tpdo3.IsActive));
            saving_values.Add(new MCSettings.Models.ValueInfo(TPDO_3_COB_ID_REVIEW_VALUE_TEXT, _tpdo3Sync.COB_ID.ToString("X"), _tpdo3.COB_ID.ToString("X"), "-", _tpdo3Sync.COB_ID == _tpdo3.COB_ID));
            saving_values.Add(new MCSettings.Models.ValueInfo(TPDO_3_TRANSMISSION_TYPE_REVIEW_VALUE_TEXT, GetTextFromTransmissionType(_tpdo3Sync.TransmissionType), GetTextFromTransmissionType(_tpdo3.TransmissionType), "-", _tpdo3Sync.TransmissionType == _tpdo3.TransmissionType));
            saving_values.Add(new MCSettings.Models.ValueInfo(TPDO_3_INHIBIT_TIME_REVIEW_VALUE_TEXT, _tpdo3Sync.InhibitTime.ToString(), _tpdo3.InhibitTime.ToString(), MILLISECONDS_UNIT_TEXT, _tpdo3Sync.InhibitTime == _tpdo3.InhibitTime));
            saving_values.Add(new MCSettings.Models.ValueInfo(TPDO_3_EVENT_TIME_REVIEW_VALUE_TEXT, _tpdo3Sync.EventTime.ToString(), _tpdo3.EventTime.ToString(), MILLISECONDS_UNIT_TEXT, _tpdo3Sync.EventTime == _tpdo3.EventTime));
            AddMappingParameterToSavingValues(saving_values, _tpdo3);

            saving_values.Add(new MCSettings.Models.ValueInfo(TPDO_4_ACTIVE_REVIEW_VALUE_TEXT, GetYesNoValueFromBool(_tpdo4Sync.IsActive), GetYesNoValueFromBool(_tpdo4.IsActive), "-", _tpdo4Sync.IsActive == _tpdo4.IsActive));
            saving_values.Add(new MCSettings.Models.ValueInfo(TPDO_4_COB_ID_REVIEW_VALUE_TEXT, _tpdo4Sync.COB_ID.ToString("X"), _tpdo4.COB_ID.ToString("X"), "-", _tpdo4Sync.COB_ID == _tpdo4.COB_ID));
            saving_values.Add(new MCSettings.Models.ValueInfo(TPDO_4_TRANSMISSION_TYPE_REVIEW_VALUE_TEXT, GetTextFromTransmissionType(_tpdo4Sync.TransmissionType), GetTextFromTransmissionType(_tpdo4.TransmissionType), "-", _tpdo4Sync.TransmissionType == _tpdo4.TransmissionType));
            saving_values.Add(new MCSettings.Models.ValueInfo(TPDO_4_INHIBIT_TIME_REVIEW_VALUE_TEXT, _tpdo4Sync.InhibitTime.ToString(), _tpdo4.InhibitTime.ToString(), MILLISECONDS_UNIT_TEXT, _tpdo4Sync.InhibitTime == _tpdo4.InhibitTime));
            saving_values.Add(new MCSettings.Models.ValueInfo(TPDO_4_EVENT_TIME_REVIEW_VALUE_TEXT, _tpdo4Sync.EventTime.ToString(), _tpdo4.EventTime.ToString(), MILLISECONDS_UNIT_TEXT, _tpdo4Sync.EventTime == _tpdo4.EventTime));
            AddMappingParameterToSavingValues(saving_values, _tpdo4);

            // Receive PDOs get only active, COB-ID and transmission-type rows before their mapping
            // row, with no inhibit or event time rows.
            saving_values.Add(new MCSettings.Models.ValueInfo(RPDO_1_ACTIVE_REVIEW_VALUE_TEXT, GetYesNoValueFromBool(_rpdo1Sync.IsActive), GetYesNoValueFromBool(_rpdo1.IsActive), "-", _rpdo1Sync.IsActive == _rpdo1.IsActive));
            saving_values.Add(new MCSettings.Models.ValueInfo(RPDO_1_COB_ID_REVIEW_VALUE_TEXT, _rpdo1Sync.COB_ID.ToString("X"), _rpdo1.COB_ID.ToString("X"), "-", _rpdo1Sync.COB_ID == _rpdo1.COB_ID));
            saving_values.Add(new MCSettings.Models.ValueInfo(RPDO_1_TRANSMISSION_TYPE_REVIEW_VALUE_TEXT, GetTextFromTransmissionType(_rpdo1Sync.TransmissionType), GetTextFromTransmissionType(_rpdo1.TransmissionType), "-", _rpdo1Sync.TransmissionType == _rpdo1.TransmissionType));
            AddMappingParameterToSavingValues(saving_values, _rpdo1);

            saving_values.Add(new MCSettings.Models.ValueInfo(RPDO_2_ACTIVE_REVIEW_VALUE_TEXT, GetYesNoValueFromBool(_rpdo2Sync.IsActive), GetYesNoValueFromBool(_rpdo2.IsActive), "-", _rpdo2Sync.IsActive == _rpdo2.IsActive));
            saving_values.Add(new MCSettings.Models.ValueInfo(RPDO_2_COB_ID_REVIEW_VALUE_TEXT, _rpdo2Sync.COB_ID.ToString("X"), _rpdo2.COB_ID.ToString("X"), "-", _rpdo2Sync.COB_ID == _rpdo2.COB_ID));
            saving_values.Add(new MCSettings.Models.ValueInfo(RPDO_2_TRANSMISSION_TYPE_REVIEW_VALUE_TEXT, GetTextFromTransmissionType(_rpdo2Sync.TransmissionType), GetTextFromTransmissionType(_rpdo2.TransmissionType), "-", _rpdo2Sync.TransmissionType == _rpdo2.TransmissionType));
            AddMappingParameterToSavingValues(saving_values, _rpdo2);

            saving_values.Add(new MCSettings.Models.ValueInfo(RPDO_3_ACTIVE_REVIEW_VALUE_TEXT, GetYesNoValueFromBool(_rpdo3Sync.IsActive), GetYesNoValueFromBool(_rpdo3.IsActive), "-", _rpdo3Sync.IsActive == _rpdo3.IsActive));
            saving_values.Add(new MCSettings.Models.ValueInfo(RPDO_3_COB_ID_REVIEW_VALUE_TEXT, _rpdo3Sync.COB_ID.ToString("X"), _rpdo3.COB_ID.ToString("X"), "-", _rpdo3Sync.COB_ID == _rpdo3.COB_ID));
            saving_values.Add(new MCSettings.Models.ValueInfo(RPDO_3_TRANSMISSION_TYPE_REVIEW_VALUE_TEXT, GetTextFromTransmissionType(_rpdo3Sync.TransmissionType), GetTextFromTransmissionType(_rpdo3.TransmissionType), "-", _rpdo3Sync.TransmissionType == _rpdo3.TransmissionType));
            AddMappingParameterToSavingValues(saving_values, _rpdo3);

            saving_values.Add(new MCSettings.Models.ValueInfo(RPDO_4_ACTIVE_REVIEW_VALUE_TEXT, GetYesNoValueFromBool(_rpdo4Sync.IsActive), GetYesNoValueFromBool(_rpdo4.IsActive), "-", _rpdo4Sync.IsActive == _rpdo4.IsActive));
            saving_values.Add(new MCSettings.Models.ValueInfo(RPDO_4_COB_ID_REVIEW_VALUE_TEXT, _rpdo4Sync.COB_ID.ToString("X"), _rpdo4.COB_ID.ToString("X"), "-", _rpdo4Sync.COB_ID == _rpdo4.COB_ID));
            saving_values.Add(new MCSettings.Models.ValueInfo(RPDO_4_TRANSMISSION_TYPE_REVIEW_VALUE_TEXT, GetTextFromTransmissionType(_rpdo4Sync.TransmissionType), GetTextFromTransmissionType(_rpdo4.TransmissionType), "-", _rpdo4Sync.TransmissionType == _rpdo4.TransmissionType));
            AddMappingParameterToSavingValues(saving_values, _rpdo4);

            // Collapsing runs only after all rows exist, because each call searches the whole list
            // by row name. For each PDO it uses the active row as the first row and the mapping
            // row as the last.
            RegroupSavingValuesIfPossible(saving_values, TPDO_1_ACTIVE_REVIEW_VALUE_TEXT, TPDO_1_MAPPING_OBJECT_REVIEW_VALUE_TEXT, TPDO_1_NAME_TEXT);
            RegroupSavingValuesIfPossible(saving_values, TPDO_2_ACTIVE_REVIEW_VALUE_TEXT, TPDO_2_MAPPING_OBJECT_REVIEW_VALUE_TEXT, TPDO_2_NAME_TEXT);
            RegroupSavingValuesIfPossible(saving_values, TPDO_3_ACTIVE_REVIEW_VALUE_TEXT, TPDO_3_MAPPING_OBJECT_REVIEW_VALUE_TEXT, TPDO_3_NAME_TEXT);
            RegroupSavingValuesIfPossible(saving_values, TPDO_4_ACTIVE_REVIEW_VALUE_TEXT, TPDO_4_MAPPING_OBJECT_REVIEW_VALUE_TEXT, TPDO_4_NAME_TEXT);
            RegroupSavingValuesIfPossible(saving_values, RPDO_1_ACTIVE_REVIEW_VALUE_TEXT, RPDO_1_MAPPING_OBJECT_REVIEW_VALUE_TEXT, RPDO_1_NAME_TEXT);
            RegroupSavingValuesIfPossible(saving_values, RPDO_2_ACTIVE_REVIEW_VALUE_TEXT, RPDO_2_MAPPING_OBJECT_REVIEW_VALUE_TEXT, RPDO_2_NAME_TEXT);
            RegroupSavingValuesIfPossible(saving_values, RPDO_3_ACTIVE_REVIEW_VALUE_TEXT, RPDO_3_MAPPING_OBJECT_REVIEW_VALUE_TEXT, RPDO_3_NAME_TEXT);
            RegroupSavingValuesIfPossible(saving_values, RPDO_4_ACTIVE_REVIEW_VALUE_TEXT, RPDO_4_MAPPING_OBJECT_REVIEW_VALUE_TEXT, RPDO_4_NAME_TEXT);

            // A summary row made by regrouping is marked in sync, so a fully unchanged PDO
            // disappears entirely from the changed-only list.
            if (bOnlyChanged)
            {
                // The filter fills a new collection rather than removing from `saving_values`
                // while it is being enumerated.
                ObservableCollection<MCSettings.Models.ValueInfo> values = new ObservableCollection<MCSettings.Models.ValueInfo>();

                foreach (MCSettings.Models.ValueInfo value in saving_values)
                {
                    if (!value.IsSync)
                    {
                        values.Add(value);
                    }
                }

                saving_values = values;
            }

            return saving_values;
        }

        /// <summary>
        /// Scans for the row named `initialName`, collects it and every following row up to and
        /// including the row named `finalName`. If every collected row is in sync, it removes them
        /// and inserts one summary row where the block began. For example, if TPDO1's six rows sit
        /// at positions 0 to 5 and all match, they are replaced by one row at position 0, and the
        /// list shrinks by five.
        /// </summary>
        private void RegroupSavingValuesIfPossible(ObservableCollection<MCSettings.Models.ValueInfo> saving_values, String initialName, String finalName, String pdoName)
        {
            List<MCSettings.Models.ValueInfo> pdoSaveValues = new List<MCSettings.Models.ValueInfo>();
            // `inside` is true only between the first and last row names, so rows belonging to
            // other PDOs are not collected.
            Boolean inside = false;
            int lastPosition = 0;

            for (int i = 0; i < saving_values.Count; i++)
            {
                if (saving_values[i].Name == initialName)
                {
                    inside = true;
                    // Remembers where the block starts so that the summary row can take its place.
                    lastPosition = i;
                }

                if (inside)
                {
                    pdoSaveValues.Add(saving_values[i]);
                }

                if (saving_values[i].Name == finalName)
                {
                    Boolean allSame = true;
                    // A single differing row keeps the whole block expanded, so the user sees
                    // every parameter of a PDO that changed.
                    foreach (MCSettings.Models.ValueInfo valueInfo in pdoSaveValues) allSame = allSame && valueInfo.IsSync;
                    if (allSame)
                    {
                        foreach (MCSettings.Models.ValueInfo valueInfo in pdoSaveValues) saving_values.Remove(valueInfo);
                        // The summary row carries the PDO's display name, the same "no changes"
                        // text in both columns, and a true in-sync flag.
                        saving_values.Insert(lastPosition, new MCSettings.Models.ValueInfo(pdoName, NO_CHANGES_DETECTED_TEXT, NO_CHANGES_DETECTED_TEXT, "-", true));
                    }
                    inside = false;
                }
            }
        }

        /// <summary>
        /// Maps the boolean to the localized yes/no text used in the review columns.
        /// </summary>
        private String GetYesNoValueFromBool(Boolean value)
        {
            if (value) return YES_TEXT;
            else return NO_TEXT;
        }

        /// <summary>
        /// Maps each handled transmission type to its label. Any other value yields an empty
        /// string; the row's equality flag still compares the enum values themselves.
        /// </summary>
        private String GetTextFromTransmissionType(PDOTransmissionType pdoTransmissionType)
        {
            String text = "";
            switch (pdoTransmissionType)
            {
                case PDOTransmissionType.AcyclicUncSynchronous:
                    text = TRANSMISSION_TYPE_TPDO_SYNC_ACYCLIC_TEXT;
                    break;
                case PDOTransmissionType.CyclicSynchronous:
                    text = TRANSMISSION_TYPE_TPDO_SYNC_CYCLIC_TEXT;
                    break;
                case PDOTransmissionType.FirstEventRemote:
                    text = TRANSMISSION_TYPE_TPDO_RTR_ONLY_TEXT;
                    break;
                case PDOTransmissionType.FirstEventMC:
                    text = TRANSMISSION_TYPE_TPDO_EVENT_DRIVEN_TEXT;
                    break;
                case PDOTransmissionType.CyclicSemiSynchronous:
                    text = TRANSMISSION_TYPE_RPDO_SYNC_TEXT;
                    break;
                case PDOTransmissionType.CyclicAsynchronous:
                    text = TRANSMISSION_TYPE_RPDO_ASYNC_TEXT;
                    break;
                default:
                    break;
            }

            return text;
        }

        /// <summary>
        /// Builds one row listing the mapped-object names of both objects side by side and reports
        /// whether the two lists differ. It walks the positions up to the longer list's length.
        /// Where only one list has an entry, the other column shows the empty-entry text and the
        /// row counts as different. With two empty lists the loop does not run, both columns keep
        /// the no-mapping text, and the row is in sync.
        /// </summary>
        private void AddMappingParameterToSavingValues(ObservableCollection<MCSettings.Models.ValueInfo> saving_values, MCManager.Models.SettingsPDO pdo)
        {
            // The counterpart returned here feeds the first column, while `pdo` feeds the second.
            MCManager.Models.SettingsPDO syncPdo = GetAssociatedSyncSetting(pdo);

            // Both columns start with the no-mapping placeholder. The first appended entry
            // replaces it; later entries follow a blank line.
            String pdoValue = PDO_NO_MAPPING_OBJECTS_REVIEW_VALUE_TEXT;
            String driveValue = PDO_NO_MAPPING_OBJECTS_REVIEW_VALUE_TEXT;
            Boolean isDifferent = false;
            for (int indexMappedObject = 0; indexMappedObject < Math.Max(pdo.MappedObjects.Count, syncPdo.MappedObjects.Count); indexMappedObject++)
            {
                // Both lists have an entry at this index, so the names are placed side by side and
                // compared.
                if (pdo.MappedObjects.Count > indexMappedObject && syncPdo.MappedObjects.Count > indexMappedObject)
                {
                    if (pdoValue == PDO_NO_MAPPING_OBJECTS_REVIEW_VALUE_TEXT) pdoValue = "";
                    else pdoValue += Environment.NewLine + Environment.NewLine;
                    pdoValue += syncPdo.MappedObjects[indexMappedObject].Name;

                    if (driveValue == PDO_NO_MAPPING_OBJECTS_REVIEW_VALUE_TEXT) driveValue = "";
                    else driveValue += Environment.NewLine + Environment.NewLine;
                    driveValue += pdo.MappedObjects[indexMappedObject].Name;

                    // When one name spans lines and the other does not, one NewLine is added to
                    // the shorter side so that later entries start on the same line in both
                    // columns. The padding is a single line whatever the longer name's line count.
                    if (syncPdo.MappedObjects[indexMappedObject].Name.Contains(Environment.NewLine) && !pdo.MappedObjects[indexMappedObject].Name.Contains(Environment.NewLine))
                    {
                        driveValue += Environment.NewLine;
                    }
                    else if (!syncPdo.MappedObjects[indexMappedObject].Name.Contains(Environment.NewLine) && pdo.MappedObjects[indexMappedObject].Name.Contains(Environment.NewLine))
                    {
                        pdoValue += Environment.NewLine;
                    }

                    // Names are compared by position, so the same objects in a different order
                    // still mark the mapping as changed.
                    isDifferent = isDifferent || (syncPdo.MappedObjects[indexMappedObject].Name != pdo.MappedObjects[indexMappedObject].Name);
                }
                else if (pdo.MappedObjects.Count <= indexMappedObject && syncPdo.MappedObjects.Count > indexMappedObject)
                {
                    if (pdoValue == PDO_NO_MAPPING_OBJECTS_REVIEW_VALUE_TEXT) pdoValue = "";
                    else pdoValue += Environment.NewLine + Environment.NewLine;
                    pdoValue += syncPdo.MappedObjects[indexMappedObject].Name;

                    if (driveValue == PDO_NO_MAPPING_OBJECTS_REVIEW_VALUE_TEXT) driveValue = "";
                    else driveValue += Environment.NewLine + Environment.NewLine;
                    // The empty-entry text fills the missing side, and it is padded when the Sync
                    // name spans lines.
                    driveValue += PDO_EMPTY_MAPPING_OBJECT_REVIEW_VALUE_TEXT;

                    if (syncPdo.MappedObjects[indexMappedObject].Name.Contains(Environment.NewLine))
                    {
                        driveValue += Environment.NewLine;
                    }

                    isDifferent = true;
                }
                else if (pdo.MappedObjects.Count > indexMappedObject && syncPdo.MappedObjects.Count <= indexMappedObject)
                {
                    if (pdoValue == PDO_NO_MAPPING_OBJECTS_REVIEW_VALUE_TEXT) pdoValue = "";
                    else pdoValue += Environment.NewLine + Environment.NewLine;
                    pdoValue += PDO_EMPTY_MAPPING_OBJECT_REVIEW_VALUE_TEXT;

                    if (driveValue == PDO_NO_MAPPING_OBJECTS_REVIEW_VALUE_TEXT) driveValue = "";
                    else driveValue += Environment.NewLine + Environment.NewLine;
                    driveValue += pdo.MappedObjects[indexMappedObject].Name;

                    if (pdo.MappedObjects[indexMappedObject].Name.Contains(Environment.NewLine))
                    {
                        pdoValue += Environment.NewLine;
                    }

                    isDifferent = true;
                }
            }

            // The in-sync flag is the inverse of `isDifferent`, so any mismatch found in the loop
            // marks the row as changed.
            saving_values.Add(new MCSettings.Models.ValueInfo(GetMappingObjectReviewValueTextFromPDO(pdo), pdoValue, driveValue, "-", !isDifferent));
        }

        /// <summary>
        /// Picks the mapping row label by comparing `pdo` with `==` against each of the eight PDO
        /// fields in turn. A PDO that matches none of them gets an empty label.
        /// </summary>
        private String GetMappingObjectReviewValueTextFromPDO(MCManager.Models.SettingsPDO pdo)
        {
            String value = "";

            // These labels must equal the final names passed to `RegroupSavingValuesIfPossible`,
            // or that PDO's block is never collapsed.
            if (pdo == _tpdo1) value = TPDO_1_MAPPING_OBJECT_REVIEW_VALUE_TEXT;
            else if (pdo == _tpdo2) value = TPDO_2_MAPPING_OBJECT_REVIEW_VALUE_TEXT;
            else if (pdo == _tpdo3) value = TPDO_3_MAPPING_OBJECT_REVIEW_VALUE_TEXT;
            else if (pdo == _tpdo4) value = TPDO_4_MAPPING_OBJECT_REVIEW_VALUE_TEXT;
            else if (pdo == _rpdo1) value = RPDO_1_MAPPING_OBJECT_REVIEW_VALUE_TEXT;
            else if (pdo == _rpdo2) value = RPDO_2_MAPPING_OBJECT_REVIEW_VALUE_TEXT;
            else if (pdo == _rpdo3) value = RPDO_3_MAPPING_OBJECT_REVIEW_VALUE_TEXT;
            else if (pdo == _rpdo4) value = RPDO_4_MAPPING_OBJECT_REVIEW_VALUE_TEXT;

            return value;
        }

        #endregion

        #region Toolbar

        /// <summary>
        /// Adds this view's buttons to the shared toolbar. Status updates are switched off while
        /// the items change and switched back on at the end, as well as on the early return.
        /// </summary>
        private void addToolbarIcons()
        {
            Toolbar.Instance.UpdateStatusEnabled = false;

            _upperToolbarItems = Toolbar.Instance.UpperItems;
            if (_upperToolbarItems == null) _upperToolbarItems = new ObservableCollection<IToolbarElement>();
            // Copies the upper items before adding anything, so `removeToolbarIcons` can restore
            // the toolbar as it was before this view.
            _upperToolbarItemsBak = new ObservableCollection<IToolbarElement>(_upperToolbarItems);

            _lowerToolbarItems = Toolbar.Instance.LowerItems;
            if (_lowerToolbarItems == null) _lowerToolbarItems = new ObservableCollection<IToolbarElement>();

            // Without a drive object nothing is added, and only the status flag is toggled.
            if (_myMC != null)
            {
                ToolbarButton buttonMotion = new ToolbarButton("MotionButton", "Motion", "../Resources/motion.png", "Open Motion for Current Drive", null);
                _upperToolbarItems.Add(buttonMotion);

                ToolbarButton buttonScope = new ToolbarButton("ScopeButton", "Scope", "../Resources/scope.png", "Open Scope for Current Drive", null);
                _upperToolbarItems.Add(buttonScope);

                ToolbarButton buttonComposer = new ToolbarButton("ComposerButton", "Composer", "../Resources/composer.png", "Open Composer for Current Drive", null);
                _upperToolbarItems.Add(buttonComposer);

                ToolbarButton buttonUnitsConverter = new ToolbarButton("UnitsButton", "Units converter", "../Resources/converter.png", "Convert values between different units", null);
                _upperToolbarItems.Add(buttonUnitsConverter);

                ToolbarSeparator separatorTools = new ToolbarSeparator("ToolsSeparator");
                _upperToolbarItems.Add(separatorTools);

                // Starts as Unknown so that a state with no special handling still gets the
                // default enable/fault-reset setup.
                EStateMachineStatusManaged eStatus = EStateMachineStatusManaged.Unknown;

                // Try to get status
                try
                {
                    // Get status of the drive
                    eStatus = _myMC.getCurrentState();
                }
                catch (Exception)
                {
                    // If reading the drive state throws, the tool buttons and separator already
                    // added stay, but no enable, fault-reset, upload or download buttons are
                    // added.
                    Toolbar.Instance.UpdateStatusEnabled = true;
                    return;
                }

                // Try ENABLE / DISABLE + FAULT RESET buttons
                try
                {
                    // Both enable and disable use `ToolbarEnableCommand`; only the label, icon and
                    // description change. In OperationEnabled the Disable variant is shown and
                    // fault reset is off. In Fault, enable is off and fault reset is on. In every
                    // other state, enable is on and fault reset is off.
                    ToolbarButton buttonEnable = new ToolbarButton("EnableButton", ResourceTexts.EnableMotorText, "../Resources/toolbar_enable.png", ResourceTexts.EnableMotorDescriptionText, ToolbarEnableCommand);
                    ToolbarButton buttonFaultReset = new ToolbarButton("FaultResetButton", "Fault Reset", "../Resources/toolbar_freset.png", "Execute Fault Reset", FaultResetCommand);

                    // Offer "Disable" if motor is enabled
                    if (eStatus == EStateMachineStatusManaged.OperationEnabled)
                    {
                        buttonEnable = new ToolbarButton("EnableButton", ResourceTexts.DisableMotorText, "../Resources/toolbar_disable.png", ResourceTexts.DisableMotorDescriptionText, ToolbarEnableCommand);
                        buttonEnable.IsEnabled = true;
                        buttonFaultReset.IsEnabled = false;
                    }
                    else if (eStatus == EStateMachineStatusManaged.Fault)
                    {
                        buttonEnable.IsEnabled = false;
                        buttonFaultReset.IsEnabled = true;
                    }
                    else
                    {
                        buttonEnable.IsEnabled = true;
                        buttonFaultReset.IsEnabled = false;
                    }

                    _upperToolbarItems.Add(buttonEnable);

                    ToolbarSeparator separatorEnable = new ToolbarSeparator("EnableSeparator");
                    _upperToolbarItems.Add(separatorEnable);

                    _upperToolbarItems.Add(buttonFaultReset);

                    ToolbarSeparator separatorFaultReset = new ToolbarSeparator("FaultResetSeparator");
                    _upperToolbarItems.Add(separatorFaultReset);
                }
                catch (Exception)
                {
                }

                // Saving goes through `ReviewValuesCommand` rather than writing directly, which is
                // where the review rows built above come into play.
                ToolbarButton buttonSave = new ToolbarButton("PDOSaveButton", "Download 'PDO' Settings to Drive", "../Resources/download.png", "Save values to Drive", ReviewValuesCommand);
                ToolbarButton buttonLoad = new ToolbarButton("PDOLoadButton", "Upload 'PDO' Settings from Drive", "../Resources/upload.png", "Load values from Drive", ReadValuesCommand);
                // Load is added before Save, which fixes their order in the lower toolbar.
                _lowerToolbarItems.Add(buttonLoad);
                _lowerToolbarItems.Add(buttonSave);

                // The lower list is assigned back to the toolbar and made visible; the upper list
                // is never reassigned here.
                Toolbar.Instance.LowerItems = _lowerToolbarItems;
                Toolbar.Instance.IsLowerVisible = true;
            }

            Toolbar.Instance.UpdateStatusEnabled = true;
        }

        /// <summary>
        /// Undoes `addToolbarIcons` and relies on the backup it took. The live upper list is
        /// cleared and replaced by that backup, and the lower items are cleared and hidden.
        /// </summary>
        private void removeToolbarIcons()
        {
            Toolbar.Instance.UpdateStatusEnabled = false;

            // Clearing before reassigning empties the collection the toolbar was showing; the
            // backup is a separate collection and keeps its items.
            Toolbar.Instance.UpperItems.Clear();
            Toolbar.Instance.UpperItems = _upperToolbarItemsBak;
            if (Toolbar.Instance.LowerItems != null) Toolbar.Instance.LowerItems.Clear();
            Toolbar.Instance.IsLowerVisible = false;

            Toolbar.Instance.UpdateStatusEnabled = true;
        }

        #endregion

        #region Error Window

        /// <summary>
        /// Shows a modal error dialog centred on the main window, but only while
        /// `_myMC.ConnectionLost` is false, so no dialogs appear once the drive connection is gone.
        /// </summary>
        public void ShowError(String sHeader, String sMessage)
        {
            if (!_myMC.ConnectionLost)
            {
                MCManager.Views.UserInteractionWindow uwView = new MCManager.Views.UserInteractionWindow(MCManager.Views.UserWindowType.Error, sHeader, sMessage);
                uwView.Owner = System.Windows.Application.Current.MainWindow; uwView.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                uwView.ShowDialog();
            }
        }

        #endregion
    }
}
