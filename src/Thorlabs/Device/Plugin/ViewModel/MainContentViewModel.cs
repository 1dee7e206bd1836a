/*
 * Acts as the WPF view model for an SA201B device plugin. It exposes bindable state for the UI,
 * holds parameter objects and plain fields for knob, limit, profile and signal-chart settings, and
 * records errors in two timestamped status lists. The constructor creates the
 * SA201B_DeviceDataService and links it back to this instance. InitViewModel is then called with a
 * device id to look up the serial number, prepare the UI, read user settings and set the auto-save
 * timer. Failures are routed through ErrorHandle, while DoEvents and wait keep the dispatcher
 * pumping during long work on the UI thread.
 */
using System;
using System.Windows;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Linq;
using System.Threading;
using System.Timers;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using System.Collections;
using System.Collections.Concurrent;
using Prism.Mvvm;
using Prism.Commands;
using Prism.Events;

using Newtonsoft.Json;

using BriveTix;
using TL_WPF_UserControls.UserControlClasses;
using TL_WPF_UserControls.Classes.TL_SignalPlot;
using Thorlabs.Device.Shared.Event;
using Thorlabs.Device.Shared.PollingService;
using Thorlabs.PluginInterfaces;
using Thorlabs.Device.Plugin.Classes;
using Thorlabs.Device.Plugin.EventHandler;
using Thorlabs.Device.Plugin.Model;


namespace Thorlabs.Device.Plugin.ViewModel
{
    public partial class MainContentViewModel : BindableBase, IDisposable
    {
        /// <summary>
        /// Created once in the constructor and exposed read-only through DeviceDataService; the
        /// service gets a back-reference to this view model through its _main_vm field.
        /// </summary>
        private SA201B_DeviceDataService _sa201b_DeviceDataService;
        private RibbonContentEventHandler ribbonContentEventHandler;
        private PollingService pollingService;
        private PluginControler pluginController;

        /// <summary>
        /// Filled by InitViewModel from the existing-device entry for the given id; it stays null
        /// if that lookup throws.
        /// </summary>
        public string serialNumber;
        private String _softwareTargetDirBase;
        private String _appDataDirBase;
        private String _userDataDirBase;
        private String _documentationDirBase;

        //used when writing a property to a string value
        private double doubleValue;
        private float floatValue;
        private ushort uint16Value, uint16Value1;
        private uint uintValue, uintValue1;
        private byte byteValue, byteValue1;

        //flag for disposing
        private bool _disposed;

        
        //_sa201b_DeviceDataService
        public SA201B_DeviceDataService DeviceDataService
        {
            get { return _sa201b_DeviceDataService; }
        }
        private bool _isStandAlone;
        public bool IsStandAlone
        {
            get { return _isStandAlone; }
            set
            {
                // SetProperty also compares old and new values, so an equal value never raises
                // PropertyChanged; the early return here and in the other setters only skips that
                // second comparison.
                if (_isStandAlone == value)
                {
                    return;
                }
                SetProperty(ref _isStandAlone, value);
            }
        }

        private string _firmwareVersion;
        public string FirmwareVersion
        {
            get
            {
                return _firmwareVersion;
            }
            set
            {
                if (_firmwareVersion == value)
                {
                    return;
                }
                SetProperty(ref _firmwareVersion, value);
            }
        }
        private string _softwareVersion;
        public string SoftwareVersion
        {
            get
            {
                return _softwareVersion;
            }
            set
            {
                if (_softwareVersion == value)
                {
                    return;
                }
                SetProperty(ref _softwareVersion, value);
            }
        }
        private string _productInfoUrl;
        public string ProductInfoUrl
        {
            get { return _productInfoUrl; }
            set
            {
                if (_productInfoUrl == value)
                {
                    return;
                }
                SetProperty(ref _productInfoUrl, value);
            }
        }
        private string _userGuideUrl;
        public string UserGuideUrl
        {
            get { return _userGuideUrl; }
            set
            {
                // There is no early return here, but SetProperty's own equality check gives the
                // same result as in the other setters.
                SetProperty(ref _userGuideUrl, value);
            }
        }
        /// <summary>
        /// Auto-properties like this one raise no PropertyChanged, so a binding is not told when
        /// the value is replaced later.
        /// </summary>
        public string AppConfigFilePath
        {
            get;
            set;
        }

