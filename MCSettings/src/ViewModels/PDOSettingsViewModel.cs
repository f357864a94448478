using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using MCManager;
using MCManager.Models;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Regions;
using Microsoft.Practices.ServiceLocation;
using MCSettings.Models;
using System.Windows.Controls;
using Telerik.Windows.Data;
using Telerik.Windows.Controls;
using System.Windows.Documents;
using Telerik.Windows.Controls.Docking;
using Telerik.Windows.Controls.GridView;

namespace MCSettings.ViewModels
{
    /// <summary>
    /// ViewModel for PDO settings View
    /// </summary>
    public partial class PDOSettingsViewModel : ViewModelBase, INavigationAware, IRegionMemberLifetime
    {
        #region fields

        // unit texts
        private const string UNITLESS_TEXT = "-";
        private const string MILLISECONDS_UNIT_TEXT = "ms";

        // show saved values
        private const string YES_TEXT = "Yes";
        private const string NO_TEXT = "No";
        private const string NO_CHANGES_DETECTED_TEXT = "No changes detected";

        // PDO general settings texts
        private const string TRANSMISSION_TYPE_TPDO_SYNC_ACYCLIC_TEXT = "Sync acyclic";
        private const string TRANSMISSION_TYPE_TPDO_SYNC_CYCLIC_TEXT = "Sync cyclic";
        private const string TRANSMISSION_TYPE_TPDO_RTR_ONLY_TEXT = "RTR only";
        private const string TRANSMISSION_TYPE_TPDO_EVENT_DRIVEN_TEXT = "Event driven";

        private const string TRANSMISSION_TYPE_RPDO_SYNC_TEXT = "Sync";
        private const string TRANSMISSION_TYPE_RPDO_ASYNC_TEXT = "Async";

        private const string TPDO_1_NAME_TEXT = "TPDO 1";
        private const string TPDO_2_NAME_TEXT = "TPDO 2";
        private const string TPDO_3_NAME_TEXT = "TPDO 3";
        private const string TPDO_4_NAME_TEXT = "TPDO 4";
        private const string RPDO_1_NAME_TEXT = "RPDO 1";
        private const string RPDO_2_NAME_TEXT = "RPDO 2";
        private const string RPDO_3_NAME_TEXT = "RPDO 3";
        private const string RPDO_4_NAME_TEXT = "RPDO 4";

        // Texts for review
        private const string TPDO_1_ACTIVE_REVIEW_VALUE_TEXT = "TPDO 1 Active";
        private const string TPDO_2_ACTIVE_REVIEW_VALUE_TEXT = "TPDO 2 Active";
        private const string TPDO_3_ACTIVE_REVIEW_VALUE_TEXT = "TPDO 3 Active";
        private const string TPDO_4_ACTIVE_REVIEW_VALUE_TEXT = "TPDO 4 Active";

        private const string RPDO_1_ACTIVE_REVIEW_VALUE_TEXT = "RPDO 1 Active";
        private const string RPDO_2_ACTIVE_REVIEW_VALUE_TEXT = "RPDO 2 Active";
        private const string RPDO_3_ACTIVE_REVIEW_VALUE_TEXT = "RPDO 3 Active";
        private const string RPDO_4_ACTIVE_REVIEW_VALUE_TEXT = "RPDO 4 Active";

        private const string TPDO_1_COB_ID_REVIEW_VALUE_TEXT = "TPDO 1 COB-ID";
        private const string TPDO_2_COB_ID_REVIEW_VALUE_TEXT = "TPDO 2 COB-ID";
        private const string TPDO_3_COB_ID_REVIEW_VALUE_TEXT = "TPDO 3 COB-ID";
        private const string TPDO_4_COB_ID_REVIEW_VALUE_TEXT = "TPDO 4 COB-ID";

