/*
 * Converts raw drive I/O register words into observable lists of analog outputs, digital inputs
 * and digital outputs for the settings view, and turns the edited lists back into hex mask and
 * value strings, polarity words and packed register numbers. In each list, bit n-1 of a mask or
 * value word belongs to input or output n, and the names built here (GPIn, HS_GPIn, GPOn, AOUTn)
 * are what the name-to-number helpers parse back. The helpers share _myMC, _settings,
 * _settingsSynch and _isAvailableGPIOMappingParameters; the last of these flips how output
 * polarity bits are read and written. addToolbarIcons backs up the toolbar's upper items before
 * adding this view's buttons, and removeToolbarIcons restores that backup, so the two must run as
 * a pair.
 */
using System;
using System.Collections.ObjectModel;
using Telerik.Windows.Controls;
using Telerik.Windows.Data;
using System.Windows;
using System.Windows.Controls;
using MCManager.Models;
using MCManager.Views;
using MCLocalization.Resources;
using COMMNETAPI;
using Microsoft.Practices.Prism.Regions;
using NavigationManager;

namespace MCSettings.ViewModels
{
    public partial class IOSettingsViewModel : ViewModelBase, INavigationAware, IRegionMemberLifetime
    {
        /// <summary>
        /// Builds one entry per analog output whose bit is set in u32AnalogOutputsMask, testing bit
        /// index-1 for output index. The loop's upper bound is u32AnalogOutputsValue, so that
        /// argument sets how many indices are tried; with a bound of 3 and mask 0b101 the result is
        /// AOUT1 and AOUT3. updateSyncValue chooses whether Value is taken from the register's
        /// SyncValue or from its Value.
        /// </summary>
        private ObservableCollection<IOTypeValue> CreateAnalogOutputsFromValue(uint u32AnalogOutputsValue, uint u32AnalogOutputsMask, bool updateSyncValue)
        {
            ObservableCollection<IOTypeValue> AnalogOutputsValues = new ObservableCollection<IOTypeValue>();

            // Any exception ends the build early, and the outputs added up to that point are still
            // returned.
            try
            {
                uint u32Mask = 0x1;
                for (uint index = 1; index <= u32AnalogOutputsValue; ++index)
                {
                    if ((u32Mask & u32AnalogOutputsMask) == u32Mask)
                    {
                        IOTypeValue NewAnalogOutput = new IOTypeValue();
                        NewAnalogOutput.Name = "AOUT" + index.ToString();
                        NewAnalogOutput.Description = "Analog Output " + index.ToString();
                        NewAnalogOutput.Units = sCAnalogOutputsUnits;
                        NewAnalogOutput.Index = index;

                        MCObject AOUTObj;
                        // The subindex string depends on this comparison against
                        // ANALOG_INPUT_10_ADC_BITS: on one branch it is zero-padded ("0x03" for
                        // index 3), on the other it is bare hex ("0xC" for index 12).
                        if (_dt.getNumericValueU8(index.ToString()) < ANALOG_INPUT_10_ADC_BITS)
                        {
                            AOUTObj = _myMC.getObjectByIndex("0x2a04", "0x0" + index.ToString("X"));
                        }
                        else
                        {
                            AOUTObj = _myMC.getObjectByIndex("0x2a04", "0x" + index.ToString("X"));
                        }

                        // If no register object is found, the output is still added, but only its
                        // name, description, units and index are set.
                        if (AOUTObj != null)
                        {
                            if (updateSyncValue)
                                NewAnalogOutput.Value = _dt.getNumericValueU32(AOUTObj.SyncValue);
                            else
                                NewAnalogOutput.Value = _dt.getNumericValueU32(AOUTObj.Value);

                            // AV_MAX comes from the available-registers object when one is
                            // present, and otherwise from the default constant, minus one in both
                            // cases. A reported 16 gives 15. A reported 0 gives -1, and the ushort
                            // cast wraps it to 65535.
                            MCObject HWAvailableRegisters = _myMC.getObjectByIndex(REGISTER_HW_AVAILABLE_REGISTERS_INDEX, "0x00");

                            ushort AV_min = 0x1;
                            ushort AV_MAX = (ushort)(_dt.getNumericValueU16(DEFAULT_HW_AVAILABLE_REGISTERS_VALUE) - AV_min);

                            if (HWAvailableRegisters != null)
                            {
                                AV_MAX = (ushort)(_dt.getNumericValueU16(HWAvailableRegisters.Value) - AV_min);
                            }

                            // The subindex constant itself, not a register value, is converted
                            // here and compared with AV_MAX. Only when it fits is the
                            // configuration register at that subindex read from the network.
                            ushort hwConfigValue = _dt.getNumericValueU16(REGISTER_HW_CONFIGURATION_SUBINDEX_ANALOG_OUTPUTS_1_2_PARAMETERS);

                            if (hwConfigValue <= AV_MAX)
                            {
                                NewAnalogOutput.ADCBits = 11;

                                // This read goes through readMCObjectFromNetwork rather than the
                                // getObjectByIndex lookup used above. A null result leaves the
                                // limits at the ±10000 fallback.
                                MCObject hwConfigObj = _myMC.readMCObjectFromNetwork(REGISTER_HW_CONFIGURATION_INDEX, REGISTER_HW_CONFIGURATION_SUBINDEX_ANALOG_OUTPUTS_1_2_PARAMETERS);
                                if (hwConfigObj != null)
                                {
                                    int mask = ANALOG_RANGE_MASK;
                                    int voltagRangeValue = _dt.getNumericValueU16(hwConfigObj.Value);

                                    // Outputs 1 and 2 share one configuration word. The output
                                    // named ANALOG_OUTPUT_2_NAME takes its range code from the
                                    // high byte. For a word of 0x0302, the other output masks
                                    // 0x0302 and this one masks 0x03.
                                    if (NewAnalogOutput.Name == ANALOG_OUTPUT_2_NAME)
                                    {
                                        voltagRangeValue = voltagRangeValue >> 8;
                                    }

                                    int voltageRange = voltagRangeValue & mask;

                                    // _analogRangeValues maps a range code to a (min, max) pair. A
                                    // code missing from the table falls back to -10000..10000.
                                    if (_analogRangeValues.ContainsKey(voltageRange))
                                    {
                                        Tuple<int, int> values = _analogRangeValues[voltageRange];
                                        NewAnalogOutput.AnalogMinValue = values.Item1;
                                        NewAnalogOutput.AnalogMaxValue = values.Item2;
                                    }
                                    else
                                    {
                                        NewAnalogOutput.AnalogMinValue = -10000;
                                        NewAnalogOutput.AnalogMaxValue = 10000;
                                    }
                                }
                                else
                                {
                                    NewAnalogOutput.AnalogMinValue = -10000;
                                    NewAnalogOutput.AnalogMaxValue = 10000;
                                }
                            }
                            else if(_sCurrentHardware == "Venus")
                            {
                                NewAnalogOutput.ADCBits = 11;

                                if (NewAnalogOutput.Name == ANALOG_OUTPUT_1_NAME)
                                {
                                    NewAnalogOutput.AnalogMaxValue = 5000; //mV
                                    NewAnalogOutput.AnalogMinValue = 0;
                                }
                                else
                                {
                                    NewAnalogOutput.AnalogMaxValue = 10000; //mV
                                    NewAnalogOutput.AnalogMinValue = -10000;
                                }
                            }
                            else
                            {
                                // On this path ADCBits is not assigned, so it keeps whatever
                                // IOTypeValue starts with.
                                NewAnalogOutput.AnalogMinValue = -10000;
                                NewAnalogOutput.AnalogMaxValue = 10000;
                            }
                        }

                        AnalogOutputsValues.Add(NewAnalogOutput);
                    }

                    // The mask shifts on every pass, even when an output is skipped, so bit
                    // index-1 always stays paired with the index.
                    u32Mask <<= 1;
                }
            }
            catch (Exception)
            {
            }
            return AnalogOutputsValues;
        }