        private string statusString;
        public string StatusString
        {
            get { return statusString; }
            set
            {
                if (statusString == value) { return; }

                SetProperty(ref statusString, value);
            }
        }
        private bool _isStatusListEmpty;
        public bool IsStatusListEmpty
        {
            get
            { return _isStatusListEmpty; }
            set
            {
                if (_isStatusListEmpty == value)
                {
                    return;
                }
                SetProperty(ref _isStatusListEmpty, value);
            }
        }
        private bool _isStatusListEmpty_Popup;
        public bool IsStatusListEmpty_Popup
        {
            get
            { return _isStatusListEmpty_Popup; }
            set
            {
                if (_isStatusListEmpty_Popup == value)
                {
                    return;
                }
                SetProperty(ref _isStatusListEmpty_Popup, value);
            }
        }

        public TL_SignalPlot TL_SignalPlotCtrl { get; set; }

        private ObservableCollection<Amplitude_ViewModel> _amplitudeVMs = new ObservableCollection<Amplitude_ViewModel>();
        /// <summary>
        /// Typed as IList, but the returned object is the ObservableCollection itself, so items
        /// added or removed through this property still raise CollectionChanged for bound views.
        /// </summary>
        public IList<Amplitude_ViewModel> AmplitudeVMs
        {
            get
            {
                return _amplitudeVMs;
            }
        }
        private int _amplitudeWaveformChoices;
        public int AmplitudeWaveformChoices
        {
            get { return _amplitudeWaveformChoices; }
            set
            {
                if (_amplitudeWaveformChoices == value)
                {
                    return;
                }
                SetProperty(ref _amplitudeWaveformChoices, value);
            }
        }

        private ObservableCollection<DiscreteValue_ViewModel> _sweepExpansionVMs = new ObservableCollection<DiscreteValue_ViewModel>();
        private ObservableCollection<DiscreteValue_ViewModel> _pDAmpGainVMs = new ObservableCollection<DiscreteValue_ViewModel>();

        private ObservableCollection<string> _statusList = new ObservableCollection<string>();
        /// <summary>
        /// Holds the timestamped entries added by ErrorHandle and by InitViewModel's failure path;
        /// those entries are added on whichever thread calls those methods, unlike
        /// StatusList_Popup.
        /// </summary>
        public IList<string> StatusList
        {
            get
            {
                return this._statusList;
            }
        }

        private ObservableCollection<string> _statusList_popup = new ObservableCollection<string>();
        /// <summary>
        /// Mirrors StatusList for the popup; every addition in this code goes through
        /// Application.Current.Dispatcher.Invoke, so it happens on the dispatcher thread.
        /// </summary>
        public IList<string> StatusList_Popup
        {
            get
            {
                return this._statusList_popup;
            }
        }

        public System.Windows.Controls.Primitives.Popup StatusListPopup
        {
            get;
            set;
        }
        //is the record for device operation parameters calibrated yet?

        private string _calibrationToolTip;
        public string CalibrationToolTip
        {
            get { return _calibrationToolTip; }
            set
            {
                if (_calibrationToolTip == value)
                {
                    return;
                }
                SetProperty(ref _calibrationToolTip, value);
            }
        }
        //the status of the device indicating if it is operable or not

        private bool _isDeviceOperable;
        public bool IsDeviceOperable
        {
            get { return _isDeviceOperable; }
            set
            {
                if (_isDeviceOperable == value) { return; }

                SetProperty(ref _isDeviceOperable, value);
            }
        }

        //the operation status of the device
        private bool _isDeviceOpen;
        public bool IsDeviceOpen
        {
            get { return _isDeviceOpen; }
            set
            {
                if (_isDeviceOpen == value) { return; }

                SetProperty(ref _isDeviceOpen, value);
            }
        }
        public DeviceChangeNotification_EventHandler DeviceChange_Notification { get; set; }
        public HIDReportRead_EventHandler HID_Callback { get; set; }
       
        //the name of the virtual COM port used for communicating with the device
        private string _virtualCOMPortToolTip;
        public string VirtualCOMPortToolTip
        {
            get { return _virtualCOMPortToolTip; }
            set
            {
                if (_virtualCOMPortToolTip == value)
                {
                    return;
                }
                SetProperty(ref _virtualCOMPortToolTip, value);
            }
        }