        private const string RPDO_1_COB_ID_REVIEW_VALUE_TEXT = "RPDO 1 COB-ID";
        private const string RPDO_2_COB_ID_REVIEW_VALUE_TEXT = "RPDO 2 COB-ID";
        private const string RPDO_3_COB_ID_REVIEW_VALUE_TEXT = "RPDO 3 COB-ID";
        private const string RPDO_4_COB_ID_REVIEW_VALUE_TEXT = "RPDO 4 COB-ID";

        private const string TPDO_1_TRANSMISSION_TYPE_REVIEW_VALUE_TEXT = "TPDO 1 Transmission Type";
        private const string TPDO_2_TRANSMISSION_TYPE_REVIEW_VALUE_TEXT = "TPDO 2 Transmission Type";
        private const string TPDO_3_TRANSMISSION_TYPE_REVIEW_VALUE_TEXT = "TPDO 3 Transmission Type";
        private const string TPDO_4_TRANSMISSION_TYPE_REVIEW_VALUE_TEXT = "TPDO 4 Transmission Type";

        private const string RPDO_1_TRANSMISSION_TYPE_REVIEW_VALUE_TEXT = "RPDO 1 Transmission Type";
        private const string RPDO_2_TRANSMISSION_TYPE_REVIEW_VALUE_TEXT = "RPDO 2 Transmission Type";
        private const string RPDO_3_TRANSMISSION_TYPE_REVIEW_VALUE_TEXT = "RPDO 3 Transmission Type";
        private const string RPDO_4_TRANSMISSION_TYPE_REVIEW_VALUE_TEXT = "RPDO 4 Transmission Type";

        private const string TPDO_1_INHIBIT_TIME_REVIEW_VALUE_TEXT = "TPDO 1 Min refresh rate (inhibit time)";
        private const string TPDO_2_INHIBIT_TIME_REVIEW_VALUE_TEXT = "TPDO 2 Min refresh rate (inhibit time)";
        private const string TPDO_3_INHIBIT_TIME_REVIEW_VALUE_TEXT = "TPDO 3 Min refresh rate (inhibit time)";
        private const string TPDO_4_INHIBIT_TIME_REVIEW_VALUE_TEXT = "TPDO 4 Min refresh rate (inhibit time)";

        private const string TPDO_1_EVENT_TIME_REVIEW_VALUE_TEXT = "TPDO 1 Timer duration (event time)";
        private const string TPDO_2_EVENT_TIME_REVIEW_VALUE_TEXT = "TPDO 2 Timer duration (event time)";
        private const string TPDO_3_EVENT_TIME_REVIEW_VALUE_TEXT = "TPDO 3 Timer duration (event time)";
        private const string TPDO_4_EVENT_TIME_REVIEW_VALUE_TEXT = "TPDO 4 Timer duration (event time)";

        private const string TPDO_1_MAPPING_OBJECT_REVIEW_VALUE_TEXT = "TPDO 1 Mapped objects";
        private const string TPDO_2_MAPPING_OBJECT_REVIEW_VALUE_TEXT = "TPDO 2 Mapped objects";
        private const string TPDO_3_MAPPING_OBJECT_REVIEW_VALUE_TEXT = "TPDO 3 Mapped objects";
        private const string TPDO_4_MAPPING_OBJECT_REVIEW_VALUE_TEXT = "TPDO 4 Mapped objects";

        private const string RPDO_1_MAPPING_OBJECT_REVIEW_VALUE_TEXT = "RPDO 1 Mapped objects";
        private const string RPDO_2_MAPPING_OBJECT_REVIEW_VALUE_TEXT = "RPDO 2 Mapped objects";
        private const string RPDO_3_MAPPING_OBJECT_REVIEW_VALUE_TEXT = "RPDO 3 Mapped objects";
        private const string RPDO_4_MAPPING_OBJECT_REVIEW_VALUE_TEXT = "RPDO 4 Mapped objects";

        private const string PDO_EMPTY_MAPPING_OBJECT_REVIEW_VALUE_TEXT = "Empty object";
        private const string PDO_NO_MAPPING_OBJECTS_REVIEW_VALUE_TEXT = "No objects mapped";