        /// <summary>
        /// Lists each digital input from 1 to u32MaxDigitalInputs whose bit is set in the mask,
        /// leaving out the input numbered _u8GPIReservedForSafeTorqueOff. Inputs keep their 1-based
        /// number in Index, unlike outputs below. State and polarity come from the same bit
        /// position in the other two words.
        /// </summary>
        private ObservableCollection<IOTypeValue> CreateDigitalInputsValuesFiltered(
            uint u32DigitalInputsMask,//GPIxx mask - to filter values
            uint u32DigitalInputsValue,
            ushort u16DigitalInputsPolarity)
        {
            ObservableCollection<IOTypeValue> DigitalInputsValues = new ObservableCollection<IOTypeValue>();

            uint u32Mask = 0x1;
            for (uint index = 1; index <= u32MaxDigitalInputs; ++index)
            {
                //check if the DI is reserved
                if (_u8GPIReservedForSafeTorqueOff != index)
                {
                    //check if the DI is available
                    if ((u32Mask & u32DigitalInputsMask) == u32Mask)
                    {
                        IOTypeValue DI = new IOTypeValue();
                        DI.Index = index;
                        // Numbers up to 8 are general-purpose inputs, and higher numbers restart
                        // at 1 as high-speed inputs. Index 9 becomes HS_GPI1 and index 10 becomes
                        // HS_GPI2.
                        if (index <= 8)
                        {
                            DI.Name = "GPI" + index.ToString();
                            DI.Description = "General Purpose Input " + index.ToString();
                        }
                        else
                        {
                            DI.Name = "HS_GPI" + (index - 8).ToString();
                            DI.Description = "High Speed Input " + (index - 8).ToString();
                        }

                        if ((u32Mask & u32DigitalInputsValue) == u32Mask)
                        {
                            DI.State = true;
                        }
                        else
                        {
                            DI.State = false;
                        }

                        // The polarity word is only 16 bits wide, so any input numbered above 16
                        // always reads as not active high.
                        if ((u32Mask & u16DigitalInputsPolarity) == u32Mask)
                        {
                            DI.ActiveHighPolarity = true;
                        }
                        else
                        {
                            DI.ActiveHighPolarity = false;
                        }

                        DigitalInputsValues.Add(DI);
                    }
                }

                // The mask also shifts for the reserved input, so the bits of later inputs stay
                // aligned.
                u32Mask <<= 1;
            }

            return DigitalInputsValues;
        }