        //user settings presets
        public byte DeviceConfigSlotIndex
        {
            get { return _deviceConfigSlotIndex; }
            set
            {
                if (_deviceConfigSlotIndex == value)
                {
                    return;
                }
                SetProperty(ref _deviceConfigSlotIndex, value);
            }
        }
        public string DeviceConfigName
        {
            get;
            set;
        }

        //device profiles that are saved on device
        private ObservableCollection<DeviceProfile_ViewModel> _deviceProfileVMs = new ObservableCollection<DeviceProfile_ViewModel>();
        /// <summary>
        /// Returns the underlying ObservableCollection, so changes made through the IList still
        /// notify bound views.
        /// </summary>
        public IList<DeviceProfile_ViewModel> DeviceProfiles
        {
            get
            {
                return this._deviceProfileVMs;
            }
        }
        private int _deviceProfilesCount;
        public int DeviceProfilesCount
        {
            get { return _deviceProfilesCount; }
            set
            {
                if (_deviceProfilesCount == value)
                {
                    return;
                }
                SetProperty(ref _deviceProfilesCount, value);
            }
        }
        private string _loadUserSettingText;
        public string LoadUserSettingText
        {
            get { return _loadUserSettingText; }
            set
            {
                if (_loadUserSettingText == value)
                {
                    return;
                }
                SetProperty(ref _loadUserSettingText, value);
            }
        }
        //user setting profiles (from files saved in app)
        private ObservableCollection<UserSetting_ViewModel> _userSettingVMs = new ObservableCollection<UserSetting_ViewModel>();

        public IList<UserSetting_ViewModel> UserSettings
        {
            get
            {
                return this._userSettingVMs;
            }
        }

        //GUI app general settings
        private AppGeneralSettings _app_general_settings = new AppGeneralSettings();
        /// <summary>
        /// This auto-property has its own hidden backing value and is not linked to
        /// _app_general_settings; InitViewModel sets only the field, so App_General_Settings stays
        /// null unless something assigns it.
        /// </summary>
        public AppGeneralSettings App_General_Settings
        {
            get;
            set;
        }

        //GUI device general settings
        private DeviceGeneralSettings _device_general_settings = new DeviceGeneralSettings();
        /// <summary>
        /// As with App_General_Settings, this auto-property and _device_general_settings are two
        /// separate values.
        /// </summary>
        public DeviceGeneralSettings Device_General_Settings
        {
            get;
            set;
        }

        private KnobControls _knob_controls = new KnobControls();
        /// <summary>
        /// Separate from _knob_controls in the same way; the property starts out null.
        /// </summary>
        public KnobControls Knob_Controls
        {
            get;
            set;
        }

        private bool _allowCalibrationFeature;
        public bool AllowCalibrationFeature
        {
            get { return _allowCalibrationFeature; }
            set
            {
                if (_allowCalibrationFeature == value)
                {
                    return;
                }
                SetProperty(ref _allowCalibrationFeature, value);
            }
        }

