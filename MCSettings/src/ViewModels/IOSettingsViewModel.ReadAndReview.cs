/*
 * Reads the drive's IO configuration into the view model, detects unsaved edits, and opens a
 * review of the values to be saved. Every read fills two models side by side: _settings from each
 * object's Value (what the user edits) and _settingsSynch from its SyncValue (what was last
 * synchronized). AreNotSynchedValues compares these two models to decide whether a read must first
 * be confirmed. Each network read is collected into a result list, which is then handed back to
 * _myMC to print errors and store the controller network values.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Regions;
using Telerik.Windows.Controls;
using MCManager.Models;
using MCManager.Views;
using MCSettings.Models;

namespace MCSettings.ViewModels
{
    public partial class IOSettingsViewModel : Telerik.Windows.Controls.ViewModelBase, INavigationAware, IRegionMemberLifetime
    {
        /// <summary>
        /// Entry point for reading values from the drive. When unsaved edits exist, a modal Yes/No
        /// dialog asks first and the read runs from its Closed handler. Otherwise the read runs at
        /// once.
        /// </summary>
        public void OnReadValues(object arg)
        {
            if (AreNotSynchedValues())
            {
                UserInteractionWindow userInteractionWindow = new UserInteractionWindow(UserWindowType.YesNo, "Upload from drive", 
                    "Actual modified values will be lost.\nContinue anyway?");
                userInteractionWindow.Owner = System.Windows.Application.Current.MainWindow;
                userInteractionWindow.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                // The handler is attached before ShowDialog so that it sees the dialog's result.
                // The read happens in OnClosedRead, not after ShowDialog returns.
                userInteractionWindow.Closed += OnClosedRead;
                userInteractionWindow.ShowDialog();
            }
            else
            {
                // A null event argument is how OnClosedRead knows no dialog was shown, so its
                // guard lets the read go ahead unconditionally.
                OnClosedRead(null, null);
            }
           
        }

        /// <summary>
        /// Reads the drive values in a fixed order: analog outputs, digital input polarity, digital
        /// outputs, input assignments, output assignments, then automatic output. The first three
        /// sections and the automatic output section each have their own try, so one failing
        /// section does not stop the rest. The assignment sections are guarded only by the outer
        /// try.
        /// </summary>
        private void OnClosedRead(object sender, WindowClosedEventArgs e)
        {
            // Only an explicit Yes (DialogResult == true) continues. No, or closing the dialog
            // with a null result, leaves every value untouched. When e is null, this check is
            // skipped.
            if (e != null && e.DialogResult != true)
            {
                return;
            }

            // Controller-Network valuesadded to an observable collection
            ObservableCollection<MCObjectIOResult> mcObjectsIOResult = new ObservableCollection<MCObjectIOResult>();

            // A failure here, for example in the assignment sections, shows an error. The code
            // after the catch still runs, so results gathered before the failure are still applied
            // to _myMC.
            try
            {
                try
                {
                    // Both lists are emptied before any read. If a read throws before the
                    // reassignment below, both models are left with no analog outputs.
                    _settings.AnalogOutputs.Clear();
                    _settingsSynch.AnalogOutputs.Clear();

                    // Read and load actual values
                    UInt32 aOutputsCount = UInt32.MaxValue;
                    // MaxValue is the count used when the hardware configuration object is
                    // missing, so the create call never receives a count of 0 from a missing
                    // object.
                    UInt32 aOutputsCountSynch = UInt32.MaxValue;

                    // Subindex 0x21 of the hardware configuration register is read over the
                    // network. Its value is used as the analog output count.
                    MCObject aOutputs = _myMC.getObjectByIndex(REGISTER_HW_CONFIGURATION_INDEX, "0x21");
                    if (aOutputs != null)
                    {
                        MCObjectIOResult valueResult = _myMC.readMCObjectFromNetworkConfirmed(aOutputs);
                        // The Value and SyncValue of the same read go to the edited and
                        // synchronized counts respectively. This pairing is what lets
                        // AreNotSynchedValues detect edits later.
                        aOutputsCount = _dt.getNumericValueU32(valueResult.Object.Value);
                        aOutputsCountSynch = _dt.getNumericValueU32(valueResult.Object.SyncValue);
                    }                    

                    // Read and load actual values
                    UInt32 aOutputQuantitiesBits = 0;
                    // If object 0x2a04 is missing, both bit masks stay 0 while the counts may
                    // still be set.
                    UInt32 aOutputQuantitiesSyncBits = 0;

                    MCObject aOutputQuantities = _myMC.getObjectByIndex("0x2a04", "0x00");
                    if (aOutputQuantities != null)
                    {
                        MCObjectIOResult valueResult = _myMC.readMCObjectFromNetworkConfirmed(aOutputQuantities);
                        aOutputQuantitiesBits = _dt.getNumericValueU32(valueResult.Object.Value);
                        aOutputQuantitiesSyncBits = _dt.getNumericValueU32(valueResult.Object.SyncValue);
                    }

                    // The same builder creates both lists. The last argument is false for the
                    // edited model and true for the synchronized one.
                    _settings.AnalogOutputs = CreateAnalogOutputsFromValue(aOutputQuantitiesBits, aOutputsCount, false);
                    _settingsSynch.AnalogOutputs = CreateAnalogOutputsFromValue(aOutputQuantitiesSyncBits, aOutputsCountSynch, true);

                    // Notification is raised after both lists are replaced, so the binding and the
                    // colour update see the new edited and synchronized lists together.
                    OnPropertyChanged("AnalogOutputs");
                    UpdateAnalogOutputsColor();

                }
                catch (Exception excAOutputs)
                {
                    // An analog output failure is reported, but execution continues with the
                    // polarity section.
                    ShowError("Error found", excAOutputs.Message);
                }

                // Read and load actual values
                try
                {
                    // Read Digital Inputs Polarity register
                    if (_digitalInputsPolarity_mcObj != null)
                    {
                        UInt16 valuePolarity = 0;
                        UInt16 valuePolaritySync = 0;

                        if (_digitalInputsPolarity_mcObj != null)
                        {
                            MCObjectIOResult polarityValueResult = _myMC.readMCObjectFromNetworkConfirmed(_digitalInputsPolarity_mcObj);
                            // A read that reports an error throws into the empty catch below.
                            // Polarity is then not updated, and the result is not added to the
                            // list.
                            if (polarityValueResult.ErrorFound)
                            {
                                throw new Exception();
                            }

                            valuePolarity = _dt.getNumericValueU16(polarityValueResult.Object.Value);
                            valuePolaritySync = _dt.getNumericValueU16(polarityValueResult.Object.SyncValue);
                            // Both the edited and the synchronized polarity are passed together,
                            // so the two models are updated from one read.
                            UpdateDigitalInputsPolarity(valuePolarity, valuePolaritySync);
                            mcObjectsIOResult.Add(polarityValueResult);
                        }
                        OnPropertyChanged("DigitalInputs");
                        UpdateDigitalInputsPolarityColor();
                    }
                }
                catch (Exception)
                {
                    // Just ignore this error. In this case, we must not display the Digital Inputs Polarity
                }

                // Digital outputs section. Any exception here is swallowed, and the previous
                // digital output lists stay as they were.
                try
                {
                    // Read Digital Outputs Polarity and bits available for this operation

                    // Read the number of outputs available in order to create the model
                    UInt32 outputsCount = UInt32.MaxValue; // Max size required to avoid model creation before a correct number of DOuptus is readed
                    UInt32 outputsCountSync = UInt32.MaxValue;

                    MCObject aOutputs = _myMC.getObjectByIndex(REGISTER_HW_CONFIGURATION_INDEX, "0x1f");
                    if (aOutputs != null)
                    {
                        // Unlike the analog count, this count comes from the object's cached Value
                        // and SyncValue; no network read is made for it.
                        outputsCount = _dt.getNumericValueU32(aOutputs.Value);
                        outputsCountSync = _dt.getNumericValueU32(aOutputs.SyncValue);
                    }

                    MCObject digitalOutputs = _myMC.getObjectByIndex("0x60fe", "0x01");
                    MCObject digitalOutputsInterlock = _myMC.getObjectByIndex("0x60fe", "0x02");

                    // All three objects must exist. If any is missing, the digital output lists
                    // are neither rebuilt nor reported.
                    if (digitalOutputs != null && digitalOutputsInterlock != null && _digitalOutputsPolarity_mcObj != null)
                    {
                        
                        MCObjectIOResult valueResult = _myMC.readMCObjectFromNetworkConfirmed(digitalOutputs);
                        // The interlock value is not decoded here. Its read result only goes into
                        // the list applied to _myMC at the end.
                        MCObjectIOResult valueResultInterlock = _myMC.readMCObjectFromNetworkConfirmed(digitalOutputsInterlock);
                        MCObjectIOResult valuePolarityResult = _myMC.readMCObjectFromNetworkConfirmed(_digitalOutputsPolarity_mcObj);

                        UInt32 digOutputsBits = _dt.getNumericValueU32(valueResult.Object.Value);
                        // Only the upper 16 bits of 0x60fe:01 are used as output bits. For
                        // example, 0x00050000 >> 16 = 0x5, which sets bits 0 and 2.
                        digOutputsBits = digOutputsBits >> 16;

                        UInt16 digOutputsPolarity = _dt.getNumericValueU16(valuePolarityResult.Object.Value);
                        _settings.DigitalOutputs = CreateDigitalOutputsFromValue(digOutputsBits, outputsCount, digOutputsPolarity);
                        foreach (IOTypeValue ionormalval in _settings.DigitalOutputs)
                        {
                            // Only the edited list gets the click delegate, so toggling an output
                            // in the UI calls DigitalOutClicked. The synchronized list is
                            // display-only here.
                            ionormalval.DOUpdateDelegate = DigitalOutClicked;
                        }

                        UInt32 digOutputsBitsSync = _dt.getNumericValueU32(valueResult.Object.SyncValue);
                        digOutputsBitsSync = digOutputsBitsSync >> 16;

                        UInt16 digOutputsPolaritySync = _dt.getNumericValueU16(valuePolarityResult.Object.SyncValue);
                        _settingsSynch.DigitalOutputs = CreateDigitalOutputsFromValue(digOutputsBitsSync, outputsCountSync, digOutputsPolaritySync);

                        //Added to the result response list
                        mcObjectsIOResult.Add(valueResult);
                        mcObjectsIOResult.Add(valueResultInterlock);
                        mcObjectsIOResult.Add(valuePolarityResult);
                        OnPropertyChanged("DigitalOutputs");
                    }
                } 
                catch (Exception)
                {
                }

                // GPIO mapping path. All five edited inputs are first reset to index 0. Each
                // mapping entry read below then overrides the inputs it maps. The synchronized
                // inputs are not reset here.
                if (_isAvailableGPIOMappingParameters)
                {
                    // *** Inputs assingments ***
                    
                    // Default values
                    _settings.PositiveSwitch = GetSwitchValueFromIndex(0);
                    _settings.NegativeSwitch = GetSwitchValueFromIndex(0);
                    _settings.HomeSwitch = GetSwitchValueFromIndex(0);
                    _settings.FaultReset = GetSwitchValueFromIndex(0); // Fault reset
                    _settings.EnableSignal = GetSwitchValueFromIndex(0); // Enable signal

                    // So we can read the amount of declared GPI mapping parameters in _gpiMappingParameter_mcObj
                    UInt16 gpiMappingParametersAvailable = _dt.getNumericValueU16(_gpiMappingParameter_mcObj.Value);

                    // And then read the values from the 0x2a10 object, from 1 to gpiMappingParametersAvailable
                    for (UInt16 iGPIMappingIndex = 1; iGPIMappingIndex <= gpiMappingParametersAvailable; iGPIMappingIndex++)
                    {
                        // Subindices are built as unpadded hex text: 10 becomes "0xA" and 16
                        // becomes "0x10". A declared count of 0 reads nothing. A null result is
                        // still added to the list.
                        MCObjectIOResult valueResult = _myMC.readMCObjectFromNetworkConfirmed(REGISTER_GPI_MAPPING_PARAMETER_INDEX, "0x" + iGPIMappingIndex.ToString("X"));
                        // Update the controller value to the settings
                        if (valueResult != null && valueResult.Object != null)
                        {
                            // The UInt16 loop index is cast to byte, so an index of 256 would be
                            // passed as 0.
                            UpdateGPIModelFromGPIMappingParameter(valueResult.Object, (byte)iGPIMappingIndex);
                        }

                        //Added to the result response list
                        mcObjectsIOResult.Add(valueResult);
                    }
                }
                else
                {
                    // Fallback behavior to read 3 values from three different registers
                    
                    // Read the Positive switch value
                    if (_positiveSwitch_mcObj != null)
                    {
                        // Fallback path with one register per input. Only three inputs are read,
                        // so FaultReset and EnableSignal keep whatever value they already had. The
                        // edited and synchronized switches are set from Value and SyncValue of the
                        // same read.
                        MCObjectIOResult valueResult = _myMC.readMCObjectFromNetworkConfirmed(_positiveSwitch_mcObj);
                        byte value = _dt.getNumericValueU8(valueResult.Object.Value);
                        _settings.PositiveSwitch = GetSwitchValueFromIndex(value);

                        byte syncValue = _dt.getNumericValueU8(valueResult.Object.SyncValue);
                        _settingsSynch.PositiveSwitch = GetSwitchValueFromIndex(syncValue);

                        //Added to the result response list
                        mcObjectsIOResult.Add(valueResult);
                    }


                    // Read the Negative switch value
                    if (_negativeSwitch_mcObj != null)
                    {
                        MCObjectIOResult valueResult = _myMC.readMCObjectFromNetworkConfirmed(_negativeSwitch_mcObj);
                        byte value = _dt.getNumericValueU8(valueResult.Object.Value);
                        _settings.NegativeSwitch = GetSwitchValueFromIndex(value);
                        
                        byte syncValue = _dt.getNumericValueU8(valueResult.Object.SyncValue);
                        _settingsSynch.NegativeSwitch = GetSwitchValueFromIndex(syncValue);

                        //Added to the result response list
                        mcObjectsIOResult.Add(valueResult);
                    }

                    // Read the Home switch value
                    if (_homeSwitch_mcObj != null)
                    {
                        MCObjectIOResult valueResult = _myMC.readMCObjectFromNetworkConfirmed(_homeSwitch_mcObj);
                        byte value = _dt.getNumericValueU8(valueResult.Object.Value);
                        _settings.HomeSwitch = GetSwitchValueFromIndex(value);

                        byte syncValue = _dt.getNumericValueU8(valueResult.Object.SyncValue);
                        _settingsSynch.HomeSwitch = GetSwitchValueFromIndex(syncValue);

                        //Added to the result response list
                        mcObjectsIOResult.Add(valueResult);
                    }

                    // Auto Fault Reset IS NOT available
                    // Enable Signal IS NOT available
                }

                // Update Digital Input Table Values
                SetDigInputsValues(_settings.PositiveSwitch, _settings.NegativeSwitch, _settings.HomeSwitch,
                   _settings.EnableSignal, _settings.FaultReset);
                // The table values are set first and then refreshed. All five inputs are passed
                // even in the fallback path.
                UpdateDigInputsValues();

                // Digital Output read / write
                if (_isAvailableGPIOMappingParameters)
                {
                    //Default values
                    _settings.Brake = GetOutputByValue(0);
                    // As with the inputs, the edited outputs are reset to value 0 before the
                    // mapping entries override them.
                    _settings.Health = GetOutputByValue(0);
                    _settings.InternalGenerator = GetOutputByValue(0);
                    _settings.InternalLimit = GetOutputByValue(0);
                    _settings.TargetReached = GetOutputByValue(0);

                    // So we can read the amount of declared GPO mapping parameters in _gpoMappingParameter_mcObj
                    UInt16 gpoMappingParametersAvailable = _dt.getNumericValueU16(_gpoMappingParameter_mcObj.Value);

                    // And then read the values from the 0x2a11 object, from 1 to gpoMappingParametersAvailable
                    for (UInt16 iGPOMappingIndex = 1; iGPOMappingIndex <= gpoMappingParametersAvailable; iGPOMappingIndex++)
                    {
                        // Subindex text is formed the same way as the GPI loop, for example index
                        // 11 becomes "0xB".
                        MCObjectIOResult valueResult = _myMC.readMCObjectFromNetworkConfirmed(REGISTER_GPO_MAPPING_PARAMETER_INDEX, "0x" + iGPOMappingIndex.ToString("X"));
                        // Update the controller value to the settings
                        if (valueResult != null && valueResult.Object != null)
                        {
                            // The same byte cast applies, so a declared count above 255 wraps the
                            // index passed on.
                            UpdateGPOModelFromGPOMappingParameter(valueResult.Object, (byte)iGPOMappingIndex);
                        }

                        //Added to the result response list
                        mcObjectsIOResult.Add(valueResult);
                    }
                }
                else
                {
                    // Fallback behavior to read 5 values from five different registers
                    
                    // Read the Brake Available value
                    if (_brakeAvailable_mcObj != null)
                    {
                        // In the fallback path, availability registers set the IsBrakeActive and
                        // IsHealthActive flags, while output registers set which output is used.
                        // InternalLimit and TargetReached keep their previous values.
                        MCObjectIOResult valueResult = _myMC.readMCObjectFromNetworkConfirmed(_brakeAvailable_mcObj);
                        byte value = _dt.getNumericValueU8(valueResult.Object.Value);
                        _settings.IsBrakeActive = GetActiveByValue(value);

                        byte syncValue = _dt.getNumericValueU8(valueResult.Object.SyncValue);
                        _settingsSynch.IsBrakeActive = GetActiveByValue(syncValue);

                        //Added to the result response list
                        mcObjectsIOResult.Add(valueResult);
                    }

                    // Read the Brake Output
                    if (_brakeOutput_mcObj != null)
                    {
                        MCObjectIOResult valueResult = _myMC.readMCObjectFromNetworkConfirmed(_brakeOutput_mcObj);
                        byte value = _dt.getNumericValueU8(valueResult.Object.Value);
                        _settings.Brake = GetOutputByValue(value);

                        byte syncValue = _dt.getNumericValueU8(valueResult.Object.SyncValue);
                        _settingsSynch.Brake = GetOutputByValue(syncValue);

                        //Added to the result response list
                        mcObjectsIOResult.Add(valueResult);
                    }

                    // Read the Health Available value
                    if (_healthAvailable_mcObj != null)
                    {
                        MCObjectIOResult valueResult = _myMC.readMCObjectFromNetworkConfirmed(_healthAvailable_mcObj);
                        byte value = _dt.getNumericValueU8(valueResult.Object.Value);
                        _settings.IsHealthActive = GetActiveByValue(value);

                        byte syncValue = _dt.getNumericValueU8(valueResult.Object.SyncValue);
                        _settingsSynch.IsHealthActive = GetActiveByValue(syncValue);

                        //Added to the result response list
                        mcObjectsIOResult.Add(valueResult);
                    }

                    // Read the Health Output value
                    if (_healthOutput_mcObj != null)
                    {
                        MCObjectIOResult valueResult = _myMC.readMCObjectFromNetworkConfirmed(_healthOutput_mcObj);
                        byte value = _dt.getNumericValueU8(valueResult.Object.Value);
                        _settings.Health = GetOutputByValue(value);

                        byte syncValue = _dt.getNumericValueU8(valueResult.Object.SyncValue);
                        _settingsSynch.Health = GetOutputByValue(syncValue);

                        //Added to the result response list
                        mcObjectsIOResult.Add(valueResult);
                    }

                    // Read the Internal Generator Output value
                    if (_internalGeneratorOutput_mcObj != null)
                    {
                        MCObjectIOResult valueResult = _myMC.readMCObjectFromNetworkConfirmed(_internalGeneratorOutput_mcObj);
                        byte value = _dt.getNumericValueU8(valueResult.Object.Value);
                        _settings.InternalGenerator = GetOutputByValue(value);

                        byte syncValue = _dt.getNumericValueU8(valueResult.Object.SyncValue);
                        _settingsSynch.InternalGenerator = GetOutputByValue(syncValue);

                        //Added to the result response list
                        mcObjectsIOResult.Add(valueResult);
                    }

                    // Internal Limit IS NOT available
                    // Target Reached IS NOT available
                }

                // Update Digital Output Table Values
                SetDigOutputsValues(_settings.Brake, _settings.Health, _settings.InternalGenerator, _settings.InternalLimit, _settings.TargetReached);
                // The output table is set from the five output fields and then refreshed,
                // mirroring the input table steps above.
                UpdateDigOutputsValues();


                // The automatic output registers are read only while that section is visible. A
                // failure silently stops the remaining reads, and values already assigned stay
                // assigned.
                if (_bIsAutomaticOutputVisible)
                {
                    try
                    {
                        if (_autoOutput_isEnabled_mcObj != null)
                        {
                            MCObjectIOResult valueResult = _myMC.readMCObjectFromNetworkConfirmed(_autoOutput_isEnabled_mcObj);
                            byte value = _dt.getNumericValueU8(valueResult.Object.Value);
                            // The edited value is assigned through the view model's own property,
                            // while the synchronized value is written straight into
                            // _settingsSynch. The colour notification follows so the UI compares
                            // the new pair.
                            AutomaticAOutputEnabled = GetEnabledAutoOuputFromValue(value);

                            byte syncValue = _dt.getNumericValueU8(valueResult.Object.SyncValue);
                            _settingsSynch.AutomaticAOutputEnabled = GetEnabledAutoOuputFromValue(syncValue);
                            OnPropertyChanged("AutomaticAOutputEnabledColor");
                        }

                        if (_autoOutput_sourceRegister_mcObj != null)
                        {
                            MCObjectIOResult valueResult = _myMC.readMCObjectFromNetworkConfirmed(_autoOutput_sourceRegister_mcObj);
                            // The source register is decoded as a signed 32-bit value, unlike the
                            // unsigned byte and 32-bit reads around it.
                            int value = _dt.getNumericValue32(valueResult.Object.Value);
                            SourceRegister = GetSourceRegisterFromValue(value);

                            int syncValue = _dt.getNumericValue32(valueResult.Object.SyncValue);
                            _settingsSynch.SourceRegister = GetSourceRegisterFromValue(syncValue);
                            OnPropertyChanged("SourceRegisterColor");
                        }

                        if (_autoOutput_destinationOutput_mcObj != null)
                        {
                            MCObjectIOResult valueResult = _myMC.readMCObjectFromNetworkConfirmed(_autoOutput_destinationOutput_mcObj);
                            byte value = _dt.getNumericValueU8(valueResult.Object.Value);
                            DestinationOutput = GetDestinationOutputFromValue(value);

                            byte syncValue = _dt.getNumericValueU8(valueResult.Object.SyncValue);
                            _settingsSynch.DestinationOutput = GetDestinationOutputFromValue(syncValue);
                            OnPropertyChanged("DestinationOutputColor");
                        }

                        if (_autoOutput_maxRepresentedValue_mcObj != null)
                        {
                            MCObjectIOResult valueResult = _myMC.readMCObjectFromNetworkConfirmed(_autoOutput_maxRepresentedValue_mcObj);
                            UInt32 value = _dt.getNumericValueU32(valueResult.Object.Value);
                            MaxRepresentedValue = value;

                            UInt32 syncValue = _dt.getNumericValueU32(valueResult.Object.SyncValue);
                            _settingsSynch.MaxRepresentedValue = syncValue;
                            OnPropertyChanged("MaxRepresentedValueColor");
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
                
            }
            catch (Exception ex)
            {
                // This catch covers exceptions from the assignment and output sections. After the
                // error is shown, the collected results are still applied below.
                ShowError("Error found", ex.Message);
            }

            //Setting SYNC values to model
            ObservableCollection<MCObject> MCObjectsread = _myMC.getObjectsfromIOResult(mcObjectsIOResult);

            // Errors are extracted from the same result list as the objects. Printing happens only
            // when at least one error exists.
            ObservableCollection<MCObjectErrorInfo> errorsReading = _myMC.getErrorsfromIOResult(mcObjectsIOResult);
            if (errorsReading.Count > 0)
            {
                _myMC.printReadErrors((errorsReading));
            }
            // The objects gathered from successful sections are always stored, even if an earlier
            // section threw. Only a declined dialog skips this.
            _myMC.setControllerNetworkValues(MCObjectsread);
        }


        /// <summary>
        /// Returns true at the first difference found between the edited and synchronized models.
        /// Analog outputs are compared by position on Value, digital outputs by position on State,
        /// and polarities by matching Description. Assignments and automatic output values are
        /// compared field by field. Any exception, such as a null list, also returns true, so the
        /// user is asked to confirm rather than losing edits.
        /// </summary>
        private bool AreNotSynchedValues()
        {
            try
            {
                // Counts are checked first, so the positional ElementAt lookups below stay in
                // range. For example, 4 edited and 3 synchronized outputs return true immediately.
                if (_settings.AnalogOutputs.Count != _settingsSynch.AnalogOutputs.Count) return true;

                int cont = 0;

                // IO Settings Validation
                foreach (IOTypeValue iot in _settings.AnalogOutputs)
                {
                    // ElementAt walks the synchronized collection by position for each item, so
                    // matching relies on both lists being built in the same order.
                    if (iot.Value != _settingsSynch.AnalogOutputs.ElementAt(cont).Value)
                    {
                        return true;
                    }
                    cont++;
                }

                if (_settings.DigitalOutputs.Count != _settingsSynch.DigitalOutputs.Count) return true;

                cont = 0;

                foreach (IOTypeValue iot in _settings.DigitalOutputs)
                {
                    if (iot.State != _settingsSynch.DigitalOutputs.ElementAt(cont).State)
                    {
                        return true;
                    }
                    cont++;
                }

                if (_bShowInputsPolarity)
                {
                    foreach (IOTypeValue iot in _settings.DigitalInputs)
                    {
                        string DInputSource = "";
                        // Polarity is turned into its display string on both sides, and the
                        // strings are compared instead of the booleans.
                        if (iot.ActiveHighPolarity) DInputSource = sCActiveHigh;
                        else DInputSource = sCActiveLow;

                        string DInputDestination = "";

                        foreach (IOTypeValue iot2 in _settingsSynch.DigitalInputs)
                        {
                            if (iot2.Description == iot.Description)
                            {
                                if (iot2.ActiveHighPolarity) DInputDestination = sCActiveHigh;
                                else DInputDestination = sCActiveLow;

                                break;
                            }
                        }

                        // If no synchronized input has the same Description, the destination stays
                        // an empty string and never equals the source, so the method returns true.
                        if (DInputDestination != DInputSource) return true;
                    }
                }

                if (_bShowOutputsPolarity)
                {
                    foreach (IOTypeValue iot in _settings.DigitalOutputs)
                    {
                        string DOutputSource = "";
                        if (iot.ActiveHighPolarity) DOutputSource = sCActiveHigh;
                        else DOutputSource = sCActiveLow;

                        string DOutputDestination = "";

                        foreach (IOTypeValue iot2 in _settingsSynch.DigitalOutputs)
                        {
                            if (iot2.Description == iot.Description)
                            {
                                if (iot2.ActiveHighPolarity) DOutputDestination = sCActiveHigh;
                                else DOutputDestination = sCActiveLow;

                                break;
                            }
                        }

                        // Same rule as inputs: an output missing from the synchronized list by
                        // Description counts as a difference.
                        if (DOutputDestination != DOutputSource) return true;
                    }
                }

                // With GPIO mapping, all five inputs and five outputs are compared. The fallback
                // branch compares only the three inputs and three outputs that path reads.
                if (_isAvailableGPIOMappingParameters)
                {
                    // ***** DIGITAL INPUTS VALIDATION. From GPIO Mapping **** //
                    if (_settings.PositiveSwitch != _settingsSynch.PositiveSwitch) return true;
                    if (_settings.NegativeSwitch != _settingsSynch.NegativeSwitch) return true;
                    if (_settings.HomeSwitch != _settingsSynch.HomeSwitch) return true;
                    if (_settings.EnableSignal != _settingsSynch.EnableSignal) return true;
                    if (_settings.FaultReset != _settingsSynch.FaultReset) return true;

                    // ***** DIGITAL OUTPUTS VALIDATION. From GPIO Mapping **** //
                    if (_settings.Brake != _settingsSynch.Brake) return true;
                    if (_settings.Health != _settingsSynch.Health) return true;
                    if (_settings.InternalGenerator != _settingsSynch.InternalGenerator) return true;
                    if (_settings.InternalLimit != _settingsSynch.InternalLimit) return true;
                    if (_settings.TargetReached != _settingsSynch.TargetReached) return true;
                }
                else
                {
                    // ***** DIGITAL INPUTS VALIDATION* *** //
                    if (_settings.PositiveSwitch != _settingsSynch.PositiveSwitch) return true;
                    if (_settings.NegativeSwitch != _settingsSynch.NegativeSwitch) return true;
                    if (_settings.HomeSwitch != _settingsSynch.HomeSwitch) return true;

                    // ***** DIGITAL OUTPUTS VALIDATION **** //
                    if (_settings.Brake != _settingsSynch.Brake) return true;
                    if (_settings.Health != _settingsSynch.Health) return true;
                    if (_settings.InternalGenerator != _settingsSynch.InternalGenerator) return true;
                }

                // Automatic output values are only compared while that section is visible,
                // matching when OnClosedRead reads them.
                if (_bIsAutomaticOutputVisible)
                {
                    // ***** AUTO VOLTAGE OUTPUT VALIDATION **** //
                    if (_settings.AutomaticAOutputEnabled != _settingsSynch.AutomaticAOutputEnabled) return true;
                    if (_settings.SourceRegister != _settingsSynch.SourceRegister) return true;
                    if (_settings.DestinationOutput != _settingsSynch.DestinationOutput) return true;
                    if (_settings.MaxRepresentedValue != _settingsSynch.MaxRepresentedValue) return true;
                }
                                
                return false;
            }
            catch (Exception)
            {
                // Failing to compare is treated as "not synchronized", which makes OnReadValues
                // ask before overwriting.
                return true;
            }
        }

        /// <summary>
        /// Command for the values review. Its private setter means it can only be assigned from
        /// within this class.
        /// </summary>
        public ICommand ReviewValuesCommand { get; private set; }

        /// <summary>
        /// Builds the list of values to save with CreateSavingValues(false), pairs it with
        /// SaveValuesCommand, and publishes it as the context of the region named "MainRegion". It
        /// then shows the review window modally over the main window.
        /// </summary>
        public void OnReviewValues(object arg)
        {
            SaveValuesReview _saveValuesReview = new SaveValuesReview(CreateSavingValues(false), SaveValuesCommand);
            // The context is set before the window is created and shown.
            this._regionManager.Regions["MainRegion"].Context = _saveValuesReview;
            Views.Save2DriveReviewWindow save2DriveReviewWindow = new Views.Save2DriveReviewWindow();
            save2DriveReviewWindow.Header = "Values Review";
            save2DriveReviewWindow.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
            save2DriveReviewWindow.Owner = System.Windows.Application.Current.MainWindow;
            save2DriveReviewWindow.ResizeMode =System.Windows.ResizeMode.NoResize;
            save2DriveReviewWindow.ShowDialog();
        }

        /// <summary>
        /// Command passed into SaveValuesReview. Its private setter means it can only be assigned
        /// from within this class.
        /// </summary>
        public ICommand SaveValuesCommand { get; private set; }
    }
}