        /// <summary>
        /// Handles a fixed range of outputs 1 to 8 and leaves out the one numbered
        /// _u8GPOReservedForUARTCom. Index is stored 0-based (GPO1 gets 0), and
        /// getValueFromDigitalIO and getMaskFromDigitalIO shift by that value directly.
        /// </summary>
        private ObservableCollection<IOTypeValue> CreateDigitalOutputsFromValue(uint u32DigitalOutputsValue, uint u32DigitalOutputsMask, ushort u16DigitalOutputsPolarity)
        {
            ObservableCollection<IOTypeValue> DigitalOutputsValues = new ObservableCollection<IOTypeValue>();

            try
            {
                uint u32Mask = 0x1;
                for (uint index = 1; index <= 8; ++index)
                {
                    //check if the DO is reseved
                    if( _u8GPOReservedForUARTCom != index)
                    {
                        //check if the DO is available
                        if ((u32Mask & u32DigitalOutputsMask) == u32Mask)
                        {
                            IOTypeValue NewDigitalOutput = new IOTypeValue();
                            NewDigitalOutput.Name = "GPO" + index.ToString();
                            NewDigitalOutput.Description = "Digital Output " + index.ToString();
                            NewDigitalOutput.Index = index - 1;

                            if ((u32Mask & u32DigitalOutputsValue) == u32Mask)
                            {
                                NewDigitalOutput.State = true;
                            }
                            else
                            {
                                NewDigitalOutput.State = false;
                            }

                            // The meaning of a polarity bit depends on
                            // _isAvailableGPIOMappingParameters. With mapping parameters, a set
                            // bit means active high. Without them, a set bit means active low.
                            // GetDigitalOutputsPolarity writes the bits back with the same
                            // inversion.
                            if ((u32Mask & u16DigitalOutputsPolarity) == u32Mask)
                            {
                                NewDigitalOutput.ActiveHighPolarity = _isAvailableGPIOMappingParameters ? true : false;
                            }
                            else
                            {
                                NewDigitalOutput.ActiveHighPolarity = _isAvailableGPIOMappingParameters ? false : true;
                            }

                            DigitalOutputsValues.Add(NewDigitalOutput);
                        }
                    }

                    u32Mask <<= 1;
                }
            }
            catch (Exception)
            {
            }
            return DigitalOutputsValues;
        }

        /// <summary>
        /// Packs the State of each entry into a word with bit Index set when the entry is on, then
        /// moves the result into the upper 16 bits. With GPO1 (Index 0) and GPO3 (Index 2) on, this
        /// gives 0b101, then 0x50000, returned as "0x50000". Entries that are off add 0.
        /// </summary>
        private string getValueFromDigitalIO(ObservableCollection<IOTypeValue> d_io)
        {
            uint i32Value = 0;

            foreach (IOTypeValue D_IO in d_io)
            {
                uint u32Mask = 0;
                if (D_IO.State)
                    u32Mask = 1;

                // The loop shifts the mask Index times, which is the same as 1 << Index. An Index
                // of 0 leaves bit 0.
                for (int i = 1; i <= D_IO.Index; ++i)
                {
                    u32Mask <<= 1;
                }

                i32Value += u32Mask;
            }

            // After this shift, bits from Index 16 upward fall outside the 32-bit word.
            i32Value <<= 16;

            return "0x" + i32Value.ToString("X");
        }

        /// <summary>
        /// Works like getValueFromDigitalIO, but sets the bit of every listed entry whatever its
        /// State. This marks which bits the value word covers. For GPO1, GPO2 and GPO4 (Index 0, 1,
        /// 3) the result is 0xB, giving "0xB0000". An empty list gives "0x0".
        /// </summary>
        private string getMaskFromDigitalIO(ObservableCollection<IOTypeValue> d_io)
        {
            uint i32Value = 0;

            foreach ( IOTypeValue D_IO in d_io)
            {
                uint u32Mask = 1;

                for (int i = 1; i <= D_IO.Index; ++i)
                {
                    u32Mask <<= 1;
                }

                i32Value += u32Mask;
            }

            i32Value <<= 16;

            return "0x" + i32Value.ToString("X");
        }