        ArrayObj _hManufacturerName;
        ArrayObj _hProductName;
        ArrayObj _hSerialNumber;
        private UInt16 _vendorID;
        private UInt16 _productID;
        ParameterObj _hDCOffsetScale;
        ParameterObj _hAmplitudeScale;
        /// <summary>
        /// Both scales start at 1, not 0, so they are non-zero from construction.
        /// </summary>
        private float _dcOffsetScale = 1;
        private float _amplitudeScale = 1;
        private string _productName;
        private string _productVersion;
        private string _displayVersion;
        private string _manufacturer;
        ParameterObj _hErrorRequest;
        ArrayObj _hErrors;
        ArrayObj _hErrorString;
        /// <summary>
        /// DeviceConfigSlotIndex returns this initial 100 until its setter stores another byte.
        /// </summary>
        private byte _deviceConfigSlotIndex = 100;
        private string _friendlyName = string.Empty;
        ArrayObj _hFriendlyName;
        ParameterObj _hKnobTimeout;
        ParameterObj _hKnobBrightness;
        ParameterObj _hKnobBacklightDisable;
        ParameterObj _hDCOffsetClr;
        ParameterObj _hSweepExpansionClr;
        ParameterObj _hPDAmpGainClr;
        ParameterObj _hTriggerClr;
        ParameterObj _hRiseTimeClr;
        ParameterObj _hAmplitudeClr;
        ParameterObj _hDCOffsetSensitivity;
        ParameterObj _hSweepExpansionSensitivity;
        ParameterObj _hPDAmpGainSensitivity;
        ParameterObj _hTriggerSensitivity;
        ParameterObj _hRiseTimeSensitivity;
        ParameterObj _hAmplitudeSensitivity;
        private ushort _knobTimeout;
        private ushort _knobBrightness;
        private byte _knobBacklightDisable;
        /// <summary>
        /// These are 16-bit colours in the RGB565 layout the names give: 5 bits red, 6 green and 5
        /// blue, which fills a ushort exactly.
        /// </summary>
        private ushort _dcOffsetColor_RGB565;
        private ushort _sweepExpansionColor_RGB565;
        private ushort _pdAmpGainColor_RGB565;
        private ushort _triggerColor_RGB565;
        private ushort _riseTimeColor_RGB565;
        private ushort _amplitudeColor_RGB565;
        private ushort _dcOffset_Sensitivity;
        private ushort _sweepExpansion_Sensitivity;
        private ushort _pdAmpGain_Sensitivity;
        private ushort _trigger_Sensitivity;
        private ushort _riseTime_Sensitivity;
        private ushort _amplitude_Sensitivity;

        ParameterObj _hSweepExpansion_Min;
        ParameterObj _hSweepExpansion_Max;
        ParameterObj _hSweepExpansion_MinLimit;
        ParameterObj _hSweepExpansion_MaxLimit;
        ParameterObj _hDCOffset_Min;
        ParameterObj _hDCOffset_Max;
        ParameterObj _hDCOffset_MinLimit;
        ParameterObj _hDCOffset_MaxLimit;
        ParameterObj _hRiseTime_Min;
        ParameterObj _hRiseTime_Max;
        ParameterObj _hRiseTime_MinLimit;
        ParameterObj _hRiseTime_MaxLimit;
        ParameterObj _hAmplitude_Min;
        ParameterObj _hAmplitude_Max;
        ParameterObj _hAmplitude_MinLimit;
        ParameterObj _hAmplitude_MaxLimit;
        ParameterObj _hTrigger_Min;
        ParameterObj _hTrigger_Max;
        ParameterObj _hTrigger_MinLimit;
        ParameterObj _hTrigger_MaxLimit;
        private ushort _sweepExpansionMin;
        private ushort _sweepExpansionMax;
        private ushort _sweepExpansion_MinLimit;
        private ushort _sweepExpansion_MaxLimit;
        private bool _updateDCOffsetMinLimitFromSlider;
        private bool _updateDCOffsetMaxLimitFromSlider;
        private bool _updateRiseTimeMinLimitFromSlider;
        private bool _updateRiseTimeMaxLimitFromSlider;
        private bool _updateAmplitudeMinLimitFromSlider;
        private double _amp_MinLimit_disabled;
        private bool _updateAmplitudeMaxLimitFromSlider;
        /// <summary>
        /// The range fields start at fixed values: -1 for the double DC offset and amplitude
        /// fields, and 1000 for the ushort rise time and trigger fields. Anything that reads them
        /// before they are set sees these numbers.
        /// </summary>
        private double _dcOffsetMin = -1;
        private double _dcOffsetMax = -1;
        private bool _updateTriggerMinLimitFromSlider;
        private bool _updateTriggerMaxLimitFromSlider;      
        private double _dcOffset_MinLimit = -1;
        private double _dcOffset_MaxLimit = -1;
        private ushort _riseTimeMin = 1000;
        private ushort _riseTimeMax = 1000;
        private ushort _riseTime_MinLimit = 1000;
        private ushort _riseTime_MaxLimit = 1000;
        private double _amplitudeMin = -1;
        private double _amplitudeMax = -1;
        private double _amplitude_MinLimit = -1;
        private double _amplitude_MaxLimit = -1;
        private ushort _triggerMin = 1000;
        private ushort _triggerMax = 1000;
        private ushort _trigger_MinLimit = 1000;
        private ushort _trigger_MaxLimit = 1000;

        ParameterObj _hProfileIndex;
        ParameterObj _hProfileOpStatus;
        ParameterObj _hProfileOpIndex;
        ParameterObj _hProfileOp;
        ArrayObj _hProfileData;

