/*
 * Writes the edited I/O configuration to the controller, polls live input values in the
 * background, and lists edited values next to last-synchronised ones for review. Two models are
 * shared: `_settings` holds what the user edits, and `_settingsSynch` holds the values the
 * controller reported. `UpdateGPOModelFromGPOMappingParameter` fills both models from one
 * output-mapping register. `SaveParameters` pushes `_settings` to the device through
 * `_myMC.setObjectValue`. `WorkerDoWork` runs on a `BackgroundWorker` and marshals every
 * UI-visible change through the WPF dispatcher. `CreateSavingValues` compares the two models row
 * by row, so both must be filled before it is called.
 */
using MCManager;
using MCManager.Models;
using Microsoft.Win32;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Regions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.ComponentModel;
using System.Threading;
using MCSettings.Models;
using MCSettings.Views;
using System.Linq;
using Microsoft.Practices.Prism;
using System.Runtime.InteropServices;
using MCLocalization.Resources;
using System.Windows.Threading;

namespace MCSettings.ViewModels
{
    public partial class IOSettingsViewModel : Telerik.Windows.Controls.ViewModelBase, INavigationAware, IRegionMemberLifetime
    {
        #region methods
        /// <summary>
        /// Records which output a function is mapped to, once for the edited model and once for the
        /// synchronised model. The register's `Value` feeds `_settings` and its `SyncValue` feeds
        /// `_settingsSynch`, so the two models can differ and be compared later. A null parameter
        /// changes nothing.
        /// </summary>
        private void UpdateGPOModelFromGPOMappingParameter(MCObject gpoMappingParameter, byte u8AssociatedGPIO)
        {
            if (gpoMappingParameter != null)
            {
                // The register content is parsed as a 16-bit number and cast to the enum. A code
                // outside the five cases below leaves every property of `_settings` untouched,
                // because the switch has no default branch.
                GPOMappingParameter gpoFunction = (GPOMappingParameter)_dt.getNumericValueU16(gpoMappingParameter.Value);

                switch (gpoFunction)
                {
                    case GPOMappingParameter.MAPPING_BRAKE:
                        // `GetOutputByValue` turns the GPIO number into the output name the view
                        // uses. The model therefore stores names, and `SaveParameters` converts
                        // them back with `GetValueFromOutput`.
                        _settings.Brake = GetOutputByValue(u8AssociatedGPIO);
                        break;
                    case GPOMappingParameter.MAPPING_HM_HEALTH:
                        _settings.Health = GetOutputByValue(u8AssociatedGPIO);
                        break;
                    case GPOMappingParameter.MAPPING_INTERNAL_LIMIT:
                        _settings.InternalLimit = GetOutputByValue(u8AssociatedGPIO);
                        break;
                    case GPOMappingParameter.MAPPING_TARGET_REACHED:
                        _settings.TargetReached = GetOutputByValue(u8AssociatedGPIO);
                        break;
                    case GPOMappingParameter.MAPPING_INTERNAL_GENERATOR:
                        _settings.InternalGenerator = GetOutputByValue(u8AssociatedGPIO);
                        break;
                }

                //Sync
                gpoFunction = (GPOMappingParameter)_dt.getNumericValueU16(gpoMappingParameter.SyncValue);

                // Same dispatch as above, but driven by `SyncValue` and written into
                // `_settingsSynch`. A register whose edited and synchronised codes differ can set
                // one function in one model and a different one in the other.
                switch (gpoFunction)
                {
                    case GPOMappingParameter.MAPPING_BRAKE:
                        _settingsSynch.Brake = GetOutputByValue(u8AssociatedGPIO);
                        break;
                    case GPOMappingParameter.MAPPING_HM_HEALTH:
                        _settingsSynch.Health = GetOutputByValue(u8AssociatedGPIO);
                        break;
                    case GPOMappingParameter.MAPPING_INTERNAL_LIMIT:
                        _settingsSynch.InternalLimit = GetOutputByValue(u8AssociatedGPIO);
                        break;
                    case GPOMappingParameter.MAPPING_TARGET_REACHED:
                        _settingsSynch.TargetReached = GetOutputByValue(u8AssociatedGPIO);
                        break;
                    case GPOMappingParameter.MAPPING_INTERNAL_GENERATOR:
                        _settingsSynch.InternalGenerator = GetOutputByValue(u8AssociatedGPIO);
                        break;
                }
            }
        }