        // Transmission type and event mode indices
        private const int TRANSMISSION_TYPE_TPDO_SYNC_ACYCLIC_MODE_INDEX = 0;
        private const int TRANSMISSION_TYPE_TPDO_SYNC_CYCLIC_MODE_INDEX = 1;
        private const int TRANSMISSION_TYPE_TPDO_SYNC_RTR_ONLY_MODE_INDEX = 2;
        private const int TRANSMISSION_TYPE_TPDO_SYNC_EVENT_DRIVEN_MODE_INDEX = 3;
        private const int TRANSMISSION_TYPE_RPDO_SYNC_MODE_INDEX = 4;
        private const int TRANSMISSION_TYPE_RPDO_ASYNC_MODE_INDEX = 5;
        private const int EVENT_MODE_VALUE_CHANGED_INDEX = 0;
        private const int EVENT_MODE_TIMER_INDEX = 1;
        private const int EVENT_MODE_BOTH_INDEX = 2;

        // Timeout for event driven messages to be sent
        private const ushort DISABLED_TIMER = 0;

        // registers for PDO indexes
        private const string REGISTER_TPDO1_INDEX = "0x1800";
        private const string REGISTER_TPDO2_INDEX = "0x1801";
        private const string REGISTER_TPDO3_INDEX = "0x1802";
        private const string REGISTER_TPDO4_INDEX = "0x1803";

        private const string REGISTER_RPDO1_INDEX = "0x1400";
        private const string REGISTER_RPDO2_INDEX = "0x1401";
        private const string REGISTER_RPDO3_INDEX = "0x1402";
        private const string REGISTER_RPDO4_INDEX = "0x1403";

        // registers for PDO subindexes
        private const string REGISTER_PDO_SUBINDEX_COB_ID = "0x01";
        private const string REGISTER_PDO_SUBINDEX_TRANSMISSION_TYPE = "0x02";
        private const string REGISTER_PDO_SUBINDEX_INHIBIT_TIME = "0x03";
        private const string REGISTER_PDO_SUBINDEX_EVENT_TIME = "0x05";

        // registers for PDO mapping parameter indexes
        private const string REGISTER_TPDO1_MAPPING_PARAMETER_INDEX = "0x1A00";
        private const string REGISTER_TPDO2_MAPPING_PARAMETER_INDEX = "0x1A01";
        private const string REGISTER_TPDO3_MAPPING_PARAMETER_INDEX = "0x1A02";
        private const string REGISTER_TPDO4_MAPPING_PARAMETER_INDEX = "0x1A03";

        private const string REGISTER_RPDO1_MAPPING_PARAMETER_INDEX = "0x1600";
        private const string REGISTER_RPDO2_MAPPING_PARAMETER_INDEX = "0x1601";
        private const string REGISTER_RPDO3_MAPPING_PARAMETER_INDEX = "0x1602";
        private const string REGISTER_RPDO4_MAPPING_PARAMETER_INDEX = "0x1603";

        // registers for PDO mapping parameter subindexes
        private const string REGISTER_PDO_MAPPING_PARAMETER_SUBINDEX_NUMBER_OF_MAPPED_OBJECTS = "0x00";
        private const string REGISTER_PDO_MAPPING_PARAMETER_SUBINDEX_OBJECT_1 = "0x01";
        private const string REGISTER_PDO_MAPPING_PARAMETER_SUBINDEX_OBJECT_2 = "0x02";
        private const string REGISTER_PDO_MAPPING_PARAMETER_SUBINDEX_OBJECT_3 = "0x03";
        private const string REGISTER_PDO_MAPPING_PARAMETER_SUBINDEX_OBJECT_4 = "0x04";
        private const string REGISTER_PDO_MAPPING_PARAMETER_SUBINDEX_OBJECT_5 = "0x05";
        private const string REGISTER_PDO_MAPPING_PARAMETER_SUBINDEX_OBJECT_6 = "0x06";
        private const string REGISTER_PDO_MAPPING_PARAMETER_SUBINDEX_OBJECT_7 = "0x07";
        private const string REGISTER_PDO_MAPPING_PARAMETER_SUBINDEX_OBJECT_8 = "0x08";