        /// <summary>
        /// Assigns each input the function whose configured input name matches its own name. The
        /// checks run in a fixed order (positive, negative, home, enable, fault reset), so if two
        /// functions name the same input, the earlier one wins. Inputs that match nothing get
        /// "None".
        /// </summary>
        private void SetDigInputsValues(
            string sCurrentPositiveSwitch,
            string sCurrentNegativeSwitch,
            string sCurrentHomeSwitch,
            string sEnableDisable,
            string sFaultReset)
        {
            foreach (IOTypeValue input in DigitalInputs)
            {
                if (input.Name == sCurrentPositiveSwitch)
                {
                    input.SelectedDInputMode = "Positive Switch";
                }
                else if (input.Name == sCurrentNegativeSwitch)
                {
                    input.SelectedDInputMode = "Negative Switch";
                }
                else if (input.Name == sCurrentHomeSwitch)
                {
                    input.SelectedDInputMode = "Home Switch";
                }
                else if (input.Name == sEnableDisable)
                {
                    input.SelectedDInputMode = "Motor Enable";
                }
                else if (input.Name == sFaultReset)
                {
                    input.SelectedDInputMode = "Fault Reset";
                }
                else
                {
                    input.SelectedDInputMode = "None";
                }
            }

            // SelectedDInputMode is changed in place on existing items, so the collection is
            // raised as changed for bindings to re-read it.
            OnPropertyChanged("DigitalInputs");
        }

        /// <summary>
        /// Assigns each output its function by name. With GPIO mapping parameters, five functions
        /// can be placed. Without them, only brake, health and internal generator can be shown, and
        /// outputs named for internal limit or target reached get "None".
        /// </summary>
        private void SetDigOutputsValues(
            string sBrakeIO,
            string sHealthIO,
            string sInternalGeneratorIO,
            string sInternalLimitIO,
            string sTargetReachedIO)
        {
            foreach (IOTypeValue output in DigitalOutputs)
            {
                if (_isAvailableGPIOMappingParameters)
                {
                    if (output.Name == sBrakeIO)
                    {
                        output.SelectedDOutputMode = "Brake";
                    }
                    else if (output.Name == sHealthIO)
                    {
                        output.SelectedDOutputMode = "Health";
                    }
                    else if (output.Name == sInternalGeneratorIO)
                    {
                        output.SelectedDOutputMode = "Internal Generator";
                    }
                    else if (output.Name == sInternalLimitIO)
                    {
                        output.SelectedDOutputMode = "Internal Limit";
                    }
                    else if (output.Name == sTargetReachedIO)
                    {
                        output.SelectedDOutputMode = "Target Reached";
                    }
                    else
                    {
                        output.SelectedDOutputMode = "None";
                    }
                }
                else
                {
                    if (output.Name == sBrakeIO)
                    {
                        // Without mapping parameters, the brake output is only labelled "Brake"
                        // while _settings.IsBrakeActive is set.
                        if(_settings.IsBrakeActive)
                            output.SelectedDOutputMode = "Brake";
                        else
                            output.SelectedDOutputMode = "None";
                    }
                    else if (output.Name == sHealthIO)
                    {
                        output.SelectedDOutputMode = "Health";
                    }
                    else if (output.Name == sInternalGeneratorIO)
                    {
                        output.SelectedDOutputMode = "Internal Generator";
                    }
                    else
                    {
                        output.SelectedDOutputMode = "None";
                    }
                }
            }

            OnPropertyChanged("DigitalOutputs");

            // Brake warnings are refreshed after the output modes change, because they depend on
            // which output carries "Brake".
            _myMC.UpdateBrakeSettingsWarnings();
        }

        /// <summary>
        /// Maps a stored switch number to an input name: 1-8 become GPI1-GPI8, and 9 and 10 become
        /// HS_GPI1 and HS_GPI2. Any other number, including 0, gives "None".
        /// GetIndexFromSwitchValue performs the reverse mapping.
        /// </summary>
        private string GetSwitchValueFromIndex(byte u8Value)
        {
            string swSelectedValue = "";

            switch (u8Value)
            {
                case 1:
                case 2:
                case 3:
                case 4:
                case 5:
                case 6:
                case 7:
                case 8:
                    swSelectedValue = "GPI" + u8Value.ToString();
                    break;
                case 9:
                case 10:
                    u8Value -= 8;
                    swSelectedValue = "HS_GPI" + u8Value.ToString();
                    break;
                default:
                    swSelectedValue = "None";
                    break;
            }

            return swSelectedValue;
        }

