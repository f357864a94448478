/*
 * Reads the drive's I/O configuration into two models: _settings from each object's Value and
 * _settingsSynch from its SyncValue. It also caches MCObject references in fields for the rest of
 * the view model. GetParameters first fetches objects and derives flags: GPIO mapping available,
 * reserved UART and STO lines, polarity and health visibility. It then builds analog inputs,
 * analog outputs, digital inputs and outputs, switch and output functions, and the automatic
 * analog output, each block in its own try so that a failure shows an error and the next block
 * still runs. When both GPIO mapping tables exist, switch functions come from
 * UpdateGPIModelFromGPIMappingParameter, which gives each function the GPI number of the mapping
 * entry that names it.
 */
using System;
using System.Collections.ObjectModel;
using Telerik.Windows.Controls;
using Microsoft.Practices.Prism.Regions;
using MCManager;
using MCManager.Models;


namespace MCSettings.ViewModels
{
    public partial class IOSettingsViewModel : ViewModelBase, INavigationAware, IRegionMemberLifetime
    {

        /// <summary>
        /// Uses _myMC, _dt and _settingsSynch directly, so they must be set before the call. Each
        /// block writes fields and properties that bindings and the Update... methods read
        /// afterwards, so the block order matters where later blocks use earlier results.
        /// </summary>
        private void GetParameters()
        {
            // Every block below writes into this object; it is fetched again from the config
            // helper on each call rather than kept from an earlier one.
            _settings = _myMC.ConfigHelper.IOSettings;

            // Get GPIO Mappig register model

            _gpiMappingParameter_mcObj = _myMC.getObjectByIndex(REGISTER_GPI_MAPPING_PARAMETER_INDEX, "0x00");
            _gpoMappingParameter_mcObj = _myMC.getObjectByIndex(REGISTER_GPO_MAPPING_PARAMETER_INDEX, "0x00");
            // The mapping path needs both tables. This flag later chooses how switches and outputs
            // are read and, on its own, makes health mode count as existing.
            _isAvailableGPIOMappingParameters = ((_gpiMappingParameter_mcObj != null) && (_gpoMappingParameter_mcObj != null));

            // Get Driver Enable
            MCObject driverEnable_mcObj = _myMC.getObjectByIndex(REGISTER_HW_CONFIGURATION_INDEX, REGISTER_HW_CONFIGURATION_SUBINDEX_DRIVER_ENABLE_IN_UART_COM);
            // Falls back to 0 when the drive has no driver-enable subindex, so the reserved-GPO
            // byte is then empty.
            _u8GPOReservedForUARTCom = (byte)((driverEnable_mcObj != null) ? _dt.getNumericValueU8(driverEnable_mcObj.Value) : (byte)0);

            // Get hw_available
            MCObject hw_available_mcObj = _myMC.getObjectByIndex(REGISTER_HW_AVAILABLE_REGISTERS_INDEX, "0x00");
            // The reported register count minus one is the highest subindex counted as present.
            // For example, a count of 16 gives 15, so a subindex of 15 or lower passes the test
            // below.
            ushort u16_registers_available_mask=0x01;
            // Starts from the default count, so a drive without the hw_available object is still
            // judged; the drive's own value replaces it next when present.
            ushort u16_registers_available = (ushort)(_dt.getNumericValueU16(DEFAULT_HW_AVAILABLE_REGISTERS_VALUE) - u16_registers_available_mask);
            if (hw_available_mcObj != null)
            {
                // The int result is cast back to ushort, so with the default unchecked arithmetic
                // a reported 0 wraps to 65535 and every subindex passes the test.
                u16_registers_available = (ushort)(_dt.getNumericValueU16(hw_available_mcObj.Value) - u16_registers_available_mask);
            }
            // The STO subindex text is turned into a number so it can be compared with the
            // available count.
            ushort u16_harch_settings_15 = _dt.getNumericValueU16(REGISTER_HW_CONFIGURATION_SUBINDEX_SAFE_TORQUE_OFF_INPUT);
            // The STO mask is read only when its subindex lies within the counted registers;
            // otherwise no GPI is marked as reserved for it.
            if (u16_harch_settings_15 <= u16_registers_available)
            {
                // safe torque off enable is operative ==> Get Safe Torque Off GPI
                MCObject stoMask_mcObj = _myMC.getObjectByIndex(REGISTER_HW_CONFIGURATION_INDEX, REGISTER_HW_CONFIGURATION_SUBINDEX_SAFE_TORQUE_OFF_INPUT);
                // A missing STO object also gives 0, the same result as the out-of-range case.
                _u8GPIReservedForSafeTorqueOff =(byte) ((stoMask_mcObj != null)? _dt.getNumericValueU8(stoMask_mcObj.Value): (byte)0);

            }
            else
            {
                _u8GPIReservedForSafeTorqueOff = 0x00; // No GPI is used for STO function
            }
            // Get Brake output register model
            _brakeOutput_mcObj = _myMC.getObjectByIndex(REGISTER_BRAKE_OPTIONS_INDEX, "0x02");

            // Get Healt output register model
            _healthAvailable_mcObj = _myMC.getObjectByIndex(REGISTER_HEALTH_OPTIONS_INDEX, "0x01");
            // Subindex 1 of the health options is the availability object and subindex 2 the
            // output; both are used in the non-mapping output path below.
            _healthOutput_mcObj = _myMC.getObjectByIndex(REGISTER_HEALTH_OPTIONS_INDEX, "0x02");

            // Get IGB output register model
            _internalGeneratorOutput_mcObj = _myMC.getObjectByIndex(REGISTER_INTERNAL_GENERATOR_CMD_SOURCE_INDEX, "0x04");

            // Get Switches register model
            _positiveSwitch_mcObj = _myMC.getObjectByIndex(REGISTER_SWITCHES_CONFIGURATION_INDEX, "0x01");
            _negativeSwitch_mcObj = _myMC.getObjectByIndex(REGISTER_SWITCHES_CONFIGURATION_INDEX, "0x02");
            // The three switch objects hold GPI numbers directly and are only read when the
            // mapping tables are absent.
            _homeSwitch_mcObj = _myMC.getObjectByIndex(REGISTER_SWITCHES_CONFIGURATION_INDEX, "0x03");  


            //Digital Outputs Mask Register
            _DOutsMask_HConfig_mcObj=_myMC.getObjectByIndex(REGISTER_HW_CONFIGURATION_INDEX, "0x1f");
            //Digital Outputs values and mask
            _DOutsValues_mcObj = _myMC.getObjectByIndex("0x60fe", "0x01");
            // Subindex 1 holds the output values and subindex 2 their mask, as in the CiA 402
            // digital outputs object 0x60FE; both references stay in fields for use outside this
            // method.
            _DOutsMask_mcObj = _myMC.getObjectByIndex("0x60fe", "0x02");

            // Digital Inputs/outputs Polarity
            _digitalInputsPolarity_mcObj = _myMC.getObjectByIndex("0x2a02", "0x1");
            // Each polarity object is optional; its presence alone decides whether the matching
            // polarity column is shown.
            _digitalOutputsPolarity_mcObj = _myMC.getObjectByIndex("0x2a02", "0x2"); 
            if (_digitalInputsPolarity_mcObj == null)
            { // It doesn't apply on this servo drive
                _bShowInputsPolarity = false;
            }
            else // Digital Inputs Polarity apply
                _bShowInputsPolarity = true;
            if (_digitalOutputsPolarity_mcObj == null)
            { // It doesn't apply on this servo drive
                _bShowOutputsPolarity = false;
            }
            else // Digital Outputs Polarity apply
                _bShowOutputsPolarity = true;

            // Get Brake available register model
            _brakeAvailable_mcObj = _myMC.getObjectByIndex(REGISTER_BRAKE_OPTIONS_INDEX, "0x01");

            // With mapping tables, health mode always counts as existing; without them it depends
            // only on whether the health-available object was found.
            if (!_isAvailableGPIOMappingParameters)
            {
                if (_healthAvailable_mcObj == null)
                {
                    _bHealthModeExists = false;
                }
                else
                    _bHealthModeExists = true;
            }
            else
                _bHealthModeExists = true;


            // Get Automatic Analog Output Registers
            _autoOutput_isEnabled_mcObj = _myMC.getObjectByIndex("0x2a08", "0x01");
            // The automatic analog output section is shown only if its enable object exists. The
            // other three subindexes are fetched regardless and checked one by one further down.
            if (_autoOutput_isEnabled_mcObj != null)
            {
                _bIsAutomaticOutputVisible = true;
            }
            else
                _bIsAutomaticOutputVisible = false;

            // The visibility flag was set through its field, which raises no notification, so
            // bindings are told here.
            OnPropertyChanged("AutomaticAOutputVisible");
            _autoOutput_sourceRegister_mcObj = _myMC.getObjectByIndex("0x2a08", "0x02");
            _autoOutput_destinationOutput_mcObj = _myMC.getObjectByIndex("0x2a08", "0x03");
            _autoOutput_maxRepresentedValue_mcObj = _myMC.getObjectByIndex("0x2a08", "0x04");
            
            // The product name selects fixed analog ranges further down when the analog
            // configuration subindex lies beyond the available registers.
            _sCurrentHardware = _myMC.OnlineInfo.ProductNameStr;
            // Analog Inputs
            try
            {
                // Both lists are created if missing and then emptied, so repeated calls don't pile
                // up entries.
                if (_settings.AnalogInputs == null)
                {
                    _settings.AnalogInputs = new ObservableCollection<IOTypeValue>();
                }
                if (_settingsSynch.AnalogInputs == null)
                {
                    _settingsSynch.AnalogInputs = new ObservableCollection<IOTypeValue>();
                }
                _settings.AnalogInputs.Clear();
                // Only _settings.AnalogInputs is filled below; the sync list stays empty after
                // this clear.
                _settingsSynch.AnalogInputs.Clear();
                //Get Analog Inputs to shown
                UInt32 u32_AnalogInputsMask = UInt32.MaxValue;
                MCObject AnalogInputsMask_mcObj = _myMC.getObjectByIndex(REGISTER_HW_CONFIGURATION_INDEX, "0x20");
                if (AnalogInputsMask_mcObj != null)
                {
                    u32_AnalogInputsMask = _dt.getNumericValueU32(AnalogInputsMask_mcObj.Value);
                }
                // An all-ones mask, whether from a missing object or read from the drive, is
                // narrowed to 15 (bits 0 to 3), so at most AIN1 to AIN4 are shown.
                if (u32_AnalogInputsMask == UInt32.MaxValue)
                {
                    u32_AnalogInputsMask = 15;
                }
                //Get Num of Analog Inputs
                UInt32 u32NumOfAnalogInputs = 0;
                // Subindex 0 gives the number of analog inputs; a missing object leaves 0 and the
                // loop adds nothing.
                MCObject AnalogInInfo_mcObj = _myMC.getObjectByIndex("0x2a03", "0x00");
                if (AnalogInInfo_mcObj != null)
                {
                    u32NumOfAnalogInputs = _dt.getNumericValueU32(AnalogInInfo_mcObj.Value);
                }

                // currentM is the mask bit for currentIndex: bit 0 for AIN1, bit 1 for AIN2, and
                // so on. It shifts on every pass whether or not the input is shown. For example,
                // mask 0b0101 with four inputs adds AIN1 and AIN3.
                UInt32 currentM = 1;
                for (UInt32 currentIndex = 1; currentIndex <= u32NumOfAnalogInputs; currentIndex++)
                {

                    if ((currentM & u32_AnalogInputsMask) == currentM)
                    {
                        // Get register values
                        IOTypeValue newanalog = new IOTypeValue();
                        newanalog.Index = currentIndex;
                        // The name built here, such as "AIN3", is compared with the
                        // ANALOG_INPUT_n_NAME constants further down to choose the configuration
                        // register and the fixed ranges.
                        newanalog.Name = "AIN" + currentIndex.ToString();
                        newanalog.Description = "Analog Input " + currentIndex.ToString();
                        newanalog.Units = sCAnalogInputsUnits;
                        MCObject analog_mcObj;
                        // The first branch pads with a leading zero, so index 10 gives "0x0A"; the
                        // second branch adds no padding.
                        if (_dt.getNumericValueU8(currentIndex.ToString()) < 16)
                        {
                            analog_mcObj = _myMC.getObjectByIndex("0x2a03", ("0x0" + currentIndex.ToString("X")));
                        }
                        else
                        {
                            analog_mcObj = _myMC.getObjectByIndex("0x2a03", ("0x" + currentIndex.ToString("X")));
                        }
                        // Without the object the input is still added, but with its value, ADC
                        // bits, units and range left unset.
                        if (analog_mcObj != null)
                        {
                            newanalog.Value = _dt.getNumericValueU32(analog_mcObj.Value);



                            {
                                // The hardware-registers count is read again for each input
                                // instead of reusing the earlier lookup.
                                UInt16 u16_arch_settings_1 = 1;
                                UInt16 u16_analog_registers_available;
                                try
                                {
                                    // A throwing read, or a null result whose Value access throws,
                                    // lands in the catch and uses the default count.
                                    MCObject hw_mcObj_readed = _myMC.readMCObjectFromNetwork(REGISTER_HW_AVAILABLE_REGISTERS_INDEX, "0x00");
                                    u16_analog_registers_available = _dt.getNumericValueU16(hw_mcObj_readed.Value);
                                }
                                catch (Exception)
                                {
                                    u16_analog_registers_available = _dt.getNumericValueU16(DEFAULT_HW_AVAILABLE_REGISTERS_VALUE);
                                }
                                // Minus one, as in the STO test, so a count of 16 allows
                                // subindexes up to 15.
                                u16_analog_registers_available -= u16_arch_settings_1;

                                // If the analog 3/4 parameters subindex is counted as present, the
                                // input's configuration is read from the drive; otherwise fixed
                                // ranges by product apply.
                                UInt16 u16_analog_parameters_subindex =_dt.getNumericValueU16(REGISTER_HW_CONFIGURATION_SUBINDEX_ANALOG_INPUTS_3_4_PARAMETERS);
                                if (u16_analog_parameters_subindex <= u16_analog_registers_available)
                                {
                                    MCObject configuration_mcObj = null;
                                    // AIN1 and AIN2 share one configuration register, and AIN3 and
                                    // AIN4 share another. Any other name leaves
                                    // configuration_mcObj null and takes the plain fallback
                                    // further down.
                                    if ((newanalog.Name == ANALOG_INPUT_1_NAME)||(newanalog.Name == ANALOG_INPUT_2_NAME))
                                        configuration_mcObj = _myMC.readMCObjectFromNetwork(REGISTER_HW_CONFIGURATION_INDEX, REGISTER_HW_CONFIGURATION_SUBINDEX_ANALOG_INPUTS_1_2_PARAMETERS);
                                    else if ((newanalog.Name == ANALOG_INPUT_3_NAME)||(newanalog.Name == ANALOG_INPUT_4_NAME))
                                        configuration_mcObj = _myMC.readMCObjectFromNetwork(REGISTER_HW_CONFIGURATION_INDEX, REGISTER_HW_CONFIGURATION_SUBINDEX_ANALOG_INPUTS_3_4_PARAMETERS);
                                    if (configuration_mcObj != null)
                                    {
                                        int analogRangeMask = ANALOG_RANGE_MASK;
                                        int analogJumperMask = 3;   // 0000 0011 => bits 1 to 0 lower byte
                                        // The 16-bit word holds the AIN1 or AIN3 settings in its
                                        // low byte and the AIN2 or AIN4 settings in its high byte;
                                        // the shift below moves the high byte down so the same
                                        // masks serve both.
                                        int AnalogTypeJumperValue =_dt.getNumericValueU16(configuration_mcObj.Value);;
                                        // analog input 2 and 4 has not same mask
                                        if ((newanalog.Name == ANALOG_INPUT_2_NAME)||(newanalog.Name == ANALOG_INPUT_4_NAME))
                                            AnalogTypeJumperValue >>= 8;// put in low byte to be compatible with same masks


                                        // For example, a configuration word of 0x0201 gives jumper
                                        // 1 for AIN1 and, after the shift, jumper 2 for AIN2; the
                                        // range code is masked out of the same byte.
                                        int analogRangeValue = AnalogTypeJumperValue & analogRangeMask;
                                        int analogJumperValue = AnalogTypeJumperValue & analogJumperMask;

                                        

                                        int minValue;
                                        int maxValue;
                                        // The two jumper bits choose the input kind: ADC
                                        // resolution, gauge and value units, the range table, and
                                        // a fallback range for range codes missing from that
                                        // table. A jumper value not named in the enum is handled
                                        // exactly like the 12-bit voltage case.
                                        switch ((IOTypeValue.AnalogInputTypes)analogJumperValue)
                                        {
                                            case IOTypeValue.AnalogInputTypes.the0_10v12b:
                                                {
                                                    newanalog.ADCBits = 12;                                                                                                        
                                                    newanalog.ValueUnitsGauge = VOLTAGE_UNITS_VOLTS_TEXT;
                                                    newanalog.ValueUnits = VOLTAGE_UNITS_MILI_VOLTS_TEXT;
                                                    // _analogRangeValues is a field, so after the loop
                                                    // it still refers to the table chosen for the last
                                                    // configured input.
                                                    _analogRangeValues = _analogVoltageRangeValues;
                                                    minValue = -10000;
                                                    maxValue = 10000;
                                                }
                                                break;
                                            // Current inputs use the current range table and fall
                                            // back to 4000 to 20000 in their value units.
                                            case IOTypeValue.AnalogInputTypes.the4_20mA12b:
                                                {
                                                    newanalog.ADCBits = 12;
                                                    newanalog.ValueUnitsGauge = CURRENT_UNITS_AMPS_TEXT;
                                                    newanalog.ValueUnits = CURRENT_UNITS_MICRO_AMPS_TEXT;
                                                    _analogRangeValues = _analogCurrentRangeValues;
                                                    minValue = 4000;
                                                    maxValue = 20000;
                                                }
                                                break;
                                            // The 10-bit cases match the 12-bit ones except for
                                            // ADCBits.
                                            case IOTypeValue.AnalogInputTypes.the0_10v10b:
                                                {
                                                    newanalog.ADCBits = ANALOG_INPUT_10_ADC_BITS;
                                                    newanalog.ValueUnitsGauge = VOLTAGE_UNITS_VOLTS_TEXT;
                                                    newanalog.ValueUnits = VOLTAGE_UNITS_MILI_VOLTS_TEXT;
                                                    _analogRangeValues = _analogVoltageRangeValues;
                                                    minValue = -10000;
                                                    maxValue = 10000;
                                                }
                                                break;
                                            case IOTypeValue.AnalogInputTypes.the4_20mA10b:
                                                {
                                                    newanalog.ADCBits = ANALOG_INPUT_10_ADC_BITS;
                                                    newanalog.ValueUnitsGauge = CURRENT_UNITS_AMPS_TEXT;
                                                    newanalog.ValueUnits = CURRENT_UNITS_MICRO_AMPS_TEXT;
                                                    _analogRangeValues = _analogCurrentRangeValues;
                                                    minValue = 4000;
                                                    maxValue = 20000;
                                                }
                                                break;

                                            default:
                                                {
                                                    newanalog.ADCBits = 12;
                                                    newanalog.ValueUnitsGauge = VOLTAGE_UNITS_VOLTS_TEXT;
                                                    newanalog.ValueUnits = VOLTAGE_UNITS_MILI_VOLTS_TEXT;
                                                    _analogRangeValues = _analogVoltageRangeValues;
                                                    minValue = -10000;
                                                    maxValue = 10000;

                                                }
                                                break;
                                        }

                                        // The range code is looked up in the chosen table, where
                                        // Item1 is the minimum and Item2 the maximum. A code not
                                        // in the table keeps the kind's fallback range set in the
                                        // switch.
                                        if (_analogRangeValues.ContainsKey(analogRangeValue))
                                        {
                                            Tuple<int, int> values = _analogRangeValues[analogRangeValue];
                                            newanalog.AnalogMinValue = values.Item1;
                                            newanalog.AnalogMaxValue = values.Item2;
                                        }
                                        else
                                        {
                                            newanalog.AnalogMinValue = minValue;
                                            newanalog.AnalogMaxValue = maxValue;
                                        }
                                    }
                                    else
                                    {
                                        // No configuration object (a name other than AIN1 to AIN4,
                                        // or a read that returned null): 12-bit, millivolts,
                                        // -10000 to 10000. ValueUnitsGauge is not set on this
                                        // path.
                                        newanalog.ADCBits = 12;
                                        newanalog.ValueUnits = VOLTAGE_UNITS_MILI_VOLTS_TEXT;
                                        newanalog.AnalogMinValue = -10000;
                                        newanalog.AnalogMaxValue = 10000;
                                    }
                                }
                                else
                                {
                                    // Configuration subindex not available: 12-bit voltage inputs,
                                    // with ranges fixed by product name and input name.
                                    newanalog.ADCBits = 12;
                                    newanalog.ValueUnitsGauge = VOLTAGE_UNITS_VOLTS_TEXT;
                                    newanalog.ValueUnits = VOLTAGE_UNITS_MILI_VOLTS_TEXT;

                                    // For this first product name, only AIN3 gets 0 to 5000; AIN1,
                                    // AIN2 and every later input get -10000 to 10000.
                                    if (_sCurrentHardware =="Venus")
                                    {
                                        if (newanalog.Name == ANALOG_INPUT_1_NAME)
                                        {
                                            newanalog.AnalogMaxValue = 10000;
                                            newanalog.AnalogMinValue = -10000;
                                        }
                                        else if (newanalog.Name == ANALOG_INPUT_2_NAME)
                                        {
                                            newanalog.AnalogMaxValue = 10000;
                                            newanalog.AnalogMinValue = -10000;
                                        }
                                        else if (newanalog.Name == ANALOG_INPUT_3_NAME)
                                        {
                                            newanalog.AnalogMaxValue = 5000;
                                            newanalog.AnalogMinValue = 0;
                                        }
                                        else
                                        {
                                            newanalog.AnalogMaxValue = 10000;
                                            newanalog.AnalogMinValue = -10000;
                                        }
                                    }
                                    else if (_sCurrentHardware =="Pluto")
                                    {
                                        // For the second product name, only AIN1 gets 0 to 5000;
                                        // all others get -10000 to 10000.
                                        if (newanalog.Name == ANALOG_INPUT_1_NAME)
                                        {
                                            newanalog.AnalogMaxValue = 5000;
                                            newanalog.AnalogMinValue = 0;
                                        }
                                        else if (newanalog.Name == ANALOG_INPUT_2_NAME)
                                        {
                                            newanalog.AnalogMaxValue = 10000;
                                            newanalog.AnalogMinValue = -10000;
                                        }
                                        else
                                        {
                                            newanalog.AnalogMaxValue = 10000;
                                            newanalog.AnalogMinValue = -10000;
                                        }
                                    }
                                    else
                                    {
                                        // Any other product: -10000 to 10000 for every input.
                                        newanalog.AnalogMinValue = -10000;
                                        newanalog.AnalogMaxValue = 10000;
                                    }
                                }
                            }
                        }
                        // Added whenever its mask bit is set, whether or not its object was found.
                        _settings.AnalogInputs.Add(newanalog);
                    }
                    // Moves to the next input's mask bit, e.g. from 0b0010 to 0b0100.
                    currentM <<= 1;
                }
                // After this notification the monitoring worker is started only when it is not
                // busy, because BackgroundWorker.RunWorkerAsync throws on a busy worker.
                OnPropertyChanged("AnalogInputs");


                // Monitor View process
                if (!_bWorkerIO.IsBusy)
                {
                    // Run IO monitoring process 
                    _bWorkerIO.RunWorkerAsync();
                }

            }
            catch (Exception ex)
            {
                // An exception anywhere in this block also skips starting the monitoring worker.
                // The error is shown and the method goes on with the analog outputs.
                ShowError("Error found", ex.Message);
            }

            // Analog Outputs
            try
            {
                // The old collections are emptied before being replaced below, so anything still
                // holding them sees them empty.
                _settings.AnalogOutputs.Clear();
                _settingsSynch.AnalogOutputs.Clear();

                //Get Analog Outputs Mask
                UInt32 u32_AnalogOutputsMask = UInt32.MaxValue;
                // Mask and count each come twice: Value feeds _settings and SyncValue feeds
                // _settingsSynch. A missing mask object leaves both all ones, so no output is
                // filtered out.
                UInt32 u32_AnalogOutputsMaskSync = UInt32.MaxValue;
                MCObject AnalogOutputsMask_mcObj = _myMC.getObjectByIndex(REGISTER_HW_CONFIGURATION_INDEX, "0x21");
                if (AnalogOutputsMask_mcObj != null)
                {
                    u32_AnalogOutputsMask = _dt.getNumericValueU32(AnalogOutputsMask_mcObj.Value);
                    u32_AnalogOutputsMaskSync = _dt.getNumericValueU32(AnalogOutputsMask_mcObj.SyncValue);
                }
                //Get Num of Analog Outputs
                UInt32 u32AnalogOutputsValue = 0,u32AnalogOutputsValueSync=0;
                // Subindex 0 of the analog outputs object; a missing object leaves both values 0.
                MCObject analogOuts_mcObj = _myMC.getObjectByIndex("0x2a04", "0x00");
                if (analogOuts_mcObj != null)
                {
                    u32AnalogOutputsValue = _dt.getNumericValueU32(analogOuts_mcObj.Value);
                    u32AnalogOutputsValueSync = _dt.getNumericValueU32(analogOuts_mcObj.SyncValue);
                }

                // The last argument is false when building _settings and true when building
                // _settingsSynch.
                _settings.AnalogOutputs = CreateAnalogOutputsFromValue(u32AnalogOutputsValue, u32_AnalogOutputsMask,false); ;
                _settingsSynch.AnalogOutputs = CreateAnalogOutputsFromValue(u32AnalogOutputsValueSync, u32_AnalogOutputsMaskSync,true);

                OnPropertyChanged("AnalogOutputs");
                // Called only after both models are rebuilt, so it sees the new lists.
                UpdateAnalogOutputsColor();
            }
            catch (Exception ex)
            {
                ShowError("Error found", ex.Message);
            }

            // Digital Inputs
            try
            {
                //Get Digital Inputs Mask
                UInt32 u32_DigitalInputsMask = UInt32.MaxValue;
                UInt32 u32_DigitalInputsMaskSync = UInt32.MaxValue;
                // Subindex 0x1e of the hardware configuration is the digital inputs mask; all ones
                // is used when it is missing.
                MCObject DigitalInputsMask_mcObj = _myMC.getObjectByIndex(REGISTER_HW_CONFIGURATION_INDEX, "0x1e");
                if (DigitalInputsMask_mcObj != null)
                {
                    u32_DigitalInputsMask = _dt.getNumericValueU32(DigitalInputsMask_mcObj.Value);
                    u32_DigitalInputsMaskSync = _dt.getNumericValueU32(DigitalInputsMask_mcObj.SyncValue);
                }
                //Get Num of Digital Inputs
                UInt32 u32DigitalInputsValue = 0,u32DigitalInputsValueSync=0;
                // Object 0x60FD holds the digital inputs; a missing object leaves both values 0.
                MCObject digitalInputs_mcObj = _myMC.getObjectByIndex("0x60fd", "0x00");
                if (digitalInputs_mcObj != null)
                {
                    u32DigitalInputsValue = _dt.getNumericValueU32(digitalInputs_mcObj.Value);
                    // Only the upper 16 bits are kept: 0x00050000 becomes 5, so bit 16 of the
                    // object becomes bit 0 here. In CiA 402, bits 16 and up of 0x60FD are
                    // manufacturer-specific inputs.
                    u32DigitalInputsValue >>= 16;
                    u32DigitalInputsValueSync = _dt.getNumericValueU32(digitalInputs_mcObj.SyncValue);
                    u32DigitalInputsValueSync >>= 16;
                }

                // Polarity stays 0 for both models when the drive has no inputs polarity object.
                ushort u32DigitalInputsPolarityValue=0,u32DigitalInputsPolaritySync=0;
                if (_digitalInputsPolarity_mcObj != null)
                {
                    u32DigitalInputsPolarityValue = _dt.getNumericValueU16(_digitalInputsPolarity_mcObj.Value);
                    u32DigitalInputsPolaritySync = _dt.getNumericValueU16(_digitalInputsPolarity_mcObj.SyncValue);
                }

                // Each model is built from its own mask, value and polarity, so an unsynchronised
                // change shows up as a difference between the two lists.
                _settings.DigitalInputs = CreateDigitalInputsValuesFiltered(u32_DigitalInputsMask, u32DigitalInputsValue, u32DigitalInputsPolarityValue);
                _settingsSynch.DigitalInputs = CreateDigitalInputsValuesFiltered(u32_DigitalInputsMaskSync, u32DigitalInputsValueSync, u32DigitalInputsPolaritySync);

                

                OnPropertyChanged("DigitalInputs");
                // Runs after both lists exist.
                UpdateDigitalInputsPolarityColor();
            }
            catch (Exception ex)
            {
                ShowError("Error found", ex.Message);
            }

            // Digital Outputs
            try
            {
                UInt32 u32_DigitalOutputsMask = UInt32.MaxValue;
                UInt32 u32_DigitalOutputsMaskSync = UInt32.MaxValue;
                // The same subindex cached earlier in _DOutsMask_HConfig_mcObj, read again here
                // into a local.
                MCObject DigitalOutputsMask_mcObj = _myMC.getObjectByIndex(REGISTER_HW_CONFIGURATION_INDEX, "0x1f");
                if (DigitalOutputsMask_mcObj != null)
                {
                    u32_DigitalOutputsMask = _dt.getNumericValueU32(DigitalOutputsMask_mcObj.Value);
                    u32_DigitalOutputsMaskSync = _dt.getNumericValueU32(DigitalOutputsMask_mcObj.SyncValue);
                }

                UInt32 u32DigitalOutputsValue = 0,u32DigitalOutputsValueSync =0;
                // The same object as _DOutsValues_mcObj; a missing object leaves both values 0.
                MCObject digitalOutputs_mcObj = _myMC.getObjectByIndex("0x60fe", "0x01");
                if (digitalOutputs_mcObj != null)
                {
                    u32DigitalOutputsValue = _dt.getNumericValueU32(digitalOutputs_mcObj.Value);
                    // The same upper-half shift as for inputs: 0x00030000 becomes 3.
                    u32DigitalOutputsValue >>= 16;
                    u32DigitalOutputsValueSync = _dt.getNumericValueU32(digitalOutputs_mcObj.SyncValue);
                    u32DigitalOutputsValueSync >>= 16;
                }

                // These two variables receive the outputs polarity from
                // _digitalOutputsPolarity_mcObj and stay 0 when it is missing.
                ushort u32DigitalInputsPolarityValue = 0,u32DigitalInputsPolaritySync = 0;
                if (_digitalOutputsPolarity_mcObj != null)
                {
                    u32DigitalInputsPolarityValue = _dt.getNumericValueU16(_digitalOutputsPolarity_mcObj.Value);
                    u32DigitalInputsPolaritySync = _dt.getNumericValueU16(_digitalOutputsPolarity_mcObj.SyncValue);
                }
                // Polarity is passed into the builder, so each output's polarity is taken from the
                // same model as its value.
                _settings.DigitalOutputs = CreateDigitalOutputsFromValue(u32DigitalOutputsValue, u32_DigitalOutputsMask, u32DigitalInputsPolarityValue);
                _settingsSynch.DigitalOutputs = CreateDigitalOutputsFromValue(u32DigitalOutputsValueSync, u32_DigitalOutputsMaskSync, u32DigitalInputsPolaritySync);
                

                UpdateDigitalOutputsPolarityColor();

                // Only the _settings outputs get the click delegate; the sync list's items get
                // none.
                foreach(IOTypeValue ionormalval in _settings.DigitalOutputs)
                {
                    ionormalval.DOUpdateDelegate = DigitalOutClicked;
                }


                OnPropertyChanged("DigitalOutputs");
            }
            catch (Exception ex)
            {
                ShowError("Error found", ex.Message);
            }


            // Update Inputs
            {

                // Update PCL,NCL,HS and GE inputs values
                try
                {
                    // With mapping tables, each of the five switch functions first gets GPI 0 in
                    // _settings. Every mapping entry that names a function then overwrites it with
                    // its own number. A function no entry names keeps 0, while _settingsSynch
                    // keeps whatever it held before for that function.
                    if (_isAvailableGPIOMappingParameters)
                    {
                        _settings.PositiveSwitch = GetSwitchValueFromIndex(0);
                        _settings.NegativeSwitch = GetSwitchValueFromIndex(0);
                        _settings.HomeSwitch = GetSwitchValueFromIndex(0);
                        _settings.FaultReset = GetSwitchValueFromIndex(0);
                        _settings.EnableSignal = GetSwitchValueFromIndex(0);

                        // Get num of gpi with traduction
                        ushort u16_number_of_gpi = _dt.getNumericValueU16(_gpiMappingParameter_mcObj.Value);
                        // Subindex 0 holds the entry count, and entries run from subindex 1
                        // written without padding (entry 10 is "0xA"), unlike the analog input
                        // subindexes. A count of 0 reads no entries.
                        for (ushort u16_curr_gpi = 1; u16_curr_gpi <= u16_number_of_gpi; u16_curr_gpi++)
                        {
                            MCObject mcObj = _myMC.getObjectByIndex(REGISTER_GPI_MAPPING_PARAMETER_INDEX, "0x" + u16_curr_gpi.ToString("X"));
                            // The entry number doubles as the GPI number given to the function. If
                            // two entries name the same function, the later one wins.
                            UpdateGPIModelFromGPIMappingParameter(mcObj, (byte)u16_curr_gpi);
                        }
                    }
                    else
                    {
                        // Get Positive Switch value
                        if (_positiveSwitch_mcObj != null)
                        {
                            // Without mapping tables, each switch object holds the GPI number
                            // directly, read once from Value for _settings and once from SyncValue
                            // for _settingsSynch.
                            byte value = _dt.getNumericValueU8(_positiveSwitch_mcObj.Value);
                            _settings.PositiveSwitch = GetSwitchValueFromIndex(value);

                            byte syncValue = _dt.getNumericValueU8(_positiveSwitch_mcObj.SyncValue);
                            _settingsSynch.PositiveSwitch = GetSwitchValueFromIndex(syncValue);
                        }

                        // Get Negative Switch value
                        if (_negativeSwitch_mcObj != null)
                        {
                            byte value = _dt.getNumericValueU8(_negativeSwitch_mcObj.Value);
                            _settings.NegativeSwitch = GetSwitchValueFromIndex(value);

                            byte syncValue = _dt.getNumericValueU8(_negativeSwitch_mcObj.SyncValue);
                            _settingsSynch.NegativeSwitch = GetSwitchValueFromIndex(syncValue);
                        }

                        // Get Home Switch value
                        if (_homeSwitch_mcObj != null)
                        {
                            byte value = _dt.getNumericValueU8(_homeSwitch_mcObj.Value);
                            _settings.HomeSwitch = GetSwitchValueFromIndex(value);

                            byte syncValue = _dt.getNumericValueU8(_homeSwitch_mcObj.SyncValue);
                            _settingsSynch.HomeSwitch = GetSwitchValueFromIndex(syncValue);
                        }

                    }//if (_isAvailableGPIOMappingParameters)                 

                    // In the non-mapping path EnableSignal and FaultReset are not read, so their
                    // earlier values are passed on unchanged.
                    SetDigInputsValues(_settings.PositiveSwitch, _settings.NegativeSwitch, _settings.HomeSwitch, _settings.EnableSignal, _settings.FaultReset);
                    UpdateDigInputsValues();

                }
                catch (Exception ex)
                {
                    ShowError("Error found", ex.Message);
                }
            }


            // Update Outputs
            {
                // Update Brake, Health, IGB, internal limit and target reached outputs values
                try
                {
                    if (_isAvailableGPIOMappingParameters)
                    {
                        // As for inputs, each output function starts at 0 and is overwritten by
                        // the mapping entries that name it.
                        _settings.Brake = GetOutputByValue(0);
                        _settings.Health = GetOutputByValue(0);
                        _settings.InternalGenerator = GetOutputByValue(0);
                        _settings.InternalLimit = GetOutputByValue(0);
                        _settings.TargetReached = GetOutputByValue(0);
                        // Get num of gpo with traduction
                        ushort u16_number_of_gpo = _dt.getNumericValueU16(_gpoMappingParameter_mcObj.Value);
                        // Subindex 0 gives the count; entries from subindex 1 are read unpadded,
                        // and a count of 0 reads none.
                        for (ushort u16_curr_gpo = 1; u16_curr_gpo <= u16_number_of_gpo; u16_curr_gpo++)
                        {
                            MCObject mcObj = _myMC.getObjectByIndex(REGISTER_GPO_MAPPING_PARAMETER_INDEX, "0x" + u16_curr_gpo.ToString("X"));
                            UpdateGPOModelFromGPOMappingParameter(mcObj, (byte)u16_curr_gpo);
                        }
                    }
                    else
                    {
                        // Get Brake active register value
                        if (_brakeAvailable_mcObj != null)
                        {
                            // Without mapping tables, brake and health each have an availability
                            // object and an output object, both read for both models. The internal
                            // generator has only an output object.
                            byte value = _dt.getNumericValueU8(_brakeAvailable_mcObj.Value);
                            _settings.IsBrakeActive = GetActiveByValue(value);

                            byte syncValue = _dt.getNumericValueU8(_brakeAvailable_mcObj.SyncValue);
                            _settingsSynch.IsBrakeActive = GetActiveByValue(syncValue);
                        }
                        // Get Brake value
                        if (_brakeOutput_mcObj != null)
                        {
                            byte value = _dt.getNumericValueU8(_brakeOutput_mcObj.Value);
                            _settings.Brake = GetOutputByValue(value);

                            byte syncValue = _dt.getNumericValueU8(_brakeOutput_mcObj.SyncValue);
                            _settingsSynch.Brake = GetOutputByValue(syncValue);
                        }

                        // Get Health mode available value


                        if (_healthAvailable_mcObj != null)
                        {
                            byte value = _dt.getNumericValueU8(_healthAvailable_mcObj.Value);
                            _settings.IsHealthActive = GetActiveByValue(value);

                            byte syncValue = _dt.getNumericValueU8(_healthAvailable_mcObj.SyncValue);
                            _settingsSynch.IsHealthActive = GetActiveByValue(syncValue);
                        }
                        // Get Health value
                        if (_healthOutput_mcObj != null)
                        {
                            byte value = _dt.getNumericValueU8(_healthOutput_mcObj.Value);
                            _settings.Health = GetOutputByValue(value);

                            byte syncValue = _dt.getNumericValueU8(_healthOutput_mcObj.SyncValue);
                            _settingsSynch.Health = GetOutputByValue(syncValue);
                        }


                        // Get Internal Generator value
                        if (_internalGeneratorOutput_mcObj != null)
                        {
                            byte value = _dt.getNumericValueU8(_internalGeneratorOutput_mcObj.Value);
                            _settings.InternalGenerator = GetOutputByValue(value);

                            byte syncValue = _dt.getNumericValueU8(_internalGeneratorOutput_mcObj.SyncValue);
                            _settingsSynch.InternalGenerator = GetOutputByValue(syncValue);
                        }

                    }
                    // InternalLimit and TargetReached are set only in the mapping path; otherwise
                    // they keep their earlier values.
                    SetDigOutputsValues(_settings.Brake, _settings.Health, _settings.InternalGenerator, _settings.InternalLimit, _settings.TargetReached);
                    UpdateDigOutputsValues();
                }
                catch (Exception ex)
                {
                    ShowError("Error found", ex.Message);
                }
            }
             

            // Automatic Analog Output
            {
                try
                {
                    // Each of the four automatic output objects is used only if it was found when
                    // the objects were fetched.
                    if(_autoOutput_isEnabled_mcObj!=null)
                    {
                        byte autoOutput_isEnabled = _dt.getNumericValueU8(_autoOutput_isEnabled_mcObj.Value);
                        // Value goes through the view model's property, while SyncValue goes
                        // straight into _settingsSynch.
                        AutomaticAOutputEnabled = GetEnabledAutoOuputFromValue(autoOutput_isEnabled);
                        byte autoOutput_isEnabledSync = _dt.getNumericValueU8(_autoOutput_isEnabled_mcObj.SyncValue);
                        _settingsSynch.AutomaticAOutputEnabled = GetEnabledAutoOuputFromValue(autoOutput_isEnabledSync);
                    }
                    if(_autoOutput_sourceRegister_mcObj!=null)
                    {
                        // The choice list is filled before the current value is converted and set.
                        SourceRegisterValues = CreateSourceRegisterValues();
                        // The source register is read as a signed 32-bit value, unlike the other
                        // automatic output fields.
                        int autoOutput_sourceRegister = _dt.getNumericValue32(_autoOutput_sourceRegister_mcObj.Value);
                        SourceRegister = GetSourceRegisterFromValue(autoOutput_sourceRegister);
                        int autoOutput_sourceRegisterSync = _dt.getNumericValue32(_autoOutput_sourceRegister_mcObj.SyncValue);
                        _settingsSynch.SourceRegister = GetSourceRegisterFromValue(autoOutput_sourceRegisterSync);
                    }
                    if(_autoOutput_destinationOutput_mcObj!=null)
                    {
                        // As with the source register, the choices are filled before the selection
                        // is set.
                        DestinationOutputValues = CreateDestinationOutputValues();
                        
                        byte autoOutput_destinationOutput = _dt.getNumericValueU8(_autoOutput_destinationOutput_mcObj.Value);
                        DestinationOutput = GetDestinationOutputFromValue(autoOutput_destinationOutput);

                        byte autoOutput_destinationOutputSync = _dt.getNumericValueU8(_autoOutput_destinationOutput_mcObj.SyncValue);
                        _settingsSynch.DestinationOutput = GetDestinationOutputFromValue(autoOutput_destinationOutputSync);
                    }
                    if(_autoOutput_maxRepresentedValue_mcObj!=null)
                    {
                        // The maximum represented value is read as unsigned 32-bit for both
                        // models.
                        UInt32 autoOutput_maxRepresentedValue = _dt.getNumericValueU32(_autoOutput_maxRepresentedValue_mcObj.Value);
                        MaxRepresentedValue = autoOutput_maxRepresentedValue;
                        UInt32 autoOutput_maxRepresentedValueSync = _dt.getNumericValueU32(_autoOutput_maxRepresentedValue_mcObj.SyncValue);
                        _settingsSynch.MaxRepresentedValue = autoOutput_maxRepresentedValueSync;
                    }
                }
                catch (Exception ex)
                {
                    // Shows the error; there are no further blocks after this one.
                    ShowError("Error found", ex.Message);
                }
            }
        }