        // PDO ID parameter flags
        private const UInt32 PDO_VALID_BIT_FLAG = 0x80000000;
        private const UInt32 RTR_ALLOWED_BIT_FLAG = 0x40000000;
        private const UInt32 COB_ID_BIT_FLAG = 0x000007FF;

        // PDO mapping parameter flags
        private const UInt32 MAPPING_PARAMETER_INDEX_BIT_FLAG = 0xFFFF0000;
        private const UInt32 MAPPING_PARAMETER_SUBINDEX_BIT_FLAG = 0x0000FF00;
        private const UInt32 MAPPING_PARAMETER_LENGTH_BIT_FLAG = 0x000000FF;

        // Prism's region manager
        private readonly IRegionManager _regionManager;

        // Singleton instance MCManager object
        private MCManagerClass _mcManager;

        // motion controller type
        private MotionController _myMC;

        // data transformer for reading and parsing responses from MC.
        private DataTransformer _dt;

        // Brushes for unmodified and modified values
        SolidColorBrush _base;
        SolidColorBrush _modified;

        /// <summary>
        /// List of objects that can be mapped
        /// </summary>
        private ObservableCollection<MCObject> _mappableObjects;

        /// <summary>
        /// List of mapped objects, limited to 8
        /// </summary>
        private ObservableCollection<MCObject> _mappedObjects;

        // general parameters of the 4 TPDOs
        private SettingsPDO _tpdo1;
        private SettingsPDO _tpdo2;
        private SettingsPDO _tpdo3;
        private SettingsPDO _tpdo4;

        // general parameters of the 4 RPDOs
        private SettingsPDO _rpdo1;
        private SettingsPDO _rpdo2;
        private SettingsPDO _rpdo3;
        private SettingsPDO _rpdo4;

        // general parameters currently on display
        private SettingsPDO _currentPDO;

        // PDO Sync setting. This handles if a PDO is sent/accepted after a sync message has been sent.
        private SettingsPDO _tpdo1Sync;
        private SettingsPDO _tpdo2Sync;
        private SettingsPDO _tpdo3Sync;
        private SettingsPDO _tpdo4Sync;

        // RPDO1-4 Sync settings
        private SettingsPDO _rpdo1Sync;
        private SettingsPDO _rpdo2Sync;
        private SettingsPDO _rpdo3Sync;
        private SettingsPDO _rpdo4Sync;

        // Sync setting (how many sync messages needed for PDO) currently on display
        private SettingsPDO _currentPDOSync;

        // flag used to avoid triggering change events when populating the mapped objects grid
        private bool _isInitializingMappedObjectList;

        // MC objects for the COB-ID
        MCObject tpdo1CobIdObject;
        MCObject tpdo2CobIdObject;
        MCObject tpdo3CobIdObject;
        MCObject tpdo4CobIdObject;

        MCObject rpdo1CobIdObject;
        MCObject rpdo2CobIdObject;
        MCObject rpdo3CobIdObject;
        MCObject rpdo4CobIdObject;

        // MC objects for the Transmission Type
        MCObject tpdo1TransmissionTypeObject;
        MCObject tpdo2TransmissionTypeObject;
        MCObject tpdo3TransmissionTypeObject;
        MCObject tpdo4TransmissionTypeObject;

        MCObject rpdo1TransmissionTypeObject;
        MCObject rpdo2TransmissionTypeObject;
        MCObject rpdo3TransmissionTypeObject;
        MCObject rpdo4TransmissionTypeObject;

        // MC objects for the Inhibit Time
        MCObject tpdo1InhibitTimeObject;
        MCObject tpdo2InhibitTimeObject;
        MCObject tpdo3InhibitTimeObject;
        MCObject tpdo4InhibitTimeObject;