        /// <summary>
        /// Reverses GetSwitchValueFromIndex. "GPI3" splits on 'I' into "GP" and "3", giving 3.
        /// "HS_GPI2" splits into "HS_GP" and "2", giving 2 + 8 = 10. "None", or any name with a
        /// second 'I', returns 0. An exception, including one from a null name, is swallowed and
        /// also returns 0.
        /// </summary>
        private byte GetIndexFromSwitchValue(string sValue)
        {
            byte u8Index = 0;

            try
            {
                if (sValue.StartsWith("GPI"))
                {
                    string[] switchValues = sValue.Split('I');
                    if (switchValues.Length == 2)
                    {
                        u8Index = _dt.getNumericValueU8(switchValues[1]);
                    }
                }
                else if (sValue.StartsWith("HS_GPI"))
                {
                    string[] switchValues = sValue.Split('I');
                    if (switchValues.Length == 2)
                    {
                        u8Index = _dt.getNumericValueU8(switchValues[1]);
                        u8Index += 8;
                    }
                }
            }
            catch (Exception)
            {
            }

            return u8Index;
        }

        /// <summary>
        /// Maps an output number to its name: 1-8 give GPO1-GPO8, and any other number, including
        /// 0, gives "None". GetValueFromOutput performs the reverse mapping.
        /// </summary>
        private string GetOutputByValue(byte u8Value)
        {
            string sOutput = "";

            switch (u8Value)
            {
                case 1:
                case 2:
                case 3:
                case 4:
                case 5:
                case 6:
                case 7:
                case 8:
                    sOutput = "GPO" + u8Value.ToString();
                    break;
                default:
                    sOutput = "None";
                    break;
            }

            return sOutput;
        }

        /// <summary>
        /// "GPO5" splits on 'O' into "GP" and "5", giving 5. Names that do not start with "GPO",
        /// such as "None", return 0.
        /// </summary>
        private byte GetValueFromOutput(string sValue)
        {
            byte u8Value = 0;

            try
            {
                if (sValue.StartsWith("GPO"))
                {
                    string[] switchValues = sValue.Split('O');
                    if (switchValues.Length == 2)
                    {
                        u8Value = _dt.getNumericValueU8(switchValues[1]);
                    }
                }
            }
            catch (Exception)
            {
            }

            return u8Value;
        }

        /// <summary>
        /// Any non-zero byte counts as active. GetIsActiveValue turns the flag back into 1 or 0.
        /// </summary>
        private bool GetActiveByValue(byte u8Value)
        {
            bool bActive = false;
            if (u8Value == 0)
            {
                bActive = false;
            }
            else if (u8Value > 0)
            {
                bActive = true;
            }

            return bActive;
        }

        private byte GetIsActiveValue(bool bActive)
        {
            byte u8Active = 0;
            if (bActive)
            {
                u8Active = 1;
            }

            return u8Active;
        }

        /// <summary>
        /// Starts from originalValue, so bits of inputs missing from the list keep their old state.
        /// For each listed input, the bit is first set and then subtracted when the input is active
        /// low, which clears it. GPIn uses bit n-1, and HS_GPIn uses bit n+7, so HS_GPI1 lands on
        /// bit 8, matching input number 9 in CreateDigitalInputsValuesFiltered. With original
        /// 0x0000, GPI2 active high and HS_GPI1 active low, the result is 0x0002.
        /// </summary>
        private ushort GetDigitalInputsPolarity(ObservableCollection<IOTypeValue> inputs, ushort originalValue)
        {
            ushort updatedValue = originalValue;

            foreach (IOTypeValue input in inputs)
            {
                ushort value = 1;

                if (input.Name.StartsWith("GPI"))
                {
                    string[] switchValues = input.Name.Split('I');
                    if (switchValues.Length == 2)
                    {
                        // Unlike the lookup helpers above, this conversion has no exception
                        // handler around it, so a non-numeric suffix reaches the caller.
                        ushort index = Convert.ToUInt16(switchValues[1]);
                        index -= 1;

                        value <<= index;
                        updatedValue |= value;
                        if (input.ActiveLowPolarity)
                        {
                            updatedValue -= value;
                        }
                    }
                }
                else if (input.Name.StartsWith("HS_GPI"))
                {
                    string[] switchValues = input.Name.Split('I');
                    if (switchValues.Length == 2)
                    {
                        ushort index = Convert.ToUInt16(switchValues[1]);
                        index += 7;

                        value <<= index;
                        updatedValue |= value;
                        if (input.ActiveLowPolarity)
                        {
                            updatedValue -= value;
                        }
                    }
                }
            }

            return updatedValue;
        }

        /// <summary>
        /// Starts from originalValue and sets bit n-1 for each listed GPOn, then clears that bit by
        /// subtraction under the same inversion used in CreateDigitalOutputsFromValue. With mapping
        /// parameters, active low clears the bit. Without them, active high clears it. For GPO3
        /// marked active high and no mapping parameters, bit 2 ends up cleared.
        /// </summary>
        private ushort GetDigitalOutputsPolarity(ObservableCollection<IOTypeValue> outputs, ushort originalValue)
        {
            ushort updatedValue = originalValue;

            foreach (IOTypeValue output in outputs)
            {
                ushort value = 1;

                if (output.Name.StartsWith("GPO"))
                {
                    string[] switchValues = output.Name.Split('O');
                    if (switchValues.Length == 2)
                    {
                        ushort index = Convert.ToUInt16(switchValues[1]);
                        index -= 1;

                        value <<= index;
                        updatedValue |= value;

                        if (_isAvailableGPIOMappingParameters)
                        {
                            if (output.ActiveLowPolarity)
                            {
                                updatedValue -= value;
                            }
                        }
                        else
                        {
                            if (output.ActiveHighPolarity)
                            {
                                updatedValue -= value;
                            }
                        }
                    }
                }
            }

            return updatedValue;
        }

