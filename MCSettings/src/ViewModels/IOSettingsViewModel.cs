namespace MCSettings.ViewModels
{
	#region REFERENCES
	using MCLocalization.Resources;
	using MCManager;
	using MCManager.Models;
	using MCSettings.Models;
	using MCSettings.Views;
	using Microsoft.Practices.Prism.Commands;
	using Microsoft.Practices.Prism.Regions;
	using Microsoft.Practices.ServiceLocation;
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.ComponentModel;
	using System.Windows;
	using System.Windows.Input;
	using System.Windows.Media;
	using Telerik.Windows.Controls;
	#endregion

	/// <summary>
	/// Aplication ViewModel to show and handle IO's settings.
	/// </summary>
	/// <version>1.9</version>
	public partial class IOSettingsViewModel : ViewModelBase, INavigationAware, IRegionMemberLifetime
	{
		#region DEFINES
		private const string sCAnalogInputsUnits = "ADC counts";
		private const string sCAnalogOutputsUnits = "DAC counts";
		private const string sCBrakeOutput = "Brake output";
		private const string sCHealthOutput = "Health output";
		private const string sCInternalGeneratorOutput = "Internal generator output";
		private const string sCInternalLimitOutput = "Internal limit output";
		private const string sCTargetReachedOutput = "Target reached output";
		//values of hardware configuration
		private const string REGISTER_HW_AVAILABLE_REGISTERS_INDEX = "0x2FF3";
		private const string REGISTER_HW_AVAILABLE_REGISTERS_SUBINDEX_VALUE = "0x00";
		private const string REGISTER_HW_CONFIGURATION_INDEX = "0x2FF0";
		private const string REGISTER_HW_CONFIGURATION_SUBINDEX_DRIVER_ENABLE_IN_UART_COM = "0x25";
		private const string REGISTER_HW_CONFIGURATION_SUBINDEX_ANALOG_INPUTS_1_2_PARAMETERS = "0x2A";
		private const string REGISTER_HW_CONFIGURATION_SUBINDEX_ANALOG_INPUTS_3_4_PARAMETERS = "0x2B";
		private const string REGISTER_HW_CONFIGURATION_SUBINDEX_ANALOG_OUTPUTS_1_2_PARAMETERS = "0x2C";
		private const string REGISTER_HW_CONFIGURATION_SUBINDEX_SAFE_TORQUE_OFF_INPUT = "0x35";
		//values of device mapping
		private const string REGISTER_GPI_MAPPING_PARAMETER_INDEX = "0x2A10";
		private const string REGISTER_GPI_MAPPING_PARAMETER_SUBINDEX_VALUE = "0x00";
		private const string REGISTER_GPI_MAPPING_PARAMETER_SUBINDEX_GPI_1_FUNCTION = "0x01";
		private const string REGISTER_GPI_MAPPING_PARAMETER_SUBINDEX_GPI_2_FUNCTION = "0x02";
		private const string REGISTER_GPI_MAPPING_PARAMETER_SUBINDEX_GPI_3_FUNCTION = "0x03";
		private const string REGISTER_GPI_MAPPING_PARAMETER_SUBINDEX_GPI_4_FUNCTION = "0x04";
		private const string REGISTER_GPI_MAPPING_PARAMETER_SUBINDEX_GPI_5_FUNCTION = "0x05";
		private const string REGISTER_GPI_MAPPING_PARAMETER_SUBINDEX_GPI_6_FUNCTION = "0x06";
		private const string REGISTER_GPI_MAPPING_PARAMETER_SUBINDEX_GPI_7_FUNCTION = "0x07";
		private const string REGISTER_GPI_MAPPING_PARAMETER_SUBINDEX_GPI_8_FUNCTION = "0x08";
		private const string REGISTER_GPI_MAPPING_PARAMETER_SUBINDEX_HS_GPI_1_FUNCTION = "0x09";
		private const string REGISTER_GPI_MAPPING_PARAMETER_SUBINDEX_HS_GPI_2_FUNCTION = "0x0A";
		private const string REGISTER_GPO_MAPPING_PARAMETER_INDEX = "0x2A11";
		private const string REGISTER_GPO_MAPPING_PARAMETER_SUBINDEX_VALUE = "0x00";
		private const string REGISTER_GPO_MAPPING_PARAMETER_SUBINDEX_GPO_1_FUNCTION = "0x01";
		private const string REGISTER_GPO_MAPPING_PARAMETER_SUBINDEX_GPO_2_FUNCTION = "0x02";
		private const string REGISTER_GPO_MAPPING_PARAMETER_SUBINDEX_GPO_3_FUNCTION = "0x03";
		private const string REGISTER_GPO_MAPPING_PARAMETER_SUBINDEX_GPO_4_FUNCTION = "0x04";
		private const string REGISTER_GPO_MAPPING_PARAMETER_SUBINDEX_GPO_5_FUNCTION = "0x05";
		private const string REGISTER_GPO_MAPPING_PARAMETER_SUBINDEX_GPO_6_FUNCTION = "0x06";
		private const string REGISTER_GPO_MAPPING_PARAMETER_SUBINDEX_GPO_7_FUNCTION = "0x07";
		private const string REGISTER_GPO_MAPPING_PARAMETER_SUBINDEX_GPO_8_FUNCTION = "0x08";
		private const string REGISTER_INTERNAL_GENERATOR_CMD_SOURCE_INDEX = "0x2436";
		private const string REGISTER_INTERNAL_GENERATOR_CMD_SOURCE_SUBINDEX_DIGITAL_OUTPUT_SIGNALING = "0x04";
		private const string REGISTER_BRAKE_OPTIONS_INDEX = "0x2A05";
		private const string REGISTER_BRAKE_OPTIONS_SUBINDEX_AVAILABLE = "0x01";
		private const string REGISTER_BRAKE_OPTIONS_SUBINDEX_DIGITAL_OUTPUT_USED = "0x02";
		private const string REGISTER_HEALTH_OPTIONS_INDEX = "0x2A09";
		private const string REGISTER_HEALTH_OPTIONS_SUBINDEX_AVAILABLE = "0x01";
		private const string REGISTER_HEALTH_OPTIONS_SUBINDEX_DIGITAL_OUTPUT_USED = "0x02";
		private const string REGISTER_SWITCHES_CONFIGURATION_INDEX = "0x2A06";
		private const string REGISTER_SWITCHES_CONFIGURATION_SUBINDEX_POSITIVE_SWITCH_INPUT = "0x01";
		private const string REGISTER_SWITCHES_CONFIGURATION_SUBINDEX_NEGATIVE_SWITCH_INPUT = "0x02";
		private const string REGISTER_SWITCHES_CONFIGURATION_SUBINDEX_HOME_SWITCH_INPUT = "0x03";
		//default values to set en hardware configuration: note that this is default value in xml
		//firmware information
		private const string DEFAULT_HW_AVAILABLE_REGISTERS_VALUE = "0x27";

		private const string DIGITAL_OUTPUT_UNITS = "-";
		private const string DIGITAL_INPUT_UNITS = "-";
		private const string ANALOG_INPUT_1_NAME = "AIN1";
		private const string ANALOG_INPUT_2_NAME = "AIN2";
		private const string ANALOG_INPUT_3_NAME = "AIN3";
		private const string ANALOG_INPUT_4_NAME = "AIN4";
		private const string ANALOG_OUTPUT_1_NAME = "AOUT1";
		private const string ANALOG_OUTPUT_2_NAME = "AOUT2";
		//as X10
		private const int DEFAULT_VOLTAGE_RANGE_MIN_VALUE = -10000;
		private const int DEFAULT_VOLTAGE_RANGE_MAX_VALUE = 10000;
		//as X10
		private const int DEFAULT_CURRENT_RANGE_MIN_VALUE = 4000;
		private const int DEFAULT_CURRENT_RANGE_MAX_VALUE = 20000;
		//default voltage and current ranges
		private const int DEFAULT_ANALOG_INPUT_ADC_BITS = 12;
		private const int DEFAULT_ANALOG_OUTPUT_ADC_BITS = 11;
		//fill from xml: if not available, choose the lowest value
		private const int ANALOG_INPUT_12_ADC_BITS = 12;
		private const int ANALOG_INPUT_10_ADC_BITS = 10;
		private const string VOLTAGE_UNITS_VOLTS_TEXT = "Volts";
		private const string CURRENT_UNITS_AMPS_TEXT = "mA";
		private const string VOLTAGE_UNITS_MILI_VOLTS_TEXT = "mV";
		private const string CURRENT_UNITS_MICRO_AMPS_TEXT = "µA";
		//fill in tables in analog inputs
		//as X10
		//0b00
		private const int VOLTAGE_RANGE_0_5_V_SINGLE_RANGE_INDEX = 0;
		private const int VOLTAGE_RANGE_0_5_V_SINGLE_MIN_VALUE = 0;
		private const int VOLTAGE_RANGE_0_5_V_SINGLE_MAX_VALUE = 5000;
		//0b01
		private const int VOLTAGE_RANGE_5_V_DIFFERENTIAL_RANGE_INDEX = 4;
		private const int VOLTAGE_RANGE_5_V_DIFFERENTIAL_MIN_VALUE = -5000;
		private const int VOLTAGE_RANGE_5_V_DIFFERENTIAL_MAX_VALUE = 5000;
		//0b10
		private const int VOLTAGE_RANGE_0_10_V_SINGLE_RANGE_INDEX = 8;
		private const int VOLTAGE_RANGE_0_10_V_SINGLE_MIN_VALUE = 0;
		private const int VOLTAGE_RANGE_0_10_V_SINGLE_MAX_VALUE = 10000;
		//0b11
		private const int VOLTAGE_RANGE_10_V_DIFFERENTIAL_RANGE_INDEX = 12;
		private const int VOLTAGE_RANGE_10_V_DIFFERENTIAL_MIN_VALUE = -10000;
		private const int VOLTAGE_RANGE_10_V_DIFFERENTIAL_MAX_VALUE = 10000;
		//as X10
		//00: 4-20 mA
		private const int CURRENT_RANGE_4_20_mA_RANGE_INDEX = 0;
		private const int CURRENT_RANGE_4_20_mA_MIN_VALUE = 4000;
		private const int CURRENT_RANGE_4_20_mA_MAX_VALUE = 20000;
		//01: 10-50 mA (Reserved)
		private const int CURRENT_RANGE_10_50_mA_RANGE_INDEX = 4;
		private const int CURRENT_RANGE_10_50_mA_MIN_VALUE = 10000;
		private const int CURRENT_RANGE_10_50_mA_MAX_VALUE = 50000;

		//actually "Voltage Range"
		private const int ANALOG_RANGE_MASK = 0b11111100;
		private const int ANALOG_TYPE_MASK = 0b00000011;
		private const byte NOT_CONFIGURED_TO_ANY_GPO = 0;
		private const byte NOT_CONFIGURED_TO_ANY_GPI = 0;
		private const byte HEALTH_DEACTIVATED = 0;
		//GPOs: bits to self-discover
		private const byte NONE_GPO = 0;
		//GPIs: bits to self-discover
		private const byte NONE_GPI = 0;

		private const uint u32MaxDigitalInputs = 10;
		//if more, create factorize code
		private const uint u32CMaxDigitalOutputs = 8;
		//if more, create factorize code

		private const string sCActiveHigh = "Active high";
		private const string sCActiveLow = "Active low";
		#endregion
		#region PRIVATE FIELDS
		private readonly IRegionManager _regionManager;

		private MCManagerClass _mcManager;
		private MotionController _myMC;

		private SettingsIO _settings;
		private SettingsIO _settingsSynch;

		private bool _bShowInputsPolarity;
		private bool _bShowOutputsPolarity;
		private bool _bHealthModeExists;
		private bool _bIsAutomaticOutputVisible;

		private DataTransformer _dt;

		private SolidColorBrush _base;
		private SolidColorBrush _modified;

		private BackgroundWorker _bWorkerIO;

		//dictionary of ranges
		private Dictionary<int, Tuple<int, int>> _analogRangeValues;
		private Dictionary<int, Tuple<int, int>> _analogVoltageRangeValues;
		private Dictionary<int, Tuple<int, int>> _analogCurrentRangeValues;
		//to know if general GPIO mapping parameter can be written in all firmwares
		private bool _isAvailableGPIOMappingParameters;
		//when firmware configuration is read, this value is used to know if SC Enable and SC Commutation Enable pins are used by the free task (UART_Enable or UART_Commutation_Enable)
		//it will be used when mapping pins are read to discard if there is an output with this value assigned
		private byte _u8GPOReservedForUARTCom;
		private byte _u8GPIReservedForSafeTorqueOff;
		#endregion

		#region PRIVATE MCObjects' FIELDS
		private MCObject _DOutsMask_HConfig_mcObj;
		private MCObject _DOutsValues_mcObj;
		private MCObject _DOutsMask_mcObj;
		private MCObject _digitalInputsPolarity_mcObj;
		private MCObject _digitalOutputsPolarity_mcObj;
		private MCObject _positiveSwitch_mcObj;
		private MCObject _negativeSwitch_mcObj;
		private MCObject _homeSwitch_mcObj;
		private MCObject _brakeAvailable_mcObj;
		private MCObject _brakeOutput_mcObj;
		//check in xml if available
		private MCObject _healthAvailable_mcObj;
		//check in xml if available
		private MCObject _healthOutput_mcObj;
		//can be missing in some loads
		private MCObject _internalGeneratorOutput_mcObj;
		private MCObject _autoOutput_isEnabled_mcObj;
		private MCObject _autoOutput_sourceRegister_mcObj;
		private MCObject _autoOutput_destinationOutput_mcObj;
		private MCObject _autoOutput_maxRepresentedValue_mcObj;
		private MCObject _gpiMappingParameter_mcObj;
		private MCObject _gpoMappingParameter_mcObj;
		#endregion

		private string _sCurrentHardware;

		#region TOOLBAR
		private ObservableCollection<IToolbarElement> _upperToolbarItems;
		private ObservableCollection<IToolbarElement> _upperToolbarItemsBak;
		private ObservableCollection<IToolbarElement> _lowerToolbarItems;
		#endregion

		#region CONSTRUCTOR
		/// <summary>
		/// Constructor. Get Regiom Manager.
		/// </summary>
		public IOSettingsViewModel()
		{
			_regionManager = ServiceLocator.Current.GetInstance<IRegionManager>();
			_mcManager = MCManagerClass.Instance;
			_settings = new SettingsIO();
			_settingsSynch = new SettingsIO();
			_bShowInputsPolarity = false;
			_bShowOutputsPolarity = false;
			_bHealthModeExists = false;
			_dt = new DataTransformer();
			_base = new SolidColorBrush(LayoutValues.BaseColor);
			_modified = new SolidColorBrush(LayoutValues.ModifiedColor);
			//load analog range values dictionary
			_analogVoltageRangeValues = new Dictionary<int, Tuple<int, int>>();
			_analogVoltageRangeValues.Add(VOLTAGE_RANGE_0_5_V_SINGLE_RANGE_INDEX, new Tuple<int, int>(VOLTAGE_RANGE_0_5_V_SINGLE_MIN_VALUE, VOLTAGE_RANGE_0_5_V_SINGLE_MAX_VALUE));
			_analogVoltageRangeValues.Add(VOLTAGE_RANGE_5_V_DIFFERENTIAL_RANGE_INDEX, new Tuple<int, int>(VOLTAGE_RANGE_5_V_DIFFERENTIAL_MIN_VALUE, VOLTAGE_RANGE_5_V_DIFFERENTIAL_MAX_VALUE));
			_analogVoltageRangeValues.Add(VOLTAGE_RANGE_0_10_V_SINGLE_RANGE_INDEX, new Tuple<int, int>(VOLTAGE_RANGE_0_10_V_SINGLE_MIN_VALUE, VOLTAGE_RANGE_0_10_V_SINGLE_MAX_VALUE));
			_analogVoltageRangeValues.Add(VOLTAGE_RANGE_10_V_DIFFERENTIAL_RANGE_INDEX, new Tuple<int, int>(VOLTAGE_RANGE_10_V_DIFFERENTIAL_MIN_VALUE, VOLTAGE_RANGE_10_V_DIFFERENTIAL_MAX_VALUE));
			_analogCurrentRangeValues = new Dictionary<int, Tuple<int, int>>();
			_analogCurrentRangeValues.Add(CURRENT_RANGE_4_20_mA_RANGE_INDEX, new Tuple<int, int>(CURRENT_RANGE_4_20_mA_MIN_VALUE, CURRENT_RANGE_4_20_mA_MAX_VALUE));
			_analogCurrentRangeValues.Add(CURRENT_RANGE_10_50_mA_RANGE_INDEX, new Tuple<int, int>(CURRENT_RANGE_10_50_mA_MIN_VALUE, CURRENT_RANGE_10_50_mA_MAX_VALUE));

			ToolbarEnableCommand = new DelegateCommand<object>(OnToolbarEnable);
			FaultResetCommand = new DelegateCommand<object>(OnFaultReset);
			SaveValuesCommand = new DelegateCommand<object>(OnSaveValues);
			ReviewValuesCommand = new DelegateCommand<object>(OnReviewValues);
			ReadValuesCommand = new DelegateCommand<object>(OnReadValues);

			_bWorkerIO = new BackgroundWorker();
			_bWorkerIO.DoWork += new DoWorkEventHandler(WorkerDoWork);
			_bWorkerIO.WorkerSupportsCancellation = true;
			_bWorkerIO.RunWorkerCompleted += new RunWorkerCompletedEventHandler(WorkerWorkCompleted);
		}
		#endregion

		#region IMAGES
		public string HeaderImage
		{
			get { return (string)ResourceNames.ImageConverter.Convert(null, null, "io_48.png", null); }
		}
		public string InfoImage
		{
			get { return "../Resources/info_small.png"; }
		}
		#endregion

		#region PROPERTIES
		/// <summary>
		/// Gets or sets if flag for auto update of digital outputs to drive when they are clicked.
		/// </summary>
		public Boolean AutoUpdateDOs
		{
			get
			{
				return (_settings.AutoUpdateDOs);
			}
			set
			{
				_settings.AutoUpdateDOs = value;
				OnPropertyChanged("AutoUpdateDOs");
			}
		}

		/// <summary>
		/// Gets or sets list of digital inputs.
		/// </summary>
		public ObservableCollection<IOTypeValue> DigitalInputs
		{
			get
			{
				return (_settings.DigitalInputs);
			}
			set
			{
				_settings.DigitalInputs = value;
				OnPropertyChanged("DigitalInputs");
			}
		}

		/// <summary>
		/// Gets or sets list of digital outputs.
		/// </summary>
		public ObservableCollection<IOTypeValue> DigitalOutputs
		{
			get
			{
				return (_settings.DigitalOutputs);
			}
			set
			{
				_settings.DigitalOutputs = value;
				OnPropertyChanged("DigitalOutputs");
			}
		}

		/// <summary>
		/// Gets or sets list of analog inputs.
		/// </summary>
		public ObservableCollection<IOTypeValue> AnalogInputs
		{
			get
			{
				return (_settings.AnalogInputs);
			}
			set
			{
				_settings.AnalogInputs = value;
				OnPropertyChanged("AnalogInputs");
			}
		}

		/// <summary>
		/// Gets or sets list of analog outputs.
		/// </summary>
		public ObservableCollection<IOTypeValue> AnalogOutputs
		{
			get
			{
				return (_settings.AnalogOutputs);
			}
			set
			{
				_settings.AnalogOutputs = value;
				OnPropertyChanged("AnalogOutputs");
				//update visibility of analog outputs grid
				OnPropertyChanged("AnalogOutputsTableVisible");
			}
		}

		/// <summary>
		/// Gets if visible analog outputs grid.
		/// </summary>
		public Visibility AnalogOutputsTableVisible
		{
			get
			{
				if (_settings.AnalogOutputs != null && _settings.AnalogOutputs.Count < 1)
				{
					return (Visibility.Collapsed);
				}

				return (Visibility.Visible);
			}
		}

		/// <summary>
		/// Gets or sets if flag for visibility of table of polarity in digital inputs.
		/// </summary>
		public bool ShowInputsPolarity
		{
			get
			{
				return _bShowInputsPolarity;
			}
			set
			{
				_bShowInputsPolarity = value;
				OnPropertyChanged("ShowInputsPolarity");
			}
		}

		/// <summary>
		/// Gets or sets if flag for visibility of table of polarity in digital outputs.
		/// </summary>
		public bool ShowOutputsPolarity
		{
			get
			{
				return _bShowOutputsPolarity;
			}
			set
			{
				_bShowOutputsPolarity = value;
				OnPropertyChanged("ShowOutputsPolarity");
			}
		}

		/// <summary>
		/// Gets visibility of the Automatic A.Output combobox.
		/// </summary>
		public Visibility AutomaticAOutputVisible
		{
			get
			{
				if (_bIsAutomaticOutputVisible == true)
				{
					return (Visibility.Visible);
				}

				return (Visibility.Collapsed);
			}
		}

		/// <summary>
		/// Gets or sets if Automatic AOutput is Enabled or Disabled.
		/// </summary>
		public bool AutomaticAOutputEnabled
		{
			get { return _settings.AutomaticAOutputEnabled; }
			set
			{
				_settings.AutomaticAOutputEnabled = value;
				OnPropertyChanged("AutomaticAOutputEnabled");
				OnPropertyChanged("AutomaticAOutputEnabledColor");
			}
		}

		/// <summary>
		/// Gets or sets current selected source register for automatic Aoutput.
		/// </summary>
		public string SourceRegister
		{
			get { return _settings.SourceRegister; }
			set
			{
				_settings.SourceRegister = value;
				OnPropertyChanged("SourceRegister");
				OnPropertyChanged("SourceRegisterColor");
			}
		}

		/// <summary>
		/// Gets or sets list of available source registers for automatic Aoutput.
		/// </summary>
		public ObservableCollection<string> SourceRegisterValues
		{
			get { return _settings.SourceRegisterValues; }
			set
			{
				_settings.SourceRegisterValues = value;
				OnPropertyChanged("SourceRegisterValues");
			}
		}

		/// <summary>
		/// Gets or sets current selected destination output for automatic Aoutput.
		/// </summary>
		public string DestinationOutput
		{
			get { return _settings.DestinationOutput; }
			set
			{
				_settings.DestinationOutput = value;
				OnPropertyChanged("DestinationOutput");
				OnPropertyChanged("DestinationOutputColor");
			}
		}

		/// <summary>
		/// Gets or sets list of available destination outputs for automatic Aoutput.
		/// </summary>
		public ObservableCollection<string> DestinationOutputValues
		{
			get { return _settings.DestinationOutputValues; }
			set
			{
				_settings.DestinationOutputValues = value;
				OnPropertyChanged("DestinationOutputValues");
			}
		}

		/// <summary>
		/// Gets or sets max represented value (at 10V) of source register for automatic Aoutput.
		/// </summary>
		public uint MaxRepresentedValue
		{
			get { return _settings.MaxRepresentedValue; }
			set
			{
				double dValue = _dt.checkBoundaries(value, _autoOutput_maxRepresentedValue_mcObj.DataType);
				_settings.MaxRepresentedValue = (uint)dValue;
				OnPropertyChanged("MaxRepresentedValue");
				OnPropertyChanged("MaxRepresentedValueColor");
			}
		}
		public Brush AutomaticAOutputEnabledColor
		{
			get
			{
				if (_settings.AutomaticAOutputEnabled != _settingsSynch.AutomaticAOutputEnabled)
				{
					return (_modified);
				}
				else
				{
					return (_base);
				}
			}
		}
		public Brush SourceRegisterColor
		{
			get
			{
				if (_settings.SourceRegister != _settingsSynch.SourceRegister)
				{
					return (_modified);
				}
				else
				{
					return (_base);
				}
			}
		}
		public Brush DestinationOutputColor
		{
			get
			{
				if (_settings.DestinationOutput != _settingsSynch.DestinationOutput)
				{
					return (_modified);
				}
				else
				{
					return (_base);
				}
			}
		}
		public Brush MaxRepresentedValueColor
		{
			get
			{
				if (_settings.MaxRepresentedValue != _settingsSynch.MaxRepresentedValue)
				{
					return (_modified);
				}
				else
				{
					return (_base);
				}
			}
		}
		#endregion

		#region PRISM NAVIGATION NOTIFICATIONS
		/// <summary>
		/// Get if IsNavigationTarget.
		/// </summary>
		/// <param name="navigationContext">Context of navigation.</param>
		/// <returns>Value if valid.</returns>
		public bool IsNavigationTarget(NavigationContext navigationContext)
		{
			return true;
		}
		/// <summary>
		/// On navigated external.
		/// </summary>
		/// <param name="navigationContext">Context of navigation.</param>
		public void OnNavigatedTo(NavigationContext navigationContext)
		{
			if (navigationContext.Parameters["ID"] != null)
			{
				// Get parameter
				string sDriveName = navigationContext.Parameters["ID"];
				_myMC = _mcManager.getOnlineMCByName(sDriveName);
				_mcManager.CurrentDriveInfo.Name = sDriveName;

				// Subscribe function to show on/off toolbar
				MCMenu.Instance.addGetParametersDelegate(GetParameters);
				MCMenu.Instance.addSaveParametersDelegate(SaveParameters);

				addToolbarIcons();

				GetParameters();

				if (!_bWorkerIO.IsBusy)
				{
					_bWorkerIO.RunWorkerAsync();
				}

				_myMC.addCloseSettingDelegate(OnCloseSetting);
			}
		}

		/// <summary>
		/// On navigated from.
		/// </summary>
		/// <param name="navigationContext">Context of navigation.</param>
		public void OnNavigatedFrom(NavigationContext navigationContext)
		{
			try
			{
				// Stop all watches
				if (_bWorkerIO.WorkerSupportsCancellation == true)
				{
					// Cancel the asynchronous operation.
					_bWorkerIO.CancelAsync();
				}

				if (_myMC != null && !_myMC.ConnectionLost)
				{
					if (AreNotSynchedValues())
					{
						SaveValuesReview valuesToSave = new SaveValuesReview(CreateSavingValues(true), SaveValuesCommand);
						_regionManager.Regions["MainRegion"].Context = valuesToSave;
						LeaveSettingWindow view = new LeaveSettingWindow()
						{
							Header = "Values Review",
							WindowStartupLocation = WindowStartupLocation.CenterOwner,
							Owner = Application.Current.MainWindow,
							ResizeMode = ResizeMode.NoResize
						};
						view.ShowDialog();
					}
					SaveParameters();
				}

			}
			catch (Exception e)
			{
				ShowError("Error found", e.Message);
			}
			finally
			{
				removeToolbarIcons();

				MCMenu.Instance.addGetParametersDelegate(null);
				MCMenu.Instance.addSaveParametersDelegate(null);
			}
		}

		/// <summary>
		/// Decides whether the region should be kept alive after it is deactivated.
		/// </summary>
		public bool KeepAlive
		{
			get { return false; }
		}
		#endregion
		#region CHANGES
		/// <summary>
		/// Takes action when a digital output is clicked to change its value.
		/// </summary>
		/// <param name="u32DOutId">Index of digital output to change.</param>
		/// <param name="bState">New value of output.</param>

		private void DigitalOutClicked(uint u32DOutId, bool bState)
		{
			//if auto update of digital outputs to drive is enabled
			if (AutoUpdateDOs)
			{
				try
				{
					uint u32DOutMask_HConfig;
					if (_DOutsMask_HConfig_mcObj != null)
					{
						u32DOutMask_HConfig = _dt.getNumericValueU32(_DOutsMask_HConfig_mcObj.SyncValue);
					}
					else
					{
						u32DOutMask_HConfig = uint.MaxValue;
					}
					if ((_DOutsValues_mcObj != null) && (_DOutsMask_mcObj != null))
					{
						//create value to write
						//evaluate current value 
						MCObjectIOResult result = _myMC.readMCObjectFromNetworkConfirmed(_DOutsMask_mcObj);
						if (result.ErrorFound)
						{
							throw new Exception();
						}
						string sCurrentMaskValue = result.Object.Value;
						//calculate according to mask
						uint u32Mask = 0;
						uint u32BitToApply;
						int i;
						foreach (IOTypeValue item in _settingsSynch.DigitalOutputs)
						{
							u32BitToApply = 0;
							if (item.Index == u32DOutId)
							{
								if (bState == true)
								{
									u32BitToApply = 0x1;
								}
							}
							else
							{
								//look outputs array
								if (item.State == true)
								{
									u32BitToApply = 0x1;
								}
							}
							//adapt bit index
							for (i = 1; i <= item.Index; i++)
							{
								u32BitToApply = (uint)u32BitToApply << 1;
							}
							u32Mask += u32BitToApply;
						}
						//add shift
						u32Mask = u32Mask << DataTransformer.SHIFT_16_BITS;
						//create strings in hexadecimal format
						_DOutsValues_mcObj.Value = "0x" + u32Mask.ToString("X");
						//copy mask current value
						_DOutsMask_mcObj.Value = getMaskFromDigitalIO(_settings.DigitalOutputs);
						try
						{
							//download just before mask_0x2FF1_W
							MCObjectIOResult writingFirstResult = _myMC.writeMCObjectToNetworkConfirmed(_DOutsMask_mcObj);
							//download Values_0X4E39_W
							MCObjectIOResult writingSecondResult = _myMC.writeMCObjectToNetworkConfirmed(_DOutsValues_mcObj);
							//check for errors
							if (writingFirstResult.ErrorFound || writingSecondResult.ErrorFound)
							{
								throw new Exception();
							}
							//update digital outputs
							// Read from values
							uint u32Values = _dt.getNumericValueU32(writingSecondResult.Object.SyncValue);
							//only takes into account those available according with mask
							u32Values = u32Values >> DataTransformer.SHIFT_16_BITS;
							//default value
							ushort u16DigitalOutputsPolarity = 0;
							//now check polarities if available
							if (_digitalOutputsPolarity_mcObj != null)
							{
								//calculate polarity from object
								result = _myMC.readMCObjectFromNetworkConfirmed(_digitalOutputsPolarity_mcObj);
								if (result.ErrorFound)
								{
									throw new Exception();
								}
								u16DigitalOutputsPolarity = _dt.getNumericValueU16(result.Object.SyncValue);
							}
							_settingsSynch.DigitalOutputs = CreateDigitalOutputsFromValue(u32Values, u32DOutMask_HConfig, u16DigitalOutputsPolarity);
						}
						finally
						{
							//restore mask value
							_DOutsMask_mcObj.Value = sCurrentMaskValue;
							_myMC.writeMCObjectToNetworkConfirmed(_DOutsMask_mcObj);
						}
						//notify property changed
						OnPropertyChanged("DigitalOutputs");
						UpdateDigitalOutputsPolarityColor();
					}
				}
				catch (Exception)
				{
					ShowError("Error found", "Unable to download Digital Output to Drive");
				}
			}
		}
		#endregion
		#region DEBUG
		private void OnCloseSetting()
		{
			if (_bWorkerIO.WorkerSupportsCancellation == true)
			{
				// Cancel the asynchronous operation.
				_bWorkerIO.CancelAsync();
				// Wait for the BackgroundWorker to finish the download.
			}
			System.Threading.Thread.Sleep(100);
		}
		#endregion
		#region TOOLBAR ACTIONS
		#region ENABLE/DISABLE
		/// <summary>
		/// Get command for toolbar enable loaded values.
		/// </summary>
		public ICommand ToolbarEnableCommand
		{
			get;
			private set;
		}
		/// <summary>
		/// Enables the motor.
		/// </summary>
		/// <param name="arg">Generic object.</param>
		public void OnToolbarEnable(object arg)
		{
			ToolbarButton button = (ToolbarButton)Toolbar.Instance.getElementByName("EnableButton");
			if (button != null)
			{
				try
				{
					if (button.Text == ResourceTexts.EnableMotorText)
					{
						// Enable motor
						if (_myMC != null)
						{
							_myMC.setStateMachine(COMMNETAPI.EStateMachineStatusManaged.OperationEnabled);

							// Change to disable state
							button.setText(ResourceTexts.DisableMotorText);
							button.setImage("../Resources/toolbar_disable.png");
							button.setToolTip(ResourceTexts.DisableMotorDescriptionText);
						}
					}
					else if (button.Text == ResourceTexts.DisableMotorText)
					{
						if (_myMC != null)
						{
							_myMC.setStateMachine(COMMNETAPI.EStateMachineStatusManaged.SwitchOn);

							// Change to enable state
							button.setText(ResourceTexts.EnableMotorText);
							button.setImage("../Resources/toolbar_enable.png");
							button.setToolTip(ResourceTexts.EnableMotorDescriptionText);
						}
					}
				}
				catch (Exception e)
				{
					ShowError("Error found", e.Message);
				}
			}
		}
		#endregion
		#region FAULT RESET
		/// <summary>
		/// Get command for toolbar fault reset.
		/// </summary>
		public ICommand FaultResetCommand
		{
			get;
			private set;
		}
		/// <summary>
		/// Performs a fault reset.
		/// </summary>
		/// <param name="arg">Generic object.</param>
		public void OnFaultReset(object arg)
		{
			ToolbarButton buttonFR = (ToolbarButton)Toolbar.Instance.getElementByName("FaultResetButton");
			ToolbarButton buttonEnable = (ToolbarButton)Toolbar.Instance.getElementByName("EnableButton");
			if ((buttonFR != null) && (buttonEnable != null) && (_myMC != null))
			{
				try
				{
					_myMC.setStateMachine(COMMNETAPI.EStateMachineStatusManaged.SwitchOnDisabled);
					buttonFR.IsEnabled = false;
					// Change to enable state
					buttonEnable.IsEnabled = true;
				}
				catch
				{
					ShowError("Error found", "Fault Reset failed. Check the error code to determine the root cause.");
				}
			}
		}
		#endregion
		#region READ VALUES

		/// <summary>
		/// Get command for toolbar reload values.
		/// </summary>
		public ICommand ReadValuesCommand
		{
			get;
			private set;
		}
		#endregion
		#endregion
	}
}