        ParameterObj _hSweepExpansion;
        ParameterObj _hDCOffset;
        ParameterObj _hRiseTime;
        ParameterObj _hAmplitude;
        ParameterObj _hTrigger;
        ParameterObj _hPDAmpGain;
        ParameterObj _hRampMode;
        ParameterObj _hEnableAmplitude;
        ParameterObj _hIsBlankSet;
        ParameterObj _hActiveCfg;
        ParameterObj _hSaveEnableState;
        ArrayObj _hActiveCfgName;
        string _cfgName;

        /// <summary>
        /// Plain fields, not bound properties, so changing them notifies no view.
        /// </summary>
        private int risingRamp = 100;
        private int descendingRamp = 100;
        private double rising_time = 10; //in ms

        private double _dcOffset = -1;
        private double _amplitude = -1;

        private byte _rampEnableValue = 2;

        private int TriggerOnDutyCycle;
        private int TriggerOffDutyCycle;

        /// <summary>
        /// Private lock object, so only code in this class can synchronise on it.
        /// </summary>
        private object _updateSignalChartLock = new object();

        private bool isInInit;
        private bool isSignalChartInitialized;

        /// <summary>
        /// A System.Timers.Timer raises Elapsed on a thread-pool thread, not the dispatcher thread,
        /// so an Elapsed handler cannot change bound collections directly. _autoSaveLock is public,
        /// so code outside the class can lock on the same object.
        /// </summary>
        public System.Timers.Timer autoSaveTimer;
        public object _autoSaveLock = new object();

        //sweep expansion
        private bool _hasParamSweepExpansion;
        private bool _isCustomSweepExpansion;
        private string _customSweepExpansionToolTip;
        private ushort _sweepExpansion_ActualValue;
        private ushort _sweepExpansion_CustomValue;
        private int _numSweepExpansionChoices;
        private ushort _sweepExpansionSel;
        private bool _isNewSweepExpansionSel;

        //dc offset
        private bool _hasParamDCOffset;
        private bool _updateDCOffsetFromSlider;
        private bool _isNewDCOffset;
        private string _dcOffsetString;
        private double _dcOffsetIncr_base = 0.05; //in V
        private double _dcOffsetIncrement;
        private SolidColorBrush _dcOffset_Knob_SolidColorBrush;
        private SolidColorBrush _dcOffset_Knob_SolidColorBrush_Lighter;

        //rise time
        private bool _hasParamRiseTime;
        private bool _updateRiseTimeFromSlider;
        private ushort _riseTime;
        private bool _isNewRiseTime;
        private double _riseTimeInc_base = 1; //ms
        private double _riseTimeIncrement;
        private SolidColorBrush _riseTime_Knob_SolidColorBrush;
        private SolidColorBrush _riseTime_Knob_SolidColorBrush_Lighter;

        //amplitude
        private bool _hasParamAmplitude;
        private bool _updateAmplitudeFromSlider;
        private double _amplitudeInc_base = 0.05; //V
        private double _amp_disabled;
        private bool _isNewAmplitude;
        private double _amplitudeIncrement;
        private string _amplitudeString;
        private SolidColorBrush _amplitude_Knob_SolidColorBrush;
        private SolidColorBrush _amplitude_Knob_SolidColorBrush_Lighter;

        //trigger
        private bool _hasParamTrigger;
        private bool _updateTriggerFromSlider;
        private ushort _trigger;
        private bool _isNewTrigger;
        private double _triggerInc_base = 1; //V
        private double _triggerIncrement;
        private SolidColorBrush _trigger_Knob_SolidColorBrush;
        private SolidColorBrush _trigger_Knob_SolidColorBrush_Lighter;

        //photodiode amplitude gain
        private bool _hasParamPDAmpGain;
        private int _numPDAmpGainChoices;
        private ushort _pDAmpGain;
        private bool _isNewPDAmpGain;
        
        //Ramp_Mode
        private bool _hasParamRampMode;
        private byte _rampMode;
        private bool _isNewRampMode;

        //Enabled flag
        private bool _rampEnabled;
        private bool _isNewAmplitudeEnabledValue;
        private string _rampEnabledBtnText;
        private SolidColorBrush _rampEnabledBtnFGColor;