        // MC objects for the Event Time
        MCObject tpdo1EventTimeObject;
        MCObject tpdo2EventTimeObject;
        MCObject tpdo3EventTimeObject;
        MCObject tpdo4EventTimeObject;

        // MC objects for the Number of mapped parameters
        MCObject tpdo1NumberOfMappedParametersObject;
        MCObject tpdo2NumberOfMappedParametersObject;
        MCObject tpdo3NumberOfMappedParametersObject;
        MCObject tpdo4NumberOfMappedParametersObject;

        MCObject rpdo1NumberOfMappedParametersObject;
        MCObject rpdo2NumberOfMappedParametersObject;
        MCObject rpdo3NumberOfMappedParametersObject;
        MCObject rpdo4NumberOfMappedParametersObject;

        // MC objects for the Mapping parameters
        MCObject tpdo1MappingParameter1Object;
        MCObject tpdo1MappingParameter2Object;
        MCObject tpdo1MappingParameter3Object;
        MCObject tpdo1MappingParameter4Object;
        MCObject tpdo1MappingParameter5Object;
        MCObject tpdo1MappingParameter6Object;
        MCObject tpdo1MappingParameter7Object;
        MCObject tpdo1MappingParameter8Object;

        MCObject tpdo2MappingParameter1Object;
        MCObject tpdo2MappingParameter2Object;
        MCObject tpdo2MappingParameter3Object;
        MCObject tpdo2MappingParameter4Object;
        MCObject tpdo2MappingParameter5Object;
        MCObject tpdo2MappingParameter6Object;
        MCObject tpdo2MappingParameter7Object;
        MCObject tpdo2MappingParameter8Object;

        MCObject tpdo3MappingParameter1Object;
        MCObject tpdo3MappingParameter2Object;
        MCObject tpdo3MappingParameter3Object;
        MCObject tpdo3MappingParameter4Object;
        MCObject tpdo3MappingParameter5Object;
        MCObject tpdo3MappingParameter6Object;
        MCObject tpdo3MappingParameter7Object;
        MCObject tpdo3MappingParameter8Object;

        MCObject tpdo4MappingParameter1Object;
        MCObject tpdo4MappingParameter2Object;
        MCObject tpdo4MappingParameter3Object;
        MCObject tpdo4MappingParameter4Object;
        MCObject tpdo4MappingParameter5Object;
        MCObject tpdo4MappingParameter6Object;
        MCObject tpdo4MappingParameter7Object;
        MCObject tpdo4MappingParameter8Object;

        MCObject rpdo1MappingParameter1Object;
        MCObject rpdo1MappingParameter2Object;
        MCObject rpdo1MappingParameter3Object;
        MCObject rpdo1MappingParameter4Object;
        MCObject rpdo1MappingParameter5Object;
        MCObject rpdo1MappingParameter6Object;
        MCObject rpdo1MappingParameter7Object;
        MCObject rpdo1MappingParameter8Object;

        MCObject rpdo2MappingParameter1Object;
        MCObject rpdo2MappingParameter2Object;
        MCObject rpdo2MappingParameter3Object;
        MCObject rpdo2MappingParameter4Object;
        MCObject rpdo2MappingParameter5Object;
        MCObject rpdo2MappingParameter6Object;
        MCObject rpdo2MappingParameter7Object;
        MCObject rpdo2MappingParameter8Object;

        MCObject rpdo3MappingParameter1Object;
        MCObject rpdo3MappingParameter2Object;
        MCObject rpdo3MappingParameter3Object;
        MCObject rpdo3MappingParameter4Object;
        MCObject rpdo3MappingParameter5Object;
        MCObject rpdo3MappingParameter6Object;
        MCObject rpdo3MappingParameter7Object;
        MCObject rpdo3MappingParameter8Object;