        /// <summary>
        /// Pushes every section of `_settings` to the controller in a fixed order: analog inputs
        /// and outputs, digital inputs and their polarity, digital outputs and their polarity, the
        /// input and output function assignment, then automatic output. An exception stops the
        /// remaining writes and is reported through `ShowError`. Writes already sent before the
        /// failure are not undone.
        /// </summary>
        private void SaveParameters()
        {
            try
            {
                // The edited model is handed to `ConfigHelper` before any device write. It stays
                // assigned even if a later write throws.
                _myMC.ConfigHelper.IOSettings = _settings;

                foreach(IOTypeValue value in _settings.AnalogInputs)
                {
                    // The subindex is built as a two-digit hex string. For example, Index 5 gives
                    // "0x05", while Index 16 gives "0x10" and Index 20 gives "0x14", because
                    // values of 16 and above already have two hex digits.
                    if (value.Index < 16)
                    {
                        _myMC.setObjectValue("0x2a03", "0x0" + value.Index.ToString("X"), value.Value.ToString());
                    }
                    else
                    {
                        _myMC.setObjectValue("0x2a03", "0x" + value.Index.ToString("X"), value.Value.ToString());
                    }
                }

                // Analog outputs use the same subindex formatting as the inputs, but under object
                // "0x2a04".
                foreach (IOTypeValue value in _settings.AnalogOutputs)
                {
                    if (value.Index < 16)
                    {
                        _myMC.setObjectValue("0x2a04", "0x0" + value.Index.ToString("X"), value.Value.ToString());
                    }
                    else
                    {
                        _myMC.setObjectValue("0x2a04", "0x" + value.Index.ToString("X"), value.Value.ToString());
                    }
                }

                // `getValueFromDigitalIO` packs the digital input list into the single value
                // string written to subindex 0.
                string sValue = getValueFromDigitalIO(_settings.DigitalInputs);
                _myMC.setObjectValue("0x60fd", "0x00", sValue);

                //digital inputs polarity
                if (_digitalInputsPolarity_mcObj != null)
                {
                    // The polarity register's current content is passed as a mask, so
                    // `GetDigitalInputsPolarity` can combine it with the per-input polarity flags.
                    // The result is written back as hex text, for example 3 becomes "0x3".
                    ushort u16DigitalInputsMask = _dt.getNumericValueU16(_digitalInputsPolarity_mcObj.Value);

                    ushort u16Polarity = GetDigitalInputsPolarity(_settings.DigitalInputs, u16DigitalInputsMask);

                    _myMC.setObjectValue(_digitalInputsPolarity_mcObj, "0x" + u16Polarity.ToString("X"));
                }

                // Each output's `DOUpdateDelegate` is cleared before the outputs value is computed
                // and written. Nothing in this method sets it again afterwards.
                foreach (IOTypeValue value in _settings.DigitalOutputs)
                {
                    value.DOUpdateDelegate = null;
                }

                // The same packed output value is written to subindex 1 and to subindex 2.
                sValue = getValueFromDigitalIO(_settings.DigitalOutputs);
                _myMC.setObjectValue("0x60fe", "0x01", sValue);
                _myMC.setObjectValue("0x60fe", "0x02", sValue);

                //digital outputs polarity
                if (_digitalOutputsPolarity_mcObj != null)
                {
                    // Mirrors the input polarity step: the current register content is the mask,
                    // and the combined value is written back in hex.
                    ushort u16DigitalOutputsMask = _dt.getNumericValueU16(_digitalOutputsPolarity_mcObj.Value);

                    ushort u16Polarity = GetDigitalOutputsPolarity(_settings.DigitalOutputs, u16DigitalOutputsMask);

                    _myMC.setObjectValue(_digitalOutputsPolarity_mcObj, "0x" + u16Polarity.ToString("X"));
                }

                /* In case gpi parameter mapping is available */
                if (_isAvailableGPIOMappingParameters)
                {
                    // Function-per-input mode: each switch function is written into the mapping
                    // register of the input it is assigned to. `lstIndexesSetToUpper` remembers
                    // those inputs so that the final loop clears every other input to 0.
                    // Assignments must happen before the clearing loop, or stale functions would
                    // remain. For example, PositiveSwitch on input 3 with nothing else assigned
                    // writes `GFMP_PCL` to subindex "0x3" and "0" to every other input.
                    if (_gpiMappingParameter_mcObj != null)
                    {
                        List<byte> lstIndexesSetToUpper = new System.Collections.Generic.List<byte>();
                        
                        byte u8PositiveSwitchIndex = GetIndexFromSwitchValue(_settings.PositiveSwitch);

                        // An index of 0 from `GetIndexFromSwitchValue` is treated as no input
                        // selected, so no register is written for that function. These subindexes
                        // are formatted without padding ("0x3"), unlike the analog ones.
                        if (u8PositiveSwitchIndex != 0)
                        {
                            MCObject obj = _myMC.getObjectByIndex(REGISTER_GPI_MAPPING_PARAMETER_INDEX, "0x" + u8PositiveSwitchIndex.ToString("X"));
                            _myMC.setObjectValue(obj, ((ushort)GPIMappingParameter.GFMP_PCL).ToString());

                            lstIndexesSetToUpper.Add(u8PositiveSwitchIndex);
                        }

                        byte u8NegativeSwitchIndex = GetIndexFromSwitchValue(_settings.NegativeSwitch);

                        if (u8NegativeSwitchIndex != 0)
                        {
                            MCObject obj = _myMC.getObjectByIndex(REGISTER_GPI_MAPPING_PARAMETER_INDEX, "0x" + u8NegativeSwitchIndex.ToString("X"));
                            _myMC.setObjectValue(obj, ((ushort)GPIMappingParameter.GFMP_NCL).ToString());

                            lstIndexesSetToUpper.Add(u8NegativeSwitchIndex);
                        }

                        // If two functions name the same input, both writes go to the same
                        // register and the later one wins. For example, Home and Enable both on
                        // input 2 leave `GFMP_GE` there.
                        byte u8HomeSwitchIndex = GetIndexFromSwitchValue(_settings.HomeSwitch);

                        if (u8HomeSwitchIndex != 0)
                        {
                            MCObject obj = _myMC.getObjectByIndex(REGISTER_GPI_MAPPING_PARAMETER_INDEX, "0x" + u8HomeSwitchIndex.ToString("X"));
                            _myMC.setObjectValue(obj, ((ushort)GPIMappingParameter.GFMP_HS).ToString());

                            lstIndexesSetToUpper.Add(u8HomeSwitchIndex);
                        }

                        byte u8EnableSwitchIndex = GetIndexFromSwitchValue(_settings.EnableSignal);

                        if (u8EnableSwitchIndex != 0)
                        {
                            MCObject obj = _myMC.getObjectByIndex(REGISTER_GPI_MAPPING_PARAMETER_INDEX, "0x" + u8EnableSwitchIndex.ToString("X"));
                            _myMC.setObjectValue(obj, ((ushort)GPIMappingParameter.GFMP_GE).ToString());

                            lstIndexesSetToUpper.Add(u8EnableSwitchIndex);
                        }

                        byte u8FaultResetSwitchIndex = GetIndexFromSwitchValue(_settings.FaultReset);

                        if (u8FaultResetSwitchIndex != 0)
                        {
                            MCObject obj = _myMC.getObjectByIndex(REGISTER_GPI_MAPPING_PARAMETER_INDEX, "0x" + u8FaultResetSwitchIndex.ToString("X"));
                            _myMC.setObjectValue(obj, ((ushort)GPIMappingParameter.GFMP_FR).ToString());

                            lstIndexesSetToUpper.Add(u8FaultResetSwitchIndex);
                        }

                        // Each digital input's `Name` goes through the same conversion as a switch
                        // selection, giving its mapping subindex. Inputs already assigned above
                        // are skipped, so their function is not overwritten with 0.
                        foreach (IOTypeValue digitalInput in _settings.DigitalInputs)
                        {
                            byte u8GPIIndex = GetIndexFromSwitchValue(digitalInput.Name);

                            if (!lstIndexesSetToUpper.Contains(u8GPIIndex))
                            {
                                MCObject obj = _myMC.getObjectByIndex(REGISTER_GPI_MAPPING_PARAMETER_INDEX, "0x" + u8GPIIndex.ToString("X"));
                                _myMC.setObjectValue(obj, "0");
                            }
                        }
                    }
                }
                else
                {
                    // Dedicated-register mode: each switch register receives the selected input
                    // index directly. When `GetIndexFromSwitchValue` returns 0, the value 0 is
                    // written ("0x0"), because there is no zero check here.
                    if (_positiveSwitch_mcObj != null)
                    {
                        byte u8PositiveSwitchIndex = GetIndexFromSwitchValue(_settings.PositiveSwitch);

                        _myMC.setObjectValue(_positiveSwitch_mcObj, "0x" + u8PositiveSwitchIndex.ToString("X"));
                    }

                    if (_negativeSwitch_mcObj != null)
                    {
                        byte u8NegativeSwitchIndex = GetIndexFromSwitchValue(_settings.NegativeSwitch);

                        _myMC.setObjectValue(_negativeSwitch_mcObj, "0x" + u8NegativeSwitchIndex.ToString("X"));
                    }

                    if (_homeSwitch_mcObj != null)
                    {
                        byte u8HomeSwitchIndex = GetIndexFromSwitchValue(_settings.HomeSwitch);

                        _myMC.setObjectValue(_homeSwitch_mcObj, "0x" + u8HomeSwitchIndex.ToString("X"));
                    }
                }

                /* In case gpo parameter mapping is available */
                if (_isAvailableGPIOMappingParameters)
                {
                    // Output counterpart of the input mapping above. Each function's output gets
                    // its function code, outputs are tracked in the list, and every other digital
                    // output is reset to "0". When two functions share an output, the write order
                    // is brake, health, internal generator, internal limit, target reached, so the
                    // last of these wins.
                    if (_gpoMappingParameter_mcObj != null)
                    {
                        List<byte> lstIndexesSetToUpper = new System.Collections.Generic.List<byte>();

                        // `GetValueFromOutput` converts the selected output name to its number. A
                        // result of 0 skips the write in the same way as for inputs.
                        byte u8Brakeindex = GetValueFromOutput(_settings.Brake);

                        if (u8Brakeindex != 0)
                        {
                            MCObject obj = _myMC.getObjectByIndex(REGISTER_GPO_MAPPING_PARAMETER_INDEX, "0x" + u8Brakeindex.ToString("X"));
                            _myMC.setObjectValue(obj, ((ushort)GPOMappingParameter.MAPPING_BRAKE).ToString());

                            lstIndexesSetToUpper.Add(u8Brakeindex);
                        }

                        byte u8Healthindex = GetValueFromOutput(_settings.Health);

                        if (u8Healthindex != 0)
                        {
                            MCObject obj = _myMC.getObjectByIndex(REGISTER_GPO_MAPPING_PARAMETER_INDEX, "0x" + u8Healthindex.ToString("X"));
                            _myMC.setObjectValue(obj, ((ushort)GPOMappingParameter.MAPPING_HM_HEALTH).ToString());

                            lstIndexesSetToUpper.Add(u8Healthindex);
                        }

                        byte u8Internalgeneratorindex = GetValueFromOutput(_settings.InternalGenerator);

                        if (u8Internalgeneratorindex != 0)
                        {
                            MCObject obj = _myMC.getObjectByIndex(REGISTER_GPO_MAPPING_PARAMETER_INDEX, "0x" + u8Internalgeneratorindex.ToString("X"));
                            _myMC.setObjectValue(obj, ((ushort)GPOMappingParameter.MAPPING_INTERNAL_GENERATOR).ToString());

                            lstIndexesSetToUpper.Add(u8Internalgeneratorindex);
                        }

                        byte u8Internallimitindex = GetValueFromOutput(_settings.InternalLimit);

                        if (u8Internallimitindex != 0)
                        {
                            MCObject obj = _myMC.getObjectByIndex(REGISTER_GPO_MAPPING_PARAMETER_INDEX, "0x" + u8Internallimitindex.ToString("X"));
                            _myMC.setObjectValue(obj, ((ushort)GPOMappingParameter.MAPPING_INTERNAL_LIMIT).ToString());

                            lstIndexesSetToUpper.Add(u8Internallimitindex);
                        }

                        byte u8Targetreachedindex = GetValueFromOutput(_settings.TargetReached);

                        if (u8Targetreachedindex != 0)
                        {
                            MCObject obj = _myMC.getObjectByIndex(REGISTER_GPO_MAPPING_PARAMETER_INDEX, "0x" + u8Targetreachedindex.ToString("X"));
                            _myMC.setObjectValue(obj, ((ushort)GPOMappingParameter.MAPPING_TARGET_REACHED).ToString());

                            lstIndexesSetToUpper.Add(u8Targetreachedindex);
                        }

                        foreach (IOTypeValue digitalOutput in _settings.DigitalOutputs)
                        {
                            byte u8GPOIndex = GetValueFromOutput(digitalOutput.Name);

                            if (!lstIndexesSetToUpper.Contains(u8GPOIndex))
                            {
                                MCObject obj = _myMC.getObjectByIndex(REGISTER_GPO_MAPPING_PARAMETER_INDEX, "0x" + u8GPOIndex.ToString("X"));
                                _myMC.setObjectValue(obj, "0");
                            }
                        }
                    }
                }
                else 
                { 
                    //brake available, symmetric only
                    if (_brakeAvailable_mcObj != null)
                    {
                        // `GetIsActiveValue` turns the flag into a byte, which is written as hex
                        // text.
                        byte u8IsBrakeActive = GetIsActiveValue(_settings.IsBrakeActive);
                        _myMC.setObjectValue(_brakeAvailable_mcObj, "0x" + u8IsBrakeActive.ToString("X"));
                    }

                    //brake output
                    if (_brakeOutput_mcObj != null)
                    {
                        // The brake output number is written even when it is 0, unlike the mapping
                        // branch, which skips zero.
                        byte u8Brakeindex = GetValueFromOutput(_settings.Brake);
                        _myMC.setObjectValue(_brakeOutput_mcObj, "0x" + u8Brakeindex.ToString("X"));
                    }

                    //health available, not symmetric
                    if (_healthAvailable_mcObj != null)
                    {
                        if (_settings.Health == "None")
                        {
                            _settings.IsHealthActive = true;
                        }
                        else
                        {
                            _settings.IsHealthActive = false;
                        }

                        byte u8IsHealthActive = GetIsActiveValue(_settings.IsHealthActive);

                        _myMC.setObjectValue(_healthAvailable_mcObj, "0x" + u8IsHealthActive.ToString("X"));
                    }

                    //health output
                    if (_healthOutput_mcObj != null)
                    {
                        // The health output number is written as hex, independently of the
                        // availability value written just above.
                        byte u8HealthOutput = GetValueFromOutput(_settings.Health);

                        _myMC.setObjectValue(_healthOutput_mcObj, "0x" + u8HealthOutput.ToString("X"));
                    }

                    //internal generator output
                    if (_internalGeneratorOutput_mcObj != null)
                    {
                        byte u8Internalgeneratorindex = GetValueFromOutput(_settings.InternalGenerator);
                        _myMC.setObjectValue(_internalGeneratorOutput_mcObj, "0x" + u8Internalgeneratorindex.ToString("X"));
                    }
                }

                //automatic output is enabled
                if (_autoOutput_isEnabled_mcObj != null)
                {
                    // The automatic output values come from this view model's properties rather
                    // than from `_settings`. They are written as decimal text, unlike the hex
                    // strings used for the other registers.
                    byte u8AutomaticOutputEnabled = GetValueFromEnabledAutoOuput(AutomaticAOutputEnabled);
                    _myMC.setObjectValue(_autoOutput_isEnabled_mcObj, u8AutomaticOutputEnabled.ToString());
                }

                //automatic output source register
                if (_autoOutput_sourceRegister_mcObj != null)
                {
                    // `GetValueFromSourceRegister` maps the selected source register to the
                    // integer the controller expects.
                    int iSourceRegisterIndex = GetValueFromSourceRegister(SourceRegister);
                    _myMC.setObjectValue(_autoOutput_sourceRegister_mcObj, iSourceRegisterIndex.ToString());
                }

                //automatic output destination output
                if (_autoOutput_destinationOutput_mcObj != null)
                {
                    byte u8DestinationOutputIndex = GetValueFromDestinationOutput(DestinationOutput);
                    _myMC.setObjectValue(_autoOutput_destinationOutput_mcObj, u8DestinationOutputIndex.ToString());
                }

                //automatic output max represented value
                if (_autoOutput_maxRepresentedValue_mcObj != null)
                {
                    // `MaxRepresentedValue` is sent as its plain decimal `ToString` text.
                    _myMC.setObjectValue(_autoOutput_maxRepresentedValue_mcObj, MaxRepresentedValue.ToString());
                }
            }
            catch (Exception ex)
            {
                // All failures in the save sequence end up here. Only the message text is shown,
                // and nothing is retried.
                ShowError("Error found", ex.Message);
            }
        }