        //signal chart
        private string _signalChartTitle;
        
        //IsBlank
        private byte _isBlankSet;

        //SaveEnableState
        private byte _saveEnableState;

        //in Physical units (width and height of plot, in pixels)
        private double _plotHeight;
        
        private double _bottomOffset;
        
        private double _xMax;
        private double _xMin;
        private double _yMax;
        private double _yMax_Limit;
        private double _yMin;
        private double _yMin_Limit;
        /// <summary>
        /// Observable collections for the amplitude plot; adding or removing items raises
        /// CollectionChanged for any plot bound to them.
        /// </summary>
        private ObservableCollection<LineSeries> _amplitude_LineGraph = new ObservableCollection<LineSeries>();
        private ObservableCollection<PlotPoint> _amplitude_DataPoints = new ObservableCollection<PlotPoint>();
        private ObservableCollection<PlotNote> _amplitude_Notes = new ObservableCollection<PlotNote>();
        private ObservableCollection<PlotMarker> _amplitude_Markers = new ObservableCollection<PlotMarker>();
        private ObservableCollection<PlotYAxisLabel> _userYAxisLabels = new ObservableCollection<PlotYAxisLabel>();
        private LineSeries _amp_Line;
        private LineSeries _trigger_Line;
        private PlotPoint _amp_point1;
        private PlotPoint _amp_point2;
        private PlotPoint _amp_point3;
        private PlotPoint _amp_point4;
        private PlotPoint _amp_point5;
        private PlotMarker _amp_marker1;
        private PlotMarker _amp_marker2;
        private PlotMarker _amp_marker3;
        private PlotMarker _amp_marker4;
        private PlotMarker _amp_max_marker1;
        private PlotMarker _amp_max_marker2;
        private PlotMarker _amp_min_marker1;
        private PlotMarker _amp_min_marker2;
        private PlotMarker _amp_trigger_marker1;
        private PlotMarker _amp_trigger_marker2;
        private PlotYAxisLabel _trigger_y_label;
        private PlotNote _amp_note3;

        private string _horizontalAxisTitle;
        private string _verticalAxisTitle;

        //to protect the state of the current Amplitude_VM; a bit redundant, but clear for now
        private Amplitude_ViewModel _currentAmplitudeVM;



        /// <summary>
        /// Zero means no device change notification is registered;
        /// UnregisterDeviceChangeNotification tests for zero and resets the id to zero after
        /// unregistering.
        /// </summary>
        private uint device_change_notification_handler_id;

        ParameterObj _hPrivilege;
        private byte _privilege;
        private bool _hasPrivilege;
        private bool _requesting_profile_data;

        private string _exportConfigPath;

        private ICommand _loadUserSettingCommand;
        private ICommand _removeUserSettingCommand;
        private ICommand _saveUserSettingCommand;
        private ICommand _showMoreStatusListCommand;
        private ICommand _clearStatusListCommand;
        private ICommand _exportStatusListCommand;
        private ICommand _restoreDefaultCommand;
        private ICommand _saveAsStartupSettingCommand;
        private ICommand _deleteDeviceProfileCommand;
        private ICommand _loadDeviceProfileCommand;
        private ICommand _storeSettingsCommand;
        private ICommand _calibrateCommand;
        private ICommand _enableAmplitudeCommand;
        private ICommand _selectAmplitudeCommand;
        private ICommand _comPortCommand;
        private ICommand _appSettingsCommand;
        private ICommand _exportReportsAndCmdsCommand;
        private ICommand _exportDeviceProfileCommand;
        private ICommand _importDeviceProfileCommand;
        private ICommand _importUserSettingsCommand;
        private ICommand _helpCommand;
        private ICommand _viewAppManualCommand;
        private ICommand _viewHardwareManualCommand;
        private ICommand _toolbarButtonContextMenuCommand;
        

        private int _timeIntervalSet;
        private double _timeIntervalMeasured;
        private bool _dcOffsetUpdateStarted;
        private bool _updateGraph;
        private ICommand _startUpdateDCOffsetCommand;
        private ICommand _stopUpdateDCOffsetCommand;