        /// <summary>
        /// Rebuilds each input name from its number, as CreateDigitalInputsValuesFiltered does, and
        /// copies bit index-1 of the first word into _settings and of the second word into
        /// _settingsSynch. Names missing from a list are skipped, and only the first match is
        /// updated. The polarity colours are refreshed afterwards, once both lists are up to date.
        /// </summary>
        private void UpdateDigitalInputsPolarity(ushort u16DigitalInputsPolarityValue, ushort u16DigitalInputsPolarityValueSynch)
        {
            uint u32Mask = 0x1;

            for (uint index = 1; index <= u32MaxDigitalInputs; ++index)
            {
                string swName = "";

                if (index <= 8)
                {
                    swName = "GPI" + index.ToString();
                }
                else
                {
                    swName = "HS_GPI" + (index - 8).ToString();
                }

                foreach (IOTypeValue input in _settings.DigitalInputs)
                {
                    if (input.Name == swName)
                    {
                        if ((u32Mask & u16DigitalInputsPolarityValue) == u32Mask)
                        {
                            input.ActiveHighPolarity = true;
                        }
                        else
                        {
                            input.ActiveHighPolarity = false;
                        }
                        break;
                    }
                }

                foreach (IOTypeValue input in _settingsSynch.DigitalInputs)
                {
                    if (input.Name == swName)
                    {
                        if ((u32Mask & u16DigitalInputsPolarityValueSynch) == u32Mask)
                        {
                            input.ActiveHighPolarity = true;
                        }
                        else
                        {
                            input.ActiveHighPolarity = false;
                        }
                        break;
                    }
                }

                u32Mask <<= 1;
            }

            UpdateDigitalInputsPolarityColor();
        }

        /// <summary>
        /// Both polarity arguments are ignored here, and only the output polarity colours are
        /// refreshed.
        /// </summary>
        private void UpdateDigitalOutputsPolarity(ushort u16DigitalOutputsPolarityValue, ushort u16DigitalOutputsPolarityValueSynch)
        {
            UpdateDigitalOutputsPolarityColor();
        }

        /// <summary>
        /// Only exactly 1 enables the automatic output, unlike GetActiveByValue, which accepts any
        /// non-zero value. GetValueFromEnabledAutoOuput writes 1 or 0 back.
        /// </summary>
        private bool GetEnabledAutoOuputFromValue(byte u8Value)
        {
            bool bEnable = false;

            if (u8Value == 1)
            {
                bEnable = true;
            }

            return bEnable;
        }

        /// <summary>
        /// Each entry has the form "index subindex name". A register that has sub-objects
        /// contributes one entry per sub-object and none for itself. A register without sub-objects
        /// is listed with subindex "0x00". GetValueFromSourceRegister relies on the first two
        /// space-separated tokens of this format.
        /// </summary>
        private ObservableCollection<String> CreateSourceRegisterValues()
        {
            ObservableCollection<String> SourceRegisterValues = new ObservableCollection<String>();

            foreach (MCObject Obj in _myMC.RegisterList)
            {
                if (Obj.SubNumber > 0)
                {
                    foreach (MCObject SubObj in Obj.SubObjects)
                    {
                        SourceRegisterValues.Add(SubObj.Index + " " + SubObj.SubIndex + " " + SubObj.Name);
                    }
                }
                else
                {
                    SourceRegisterValues.Add(Obj.Index + " 0x00 " + Obj.Name);
                }
            }

            return SourceRegisterValues;
        }

        /// <summary>
        /// "-" comes first and stands for no destination. The remaining entries are read from
        /// _settings.AnalogOutputs, so that list has to be built before this one.
        /// </summary>
        private ObservableCollection<String> CreateDestinationOutputValues()
        {
            ObservableCollection<String> DestinationOutputValues = new ObservableCollection<String>();

            DestinationOutputValues.Add("-");

            foreach (IOTypeValue AnalogOutput in _settings.AnalogOutputs)
            {
                DestinationOutputValues.Add(AnalogOutput.Name);
            }

            return DestinationOutputValues;
        }

