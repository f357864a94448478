/*
 * Pushes the edited IO settings held in _settings to the controller through _myMC and records what
 * the device confirmed. It works in blocks, in this order: analog outputs, digital input polarity,
 * digital outputs, input switch mapping, output signal mapping, and the automatic analog output. A
 * setting is written only when its entry in the caller's ValueInfo list is present and IsActive.
 * After a write, the confirmed SyncValue (or, in the mapping-register branches, the edited value
 * itself) is copied into _settingsSynch. The UI colours compare _settingsSynch against _settings.
 * Each write result goes into ioResults, which feeds error printing, the controller's synchronized
 * network values and an optional final commit.
 */
namespace MCSettings.ViewModels
{
    using Microsoft.Practices.Prism.Regions;
    using MCManager.Models;
    using MCSettings.Models;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using MCLocalization.Resources;

    public partial class IOSettingsViewModel : Telerik.Windows.Controls.ViewModelBase, INavigationAware, IRegionMemberLifetime
    {
        // Method to Save Values, it is assumed that values at the ViewModel live Collections already contains the updated information
        public void OnSaveValues(object arg)
        {
            //Check if arg is valid
            if (arg == null) return;

            // arg must be a List<Object> whose element 0 converts to bool and whose element 1 is
            // an ObservableCollection<ValueInfo>. These casts and ElementAt calls sit outside
            // every try block, so a wrongly shaped argument throws back to the caller before
            // anything is written.
            List<Object> arg_list = (List<Object>)arg;
            // Convert.ToBoolean accepts a bool, or a string such as "True" or "False". A null
            // element gives false, so no commit happens.
            bool CommitParameters = System.Convert.ToBoolean(arg_list.ElementAt(0));
            // infoValues is the review list of changed settings. Every block below looks up its
            // entry by display name and writes only when that entry exists and IsActive is true.
            ObservableCollection<ValueInfo> infoValues = (ObservableCollection<ValueInfo>)arg_list.ElementAt(1);
            //Create the object variable used to store the write results for the MC object
            ObservableCollection<MCObjectIOResult> ioResults = new ObservableCollection<MCObjectIOResult>();

            // The outer try catches anything the inner blocks do not. The switch, mapping and
            // automatic-output sections have no try of their own, so an exception there skips
            // every later block and cancels the commit. Results already gathered in ioResults are
            // still processed after the catch.
            try
            {
                //Parse all the values and check each parameter if available for modifications
                #region Analog Outputs
                try
                {
                    for (int i = 0; i < _settings.AnalogOutputs.Count; i++)
                    {
                        // io_value carries the edited Index and Value for this analog output.
                        MCManager.Models.IOTypeValue io_value = _settings.AnalogOutputs.ElementAt(i);
                        // The lookup key uses the decimal index. For example, an output with Index
                        // 3 matches the entry named "Analog Output 3".
                        ValueInfo info = infoValues.FirstOrDefault(value => value.Name == "Analog Output " + io_value.Index.ToString());
                        // Outputs that are missing from the review list or inactive are skipped,
                        // and their synchronized value is left as it was.
                        if(info != null && info.IsActive)
                        {
                            MCObjectIOResult writeResult = null;
                            // The sub-index is always at least two hex digits. An index below 16
                            // gets a "0x0" prefix, so 10 becomes "0x0A". Index 16 takes the else
                            // branch and becomes "0x10".
                            if (io_value.Index < 16)
                            {
                                // A null lookup silently skips this output: nothing is written and
                                // nothing is added to ioResults.
                                MCObject obj = _myMC.getObjectByIndex("0x2a04", "0x0" + io_value.Index.ToString("X"));
                                if(obj != null)
                                {
                                    // The value is sent as the default string form of the edited
                                    // number.
                                    obj.Value = io_value.Value.ToString();
                                    writeResult = _myMC.writeMCObjectToNetworkConfirmed(obj);
                                }
                                
                            }
                            else
                            {
                                // Same write as above, for indexes of 16 and over, which already
                                // format to two or more hex digits.
                                MCObject obj = _myMC.getObjectByIndex("0x2a04", "0x" + io_value.Index.ToString("X"));
                                if (obj != null)
                                {
                                    obj.Value = io_value.Value.ToString();
                                    writeResult = _myMC.writeMCObjectToNetworkConfirmed(obj);
                                }
                            }
                            // Only a performed write updates the synchronized copy. This holds
                            // whether or not the result reports an error, and such errors surface
                            // later through getErrorsfromIOResult.
                            if (writeResult != null)
                            {
                                // SyncValue is the value the controller confirmed, parsed as an
                                // unsigned 32-bit number and stored as the new synchronized output
                                // value.
                                UInt32 synchValue = _dt.getNumericValueU32(writeResult.Object.SyncValue);
                                this._settingsSynch.AnalogOutputs.ElementAt(i).Value = synchValue;
                                ioResults.Add(writeResult);
                            }
                        }
                    }

                    //Validate the Objects Values to the Configured local Objects and Update for new synch objects
                    //Also update the Color of the User Interface
                    this.OnPropertyChanged("AnalogOutputs");
                    // The colour refresh runs after the property notification so it compares the
                    // freshly synchronized values with the edited ones.
                    UpdateAnalogOutputsColor();
                }
                catch (Exception ex)
                {
                    // A failure here is shown but does not stop later blocks and does not clear
                    // CommitParameters.
                    ShowError("Error found", ex.Message);
                }
                #endregion
                
                #region Digital Input Polarity
                // This block runs only when the input polarity object was loaded. It builds one
                // 16-bit polarity word from the per-input settings.
                try
                {
                    // When the object was not loaded, the whole input-polarity block is skipped
                    // with no message.
                    if(this._digitalInputsPolarity_mcObj != null)
                    {
                        //Get Value from Drive
                        UInt16 readedValue = _dt.getNumericValueU16(this._digitalInputsPolarity_mcObj.Value);
                        

                        //Obtain the Digital Polarity value to write
                        UInt16 polarity = GetDigitalInputsPolarity(this._settings.DigitalInputs, readedValue);
                        // The new polarity is computed from the edited DigitalInputs and the word
                        // parsed from the object's current Value. It is then stored as a decimal
                        // string before the write.
                        this._digitalInputsPolarity_mcObj.Value = polarity.ToString();
                        //Write Polarity Value
                        MCObjectIOResult result = _myMC.writeMCObjectToNetworkConfirmed(this._digitalInputsPolarity_mcObj);
                        if (result.ErrorFound)
                            throw new Exception();
                        //get the checked Output
                        readedValue = _dt.getNumericValueU16(result.Object.Value);
                        // Both the written Value and the confirmed SyncValue are handed to
                        // UpdateDigitalInputsPolarity, which refreshes the synchronized input
                        // polarities from them.
                        UInt16 syncValue = _dt.getNumericValueU16(result.Object.SyncValue);
                        //Update the synch values with the Outputs
                        UpdateDigitalInputsPolarity(readedValue, syncValue);
                        //Add object result to collection
                        ioResults.Add(result);

                        //Notify Collections Changed, and finally update the color status
                        this.OnPropertyChanged("DigitalInputs");
                        // As with the analog block, colours are refreshed after the collection
                        // notification.
                        UpdateDigitalInputsPolarityColor();
                    }
                }
                catch (Exception ex)
                {
                    // An error here is only shown; later blocks still run and the commit is not
                    // cancelled.
                    ShowError("Error found", ex.Message);
                }
                #endregion

                #region Digital Outputs Settings
                uint digitalOutputsMask = UInt32.MaxValue;
                // When the hardware-config object exists, its confirmed SyncValue replaces the
                // all-ones default.
                if (this._DOutsMask_HConfig_mcObj != null)
                {
                    // The hardware mask comes from SyncValue, the last value confirmed by the
                    // device, not from a fresh read.
                    digitalOutputsMask = this._dt.getNumericValueU32(this._DOutsMask_HConfig_mcObj.SyncValue);
                }
                // DOutsMask also acts as a flag: while it is null, the mask has not been read yet,
                // and the catch block must not write anything back.
                string DOutsMask = null;
                // Sequence: read and save the current mask, write the new mask, then the values,
                // then the polarity. Next, re-read the values and rebuild the synchronized
                // outputs, and finally restore the saved mask.
                try
                {
                    // The block needs both the values object and the mask object. If either is
                    // missing, digital outputs are not written at all.
                    if(this._DOutsValues_mcObj != null && this._DOutsMask_mcObj != null)
                    {
                        //We need to store the digital outputs Mask, because the mask changes depending on the controller configuration, in this case if the digital outs ar etoggled
                        //The mask must be updated to display the hardware outputs available for writing, that why is stored the Old Mask value and then compare with the new one to check
                        //wich digital output was lost keeping it active
                        MCObjectIOResult DOutsMaskReadResult = _myMC.readMCObjectFromNetworkConfirmed(this._DOutsMask_mcObj);
                        // A failed mask read aborts before any output is written. DOutsMask is
                        // still null, so the catch does not restore anything.
                        if (DOutsMaskReadResult.ErrorFound)
                            throw new Exception();
                        // The string is kept verbatim so the exact original mask can be written
                        // back on both the success path and the failure path.
                        DOutsMask = DOutsMaskReadResult.Object.Value;

                        
                        //Obtain the Collection With Digital Outputs
                        ObservableCollection<IOTypeValue> digitalOutputs2Write = getDOutputs2Save(infoValues);

                        //Obtain the 32bit Register for the Values
                        this._DOutsValues_mcObj.Value = getValueFromDigitalIO(digitalOutputs2Write);

                        //Write the Mask for the Configurable Outputs
                        this._DOutsMask_mcObj.Value = getMaskFromDigitalIO(this._settings.DigitalOutputs);

                        //Write Values into Controller
                        MCObjectIOResult DOutsMaskWriteResult = _myMC.writeMCObjectToNetworkConfirmed(this._DOutsMask_mcObj);
                        // The mask is written before the values. Neither result is checked for
                        // ErrorFound here; both go into ioResults and are reported later.
                        MCObjectIOResult DOutsValuesWriteResult = _myMC.writeMCObjectToNetworkConfirmed(this._DOutsValues_mcObj);
                        //Add results to the collection
                        ioResults.Add(DOutsMaskWriteResult);
                        // Both write results are recorded, even though the values object is read
                        // again below.
                        ioResults.Add(DOutsValuesWriteResult);

                        //Write the Polarity
                        MCObjectIOResult DOutsPolarityResult = null;
                        if(this._digitalOutputsPolarity_mcObj != null)
                        {
                            //Do the Similar formula to obtain the Inputs Polarity, to obtain De Digital Outputs Polarity in 16bit Value
                            UInt16 hardwareDigitalOutputsPolarityValue = this._dt.getNumericValueU16(this._digitalOutputsPolarity_mcObj.Value);
                            // The new output polarity is computed from the edited DigitalOutputs
                            // and the word parsed from the object's cached Value.
                            UInt16 kyDigitalOutputsPolarity = GetDigitalOutputsPolarity(this._settings.DigitalOutputs, hardwareDigitalOutputsPolarityValue);
                            this._digitalOutputsPolarity_mcObj.Value = "0x" + kyDigitalOutputsPolarity.ToString("X");
                            //Write the FINAL Digital Outputs Polarity
                            DOutsPolarityResult = _myMC.writeMCObjectToNetworkConfirmed(this._digitalOutputsPolarity_mcObj);
                        }

                        //Get Value from the Final Polarity Register
                        UInt16 digitalOutputsPolarity = 0;
                        // The synchronized polarity comes from the device's confirmed SyncValue,
                        // and only when a polarity write was made.
                        if (DOutsPolarityResult != null)
                        {
                            // This 16-bit confirmed polarity is what CreateDigitalOutputsFromValue
                            // uses to rebuild the synchronized outputs.
                            digitalOutputsPolarity = _dt.getNumericValueU16(DOutsPolarityResult.Object.SyncValue);
                            //Add result for polarity register to the write results list
                            ioResults.Add(DOutsPolarityResult);
                        }

                        //Get the value of the Final Digital Outputs, if there is no error in the 32 bit Register
                        DOutsValuesWriteResult = _myMC.readMCObjectFromNetworkConfirmed(this._DOutsValues_mcObj);
                        // The values object is read back from the device after all the writes. Its
                        // confirmed 32-bit SyncValue is the source for the synchronized outputs.
                        // This read result is not added to ioResults.
                        UInt32 digitalOutputsTemp = _dt.getNumericValueU32(DOutsValuesWriteResult.Object.SyncValue);
                        // Only the upper 16 bits are kept as output states. For example,
                        // 0x00050000 shifted right by 16 gives 0x0005. The lower half is dropped,
                        // which the comment below explains.
                        digitalOutputsTemp = digitalOutputsTemp >> 16;

                        //Only transforme the Important values from the 32 bit register to ky values, values suchas SetPoint Source or Enable, will not be transformed
                        this._settingsSynch.DigitalOutputs = CreateDigitalOutputsFromValue(digitalOutputsTemp, digitalOutputsMask, digitalOutputsPolarity);

                        //Finally Write Back the Old Mask 
                        this._DOutsMask_mcObj.Value = DOutsMask;
                        _myMC.writeMCObjectToNetworkConfirmed(this._DOutsMask_mcObj);

                        //Update the Color Status
                        this.OnPropertyChanged("DigitalOutputs");
                        // The colour update runs after the new synchronized collection is in
                        // place.
                        UpdateDigitalOutputsPolarityColor();

                    }
                }
                catch (Exception ex)
                {
                    //Write Back the Old Mask if it was already read
                    if (DOutsMask != null && this._DOutsMask_mcObj != null)
                    {
                        this._DOutsMask_mcObj.Value = DOutsMask;
                        _myMC.writeMCObjectToNetworkConfirmed(this._DOutsMask_mcObj);
                    }
                    // The UI is notified and recoloured even on failure, because some writes may
                    // already have changed the synchronized state.
                    this.OnPropertyChanged("DigitalOutputs");
                    UpdateDigitalOutputsPolarityColor();
                    // The error is shown, and execution continues with the switch sections. The
                    // commit is not cancelled.
                    ShowError("Error found", ex.Message);
                }
                #endregion
                //Continue only if Parameters are Available
                if (this._isAvailableGPIOMappingParameters)
                {
                    #region Positive Switch
                    // In this branch, the inputs are mapped through per-index entries of the GPI
                    // mapping register. All five old entries are cleared first, and only then are
                    // the new ones written. Per signal, this order would break swaps. For example,
                    // if Positive moves from index 2 to 3 and Negative from 3 to 2, clearing
                    // Negative's old 3 after writing Positive to 3 would erase it. With
                    // clear-all-then-write, 2 and 3 are cleared, then 3 gets 1 and 2 gets 2.
                    ValueInfo PositiveSwitchInfo = infoValues.FirstOrDefault(value => value.Name == "Positive Switch");
                    if (PositiveSwitchInfo != null && PositiveSwitchInfo.IsActive)
                    {
                        //Obtain the Older Index and Write into IndexRegister
                        byte oldIndex = GetIndexFromSwitchValue(this._settingsSynch.PositiveSwitch);
                        // The old index comes from the synchronized switch value, which is what
                        // the device currently holds. An index of 0 is skipped, so nothing is
                        // cleared.
                        if (oldIndex != 0)
                        {
                            // Unlike the analog block, obj is used without a null check. A lookup
                            // that returns null throws into the outer catch, which skips all later
                            // blocks and the commit.
                            MCObject obj = _myMC.getObjectByIndex(REGISTER_GPI_MAPPING_PARAMETER_INDEX, "0x" + oldIndex.ToString("X"));
                            // Writing "0" to the old index entry removes the signal from that
                            // input.
                            obj.Value = "0";
                            // The clear result is recorded. The synchronized switch is updated
                            // only in the second phase below.
                            var zero_result = _myMC.writeMCObjectToNetworkConfirmed(obj);
                            // The variable names this a zero write, and the result joins the
                            // others for error reporting.
                            ioResults.Add(zero_result);
                        }
                    }

                    #endregion

                    #region Negative Switch
                    // Same clearing step for the negative switch. It must finish before any new
                    // mapping is written.
                    ValueInfo NegativeSwitchInfo = infoValues.FirstOrDefault(value => value.Name == "Negative Switch");
                    if (NegativeSwitchInfo != null && NegativeSwitchInfo.IsActive)
                    {
                        //Obtain the Older Index and Write into IndexRegister
                        byte oldIndex = GetIndexFromSwitchValue(this._settingsSynch.NegativeSwitch);
                        if (oldIndex != 0)
                        {
                            MCObject obj = _myMC.getObjectByIndex(REGISTER_GPI_MAPPING_PARAMETER_INDEX, "0x" + oldIndex.ToString("X"));
                            obj.Value = "0";
                            var zero_result = _myMC.writeMCObjectToNetworkConfirmed(obj);
                            ioResults.Add(zero_result);
                        }
                    }
                    #endregion

                    #region Home Switch
                    // Same clearing step for the home switch.
                    ValueInfo HomeSwitchInfo = infoValues.FirstOrDefault(value => value.Name == "Home Switch");
                    if (HomeSwitchInfo != null && HomeSwitchInfo.IsActive)
                    {
                        //Obtain the Older Index and Write into IndexRegister
                        byte oldIndex = GetIndexFromSwitchValue(this._settingsSynch.HomeSwitch);
                        if (oldIndex != 0)
                        {
                            // The entry at the old home-switch index is cleared in the same way.
                            MCObject obj = _myMC.getObjectByIndex(REGISTER_GPI_MAPPING_PARAMETER_INDEX, "0x" + oldIndex.ToString("X"));
                            obj.Value = "0";
                            var zero_result = _myMC.writeMCObjectToNetworkConfirmed(obj);
                            ioResults.Add(zero_result);
                        }
                    }
                    #endregion

                    #region Enable Signal
                    // Same clearing step for the enable signal, whose review entry is named "Motor
                    // Enable".
                    ValueInfo EnableSignalInfo = infoValues.FirstOrDefault(value => value.Name == "Motor Enable");
                    if (EnableSignalInfo != null && EnableSignalInfo.IsActive)
                    {
                        //Obtain the Older Index and Write into IndexRegister
                        byte oldIndex = GetIndexFromSwitchValue(this._settingsSynch.EnableSignal);
                        if (oldIndex != 0)
                        {
                            // The entry at the old enable index is cleared in the same way.
                            MCObject obj = _myMC.getObjectByIndex(REGISTER_GPI_MAPPING_PARAMETER_INDEX, "0x" + oldIndex.ToString("X"));
                            obj.Value = "0";
                            var zero_result = _myMC.writeMCObjectToNetworkConfirmed(obj);
                            ioResults.Add(zero_result);
                        }
                    }
                    #endregion

                    #region Fault Reset
                    // Same clearing step for the fault reset signal.
                    ValueInfo FaultResetInfo = infoValues.FirstOrDefault(value => value.Name == "Fault Reset");
                    if (FaultResetInfo != null && FaultResetInfo.IsActive)
                    {
                        //Obtain the Older Index and Write into IndexRegister
                        byte oldIndex = GetIndexFromSwitchValue(this._settingsSynch.FaultReset);
                        if (oldIndex != 0)
                        {
                            // The entry at the old fault-reset index is cleared, which completes
                            // the clearing phase before any new value is written.
                            MCObject obj = _myMC.getObjectByIndex(REGISTER_GPI_MAPPING_PARAMETER_INDEX, "0x" + oldIndex.ToString("X"));
                            obj.Value = "0";
                            var zero_result = _myMC.writeMCObjectToNetworkConfirmed(obj);
                            ioResults.Add(zero_result);
                        }
                    }
                    #endregion

                    #region Setting New Value in the GPI Mapping

                    //Write the New Ones, only if they are active
                    if (PositiveSwitchInfo != null && PositiveSwitchInfo.IsActive)
                    {
                        //Obtain the Index and Write into IndexRegister
                        byte newIndex = GetIndexFromSwitchValue(this._settings.PositiveSwitch);
                        // The new index comes from the edited settings. An index of 0 means
                        // nothing is written, which leaves the signal unassigned after the
                        // clearing phase.
                        if (newIndex != 0)
                        {
                            MCObject obj = _myMC.getObjectByIndex(REGISTER_GPI_MAPPING_PARAMETER_INDEX, "0x" + newIndex.ToString("X"));
                            // Each signal writes its own fixed code into its input's entry:
                            // positive 1, negative 2, home 3, enable 4, fault reset 5.
                            obj.Value = ((UInt16)1).ToString();
                            var zero_result = _myMC.writeMCObjectToNetworkConfirmed(obj);
                            ioResults.Add(zero_result);
                        }
                        // The synchronized value is copied straight from the edited value, not
                        // read back from SyncValue. The copy is made even when newIndex is 0.
                        this._settingsSynch.PositiveSwitch = this._settings.PositiveSwitch;
                    }

                    // Same assignment for the negative switch, with code 2.
                    if (NegativeSwitchInfo != null && NegativeSwitchInfo.IsActive)
                    {
                        //Obtain the Index and Write into IndexRegister
                        byte newIndex = GetIndexFromSwitchValue(this._settings.NegativeSwitch);
                        if (newIndex != 0)
                        {
                            // The entry at the new negative-switch index receives code 2.
                            MCObject obj = _myMC.getObjectByIndex(REGISTER_GPI_MAPPING_PARAMETER_INDEX, "0x" + newIndex.ToString("X"));
                            obj.Value = ((UInt16)2).ToString();
                            var zero_result = _myMC.writeMCObjectToNetworkConfirmed(obj);
                            ioResults.Add(zero_result);
                        }
                        this._settingsSynch.NegativeSwitch = this._settings.NegativeSwitch;
                    }

                    // Same assignment for the home switch, with code 3.
                    if (HomeSwitchInfo != null && HomeSwitchInfo.IsActive)
                    {
                        //Obtain the Index and Write into IndexRegister
                        byte newIndex = GetIndexFromSwitchValue(this._settings.HomeSwitch);
                        if (newIndex != 0)
                        {
                            // The entry at the new home-switch index receives code 3.
                            MCObject obj = _myMC.getObjectByIndex(REGISTER_GPI_MAPPING_PARAMETER_INDEX, "0x" + newIndex.ToString("X"));
                            obj.Value = ((UInt16)3).ToString();
                            var zero_result = _myMC.writeMCObjectToNetworkConfirmed(obj);
                            ioResults.Add(zero_result);
                        }
                        this._settingsSynch.HomeSwitch = this._settings.HomeSwitch;
                    }

                    // Same assignment for the enable signal, with code 4.
                    if (EnableSignalInfo != null && EnableSignalInfo.IsActive)
                    {
                        //Obtain the Index and Write into IndexRegister
                        byte newIndex = GetIndexFromSwitchValue(this._settings.EnableSignal);
                        if (newIndex != 0)
                        {
                            // The entry at the new enable index receives code 4.
                            MCObject obj = _myMC.getObjectByIndex(REGISTER_GPI_MAPPING_PARAMETER_INDEX, "0x" + newIndex.ToString("X"));
                            obj.Value = ((UInt16)4).ToString();
                            var zero_result = _myMC.writeMCObjectToNetworkConfirmed(obj);
                            ioResults.Add(zero_result);
                        }
                        this._settingsSynch.EnableSignal = this._settings.EnableSignal;
                    }

                    // Same assignment for the fault reset signal, with code 5.
                    if (FaultResetInfo != null && FaultResetInfo.IsActive)
                    {
                        //Obtain the Index and Write into IndexRegister
                        byte newIndex = GetIndexFromSwitchValue(this._settings.FaultReset);
                        if (newIndex != 0)
                        {
                            // The entry at the new fault-reset index receives code 5.
                            MCObject obj = _myMC.getObjectByIndex(REGISTER_GPI_MAPPING_PARAMETER_INDEX, "0x" + newIndex.ToString("X"));
                            obj.Value = ((UInt16)5).ToString();
                            var zero_result = _myMC.writeMCObjectToNetworkConfirmed(obj);
                            ioResults.Add(zero_result);
                        }
                        // The synchronized fault reset is copied from the edited value, which ends
                        // the mapping branch.
                        this._settingsSynch.FaultReset = this._settings.FaultReset;
                    }

                    #endregion
                }
                else
                {
                    #region Positive Switch
                    // Without the mapping register, each switch has a dedicated object that holds
                    // the input index directly. Only positive, negative and home are handled here;
                    // enable and fault reset are not written in this branch.
                    ValueInfo PositiveSwitchInfo = infoValues.FirstOrDefault(value => value.Name == "Positive Switch");
                    // The dedicated object must be loaded; otherwise the switch is skipped
                    // silently.
                    if (PositiveSwitchInfo != null && PositiveSwitchInfo.IsActive && this._positiveSwitch_mcObj != null)
                    {
                        //Obtain the Index and Write into IndexRegister
                        byte newIndex = GetIndexFromSwitchValue(this._settings.PositiveSwitch);
                        // The index is written as a hex string, for example 10 becomes "0x A"
                        // without the space, that is "0xA".
                        this._positiveSwitch_mcObj.Value = "0x" + newIndex.ToString("X");
                        // The result is used without checking ErrorFound. Its SyncValue is still
                        // parsed below.
                        var result = _myMC.writeMCObjectToNetworkConfirmed(this._positiveSwitch_mcObj);
                        //Write the Synch Values
                        byte valueReaded = this._dt.getNumericValueU8(result.Object.SyncValue);
                        // The synchronized switch is rebuilt from the device's confirmed byte
                        // through GetSwitchValueFromIndex, so it reflects what the controller
                        // accepted.
                        this._settingsSynch.PositiveSwitch = GetSwitchValueFromIndex(valueReaded);
                        ioResults.Add(result);
                    }
                    #endregion

                    #region Negative Switch
                    ValueInfo NegativeSwitchInfo = infoValues.FirstOrDefault(value => value.Name == "Negative Switch");
                    if (NegativeSwitchInfo != null && NegativeSwitchInfo.IsActive && this._negativeSwitch_mcObj != null)
                    {
                        //Obtain the Index and Write into IndexRegister
                        byte newIndex = GetIndexFromSwitchValue(this._settings.NegativeSwitch);
                        // Same dedicated-object write for the negative switch.
                        this._negativeSwitch_mcObj.Value = "0x" + newIndex.ToString("X");
                        var result = _myMC.writeMCObjectToNetworkConfirmed(this._negativeSwitch_mcObj);
                        //Write the Synch Values
                        byte valueReaded = this._dt.getNumericValueU8(result.Object.SyncValue);
                        // The synchronized negative switch is rebuilt from the confirmed byte.
                        this._settingsSynch.NegativeSwitch = GetSwitchValueFromIndex(valueReaded);
                        ioResults.Add(result);

                    }
                    #endregion

                    #region Home Switch
                    ValueInfo HomeSwitchInfo = infoValues.FirstOrDefault(value => value.Name == "Home Switch");
                    if (HomeSwitchInfo != null && HomeSwitchInfo.IsActive && this._homeSwitch_mcObj != null)
                    {
                        //Obtain the Index and Write into IndexRegister
                        byte newIndex = GetIndexFromSwitchValue(this._settings.HomeSwitch);
                        // Same dedicated-object write for the home switch.
                        this._homeSwitch_mcObj.Value = "0x" + newIndex.ToString("X");
                        var result = _myMC.writeMCObjectToNetworkConfirmed(this._homeSwitch_mcObj);
                        //Write the Synch Values
                        byte valueReaded = this._dt.getNumericValueU8(result.Object.SyncValue);
                        // The synchronized home switch is rebuilt from the confirmed byte.
                        this._settingsSynch.HomeSwitch = GetSwitchValueFromIndex(valueReaded);
                        ioResults.Add(result);
                    }
                    #endregion
                }
                #region Update Digital Inputs Color
                // The input colours are refreshed once, after whichever switch branch ran.
                UpdateDigInputsValues();
                #endregion
                // The outputs branch uses the same register-or-dedicated-object split as the
                // inputs. The mapping codes are: brake 1, health 2, internal limit 3, target
                // reached 4, internal generator 5.
                if (this._isAvailableGPIOMappingParameters)
                {
                    #region Brake
                    ValueInfo brake = infoValues.FirstOrDefault(value => value.Name == sCBrakeOutput);
                    if (brake != null && brake.IsActive)
                    {
                        // Unlike the input switches, each output signal is handled alone: its new
                        // entry is written first, then its old entry is cleared.
                        bool writeZero = false;
                        byte oldIndex = GetValueFromOutput(this._settingsSynch.Brake);
                        byte actualIndex = GetValueFromOutput(this._settings.Brake);
                        // A zero is needed only when the old index is nonzero and it either
                        // changed or the new one is 0. For example, old 2 and new 4 write 1 at 4
                        // and 0 at 2. Old 2 and new 2 only rewrite 1 at 2. Old 2 and new 0 only
                        // clear index 2.
                        writeZero = (oldIndex != actualIndex || actualIndex == 0) && oldIndex != 0;
                        //Obtain the Index and Write into IndexRegister
                        if (actualIndex != 0)
                        {
                            // Same unchecked lookup as the input mapping: a null object throws
                            // into the outer catch.
                            MCObject obj = _myMC.getObjectByIndex(REGISTER_GPO_MAPPING_PARAMETER_INDEX, "0x" + actualIndex.ToString("X"));
                            obj.Value = ((UInt16)1).ToString();
                            var result = _myMC.writeMCObjectToNetworkConfirmed(obj);
                            ioResults.Add(result);
                        }
                        if (writeZero)
                        {
                            //Write Zero Value to zero output register
                            MCObject obj = _myMC.getObjectByIndex(REGISTER_GPO_MAPPING_PARAMETER_INDEX, "0x" + oldIndex.ToString("X"));
                            // Writing "0" to the previous index entry removes the brake from that
                            // output.
                            obj.Value = "0";
                            var result = _myMC.writeMCObjectToNetworkConfirmed(obj);
                            ioResults.Add(result);
                        }
                        // The synchronized brake is copied from the edited value once both writes
                        // are issued.
                        this._settingsSynch.Brake = this._settings.Brake;
                    }
                    #endregion

                    #region Health
                    ValueInfo health = infoValues.FirstOrDefault(value => value.Name == sCHealthOutput);
                    if (health != null && health.IsActive)
                    {
                        bool writeZero = false;
                        byte oldIndex = GetValueFromOutput(this._settingsSynch.Health);
                        byte actualIndex = GetValueFromOutput(this._settings.Health);
                        writeZero = (oldIndex != actualIndex || actualIndex == 0) && oldIndex != 0;
                        //Obtain the Index and Write into IndexRegister
                        if (actualIndex != 0)
                        {
                            // The entry at the new health index receives code 2.
                            MCObject obj = _myMC.getObjectByIndex(REGISTER_GPO_MAPPING_PARAMETER_INDEX, "0x" + actualIndex.ToString("X"));
                            obj.Value = ((UInt16)2).ToString();
                            var result = _myMC.writeMCObjectToNetworkConfirmed(obj);
                            ioResults.Add(result);
                        }
                        if (writeZero)
                        {
                            //Write Zero Value to zero output register
                            MCObject obj = _myMC.getObjectByIndex(REGISTER_GPO_MAPPING_PARAMETER_INDEX, "0x" + oldIndex.ToString("X"));
                            // Writing "0" to the previous index entry removes health from that
                            // output.
                            obj.Value = "0";
                            var result = _myMC.writeMCObjectToNetworkConfirmed(obj);
                            ioResults.Add(result);
                        }
                        // The synchronized health is copied from the edited value.
                        this._settingsSynch.Health = this._settings.Health;
                    }
                    #endregion

                    #region Internal Generator
                    ValueInfo internalGenerator = infoValues.FirstOrDefault(value => value.Name == sCInternalGeneratorOutput);
                    if (internalGenerator != null && internalGenerator.IsActive)
                    {
                        bool writeZero = false;
                        byte oldIndex = GetValueFromOutput(this._settings.InternalGenerator);
                        byte actualIndex = GetValueFromOutput(this._settingsSynch.InternalGenerator);
                        // As a result, code 5 goes to the edited index and a zero goes to the
                        // synchronized index when that index is nonzero and differs from the
                        // edited one, or the edited one is 0. For example, edited 3 and synced 1
                        // write 5 at 3 and 0 at 1.
                        writeZero = (oldIndex != actualIndex || oldIndex == 0) && actualIndex != 0;
                        //Obtain the Index and Write into IndexRegister
                        if (oldIndex != 0)
                        {
                            // The entry at the edited index receives code 5.
                            MCObject obj = _myMC.getObjectByIndex(REGISTER_GPO_MAPPING_PARAMETER_INDEX, "0x" + oldIndex.ToString("X"));
                            obj.Value = ((UInt16)5).ToString();
                            var result = _myMC.writeMCObjectToNetworkConfirmed(obj);
                            ioResults.Add(result);
                        }
                        if (writeZero)
                        {
                            //Write Zero Value to zero output register
                            MCObject obj = _myMC.getObjectByIndex(REGISTER_GPO_MAPPING_PARAMETER_INDEX, "0x" + actualIndex.ToString("X"));
                            obj.Value = "0";
                            var result = _myMC.writeMCObjectToNetworkConfirmed(obj);
                            ioResults.Add(result);
                        }
                        // The synchronized value is copied from the edited value.
                        this._settingsSynch.InternalGenerator = this._settings.InternalGenerator;
                    }
                    #endregion

                    #region Internal Limit
                    ValueInfo internalLimit = infoValues.FirstOrDefault(value => value.Name == sCInternalLimitOutput);
                    if (internalLimit != null && internalLimit.IsActive)
                    {
                        bool writeZero = false;
                        // Same mirrored roles as the internal generator: oldIndex is the edited
                        // index and actualIndex the synchronized one. The written code is 3.
                        byte oldIndex = GetValueFromOutput(this._settings.InternalLimit);
                        byte actualIndex = GetValueFromOutput(this._settingsSynch.InternalLimit);
                        writeZero = (oldIndex != actualIndex || oldIndex == 0) && actualIndex != 0;
                        //Obtain the Index and Write into IndexRegister
                        if (oldIndex != 0)
                        {
                            MCObject obj = _myMC.getObjectByIndex(REGISTER_GPO_MAPPING_PARAMETER_INDEX, "0x" + oldIndex.ToString("X"));
                            // The entry at the edited index receives code 3.
                            obj.Value = ((UInt16)3).ToString();
                            var result = _myMC.writeMCObjectToNetworkConfirmed(obj);
                            ioResults.Add(result);
                        }
                        if (writeZero)
                        {
                            //Write Zero Value to zero output register
                            MCObject obj = _myMC.getObjectByIndex(REGISTER_GPO_MAPPING_PARAMETER_INDEX, "0x" + actualIndex.ToString("X"));
                            // Writing "0" here clears the entry at the synchronized index.
                            obj.Value = "0";
                            var result = _myMC.writeMCObjectToNetworkConfirmed(obj);
                            ioResults.Add(result);
                        }
                        // The synchronized internal limit is copied from the edited value.
                        this._settingsSynch.InternalLimit = this._settings.InternalLimit;
                    }
                    #endregion

                    #region Target Reached
                    ValueInfo targetReached = infoValues.FirstOrDefault(value => value.Name == sCTargetReachedOutput);
                    if (targetReached != null && targetReached.IsActive)
                    {
                        bool writeZero = false;
                        // Same mirrored roles for target reached, with code 4.
                        byte oldIndex = GetValueFromOutput(this._settings.TargetReached);
                        byte actualIndex = GetValueFromOutput(this._settingsSynch.TargetReached);
                        writeZero = (oldIndex != actualIndex || oldIndex == 0) && actualIndex != 0;
                        //Obtain the Index and Write into IndexRegister
                        if (oldIndex != 0)
                        {
                            MCObject obj = _myMC.getObjectByIndex(REGISTER_GPO_MAPPING_PARAMETER_INDEX, "0x" + oldIndex.ToString("X"));
                            // The entry at the edited index receives code 4.
                            obj.Value = ((UInt16)4).ToString();
                            var result = _myMC.writeMCObjectToNetworkConfirmed(obj);
                            ioResults.Add(result);
                        }
                        if (writeZero)
                        {
                            //Write Zero Value to zero output register
                            MCObject obj = _myMC.getObjectByIndex(REGISTER_GPO_MAPPING_PARAMETER_INDEX, "0x" + actualIndex.ToString("X"));
                            // Writing "0" here clears the entry at the synchronized index.
                            obj.Value = "0";
                            var result = _myMC.writeMCObjectToNetworkConfirmed(obj);
                            ioResults.Add(result);
                        }
                        // The synchronized target reached is copied from the edited value.
                        this._settingsSynch.TargetReached = this._settings.TargetReached;
                    }
                    #endregion
                }
                else
                {
                    #region Brake
                    // Without the mapping register, brake and health each use an availability
                    // object plus an output-number object. Only brake, health and internal
                    // generator are written in this branch.
                    ValueInfo brake = infoValues.FirstOrDefault(value => value.Name == sCBrakeOutput);
                    if (brake != null && brake.IsActive)
                    {
                        // The availability flag comes from IsBrakeActive through GetIsActiveValue.
                        // It is written as hex, and the synchronized flag is rebuilt from the
                        // confirmed byte.
                        if (this._brakeAvailable_mcObj != null)
                        {
                            byte newValue = GetIsActiveValue(this._settings.IsBrakeActive);
                            this._brakeAvailable_mcObj.Value = "0x" + newValue.ToString("X");
                            var result = _myMC.writeMCObjectToNetworkConfirmed(this._brakeAvailable_mcObj);
                            byte valueReaded = this._dt.getNumericValueU8(result.Object.SyncValue);
                            // The synchronized brake flag is rebuilt from the confirmed byte
                            // through GetActiveByValue.
                            this._settingsSynch.IsBrakeActive = GetActiveByValue(valueReaded);
                            ioResults.Add(result);
                        }
                        if (this._brakeOutput_mcObj != null)
                        {
                            // The output number comes from the edited Brake through
                            // GetValueFromOutput. The synchronized Brake is rebuilt from the
                            // confirmed byte through GetOutputByValue.
                            byte newValue = GetValueFromOutput(this._settings.Brake);
                            this._brakeOutput_mcObj.Value = "0x" + newValue.ToString("X");
                            var result = _myMC.writeMCObjectToNetworkConfirmed(this._brakeOutput_mcObj);
                            byte valueReaded = this._dt.getNumericValueU8(result.Object.SyncValue);
                            // The synchronized brake output is rebuilt from the device's confirmed
                            // byte.
                            this._settingsSynch.Brake = GetOutputByValue(valueReaded);
                            ioResults.Add(result);
                        }
                    }
                    #endregion
                    #region Health
                    ValueInfo health = infoValues.FirstOrDefault(value => value.Name == sCHealthOutput);
                    if (health != null && health.IsActive)
                    {
                        if (this._healthAvailable_mcObj != null)
                        {
                            // The edited health flag is rewritten before the write: it becomes
                            // true exactly when Health is the string "None", and false otherwise.
                            if (this._settings.Health == "None")
                                this._settings.IsHealthActive = true;
                            else
                                this._settings.IsHealthActive = false;

                            // The derived flag is converted to a byte and written as hex, as for
                            // the brake.
                            byte newValue = GetIsActiveValue(this._settings.IsHealthActive);
                            this._healthAvailable_mcObj.Value = "0x" + newValue.ToString("X");
                            var result = _myMC.writeMCObjectToNetworkConfirmed(this._healthAvailable_mcObj);
                            byte valueReaded = this._dt.getNumericValueU8(result.Object.SyncValue);
                            // The synchronized health flag is rebuilt from the confirmed byte.
                            this._settingsSynch.IsHealthActive = GetActiveByValue(valueReaded);
                            ioResults.Add(result);
                        }
                        if (this._healthOutput_mcObj != null)
                        {
                            // The health output number is written as hex, and the synchronized
                            // value is rebuilt from the confirmed byte.
                            byte newValue = GetValueFromOutput(this._settings.Health);
                            this._healthOutput_mcObj.Value = "0x" + newValue.ToString("X");
                            var result = _myMC.writeMCObjectToNetworkConfirmed(this._healthOutput_mcObj);
                            byte valueReaded = this._dt.getNumericValueU8(result.Object.SyncValue);
                            // The synchronized health output is rebuilt from the device's
                            // confirmed byte.
                            this._settingsSynch.Health = GetOutputByValue(valueReaded);
                            ioResults.Add(result);
                        }
                    }
                    #endregion


                    #region Internal Generator
                    // The internal generator has only an output-number object in this branch.
                    ValueInfo internalGenerator = infoValues.FirstOrDefault(value => value.Name == sCInternalGeneratorOutput);
                    if (internalGenerator != null && internalGenerator.IsActive)
                    {
                        if (this._internalGeneratorOutput_mcObj != null)
                        {
                            // The generator output number comes from the edited value through
                            // GetValueFromOutput.
                            byte newValue = GetValueFromOutput(this._settings.InternalGenerator);
                            this._internalGeneratorOutput_mcObj.Value = "0x" + newValue.ToString("X");
                            var result = _myMC.writeMCObjectToNetworkConfirmed(this._internalGeneratorOutput_mcObj);
                            byte valueReaded = this._dt.getNumericValueU8(result.Object.SyncValue);
                            // The synchronized generator is rebuilt from the confirmed byte.
                            this._settingsSynch.InternalGenerator = GetOutputByValue(valueReaded);
                            ioResults.Add(result);
                        }
                    }
                    #endregion
                }
                #region Update Digital Outputs Color
                // The output colours are refreshed once, after whichever output branch ran.
                UpdateDigOutputsValues();
                #endregion
                #region AutomaticAOutput
                // The automatic output is written only while it is visible. Its entries are
                // matched by localized resource texts, so the review list must use the same
                // ResourceTexts strings. Unlike the blocks above, the values come from view model
                // properties rather than from _settings.
                if (this._bIsAutomaticOutputVisible)
                {
                    //Check for Automatic Output Enabled
                    ValueInfo isEnabledValue = infoValues.FirstOrDefault(value => value.Name == ResourceTexts.IOSettingsReviewAutomaticOutputEnabledText);
                    // Each item also requires its object to be loaded; otherwise that item is
                    // skipped silently.
                    if (isEnabledValue != null && isEnabledValue.IsActive && this._autoOutput_isEnabled_mcObj != null)
                    {
                        // These values are written as decimal strings, not with the "0x" hex form
                        // used by the switch objects.
                        byte newValue = GetValueFromEnabledAutoOuput(this.AutomaticAOutputEnabled);
                        this._autoOutput_isEnabled_mcObj.Value = newValue.ToString();
                        var result = _myMC.writeMCObjectToNetworkConfirmed(this._autoOutput_isEnabled_mcObj);
                        byte valueReaded = this._dt.getNumericValueU8(result.Object.SyncValue);
                        // The synchronized flag is rebuilt from the confirmed byte, and the
                        // matching colour property is notified so only this row repaints.
                        this._settingsSynch.AutomaticAOutputEnabled = GetEnabledAutoOuputFromValue(valueReaded);
                        OnPropertyChanged("AutomaticAOutputEnabledColor");
                        ioResults.Add(result);
                    }
                    //Check for Source Register
                    ValueInfo sourceRegisterValue = infoValues.FirstOrDefault(value => value.Name == ResourceTexts.IOSettingsReviewSourceRegisterText);
                    if (sourceRegisterValue != null && sourceRegisterValue.IsActive && this._autoOutput_sourceRegister_mcObj != null)
                    {
                        // The source register value is an int.
                        int newValue = GetValueFromSourceRegister(this.SourceRegister);
                        this._autoOutput_sourceRegister_mcObj.Value = newValue.ToString();
                        var result = _myMC.writeMCObjectToNetworkConfirmed(this._autoOutput_sourceRegister_mcObj);
                        // This SyncValue is read as a signed 32-bit number, unlike the unsigned
                        // reads elsewhere.
                        int valueReaded = this._dt.getNumericValue32(result.Object.SyncValue);
                        // The synchronized source register is rebuilt from the confirmed signed
                        // value.
                        this._settingsSynch.SourceRegister = GetSourceRegisterFromValue(valueReaded);
                        OnPropertyChanged("SourceRegisterColor");
                        ioResults.Add(result);
                    }
                    
                    //Check for Destination Output
                    ValueInfo destinationOutputValue = infoValues.FirstOrDefault(value => value.Name == ResourceTexts.IOSettingsReviewDestinationOutputText);
                    if (destinationOutputValue != null && destinationOutputValue.IsActive && this._autoOutput_destinationOutput_mcObj != null)
                    {
                        // The destination output is converted to a byte and written as a decimal
                        // string.
                        byte newValue = GetValueFromDestinationOutput(this.DestinationOutput);
                        this._autoOutput_destinationOutput_mcObj.Value = newValue.ToString();
                        var result = _myMC.writeMCObjectToNetworkConfirmed(this._autoOutput_destinationOutput_mcObj);
                        byte valueReaded = this._dt.getNumericValueU8(result.Object.SyncValue);
                        // The synchronized destination is rebuilt from the confirmed byte, and its
                        // colour property is notified.
                        this._settingsSynch.DestinationOutput = GetDestinationOutputFromValue(valueReaded);
                        OnPropertyChanged("DestinationOutputColor");
                        ioResults.Add(result);
                    }
                    
                    //Check for Max Represented Value
                    ValueInfo maxRepresentedValue = infoValues.FirstOrDefault(value => value.Name == ResourceTexts.IOSettingsReviewMaxRepresentedValueText);
                    if (maxRepresentedValue != null && maxRepresentedValue.IsActive && this._autoOutput_maxRepresentedValue_mcObj != null)
                    {
                        // This value is set through setObjectValue instead of assigning Value
                        // directly, as every other block does.
                        this._myMC.setObjectValue(this._autoOutput_maxRepresentedValue_mcObj, this.MaxRepresentedValue.ToString());
                        var result = _myMC.writeMCObjectToNetworkConfirmed(this._autoOutput_maxRepresentedValue_mcObj);
                        UInt32 valueReaded = this._dt.getNumericValueU32(result.Object.SyncValue);
                        // The confirmed unsigned 32-bit value is stored as-is, with no conversion
                        // function.
                        this._settingsSynch.MaxRepresentedValue = valueReaded;
                        OnPropertyChanged("MaxRepresentedValueColor");
                        ioResults.Add(result);
                    }
                }
                #endregion
            }
            catch (Exception ex)
            {
                // Reaching this catch means a later block was skipped, so the commit is cancelled.
                // The finalization below still runs.
                CommitParameters = false;
                // The exception message is shown under a distinct "Save Values" title.
                ShowError("Save Values", ex.Message);
            }
            //When all parameters are wrote to the ioResults object, return the result obtained from the Backup Write Function
            //Convert the IO Objects to MC Objects with Synch Values
            ObservableCollection<MCManager.Models.MCObject> result_objects = _myMC.getObjectsfromIOResult(ioResults);
            //Get Errors if any
            ObservableCollection<MCObjectErrorInfo> errors = _myMC.getErrorsfromIOResult(ioResults);
            // Errors are printed only when at least one result reports one.
            if (errors.Count > 0)
                _myMC.printWriteErrors(errors);
            //Set The Controller Network Synchronize Valeus
            _myMC.setControllerNetworkValues(result_objects);
            // The commit runs only when the caller asked for it and nothing reached the outer
            // catch. Failures inside the analog, input polarity and digital output blocks do not
            // prevent it.
            if (CommitParameters)
            {
                // The commit has its own try, so a failure here cannot undo the synchronization
                // already done.
                try
                {
                    //If Save as commit with the controller or send Anything else in OnSaveValues
                    _myMC.CommitParameters();
                }
                catch (Exception)
                {
                    // The exception detail is dropped, and a fixed message is shown instead.
                    ShowError("Save Values", "Unable to Commit Parameters to Drive");
                }
            }
        }
    }
}