        /// <summary>
        /// Builds the data service, resolves the ribbon event handler and subscribes to status
        /// events. Device-specific setup is left to InitViewModel.
        /// </summary>
        public MainContentViewModel()
        {
            // The service is created before _main_vm is assigned, so its constructor runs without
            // the back-reference.
            _sa201b_DeviceDataService = new SA201B_DeviceDataService();
            // Resolved from the CommonServiceLocator container, which must already have a
            // RibbonContentEventHandler available; otherwise GetInstance throws and construction
            // fails.
            ribbonContentEventHandler = CommonServiceLocator.ServiceLocator.Current.GetInstance<RibbonContentEventHandler>();
            // Subscribing here means OnStatusChange receives UpdateStatusEvent publications from
            // construction onward, before InitViewModel has run.
            eventAggregator.GetEvent <UpdateStatusEvent>().Subscribe(OnStatusChange);
            _sa201b_DeviceDataService._main_vm = this;
        }

        /// <summary>
        /// Sets the status flags and URLs first, then runs the device-dependent steps inside a try.
        /// The order is serial-number lookup, prepUI, getUserSettings, setTimer, then the
        /// list-empty flags. Any exception skips the remaining steps and is reported to both status
        /// lists.
        /// </summary>
        public void InitViewModel(string id)
        {
            // These assignments sit outside the try, so the device is marked operable and not open
            // even when the rest of initialisation fails.
            IsDeviceOperable = true;
            IsDeviceOpen = false;
            IsStandAlone = Plugin.SA201B_DevicePlugin.IsStandAlone;
            // Falls back to the fixed product link when the shared ThorlabsProduct value is null
            // or empty.
            ProductInfoUrl = string.IsNullOrEmpty(Shared.ThorlabsProduct.ProductInfoUrl) ?
                "https://www.vendor.example/productinfo?pn=SA201" : Shared.ThorlabsProduct.ProductInfoUrl;
            UserGuideUrl = "https://www.vendor.example/product?partnumber=SA201B";

            try
            {
                // Indexing the static dictionary with an unknown id throws KeyNotFoundException,
                // which the catch below turns into status entries before any UI preparation has
                // run.
                serialNumber = Model.SA201B_DeviceDataService._existing_device_list[id].SerialNumber;

                _app_general_settings.AutoSaveUserSettings = false; // make this True to save the configuration upon closing the application
                _app_general_settings.AutoSaveTimeInterval = 20;
                prepUI();
                getUserSettings(); //get user settings from local app data directory

                // setTimer runs after getUserSettings and reads AutoSaveUserSettings at that
                // point, so it sees whatever value the field holds after the settings load.
                setTimer(_app_general_settings.AutoSaveUserSettings);

                // Raises PropertyChanged for the name "SystemFaults", so any binding to that name
                // reads it again.
                OnPropertyChanged("SystemFaults");
                
                 // Count>0 ? false : true is the same as Count == 0. The flags are recomputed from
                 // the lists, so entries added by ErrorHandle during the steps above are counted.
                 IsStatusListEmpty = StatusList.Count>0 ? false : true;
                 IsStatusListEmpty_Popup = StatusList_Popup.Count > 0 ? false : true;

            }
            catch (Exception ex)
            {
                // ErrorHandle already adds the exception text to both lists, so a failure here
                // leaves two entries per list: the specific message, then the fixed fatal-error
                // line below.
                ErrorHandle(ex);
                DateTime timeStamp = System.DateTime.Now;
                StatusList.Add(timeStamp.ToString("MM/dd/yyyy hh:mm:ss.fff") + "; Fatal Error; Failed to create the SA201B ViewModel");
                // Invoke is synchronous at Render priority, so the popup entry exists by the time
                // InitViewModel returns.
                System.Windows.Application.Current.Dispatcher.Invoke(DispatcherPriority.Render, (Action)delegate ()
                {
                    StatusList_Popup.Add(timeStamp.ToString("MM/dd/yyyy hh:mm:ss.fff") + "; Fatal Error; Failed to create the SA201B ViewModel");
                });
            }
        }

        /// <summary>
        /// Runs the dispatcher queue until every operation at a priority above Background has been
        /// processed, then returns. The nested frame ends only when the queued callback sets
        /// Continue to false.
        /// </summary>
        public void DoEvents()
        {
            DispatcherFrame frame = new DispatcherFrame();

            // Background is lower than Render and Input, so this callback runs only after pending
            // layout, rendering and input work has drained.
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background,
            new DispatcherOperationCallback(delegate (object parameter)
            {
                frame.Continue = false;
                return null;
            }), null);