        /// <summary>
        /// Unpacks the stored word as index in bits 0-15 and subindex in bits 16-23, ignoring bits
        /// 24-31. For 0x00016060 the lookup is getObjectByIndex("0x6060", "0x1"). If no object is
        /// found, an empty string is returned.
        /// </summary>
        private string GetSourceRegisterFromValue(int i32Value)
        {
            string sSourceRegister = "";

            UInt16 u16Index = 0;
            byte u8SubIndex = 0;

            int i32Mask = i32Value & 0xFFFF;
            u16Index = (ushort)i32Mask;

            i32Mask = i32Value & 0xFF0000;
            i32Mask >>= 16;
            u8SubIndex = (byte)i32Mask;

            MCObject Obj = _myMC.getObjectByIndex("0x" + u16Index.ToString("X"), "0x" + u8SubIndex.ToString("X"));

            if (Obj != null)
            {
                sSourceRegister = Obj.Index + " " + Obj.SubIndex + " " + Obj.Name;
            }

            return sSourceRegister;
        }

        /// <summary>
        /// Returns the name only when an analog output named "AOUT" plus the value is present. A
        /// value of 0, or a number with no listed output, gives "-", the first entry of the
        /// destination list.
        /// </summary>
        private string GetDestinationOutputFromValue(byte u8Value)
        {
            string sDestinationOutput = "";

            bool bFound = false;

            foreach (IOTypeValue AnalogOutput in _settings.AnalogOutputs)
            {
                if (AnalogOutput.Name == "AOUT" + u8Value.ToString())
                {
                    sDestinationOutput = AnalogOutput.Name;
                    bFound = true;
                    break;
                }
            }

            if (!bFound)
                sDestinationOutput = "-";

            return sDestinationOutput;
        }

        private byte GetValueFromEnabledAutoOuput(bool bAutomaticAOutputEnabled)
        {
            byte u8Value = 0;
            if (bAutomaticAOutputEnabled)
            {
                u8Value = 1;
            }

            return u8Value;
        }

        /// <summary>
        /// Packs the result as subindex &lt;&lt; 16 plus index, the reverse of
        /// GetSourceRegisterFromValue. Tokens that convert to 0x6060 and 0x01 give 0x00016060. At
        /// least three tokens are required because the name follows the index and subindex. Fewer
        /// tokens, or a failed conversion, give 0.
        /// </summary>
        private Int32 GetValueFromSourceRegister(string sSourceRegister)
        {
            Int32 i32Value = 0;

            string[] sSourceRegisterValues = sSourceRegister.Split(' ');
            if (sSourceRegisterValues.Length >= 3)
            {
                try
                {
                    UInt16 u16Index = _dt.getNumericValueU16(sSourceRegisterValues[0]);
                    byte u8SubIndex = _dt.getNumericValueU8(sSourceRegisterValues[1]);

                    i32Value = u8SubIndex;
                    i32Value <<= 16;
                    i32Value += u16Index;
                }
                catch (Exception)
                {
                }
            }

            return i32Value;
        }

