/*
 * Recomputes the editable state of the IO settings screen after a channel's function or polarity
 * changes, using `_settings` for the edited values and `_settingsSynch` for the last synchronised
 * values. For digital inputs and outputs, each update runs three passes over the channel
 * collection. The first finds which functions are taken, the second resets and refills the
 * `_settings` function-to-channel names and builds each channel's dropdown, and the third paints
 * each row `_modified` or `_base` by comparing against `_settingsSynch`.
 * `_isAvailableGPIOMappingParameters` selects between a five-function scheme and a smaller
 * three-function scheme. The polarity and analog methods colour channels by matching names between
 * the two settings objects, and `getDOutputs2Save` builds the output list to save from review
 * choices.
 */
using Microsoft.Practices.Prism.Regions;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.ComponentModel;
using System.Diagnostics;

using Telerik.Windows.Controls;

using MCManager.Models;

namespace MCSettings.ViewModels
{
    public partial class IOSettingsViewModel : ViewModelBase, INavigationAware, IRegionMemberLifetime
    {
        /// <summary>
        /// Brings digital inputs up to date after a selection change. Both branches keep the rule
        /// that each function is offered only to the channel holding it or to channels while no
        /// channel holds it. Passes must run in order: the "taken" flags must be complete before
        /// any dropdown is built, and `_settings` must be refilled before colouring is meaningful.
        /// </summary>
        internal void UpdateDigInputsValues()
        {
            // With GPIO mapping parameters available, five input functions are managed; otherwise
            // only the three switch functions are.
            if (_isAvailableGPIOMappingParameters)
            {
                // First pass: a flag per function, set when any channel currently selects it; any
                // other selection text leaves all flags false.
                bool PositiveSwitchExist = false;
                bool NegativeSwitchExist = false;
                bool HomeSwitchExist = false;
                bool EnableSignalExist = false;
                bool FaultResetExist = false;
                foreach (IOTypeValue io_value in DigitalInputs)
                {
                    switch (io_value.SelectedDInputMode)
                    {
                        case "Positive Switch":
                            PositiveSwitchExist = true;
                            break;
                        case "Negative Switch":
                            NegativeSwitchExist = true;
                            break;
                        case "Home Switch":
                            HomeSwitchExist = true;
                            break;
                        case "Motor Enable":
                            EnableSignalExist = true;
                            break;
                        case "Fault Reset":
                            FaultResetExist = true;
                            break;

                    }
                }
                // Free functions, in a fixed order, that any channel may still pick. Example:
                // inputs `IN1`=Home Switch, `IN2`=None and `IN3`=Positive Switch give [Negative
                // Switch, Motor Enable, Fault Reset].
                List<string> DInputmodes = new List<string>();
                if (!PositiveSwitchExist)
                {
                    DInputmodes.Add("Positive Switch");
                }
                if (!NegativeSwitchExist)
                {
                    DInputmodes.Add("Negative Switch");
                }
                if (!HomeSwitchExist)
                {
                    DInputmodes.Add("Home Switch");
                }
                if (!EnableSignalExist)
                {
                    DInputmodes.Add("Motor Enable");
                }
                if (!FaultResetExist)
                {
                    DInputmodes.Add("Fault Reset");
                }
                // Reset every function to "None" so a function no longer selected on any channel
                // ends up "None" rather than keeping a stale channel name.
                _settings.PositiveSwitch = "None";
                _settings.NegativeSwitch = "None";
                _settings.HomeSwitch = "None";
                _settings.EnableSignal = "None";
                _settings.FaultReset = "None";
                // Second pass: record which channel holds each function and give each channel a
                // fresh dropdown list. If two channels hold the same function, the later one in
                // `DigitalInputs` order overwrites the name.
                ObservableCollection<string> available_dinput_modes = null;
                foreach (IOTypeValue io_value in DigitalInputs)
                {
                    // Becomes false when the channel's selection is not one of the five functions,
                    // so nothing extra is inserted ahead of the free list.
                    bool isAcitivedInputMode = true;
                    // A new collection per channel, so no two channels share one list instance.
                    available_dinput_modes = new ObservableCollection<string>();
                    available_dinput_modes.Add("None");
                    switch (io_value.SelectedDInputMode)
                    {
                        case "Positive Switch":
                            _settings.PositiveSwitch = io_value.Name;
                            break;
                        case "Negative Switch":
                            _settings.NegativeSwitch = io_value.Name;
                            break;
                        case "Home Switch":
                            _settings.HomeSwitch = io_value.Name;
                            break;
                        case "Motor Enable":
                            _settings.EnableSignal = io_value.Name;
                            break;
                        case "Fault Reset":
                            _settings.FaultReset = io_value.Name;
                            break;
                        default:
                            isAcitivedInputMode = false;
                            break;
                    }
                    // The channel's own function goes right after "None" so its current selection
                    // stays in its own list. Continuing the example, `IN1` gets [None, Home
                    // Switch, Negative Switch, Motor Enable, Fault Reset] and `IN2` gets [None,
                    // Negative Switch, Motor Enable, Fault Reset].
                    if (isAcitivedInputMode)
                    {
                        available_dinput_modes.Add(io_value.SelectedDInputMode);
                    }
                    foreach (string dinputmode in DInputmodes)
                    {
                        available_dinput_modes.Add(dinputmode);
                    }
                    // Replaces the channel's whole option list rather than editing the old one.
                    io_value.AvailableDInputModes = available_dinput_modes;
                }
                // Third pass: a channel with a function is marked modified when the synchronised
                // settings give that function to another channel name.
                foreach (IOTypeValue io_value in DigitalInputs)
                {
                    switch (io_value.SelectedDInputMode)
                    {
                        case "Positive Switch":
                            if (io_value.Name != _settingsSynch.PositiveSwitch)
                            {
                                io_value.DigitalInputColor = _modified;
                            }
                            else
                            {
                                io_value.DigitalInputColor = _base;
                            }
                            break;
                        case "Negative Switch":
                            if (io_value.Name != _settingsSynch.NegativeSwitch)
                            {
                                io_value.DigitalInputColor = _modified;
                            }
                            else
                            {
                                io_value.DigitalInputColor = _base;
                            }
                            break;
                        case "Home Switch":
                            if (io_value.Name != _settingsSynch.HomeSwitch)
                            {
                                io_value.DigitalInputColor = _modified;
                            }
                            else
                            {
                                io_value.DigitalInputColor = _base;
                            }
                            break;
                        case "Motor Enable":
                            if (io_value.Name != _settingsSynch.EnableSignal)
                            {
                                io_value.DigitalInputColor = _modified;
                            }
                            else
                            {
                                io_value.DigitalInputColor = _base;
                            }
                            break;
                        case "Fault Reset":
                            if (io_value.Name != _settingsSynch.FaultReset)
                            {
                                io_value.DigitalInputColor = _modified;
                            }
                            else
                            {
                                io_value.DigitalInputColor = _base;
                            }
                            break;
                        // A channel with no function is marked modified if the synchronised
                        // settings still assign it one of the five functions, meaning it lost its
                        // function. Example: if the synced Positive Switch was `IN2` and `IN3` now
                        // takes it, both `IN2` and `IN3` are marked modified.
                        default:
                            if (io_value.Name == _settingsSynch.PositiveSwitch ||
                                io_value.Name == _settingsSynch.NegativeSwitch ||
                                io_value.Name == _settingsSynch.HomeSwitch ||
                                io_value.Name == _settingsSynch.EnableSignal ||
                                io_value.Name == _settingsSynch.FaultReset)
                            {
                                io_value.DigitalInputColor = _modified;
                            }
                            else
                            {
                                io_value.DigitalInputColor = _base;
                            }
                            break;
                    }
                }
            }
            else
            {
                // Three-function scheme: Motor Enable and Fault Reset are not tracked here, and a
                // channel selecting either of them falls into the default cases below.
                bool positiveSwitchActivated = false;
                bool negativeSwitchActivated = false;
                bool homeSwitchActivated = false;
                foreach (IOTypeValue io_value in DigitalInputs)
                {
                    switch (io_value.SelectedDInputMode)
                    {
                        case "Positive Switch":
                            positiveSwitchActivated = true;
                            break;
                        case "Negative Switch":
                            negativeSwitchActivated = true;
                            break;
                        case "Home Switch":
                            homeSwitchActivated = true;
                            break;
                    }
                }
                // Only the three switch names are reset; `EnableSignal` and `FaultReset` in
                // `_settings` are left as they are in this branch.
                _settings.PositiveSwitch = "None";
                _settings.NegativeSwitch = "None";
                _settings.HomeSwitch = "None";
                ObservableCollection<string> available_dinput_modes = null;
                // Each channel's list is "None", then its own switch if any, then the other
                // switches no channel holds. It follows the same rule as the five-function branch,
                // but spelled out per case.
                foreach (IOTypeValue io_value in DigitalInputs)
                {
                    available_dinput_modes = new ObservableCollection<string>();
                    available_dinput_modes.Add("None");
                    switch (io_value.SelectedDInputMode)
                    {
                        // The channel's own switch is added unconditionally; the flag for that
                        // switch is necessarily true, so it is checked only for the other two.
                        case "Positive Switch":
                            _settings.PositiveSwitch = io_value.Name;
                            available_dinput_modes.Add("Positive Switch");
                            if (!negativeSwitchActivated)
                            {
                                available_dinput_modes.Add("Negative Switch");
                            }
                            if (!homeSwitchActivated)
                            {
                                available_dinput_modes.Add("Home Switch");
                            }
                            break;
                        case "Negative Switch":
                            _settings.NegativeSwitch = io_value.Name;
                            available_dinput_modes.Add("Negative Switch");
                            if (!positiveSwitchActivated)
                            {
                                available_dinput_modes.Add("Positive Switch");
                            }
                            if (!homeSwitchActivated)
                            {
                                available_dinput_modes.Add("Home Switch");
                            }
                            break;
                        case "Home Switch":
                            _settings.HomeSwitch = io_value.Name;
                            available_dinput_modes.Add("Home Switch");
                            if (!positiveSwitchActivated)
                            {
                                available_dinput_modes.Add("Positive Switch");
                            }
                            if (!negativeSwitchActivated)
                            {
                                available_dinput_modes.Add("Negative Switch");
                            }
                            break;
                        // Channels without a switch, including those showing Motor Enable or Fault
                        // Reset, are offered only the free switches.
                        default:
                            if (!positiveSwitchActivated)
                            {
                                available_dinput_modes.Add("Positive Switch");
                            }
                            if (!negativeSwitchActivated)
                            {
                                available_dinput_modes.Add("Negative Switch");
                            }
                            if (!homeSwitchActivated)
                            {
                                available_dinput_modes.Add("Home Switch");
                            }
                            break;
                    }
                    // Each channel gets its own newly built list, as in the other branch.
                    io_value.AvailableDInputModes = available_dinput_modes;
                }
                // Colouring mirrors the five-function branch but compares only the three switch
                // functions against `_settingsSynch`.
                foreach (IOTypeValue io_value in DigitalInputs)
                {
                    switch (io_value.SelectedDInputMode)
                    {
                        case "Positive Switch":
                            if (io_value.Name != _settingsSynch.PositiveSwitch)
                            {
                                io_value.DigitalInputColor = _modified;
                            }
                            else
                            {
                                io_value.DigitalInputColor = _base;
                            }
                            break;
                        case "Negative Switch":
                            if (io_value.Name != _settingsSynch.NegativeSwitch)
                            {
                                io_value.DigitalInputColor = _modified;
                            }
                            else
                            {
                                io_value.DigitalInputColor = _base;
                            }
                            break;
                        case "Home Switch":
                            if (io_value.Name != _settingsSynch.HomeSwitch)
                            {
                                io_value.DigitalInputColor = _modified;
                            }
                            else
                            {
                                io_value.DigitalInputColor = _base;
                            }
                            break;
                        // A channel without a switch is marked modified when the synchronised
                        // settings still name it as one of the three switches.
                        default:
                            if (io_value.Name == _settingsSynch.PositiveSwitch ||
                                io_value.Name == _settingsSynch.NegativeSwitch ||
                                io_value.Name == _settingsSynch.HomeSwitch)
                            {
                                io_value.DigitalInputColor = _modified;
                            }
                            else
                            {
                                io_value.DigitalInputColor = _base;
                            }
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Builds the output list to save. Each output in `_settings.DigitalOutputs` comes out as a
        /// new `IOTypeValue` built from either the edited entry or the synchronised entry, and the
        /// result keeps the order of `_settings.DigitalOutputs`.
        /// </summary>
        private ObservableCollection<IOTypeValue> getDOutputs2Save(ObservableCollection<MCSettings.Models.ValueInfo> reviewValues)
        {
            ObservableCollection<IOTypeValue> resultValues = new ObservableCollection<IOTypeValue>();
            foreach (IOTypeValue io_value in this._settings.DigitalOutputs)
            {
                // Review entries are matched by their `Name` against the output's `Description`,
                // not its `Name`. When several match, the first is used.
                MCSettings.Models.ValueInfo value2Save = reviewValues.FirstOrDefault(value => (value.Name == io_value.Description));
                // An output whose review entry is missing or not active keeps the synchronised
                // value, so only outputs ticked in the review carry the edited value.
                if (value2Save != null && value2Save.IsActive)
                {
                    IOTypeValue v = new IOTypeValue(io_value);
                    resultValues.Add(v);
                }
                else
                {
                    // The synchronised counterpart is also found by `Description`. The first match
                    // is used, and whatever is found, possibly null, is passed to the constructor.
                    IOTypeValue inputValue = _settingsSynch.DigitalOutputs.FirstOrDefault(value => value.Description == io_value.Description);
                    IOTypeValue v = new IOTypeValue(inputValue);
                    resultValues.Add(v);
                }
            }
            return resultValues;
        }

        /// <summary>
        /// Output counterpart of `UpdateDigInputsValues`, with the same three passes. The
        /// three-function branch also depends on whether the brake is active and whether a Health
        /// mode exists. It always ends by asking `_myMC` to refresh brake warnings, whichever
        /// branch ran.
        /// </summary>
        internal void UpdateDigOutputsValues()
        {
            if (_isAvailableGPIOMappingParameters)
            {
                // First pass of the five-function scheme: flag each output function held by at
                // least one channel.
                bool BrakeExist = false;
                bool HealthExist = false;
                bool InternalGeneratorExist = false;
                bool InternalLimitExist = false;
                bool TargetReachedExist = false;
                foreach (IOTypeValue io_value in DigitalOutputs)
                {
                    switch (io_value.SelectedDOutputMode)
                    {
                        case "Brake":
                            BrakeExist = true;
                            break;
                        case "Health":
                            HealthExist = true;
                            break;
                        case "Internal Generator":
                            InternalGeneratorExist = true;
                            break;
                        case "Internal Limit":
                            InternalLimitExist = true;
                            break;
                        case "Target Reached":
                            TargetReachedExist = true;
                            break;

                    }
                }
                // Free output functions in fixed order. Example: with Brake on `OUT1` and no other
                // function held, the list is [Health, Internal Generator, Internal Limit, Target
                // Reached].
                List<string> DOutputmodes = new List<string>();
                if (!BrakeExist)
                {
                    DOutputmodes.Add("Brake");
                }
                if (!HealthExist)
                {
                    DOutputmodes.Add("Health");
                }
                if (!InternalGeneratorExist)
                {
                    DOutputmodes.Add("Internal Generator");
                }
                if (!InternalLimitExist)
                {
                    DOutputmodes.Add("Internal Limit");
                }
                if (!TargetReachedExist)
                {
                    DOutputmodes.Add("Target Reached");
                }
                // Reset all five output function names so functions no channel holds end as
                // "None".
                _settings.Brake = "None";
                _settings.Health = "None";
                _settings.InternalGenerator = "None";
                _settings.InternalLimit = "None";
                _settings.TargetReached = "None";
                ObservableCollection<string> available_doutput_modes = null;
                // Record the channel holding each function and build per-channel lists. As with
                // inputs, a later channel holding the same function overwrites the name.
                foreach (IOTypeValue io_value in DigitalOutputs)
                {
                    bool isAcitivedOutputMode = true;
                    available_doutput_modes = new ObservableCollection<string>();
                    available_doutput_modes.Add("None");
                    switch (io_value.SelectedDOutputMode)
                    {
                        case "Brake":
                            _settings.Brake = io_value.Name;
                            break;
                        case "Health":
                            _settings.Health = io_value.Name;
                            break;
                        case "Internal Generator":
                            _settings.InternalGenerator = io_value.Name;
                            break;
                        case "Internal Limit":
                            _settings.InternalLimit = io_value.Name;
                            break;
                        case "Target Reached":
                            _settings.TargetReached = io_value.Name;
                            break;
                        default:
                            isAcitivedOutputMode = false;
                            break;
                    }
                    // Continuing the example, `OUT1` gets [None, Brake, Health, Internal
                    // Generator, Internal Limit, Target Reached] and other outputs get the list
                    // without Brake.
                    if (isAcitivedOutputMode)
                    {
                        available_doutput_modes.Add(io_value.SelectedDOutputMode);
                    }
                    foreach (string activemode in DOutputmodes)
                    {
                        available_doutput_modes.Add(activemode);
                    }
                    io_value.AvailableDOutputModes = available_doutput_modes;
                }
                // Mark an output modified when its function was held by a different channel in the
                // synchronised settings.
                foreach (IOTypeValue io_value in DigitalOutputs)
                {
                    switch (io_value.SelectedDOutputMode)
                    {
                        case "Brake":
                            if (io_value.Name != _settingsSynch.Brake)
                            {
                                io_value.DigitalOutputColor = _modified;
                            }
                            else
                            {
                                io_value.DigitalOutputColor = _base;
                            }
                            break;
                        case "Health":
                            if (io_value.Name != _settingsSynch.Health)
                            {
                                io_value.DigitalOutputColor = _modified;
                            }
                            else
                            {
                                io_value.DigitalOutputColor = _base;
                            }
                            break;
                        case "Internal Generator":
                            if (io_value.Name != _settingsSynch.InternalGenerator)
                            {
                                io_value.DigitalOutputColor = _modified;
                            }
                            else
                            {
                                io_value.DigitalOutputColor = _base;
                            }
                            break;
                        case "Internal Limit":
                            if (io_value.Name != _settingsSynch.InternalLimit)
                            {
                                io_value.DigitalOutputColor = _modified;
                            }
                            else
                            {
                                io_value.DigitalOutputColor = _base;
                            }
                            break;
                        case "Target Reached":
                            if (io_value.Name != _settingsSynch.TargetReached)
                            {
                                io_value.DigitalOutputColor = _modified;
                            }
                            else
                            {
                                io_value.DigitalOutputColor = _base;
                            }
                            break;
                        // An output with no function is modified if the synchronised settings
                        // still give it any of the five functions.
                        default:
                            if (io_value.Name == _settingsSynch.Brake ||
                                io_value.Name == _settingsSynch.Health ||
                                io_value.Name == _settingsSynch.InternalGenerator ||
                                io_value.Name == _settingsSynch.InternalLimit ||
                                io_value.Name == _settingsSynch.TargetReached)
                            {
                                io_value.DigitalOutputColor = _modified;
                            }
                            else
                            {
                                io_value.DigitalOutputColor = _base;
                            }
                            break;
                    }
                }
            }
            else
            {
                // Three-function scheme for Brake, Health and Internal Generator. Brake is offered
                // only while `_settings.IsBrakeActive` is true, and Health only while
                // `_bHealthModeExists` is true.
                bool brakeSwitchActivated = false;
                bool healthSwitchActivated = false;
                bool internalGeneratorSwitchActivated = false;
                foreach (IOTypeValue io_value in DigitalOutputs)
                {
                    switch (io_value.SelectedDOutputMode)
                    {
                        case "Brake":
                            brakeSwitchActivated = true;
                            break;
                        case "Health":
                            healthSwitchActivated = true;
                            break;
                        case "Internal Generator":
                            internalGeneratorSwitchActivated = true;
                            break;
                    }
                }
                // Only the three tracked names are reset; `InternalLimit` and `TargetReached` are
                // left unchanged in this branch.
                _settings.Brake = "None";
                _settings.Health = "None";
                _settings.InternalGenerator = "None";
                ObservableCollection<string> available_doutput_modes = null;
                foreach (IOTypeValue io_value in DigitalOutputs)
                {
                    available_doutput_modes = new ObservableCollection<string>();
                    available_doutput_modes.Add("None");
                    switch (io_value.SelectedDOutputMode)
                    {
                        case "Brake":
                            // A channel showing Brake while the brake is inactive is not recorded
                            // in `_settings.Brake`, and its list holds only "None".
                            if (_settings.IsBrakeActive)
                            {
                                _settings.Brake = io_value.Name;
                                available_doutput_modes.Add("Brake");
                                if (_bHealthModeExists && !healthSwitchActivated)
                                {
                                    available_doutput_modes.Add("Health");
                                }
                                if (!internalGeneratorSwitchActivated)
                                {
                                    available_doutput_modes.Add("Internal Generator");
                                }
                            }
                            break;
                        case "Health":
                            // Selecting Health on any channel switches `IsHealthActive` on.
                            // Nothing in this method switches it off.
                            _settings.IsHealthActive = true;
                            _settings.Health = io_value.Name;
                            available_doutput_modes.Add("Health");
                            // Brake is offered to another channel only when the brake is active
                            // and no channel holds it yet.
                            if (_settings.IsBrakeActive && !brakeSwitchActivated)
                            {
                                available_doutput_modes.Add("Brake");
                            }
                            if (!internalGeneratorSwitchActivated)
                            {
                                available_doutput_modes.Add("Internal Generator");
                            }
                            break;
                        case "Internal Generator":
                            _settings.InternalGenerator = io_value.Name;
                            available_doutput_modes.Add("Internal Generator");
                            if (_settings.IsBrakeActive && !brakeSwitchActivated)
                            {
                                available_doutput_modes.Add("Brake");
                            }
                            if (_bHealthModeExists && !healthSwitchActivated)
                            {
                                available_doutput_modes.Add("Health");
                            }
                            break;
                        // Channels with no tracked function get every free function that its own
                        // condition allows.
                        default:
                            if (_settings.IsBrakeActive && !brakeSwitchActivated)
                            {
                                available_doutput_modes.Add("Brake");
                            }
                            if (_bHealthModeExists && !healthSwitchActivated)
                            {
                                available_doutput_modes.Add("Health");
                            }
                            if (!internalGeneratorSwitchActivated)
                            {
                                available_doutput_modes.Add("Internal Generator");
                            }
                            break;
                    }
                    // Each output gets its own newly built option list.
                    io_value.AvailableDOutputModes = available_doutput_modes;
                }
                // Colouring in the three-function scheme; Brake rows also account for a change of
                // the brake's active state.
                foreach (IOTypeValue io_value in DigitalOutputs)
                {
                    switch (io_value.SelectedDOutputMode)
                    {
                        case "Brake":
                            // A change of the brake's active state alone marks the Brake row
                            // modified, even when the channel matches the synchronised Brake name.
                            if (_settingsSynch.IsBrakeActive != _settings.IsBrakeActive)
                            {
                                io_value.DigitalOutputColor = _modified;
                            }
                            else
                            {
                                if (io_value.Name != _settingsSynch.Brake)
                                {
                                    io_value.DigitalOutputColor = _modified;
                                }
                                else
                                {
                                    io_value.DigitalOutputColor = _base;
                                }
                            }
                            break;
                        case "Health":
                            if (io_value.Name != _settingsSynch.Health)
                            {
                                io_value.DigitalOutputColor = _modified;
                            }
                            else
                            {
                                io_value.DigitalOutputColor = _base;
                            }
                            break;
                        case "Internal Generator":
                            if (io_value.Name != _settingsSynch.InternalGenerator)
                            {
                                io_value.DigitalOutputColor = _modified;
                            }
                            else
                            {
                                io_value.DigitalOutputColor = _base;
                            }
                            break;
                        default:
                            // An output that was the synced Brake channel counts as unchanged if
                            // the brake was inactive when synced, since that assignment was not in
                            // effect. Otherwise it lost the Brake function and is modified.
                            if (io_value.Name == _settingsSynch.Brake)
                            {
                                if (!_settingsSynch.IsBrakeActive)
                                {
                                    io_value.DigitalOutputColor = _base;
                                }
                                else
                                {
                                    io_value.DigitalOutputColor = _modified;
                                }
                            }
                            else if (io_value.Name == _settingsSynch.Health)
                            {
                                // An output that held Health or Internal Generator when synced but
                                // holds no function now is marked modified.
                                io_value.DigitalOutputColor = _modified;
                            }
                            else if (io_value.Name == _settingsSynch.InternalGenerator)
                            {
                                io_value.DigitalOutputColor = _modified;
                            }
                            else
                            {
                                io_value.DigitalOutputColor = _base;
                            }
                            break;
                    }
                }
            }
            // Called after both branches so brake warnings reflect the newly written Brake and
            // Health values.
            _myMC.UpdateBrakeSettingsWarnings();
        }

        /// <summary>
        /// Colours each edited input's polarity by comparing its active-high flag with the
        /// synchronised input of the same `Name`. An input with no synchronised match keeps its
        /// previous colour.
        /// </summary>
        internal void UpdateDigitalInputsPolarityColor()
        {
            foreach (IOTypeValue io_value in _settings.DigitalInputs)
            {
                // Linear search per channel, so the cost grows with the product of the two
                // collection sizes.
                foreach (IOTypeValue synch_io_value in _settingsSynch.DigitalInputs)
                {
                    // The first synchronised entry with the same name decides the colour; the
                    // break stops any later duplicates being checked.
                    if (io_value.Name == synch_io_value.Name)
                    {
                        if (io_value.ActiveHighPolarity == synch_io_value.ActiveHighPolarity)
                        {
                            io_value.PolarityColor = _base;
                            break;
                        }
                        else
                        {
                            io_value.PolarityColor = _modified;
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same name-matched polarity comparison as for inputs, applied to `DigitalOutputs`.
        /// Unmatched outputs keep their current colour.
        /// </summary>
        internal void UpdateDigitalOutputsPolarityColor()
        {
            foreach (IOTypeValue io_value in _settings.DigitalOutputs)
            {
                foreach (IOTypeValue synch_io_value in _settingsSynch.DigitalOutputs)
                {
                    if (io_value.Name == synch_io_value.Name)
                    {
                        if (io_value.ActiveHighPolarity == synch_io_value.ActiveHighPolarity)
                        {
                            io_value.PolarityColor = _base;
                            break;
                        }
                        else
                        {
                            io_value.PolarityColor = _modified;
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Colours each edited analog output by comparing its `Value` with the synchronised output
        /// of the same `Name`, using the first match only. Outputs with no match are left
        /// untouched.
        /// </summary>
        internal void UpdateAnalogOutputsColor()
        {
            foreach (IOTypeValue io_value in _settings.AnalogOutputs)
            {
                foreach (IOTypeValue synch_io_value in _settingsSynch.AnalogOutputs)
                {
                    if (io_value.Name == synch_io_value.Name)
                    {
                        // Equality here is whatever `==` means for the type of `Value`; equal
                        // values restore the base colour, so reverting an edit clears the mark.
                        if (io_value.Value == synch_io_value.Value)
                        {
                            io_value.AnalogOutputColor = _base;
                            break;
                        }
                        else
                        {
                            io_value.AnalogOutputColor = _modified;
                            break;
                        }
                    }
                }
            }
        }
    }
}