            // PushFrame blocks here and keeps processing dispatcher messages until frame.Continue
            // becomes false. The callback is queued on the application dispatcher, so the calling
            // thread has to be the one that runs that dispatcher.
            Dispatcher.PushFrame(frame);

        }

        /// <summary>
        /// Blocks the caller for at least delay_in_ms milliseconds while pumping the dispatcher
        /// with DoEvents, so the UI stays responsive during the delay.
        /// </summary>
        public void wait(double delay_in_ms)
        {
            DateTime timestamp = DateTime.Now;
            DateTime start = timestamp;
            double diff = 0;

            // A delay of zero or less leaves the loop before its first pass, so the method returns
            // at once without calling DoEvents.
            while (diff < delay_in_ms)
            {
                timestamp = DateTime.Now;
                // A tick is 100 ns, so dividing by 10,000,000 gives seconds and multiplying by
                // 1000 gives milliseconds. For example, 2,500,000 ticks gives 0.25 s, which is 250
                // ms.
                diff = (timestamp.Ticks - start.Ticks) / 10000000.0 * 1000;
                // Each pass pumps the dispatcher once. The loop has no sleep, so the thread stays
                // busy for the whole delay.
                DoEvents();
            }
        }

        /// <summary>
        /// Formats an exception as a status line and appends it to StatusList on the calling
        /// thread, then appends it to StatusList_Popup on the dispatcher. Each list's empty flag is
        /// cleared after its addition.
        /// </summary>
        public void ErrorHandle(Exception ex)
        {
            string errMsg = string.Empty;

            // tlException status codes map to the prefixes Error, Fatal error and Exception. Any
            // other code leaves the prefix empty, so the line holds only the timestamp and
            // message.
            if (ex is tlException)
            {
                if (((tlException)ex).ErrorCode() == _ErrorStatus.Error)
                {
                    errMsg = "; Error; ";
                }
                else if (((tlException)ex).ErrorCode() == _ErrorStatus.FatalError)
                {
                    errMsg = "; Fatal error; ";
                }
                else if (((tlException)ex).ErrorCode() == _ErrorStatus.Exception)
                {
                    errMsg = "; Exception; ";
                }

                // tlException supplies its text through a Message() method, not the
                // Exception.Message property used in the else branch.
                errMsg = errMsg + ((tlException)ex).Message();
            }
            else
            {
                // Any exception that is not a tlException is always labelled as an Exception and
                // uses the standard Message text.
                errMsg = "; Exception; " + ex.Message;
            }

            DateTime timeStamp = System.DateTime.Now;
            
            // The format uses hh, a 12-hour clock with no AM/PM marker, so 01:05 in the morning
            // and 13:05 both appear as 01:05.
            StatusList.Add(timeStamp.ToString("MM/dd/yyyy hh:mm:ss.fff") + errMsg);
            IsStatusListEmpty = false;
            // Without a WPF Application, for example when this runs outside a WPF host, the popup
            // list and its flag are left unchanged. Only StatusList gets the entry.
            if (Application.Current != null)
            {
                // The synchronous Invoke waits until the popup entry is added, so entries reach
                // the popup list in the same order as ErrorHandle calls.
                System.Windows.Application.Current.Dispatcher.Invoke(DispatcherPriority.Render, (Action)delegate ()
                {
                    StatusList_Popup.Add(timeStamp.ToString("MM/dd/yyyy hh:mm:ss.fff") + errMsg);
                    IsStatusListEmpty_Popup = false;
                });
            }

        }
        /// <summary>
        /// Does nothing when the id is zero, so calling it again after a successful unregister has
        /// no effect.
        /// </summary>
        public void UnregisterDeviceChangeNotification()
        {
            if (device_change_notification_handler_id != 0)
            {
                Plugin.SA201B_DevicePluginEntry._deviceManager.UnregisterDeviceChangeNotification(device_change_notification_handler_id);
                // The ErrorHandler.ThrowException call comes before the id is reset. If it throws,
                // the id stays non-zero, and a later call will try to unregister the same id
                // again.
                ErrorHandler.ThrowException(new HandleRef(), string.Empty);
                device_change_notification_handler_id = 0;
            }
        }

    }
}