        ///<summary>
        /// Method that update gpi model value
        ///</summary>
        private void UpdateGPIModelFromGPIMappingParameter(MCObject gpiMappingParameter,byte u8AssociatedGPIO)
        {
            // A null entry changes nothing. Otherwise the entry's Value and SyncValue are each
            // read as a function code, and the matching switch in _settings or _settingsSynch
            // respectively gets this GPI number. A code naming none of the five functions is
            // ignored, so the two models can differ when the two values differ.
            if(gpiMappingParameter!=null)
            {
                // The enum cast accepts any 16-bit number, so codes outside the five cases fall
                // through both switches untouched.
                GPIMappingParameter mapping = (GPIMappingParameter)_dt.getNumericValueU16(gpiMappingParameter.Value);
                GPIMappingParameter mappingSync = (GPIMappingParameter)_dt.getNumericValueU16(gpiMappingParameter.SyncValue);
                switch(mapping)
                {
                    case GPIMappingParameter.GFMP_PCL://positive switch number of bits to look at
                    {
                        _settings.PositiveSwitch = GetSwitchValueFromIndex(u8AssociatedGPIO);
                    }
                    break;
                    case GPIMappingParameter.GFMP_NCL://negative switch number of bits to look at
                    {
                        _settings.NegativeSwitch = GetSwitchValueFromIndex(u8AssociatedGPIO);
                    }
                    break;
                    case GPIMappingParameter.GFMP_HS://home switch number of bits to look at
                    {
                        _settings.HomeSwitch = GetSwitchValueFromIndex(u8AssociatedGPIO);
                    }
                    break;
                    case GPIMappingParameter.GFMP_GE://Enable switch number of bits to look at
                    {
                        _settings.EnableSignal = GetSwitchValueFromIndex(u8AssociatedGPIO);
                    }
                    break;
                    case GPIMappingParameter.GFMP_FR://FaultReset switch number of bits to look at
                    {
                        _settings.FaultReset = GetSwitchValueFromIndex(u8AssociatedGPIO);
                    }
                    break;
                }

                // Handled independently of the first switch, so an entry can assign a function in
                // one model and nothing in the other.
                switch(mappingSync)
                {
                    case GPIMappingParameter.GFMP_PCL://positive switch number of bits to look at
                    {
                        _settingsSynch.PositiveSwitch = GetSwitchValueFromIndex(u8AssociatedGPIO);
                    }
                    break;
                    case GPIMappingParameter.GFMP_NCL://negative switch number of bits to look at
                    {
                        _settingsSynch.NegativeSwitch = GetSwitchValueFromIndex(u8AssociatedGPIO);
                    }
                    break;
                    case GPIMappingParameter.GFMP_HS://home switch number of bits to look at
                    {
                        _settingsSynch.HomeSwitch = GetSwitchValueFromIndex(u8AssociatedGPIO);
                    }
                    break;
                    case GPIMappingParameter.GFMP_GE://Enable switch number of bits to look at
                    {
                        _settingsSynch.EnableSignal = GetSwitchValueFromIndex(u8AssociatedGPIO);
                    }
                    break;
                    case GPIMappingParameter.GFMP_FR://FaultReset switch number of bits to look at
                    {
                        _settingsSynch.FaultReset = GetSwitchValueFromIndex(u8AssociatedGPIO);
                    }
                    break;
                }
            }
        }

    }//public class IOSettingsViewModel : ViewModelBase
}//namespace MCSettings.ViewModels