        MCObject rpdo4MappingParameter1Object;
        MCObject rpdo4MappingParameter2Object;
        MCObject rpdo4MappingParameter3Object;
        MCObject rpdo4MappingParameter4Object;
        MCObject rpdo4MappingParameter5Object;
        MCObject rpdo4MappingParameter6Object;
        MCObject rpdo4MappingParameter7Object;
        MCObject rpdo4MappingParameter8Object;

        /// <summary>
        /// Upper toolbar on the screen.
        /// </summary>
        private ObservableCollection<IToolbarElement> _upperToolbarItems;

        /// <summary>
        /// Backup of upper toolbar on the screen.
        /// </summary>
        private ObservableCollection<IToolbarElement> _upperToolbarItemsBak;

        /// <summary>
        /// Lower toolbar of the screen.
        /// </summary>
        private ObservableCollection<IToolbarElement> _lowerToolbarItems;

        #endregion fields

        #region properties

#if false // These four colours stand again in PDOSettingsViewModel.Navigation.cs, which builds them: they compare with the drive's copy; these compare with *Saved members that nothing sets.
        public Brush PDOActiveColor
        {
            get
            {
                if (_currentPDO.IsActive != _currentPDO.IsActiveSaved)
                {
                    return _modified;
                }
                else
                {
                    return _base;
                }
            }
        }

        public Brush COBIdColor
        {
            get
            {
                if (_currentPDO.COB_ID != _currentPDO.COB_ID_Saved)
                {
                    return _modified;
                }
                else
                {
                    return _base;
                }
            }
        }

        public Brush NumberOfSYNCToSendPDOColor
        {
            get
            {
                if (_currentPDO.NumberOfSYNCToSendPDO != _currentPDO.NumberOfSYNCToSendPDOSaved)
                {
                    return _modified;
                }
                else
                {
                    return _base;
                }
            }
        }

        public Brush InhibitTimeColor
        {
            get
            {
                if (_currentPDO.InhibitTime != _currentPDO.InhibitTimeSaved)
                {
                    return _modified;
                }
                else
                {
                    return _base;
                }
            }
        }
#endif

        /// <summary>
        /// Image shown in the header of the view
        /// </summary>
        public string HeaderImage
        {
            get
            {
                return (string)ResourceNames.ImageConverter.Convert(null, null, "pdo_48.png", null);
            }
        }

        /// <summary>
        /// Small info image
        /// </summary>
        public string InfoImage
        {
            get
            {
                return "../Resources/info_small.png";
            }
        }

        /// <summary>
        /// List of objects that can be mapped
        /// </summary>
        public ObservableCollection<MCObject> MappableObjects
        {
            get
            {
                return _mappableObjects;
            }
            set
            {
                _mappableObjects = value;
                OnPropertyChanged("MappableObjects");
            }
        }

        /// <summary>
        /// List of mapped objects
        /// </summary>
        public ObservableCollection<MCObject> MappedObjects
        {
            get
            {
                return _mappedObjects;
            }
            set
            {
                _mappedObjects = value;
                OnPropertyChanged("MappedObjects");
                UpdatePDOColor();
            }
        }

        /// <summary>
        /// PDO currently on display
        /// </summary>
        public SettingsPDO CurrentPDO
        {
            get
            {
                return _currentPDO;
            }
            set
            {
                _currentPDO = value;
                _currentPDOSync = GetAssociatedSyncSetting(_currentPDO);
                UpdateMappableObjectList();
                UpdateMappedObjectList();
                UpdatePDOSettings();
                UpdateParametersColor();
            }
        }

        public bool IsPDOActive
        {
            get
            {
                return _currentPDO.IsActive;
            }
            set
            {
                _currentPDO.IsActive = value;
                OnPropertyChanged("IsPDOActive");
                OnPropertyChanged("PDOActiveColor");
                UpdatePDOColor();
            }
        }