        /// <summary>
        /// "AOUT2" splits on 'T' into "AOU" and "2", giving 2. "-" and any other shape give 0,
        /// which GetDestinationOutputFromValue maps back to "-".
        /// </summary>
        private byte GetValueFromDestinationOutput(string sDestinationOutput)
        {
            byte u8Value = 0;
            if (sDestinationOutput != "-")
            {
                string[] AnalogOutputSplit = sDestinationOutput.Split('T');
                if (AnalogOutputSplit.Length == 2)
                {
                    try
                    {
                        u8Value = _dt.getNumericValueU8(AnalogOutputSplit[1]);
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            return u8Value;
        }

        /// <summary>
        /// Status updates are switched off while buttons are added and switched back on at every
        /// exit. The tool buttons are added before the drive state is queried. If that query
        /// throws, the method returns with only those buttons added and no lower toolbar.
        /// </summary>
        private void addToolbarIcons()
        {
            Toolbar.Instance.UpdateStatusEnabled = false;
            // The collection buttons are added to is the toolbar's own UpperItems instance
            // whenever that is not null.
            _upperToolbarItems = Toolbar.Instance.UpperItems;
            if (_upperToolbarItems == null)
            {
                _upperToolbarItems = new ObservableCollection<IToolbarElement>();
            }
            // The copy is taken before any button is added, so it holds the toolbar's items from
            // before this view. removeToolbarIcons restores the toolbar from this copy.
            _upperToolbarItemsBak = new ObservableCollection<IToolbarElement>(_upperToolbarItems);

            _lowerToolbarItems = Toolbar.Instance.LowerItems;
            if (_lowerToolbarItems == null)
            {
                _lowerToolbarItems = new ObservableCollection<IToolbarElement>();
            }

            if (_myMC != null)
            {

                ToolbarButton motionButton = new ToolbarButton(
                    "MotionButton",
                    "Motion",
                    "../Resources/motion.png",
                    "Open Motion for Current Drive");
                _upperToolbarItems.Add(motionButton);

                ToolbarButton scopeButton = new ToolbarButton(
                    "ScopeButton",
                    "Scope",
                    "../Resources/scope.png",
                    "Open Scope for Current Drive");
                _upperToolbarItems.Add(scopeButton);

                ToolbarButton composerButton = new ToolbarButton(
                    "ComposerButton",
                    "Composer",
                    "../Resources/composer.png",
                    "Open Composer for Current Drive");
                _upperToolbarItems.Add(composerButton);

                ToolbarButton converterButton = new ToolbarButton(
                    "UnitsButton",
                    "Units converter",
                    "../Resources/converter.png",
                    "Convert values between different units");
                _upperToolbarItems.Add(converterButton);

                ToolbarSeparator toolsSeparator = new ToolbarSeparator("ToolsSeparator");
                _upperToolbarItems.Add(toolsSeparator);

                // get status
                EStateMachineStatusManaged currentState = EStateMachineStatusManaged.Unknown;

                try
                {
                    currentState = _myMC.getCurrentState();
                }
                catch (Exception)
                {
                    Toolbar.Instance.UpdateStatusEnabled = true;
                    return;
                }

                try
                {
                    ToolbarButton enableButton = new ToolbarButton(
                    "EnableButton",
                    ResourceTexts.EnableMotorText,
                    "../Resources/toolbar_enable.png",
                    ResourceTexts.EnableMotorDescriptionText,
                    ToolbarEnableCommand);
                    ToolbarButton faultResetButton = new ToolbarButton(
                        "FaultResetButton",
                        "Fault Reset",
                        "../Resources/toolbar_freset.png",
                        "Execute Fault Reset",
                        FaultResetCommand);

                    // The enable button turns into a disable button while operation is enabled.
                    // Fault reset can only be pressed in the Fault state, and in that state the
                    // enable button cannot be pressed.
                    if (currentState == EStateMachineStatusManaged.OperationEnabled)
                    {
                        enableButton = new ToolbarButton(
                            "EnableButton",
                            ResourceTexts.DisableMotorText,
                            "../Resources/toolbar_disable.png",
                            ResourceTexts.DisableMotorDescriptionText,
                            ToolbarEnableCommand);

                        enableButton.IsEnabled = true;
                        faultResetButton.IsEnabled = false;
                    }
                    else if (currentState == EStateMachineStatusManaged.Fault)
                    {
                        enableButton.IsEnabled = false;
                        faultResetButton.IsEnabled = true;
                    }
                    else
                    {
                        enableButton.IsEnabled = true;
                        faultResetButton.IsEnabled = false;
                    }

                    _upperToolbarItems.Add(enableButton);
                    ToolbarSeparator enableSeparator = new ToolbarSeparator("EnableSeparator");
                    _upperToolbarItems.Add(enableSeparator);

                    _upperToolbarItems.Add(faultResetButton);
                    ToolbarSeparator resetSeparator = new ToolbarSeparator("FaultResetSeparator");
                    _upperToolbarItems.Add(resetSeparator);
                }
                catch (Exception)
                {
                }

                ToolbarButton loadButton = new ToolbarButton(
                    "IOLoadButton",
                    "Upload 'I/O' Settings from Drive",
                    "../Resources/upload.png",
                    "Load values from Drive",
                    ReadValuesCommand);
                ToolbarButton saveButton = new ToolbarButton(
                    "IOSaveButton",
                    "Download 'I/O' Settings to Drive",
                    "../Resources/download.png",
                    "Save values to Drive",
                    ReviewValuesCommand);

                // Load and save buttons go to the lower toolbar, which is made visible only on
                // this path, where a drive is present.
                _lowerToolbarItems.Add(loadButton);
                _lowerToolbarItems.Add(saveButton);

                Toolbar.Instance.LowerItems = _lowerToolbarItems;
                Toolbar.Instance.IsLowerVisible = true;
            }

            Toolbar.Instance.UpdateStatusEnabled = true;
        }

        /// <summary>
        /// Clears the current upper items, which may be the same instance addToolbarIcons added to,
        /// and then installs the backup. Because the backup is a separate copy, clearing does not
        /// empty it. Run before addToolbarIcons, it installs whatever _upperToolbarItemsBak holds
        /// at that time.
        /// </summary>
        private void removeToolbarIcons()
        {
            Toolbar.Instance.UpdateStatusEnabled = false;

            Toolbar.Instance.UpperItems.Clear();
            Toolbar.Instance.UpperItems = this._upperToolbarItemsBak;

            if (Toolbar.Instance.LowerItems != null)
            {
                Toolbar.Instance.LowerItems.Clear();
            }

            Toolbar.Instance.IsLowerVisible = false;
            Toolbar.Instance.UpdateStatusEnabled = true;
        }

        /// <summary>
        /// Does nothing while the connection is lost. Otherwise it shows a modal error window
        /// centred on the main window and returns only after the user closes it.
        /// </summary>
        public void ShowError(string sHeader, string sMessage)
        {
            if (!_myMC.ConnectionLost)
            {
                UserInteractionWindow userWindow = new UserInteractionWindow(UserWindowType.Error, sHeader, sMessage);
                userWindow.Owner = Application.Current.MainWindow;
                userWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                userWindow.ShowDialog();
            }
        }
    }
}