        /// <summary>
        /// Polling loop for the background worker. Roughly every 600 ms it reads each analog input
        /// from object "0x2a03" and the digital input word from "0x60fd", then updates the bound
        /// `IOTypeValue` items on the UI thread. Cancellation is checked once per iteration, so
        /// stopping can take up to one sleep plus one full read cycle.
        /// </summary>
        private void WorkerDoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;

            MCManager.Models.Timer tUpdate = new MCManager.Models.Timer();

            uint u32MilliSecondsToUpdate = 600;

            // `actTick` marks the start of the current interval. It is reset after each poll
            // attempt.
            long actTick = tUpdate.getTick();

            while (true)
            {
                if (worker.CancellationPending == true)
                {
                    e.Cancel = true;
                    return;
                }

                long tick = tUpdate.getTick();
                // Elapsed time is a double in milliseconds despite the variable's prefix. It is
                // truncated when converted to `uint` for the sleep calculation.
                double u32ElapsedTime = tUpdate.getEllapsedMilliseconds(actTick, tick);

                if (u32ElapsedTime > u32MilliSecondsToUpdate)
                {
                    try
                    {
                        foreach(IOTypeValue io_value in _settings.AnalogInputs)
                        {
                            MCObject obj;
                            uint u32Index = io_value.Index;

                            // Picks the same two-digit subindex form that `SaveParameters` uses
                            // for "0x2a03", so reads and writes address the same objects.
                            if (_dt.getNumericValueU8(u32Index.ToString()) < 16)
                            {
                                obj = _myMC.getObjectByIndex("0x2a03", "0x0" + u32Index.ToString("X"));
                            }
                            else
                            {
                                obj = _myMC.getObjectByIndex("0x2a03", "0x" + u32Index.ToString("X"));
                            }

                            // A read that returns null leaves that input's displayed value
                            // unchanged, and the loop moves on to the next input.
                            obj = _myMC.readMCObjectFromNetwork(obj);
                            if (obj != null)
                            {
                                uint value = _dt.getNumericValueU32(obj.Value);

                                // `IOTypeValue` items are bound to the view, so they are changed
                                // on the UI thread. `Dispatcher.Invoke` blocks this worker until
                                // the UI thread has applied the value.
                                Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() => { io_value.Value = value; }));
                            }
                        }
                            
                        OnPropertyChanged("AnalogInputs");

                        // One read of subindex 0 supplies the state of all digital inputs at once.
                        // If it returns null, the value stays 0 and every input is shown as off.
                        MCObject mcObj = _myMC.getObjectByIndex("0x60fd", "0x00");
                        mcObj = _myMC.readMCObjectFromNetwork(mcObj);

                        uint u32DigitalInputsValues = 0;
                        if (mcObj != null)
                        {
                            u32DigitalInputsValues = _dt.getNumericValueU32(mcObj.Value);
                            // Only the upper 16 bits carry the input states used below. For
                            // example, a raw value of 0x00050000 becomes 0x0005, which marks
                            // inputs 1 and 3 as active.
                            u32DigitalInputsValues = u32DigitalInputsValues >> 16;//high word
                        }

                        foreach(IOTypeValue io_value in _settings.DigitalInputs)
                        {
                            // Builds the mask 1 shifted left (Index − 1) times: Index 1 gives 0x1
                            // and Index 3 gives 0x4. An Index of 0 also gives 0x1, because the
                            // loop body never runs.
                            UInt32 u32Bitmask = 1;
                            for (int i = 1; i < io_value.Index; i++)
                            {
                                u32Bitmask <<= 1;
                            }

                            // The input is on only if its single bit is set in the upper word.
                            if ((u32Bitmask & u32DigitalInputsValues) == u32Bitmask)
                            {
                                Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() => { io_value.State = true; }));
                            }
                            else
                            {
                                Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() => { io_value.State = false; }));
                            }
                        }
                            
                        OnPropertyChanged("DigitalInputs");
                    }
                    catch (Exception)
                    {
                    }

                    // The interval restarts after every attempt, whether or not it failed.
                    // Failures land in the empty catch above and are retried on the next cycle
                    // without being reported.
                    actTick = tUpdate.getTick();
                }
                else
                {
                    // This branch runs only when elapsed time is at most 600 ms, so the
                    // subtraction cannot go below zero. For example, 450 ms elapsed leaves 150 ms,
                    // which is raised to the 200 ms floor; 300 ms elapsed sleeps 300 ms.
                    uint lTime = u32MilliSecondsToUpdate - (uint)u32ElapsedTime;

                    if (lTime < 200)
                    {
                        lTime = 200;
                    }

                    Thread.Sleep((int)lTime);
                }
            }
        }

        private void WorkerWorkCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
        }

        /// <summary>
        /// Builds the review list shown before saving. Each `ValueInfo` row is built from a label,
        /// the `_settingsSynch` value, the `_settings` value, a units text, and whether the two are
        /// equal. Rows are added in a fixed order: analog outputs, optional input polarities,
        /// switches, digital outputs, output functions, and optional automatic output. When
        /// `bOnlyChanged` is true, only rows whose flag is false are returned.
        /// </summary>
        private ObservableCollection<ValueInfo> CreateSavingValues(bool bOnlyChanged)
        {
            ObservableCollection<ValueInfo> valueInfoToSave = new ObservableCollection<ValueInfo>();

            int u32Counter = 0;
            foreach (IOTypeValue value in _settings.AnalogOutputs)
            {
                // Analog outputs are paired with their synchronised counterparts by position, not
                // by description. Both collections must therefore be in the same order, and
                // `ElementAt` throws if `_settingsSynch` holds fewer outputs.
                valueInfoToSave.Add(new ValueInfo(value.Description, _settingsSynch.AnalogOutputs.ElementAt(u32Counter).Value.ToString(), value.Value.ToString(), value.Units, _settingsSynch.AnalogOutputs.ElementAt(u32Counter).Value == value.Value));

                u32Counter++;
            }

            string syncPolarity;
			string actualPolarity;

            // Polarity rows appear only when `_bShowInputsPolarity` is set. The synchronised
            // counterpart is found by matching `Description`. If no match exists, `syncPolarity`
            // stays empty and the row is reported as changed.
            if (true == _bShowInputsPolarity)
            {
                u32Counter = 0;

                foreach (IOTypeValue value in _settings.DigitalInputs)
                {
                    actualPolarity = "";

                    if (value.ActiveHighPolarity)
                    {
                        actualPolarity = sCActiveHigh;
                    }
                    else
                    {
                        actualPolarity = sCActiveLow;
                    }

                    syncPolarity = "";
                    foreach(IOTypeValue ioValue in _settingsSynch.DigitalInputs)
                    {
                        if (ioValue.Description == value.Description)
                        {
                            if (ioValue.ActiveHighPolarity == true)
                            {
                                syncPolarity = sCActiveHigh;
                            }
                            else 
                            { 
                                syncPolarity = sCActiveLow; 
                            }

                            break;
                        }
                    }

                    valueInfoToSave.Add(new ValueInfo(value.Description, syncPolarity, actualPolarity, value.Units, syncPolarity == actualPolarity));

                    u32Counter++;
                }
            }

            // Switch selections are compared as plain strings, so any difference in the selected
            // name counts as a change.
            valueInfoToSave.Add(new ValueInfo("Positive Switch", _settingsSynch.PositiveSwitch, _settings.PositiveSwitch, "-", _settingsSynch.PositiveSwitch == _settings.PositiveSwitch));
            valueInfoToSave.Add(new ValueInfo("Negative Switch", _settingsSynch.NegativeSwitch, _settings.NegativeSwitch, "-", _settingsSynch.NegativeSwitch == _settings.NegativeSwitch));
            valueInfoToSave.Add(new ValueInfo("Home Switch", _settingsSynch.HomeSwitch, _settings.HomeSwitch, "-", _settingsSynch.HomeSwitch == _settings.HomeSwitch));

            // Motor Enable and Fault Reset rows exist only in function-per-input mode, matching
            // the extra assignments `SaveParameters` writes in that mode.
            if (_isAvailableGPIOMappingParameters)
            {
                valueInfoToSave.Add(new ValueInfo("Motor Enable", _settingsSynch.EnableSignal, _settings.EnableSignal, "-", _settingsSynch.EnableSignal == _settings.EnableSignal));
                valueInfoToSave.Add(new ValueInfo("Fault Reset", _settingsSynch.FaultReset, _settings.FaultReset, "-", _settingsSynch.FaultReset == _settings.FaultReset));
            }


            u32Counter = 0;
            string actualValue;
            // The output row text is "ON" or "OFF", followed by ", " and the polarity text when
            // `_bShowOutputsPolarity` is set. For example: "ON, " followed by `sCActiveHigh`.
            foreach (IOTypeValue value in _settings.DigitalOutputs)
            {
                actualValue = "";
                if (value.State)
                {
                    actualValue = "ON";
                }
                else
                {
                    actualValue = "OFF";
                }

                if (_bShowOutputsPolarity)
                {
                    if (value.ActiveHighPolarity)
                    {
                        actualValue += ", " + sCActiveHigh;
                    }
                    else
                    {
                        actualValue += ", " + sCActiveLow;
                    }
                }

                syncPolarity = "";
                // The synchronised text is built in exactly the same shape as `actualValue`, so
                // the string equality in the row compares like with like. When polarity is hidden,
                // the early break keeps it to "ON" or "OFF".
                foreach (IOTypeValue ioValue in _settingsSynch.DigitalOutputs)
                {
                    if (ioValue.Description == value.Description)
                    {
                        if (ioValue.State)
                        {
                            syncPolarity = "ON";
                        }
                        else
                        {
                            syncPolarity = "OFF";
                        }

                        if (!_bShowOutputsPolarity)
                        {
                            break;
                        }

                        if (ioValue.ActiveHighPolarity)
                        {
                            syncPolarity += ", ";
                            syncPolarity += sCActiveHigh;
                        }
                        else
                        {
                            syncPolarity += ", ";
                            syncPolarity += sCActiveLow;
                        }

                        break;
                    }
                }

                valueInfoToSave.Add(new ValueInfo(value.Description, syncPolarity, actualValue, value.Units, syncPolarity == actualValue));

                u32Counter++;
            }

            // In mapping mode, all five output functions get a row. In dedicated-register mode,
            // only brake, health (when `_bHealthModeExists`) and internal generator are listed.
            if (_isAvailableGPIOMappingParameters)
            {
                valueInfoToSave.Add(new ValueInfo(sCBrakeOutput, _settingsSynch.Brake, _settings.Brake, "-", _settingsSynch.Brake == _settings.Brake));
                valueInfoToSave.Add(new ValueInfo(sCHealthOutput, _settingsSynch.Health, _settings.Health, "-", _settingsSynch.Health == _settings.Health));
                valueInfoToSave.Add(new ValueInfo(sCInternalGeneratorOutput, _settingsSynch.InternalGenerator, _settings.InternalGenerator, "-", _settingsSynch.InternalGenerator == _settings.InternalGenerator));
                valueInfoToSave.Add(new ValueInfo(sCInternalLimitOutput, _settingsSynch.InternalLimit, _settings.InternalLimit, "-", _settingsSynch.InternalLimit == _settings.InternalLimit));
                valueInfoToSave.Add(new ValueInfo(sCTargetReachedOutput, _settingsSynch.TargetReached, _settings.TargetReached, "-", _settingsSynch.TargetReached == _settings.TargetReached));
            }
            else
            {
                // When the synchronised brake is inactive, its column shows "None" instead of the
                // stored brake output. When the edited brake is inactive, the edited column shows
                // "None". Only when both are active are the two output names compared.
                if (_settingsSynch.IsBrakeActive == false)
                {
                    valueInfoToSave.Add(new ValueInfo(sCBrakeOutput, "None", _settings.Brake, "-", "None" == _settings.Brake));
                }
                else
                {
                    if (_settings.IsBrakeActive == false)
                    {
                        valueInfoToSave.Add(new ValueInfo(sCBrakeOutput, _settingsSynch.Brake, "None", "-", _settingsSynch.Brake == "None"));
                    }
                    else
                    {
                        valueInfoToSave.Add(new ValueInfo(sCBrakeOutput, _settingsSynch.Brake, _settings.Brake, "-", _settingsSynch.Brake == _settings.Brake));
                    }
                }

                if (_bHealthModeExists)
                {
                    valueInfoToSave.Add(new ValueInfo(sCHealthOutput, _settingsSynch.Health, _settings.Health, "-", _settingsSynch.Health == _settings.Health));
                }
                valueInfoToSave.Add(new ValueInfo(sCInternalGeneratorOutput, _settingsSynch.InternalGenerator, _settings.InternalGenerator, "-", _settingsSynch.InternalGenerator == _settings.InternalGenerator));
            }

            // Automatic output rows are listed only when that section is visible. They compare the
            // `_settingsSynch` and `_settings` properties through their `ToString` text and
            // equality.
            if (_bIsAutomaticOutputVisible)
            {
                valueInfoToSave.Add(new ValueInfo(ResourceTexts.IOSettingsReviewAutomaticOutputEnabledText, _settingsSynch.AutomaticAOutputEnabled.ToString(), _settings.AutomaticAOutputEnabled.ToString(), "", _settingsSynch.AutomaticAOutputEnabled == _settings.AutomaticAOutputEnabled));
                valueInfoToSave.Add(new ValueInfo(ResourceTexts.IOSettingsReviewSourceRegisterText, _settingsSynch.SourceRegister.ToString(), _settings.SourceRegister.ToString(), "", _settingsSynch.SourceRegister == _settings.SourceRegister));
                valueInfoToSave.Add(new ValueInfo(ResourceTexts.IOSettingsReviewDestinationOutputText, _settingsSynch.DestinationOutput.ToString(), _settings.DestinationOutput.ToString(), "", _settingsSynch.DestinationOutput == _settings.DestinationOutput));
                valueInfoToSave.Add(new ValueInfo(ResourceTexts.IOSettingsReviewMaxRepresentedValueText, _settingsSynch.MaxRepresentedValue.ToString(), _settings.MaxRepresentedValue.ToString(), "", _settingsSynch.MaxRepresentedValue == _settings.MaxRepresentedValue));
            }

            //filter only values that changed
            if (bOnlyChanged)
            {
                // Filtering copies the out-of-sync rows into a new collection in their original
                // order. The full list is then discarded.
                ObservableCollection<ValueInfo> changedValueInfoToSave = new System.Collections.ObjectModel.ObservableCollection<ValueInfo>();

                foreach (ValueInfo valueInfo in valueInfoToSave)
                {
                    if (valueInfo.IsSync == false)
                    {
                        changedValueInfoToSave.Add(valueInfo);
                    }
                }

                valueInfoToSave = changedValueInfoToSave;
            }

            return valueInfoToSave;
        }
        #endregion
    }
}