        public ushort CurrentPDOCOB_ID
        {
            get
            {
                return _currentPDO.COB_ID;
            }
            set
            {
                _currentPDO.COB_ID = value;
                OnPropertyChanged("CurrentPDOCOB_ID");
                OnPropertyChanged("COBIdColor");
                UpdatePDOColor();
            }
        }

        public byte CurrentPDONumberOfSYNCToSendPDO
        {
            get
            {
                return _currentPDO.NumberOfSYNCToSendPDO;
            }
            set
            {
                _currentPDO.NumberOfSYNCToSendPDO = value;
                OnPropertyChanged("CurrentPDONumberOfSYNCToSendPDO");
                OnPropertyChanged("NumberOfSYNCToSendPDOColor");
                UpdatePDOColor();
            }
        }

        public ushort CurrentPDOInhibitTime
        {
            get
            {
                return _currentPDO.InhibitTime;
            }
            set
            {
                _currentPDO.InhibitTime = value;
                OnPropertyChanged("CurrentPDOInhibitTime");
                OnPropertyChanged("InhibitTimeColor");
                UpdatePDOColor();
            }
        }

        #endregion properties

        #region constructor

        /// <summary>
        /// Create a new instance of PDOSettingsViewModel
        /// </summary>
        public PDOSettingsViewModel()
            : base()
        {
            _regionManager = ServiceLocator.Current.GetInstance<IRegionManager>();
            _mcManager = MCManagerClass.Instance;
            _dt = new DataTransformer();

            // brushes for unmodified and modified values.
            _base = new SolidColorBrush(LayoutValues.BaseColor);
            _modified = new SolidColorBrush(LayoutValues.ModifiedColor);

            // initialize the _mappableObjects collection.
            _isInitializingMappedObjectList = false;
            _mappableObjects = new ObservableCollection<MCObject>();

            // initialize the _mappedObjects collection.
            _mappedObjects = new ObservableCollection<MCObject>();

            // add a function to handle a change in the collection. Used to mantain the order when objects are added/removed.
            _mappedObjects.CollectionChanged += _mappedObjects_CollectionChanged;

            // add empty objects to the _mappedObjects collection. They are used to visually count the available objects to add.
            InitializeMappedObjectList();

            _tpdo1 = new SettingsPDO(PDOType.TPDO);
            _tpdo2 = new SettingsPDO(PDOType.TPDO);
            _tpdo3 = new SettingsPDO(PDOType.TPDO);
            _tpdo4 = new SettingsPDO(PDOType.TPDO);

            _rpdo1 = new SettingsPDO(PDOType.RPDO);
            _rpdo2 = new SettingsPDO(PDOType.RPDO);
            _rpdo3 = new SettingsPDO(PDOType.RPDO);
            _rpdo4 = new SettingsPDO(PDOType.RPDO);

            _currentPDO = _tpdo1;

            _tpdo1Sync = new SettingsPDO(PDOType.TPDO);
            _tpdo2Sync = new SettingsPDO(PDOType.TPDO);
            _tpdo3Sync = new SettingsPDO(PDOType.TPDO);
            _tpdo4Sync = new SettingsPDO(PDOType.TPDO);

            _rpdo1Sync = new SettingsPDO(PDOType.RPDO);
            _rpdo2Sync = new SettingsPDO(PDOType.RPDO);
            _rpdo3Sync = new SettingsPDO(PDOType.RPDO);
            _rpdo4Sync = new SettingsPDO(PDOType.RPDO);

            _currentPDOSync = GetAssociatedSyncSetting(_currentPDO);

            // commands
            ToolbarEnableCommand = new DelegateCommand<object>(OnToolbarEnable);
            FaultResetCommand = new DelegateCommand<object>(OnFaultReset);
            SaveValuesCommand = new DelegateCommand<object>(OnSaveValues);
            ReviewValuesCommand = new DelegateCommand<object>(OnReviewValues);
            ReadValuesCommand = new DelegateCommand<object>(OnReadValues);
        }

        #endregion constructor
    }
}
