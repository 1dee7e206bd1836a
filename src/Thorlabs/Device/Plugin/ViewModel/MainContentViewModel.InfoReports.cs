/*
 * Reads identity, error, name and front-panel knob values from an open device and exposes them as
 * bindable properties; property setters write the name, knob timeout and knob brightness back to
 * the device. Each Init method either creates the cached ArrayObj/ParameterObj handles when the
 * device is open or loads fixed defaults when it is closed, and the matching Get method then reads
 * values through DeviceService using those cached handles. Text values arrive as byte arrays
 * copied out of an unmanaged buffer, decoded as UTF-8 and cut at the first NUL byte. Get methods
 * compare each read against its backing field and raise change notifications, and failures are
 * rethrown as plain exceptions carrying only the message.
 */
using System;
using Prism.Mvvm;
using BriveTix;
using System.Windows.Media;
using System.Runtime.InteropServices;
using System.Windows;
using TL_WPF_UserControls;
using System.ComponentModel;
using System.Windows.Threading;
using System.Windows.Controls;
using System.Text;

namespace Thorlabs.Device.Plugin.ViewModel
{
    public partial class MainContentViewModel : BindableBase, IDisposable, INotifyPropertyChanged
    {      
        #region Device Info
        /// <summary>
        /// GetCoreInfoReport fills this backing field and raises the VendorID notification itself,
        /// so the getter has no setter or device access of its own.
        /// </summary>
        public ushort VendorID
        {
            get
            {
                return _vendorID;
            }
        }
        public ushort ProductID
        {
            get
            {
                return _productID;
            }
        }
        public string ProductName
        {
            get
            {
                return _productName;
            }
        }
        /// <summary>
        /// Holds the firmware version as "major.minor", built in GetCoreInfoReport from two device
        /// bytes, e.g. 2 and 10 give "2.10" with no zero padding.
        /// </summary>
        public string ProductVersion
        {
            get
            {
                return _productVersion;
            }
        }
        /// <summary>
        /// Same "major.minor" form as ProductVersion, built from the two display-version bytes read
        /// in GetCoreInfoReport.
        /// </summary>
        public string DisplayVersion
        {
            get
            {
                return _displayVersion;
            }
        }
        public string Manufacturer
        {
            get
            {
                return _manufacturer;
            }
        }
        /// <summary>
        /// GetCoreInfoReport raises this property's notification when _hSerialNumber is set but
        /// does not assign serialNumber itself.
        /// </summary>
        public string SerialNumber
        {
            get
            {
                return serialNumber;
            }
        }
        /// <summary>
        /// Does nothing when the device is closed. Vendor and product IDs are read through
        /// short-lived ParameterObj handles created and disposed per read, while the two name
        /// strings use the cached handles _hManufacturerName and _hProductName, and each is skipped
        /// when its handle is null.
        /// </summary>
        private void GetCoreInfoReport()
        {
            if (IsDeviceOpen)
            {
                try
                {
                    // The value is boxed as a ushort because the (ushort) unboxing casts below
                    // succeed only when the object in the box is exactly a ushort; any other boxed
                    // type throws InvalidCastException.
                    uint16Value = 0;
                    byteValue = 0;
                    object value = uint16Value;
                    // vendor ID
                    ParameterObj hVendorID = new ParameterObj(_sa201b_DeviceDataService._hDevice, "vendorID");
                    // The same boxed object is passed by ref for both ID reads, so the product ID
                    // read also starts from a ushort box.
                    DeviceService.GetParameterValueFromDevice(_sa201b_DeviceDataService._hDevice, hVendorID, _TLDeviceChannel.NO_CHANNEL, ref value);
                    _vendorID = (ushort)value;
                    OnPropertyChanged("VendorID");
                    // Each handle is created and disposed within this call, so nothing from the ID
                    // reads is cached between reports.
                    hVendorID.Dispose();

                    // product ID
                    ParameterObj hProductID = new ParameterObj(_sa201b_DeviceDataService._hDevice, "productID");
                    DeviceService.GetParameterValueFromDevice(_sa201b_DeviceDataService._hDevice, hProductID, _TLDeviceChannel.NO_CHANNEL, ref value);
                    _productID = (ushort)value;
                    OnPropertyChanged("ProductID");
                    hProductID.Dispose();

                    // manufacturer name
                    if (_hManufacturerName != null)
                    {
                        // The byte array is sized from the handle's Size1, e.g. Size1 of 32 gives
                        // a 32-byte buffer and a 32-byte read.
                        byte[] manufacturerName = new byte[_hManufacturerName.Size1];
                        // GetArrayDataFromDevice fills an unmanaged pointer, so the data goes
                        // through AllocHGlobal memory; the finally block frees it even when the
                        // device read throws.
                        IntPtr pBuffer = Marshal.AllocHGlobal(manufacturerName.Length);
                        try
                        {
                            DeviceService.GetArrayDataFromDevice(_sa201b_DeviceDataService._hDevice, _hManufacturerName, _TLDeviceChannel.NO_CHANNEL, pBuffer);
                            Marshal.Copy(pBuffer, manufacturerName, 0, manufacturerName.Length);
                        }
                        finally
                        {
                            Marshal.FreeHGlobal(pBuffer);
                        }
                        // The whole buffer is decoded, then Split with count 2 keeps only the text
                        // before the first NUL, e.g. bytes "ABC\0\0\0" give "ABC"; with no NUL the
                        // full buffer text is kept.
                        _manufacturer = Encoding.UTF8.GetString(manufacturerName, 0, manufacturerName.Length);
                        _manufacturer = _manufacturer.Split(new char[] { (Char)0x00 }, 2)[0];

                        OnPropertyChanged("Manufacturer");
                    }
                    // product name
                    if (_hProductName != null)
                    {
                        byte[] productName = new byte[_hProductName.Size1];
                        IntPtr pBuffer = Marshal.AllocHGlobal(productName.Length);
                        try
                        {
                            DeviceService.GetArrayDataFromDevice(_sa201b_DeviceDataService._hDevice, _hProductName, _TLDeviceChannel.NO_CHANNEL, pBuffer);
                            Marshal.Copy(pBuffer, productName, 0, productName.Length);
                        }
                        finally
                        {
                            Marshal.FreeHGlobal(pBuffer);
                        }
                        _productName = Encoding.UTF8.GetString(productName, 0, productName.Length);
                        _productName = _productName.Split(new char[] { (Char)0x00 }, 2)[0];

                        OnPropertyChanged("ProductName");
                    }

                    // serial number
                    if (_hSerialNumber != null)
                    {
                        OnPropertyChanged("SerialNumber");
                    }

                    // firmware version
                    value = byteValue;
                    // major version
                    ParameterObj hMajorVersion = new ParameterObj(_sa201b_DeviceDataService._hDevice, "majorVersion");
                    // value was reboxed from byteValue just above, so the (byte) unboxing casts on
                    // the four version reads match the box type; the same box is reused for all
                    // four reads.
                    DeviceService.GetParameterValueFromDevice(_sa201b_DeviceDataService._hDevice, hMajorVersion, _TLDeviceChannel.NO_CHANNEL, ref value);
                    _productVersion = ((byte)value).ToString();
                    hMajorVersion.Dispose();
                    // minor version
                    ParameterObj hMinorVersion = new ParameterObj(_sa201b_DeviceDataService._hDevice, "minorVersion");
                    DeviceService.GetParameterValueFromDevice(_sa201b_DeviceDataService._hDevice, hMinorVersion, _TLDeviceChannel.NO_CHANNEL, ref value);
                    // The minor part is appended to the major string, so a major byte of 1 and
                    // minor byte of 4 give "1.4".
                    _productVersion = _productVersion + "." + ((byte)value).ToString();
                    hMinorVersion.Dispose();

                    // The notification is raised once, after both parts are joined.
                    OnPropertyChanged("ProductVersion");

                    // firmware display version
                    // major display version
                    ParameterObj hMajorDisplayVersion = new ParameterObj(_sa201b_DeviceDataService._hDevice, "majorDisplayVersion");
                    DeviceService.GetParameterValueFromDevice(_sa201b_DeviceDataService._hDevice, hMajorDisplayVersion, _TLDeviceChannel.NO_CHANNEL, ref value);
                    _displayVersion = ((byte)value).ToString();
                    hMajorDisplayVersion.Dispose();
                    // minor display version
                    ParameterObj hMinorDisplayVersion = new ParameterObj(_sa201b_DeviceDataService._hDevice, "minorDisplayVersion");
                    DeviceService.GetParameterValueFromDevice(_sa201b_DeviceDataService._hDevice, hMinorDisplayVersion, _TLDeviceChannel.NO_CHANNEL, ref value);
                    _displayVersion = _displayVersion + "." + ((byte)value).ToString();
                    hMinorDisplayVersion.Dispose();

                    OnPropertyChanged("DisplayVersion");
                }
                catch (Exception e)
                {
                    // Callers receive a plain Exception holding only the original message; the
                    // original exception type and stack trace are not carried along.
                    throw new Exception(e.Message);
                }
            }
        }
        #endregion

        #region Error Report
        /// <summary>
        /// When the device is open, the two array handles are created only if still null, so
        /// repeated calls reuse them, and then the request parameter is written once per call; when
        /// closed, nothing happens.
        /// </summary>
        private void InitErrorReport(bool is_Device_Open)
        {
            if (is_Device_Open)
            {
                if (_hErrors == null)
                {
                    _hErrors = new ArrayObj(_sa201b_DeviceDataService._hDevice, "errors");
                }
                if (_hErrorString == null)
                {
                    _hErrorString = new ArrayObj(_sa201b_DeviceDataService._hDevice, "errorString");
                }

                // reset the error list
                ParameterObj hRequest = new ParameterObj(_sa201b_DeviceDataService._hDevice, "request");
                // Convert.ToByte makes the boxed value a byte rather than an int.
                object value = Convert.ToByte(0x80);
                DeviceService.SetParameterValueToDevice(_sa201b_DeviceDataService._hDevice, hRequest, _TLDeviceChannel.NO_CHANNEL, ref value);
                hRequest.Dispose();
            }
        }
        /// <summary>
        /// Turns one byte of error bits into a "; "-separated list of IDs, where set bit i gives ID
        /// baseValue + i, checked from bit 0 up. Example: error 0x05 (bits 0 and 2) with baseValue
        /// 8 gives "8; 10"; error 0 gives an empty string. The sum is computed as int, so bases up
        /// to 56 do not wrap.
        /// </summary>
        private string getErrorID(byte error, byte baseValue)
        {
            string output = string.Empty;
            for (int i=0; i<8; i++)
            {
                if ((error & (1<<i)) != 0)
                {
                    if (!string.IsNullOrEmpty(output))
                    {
                        output += "; ";
                    }
                    output += (i+baseValue).ToString();
                }
            }
            return output;
        }
        /// <summary>
        /// Reads the last error ID, the error bit list and the error text, and logs a timestamped
        /// entry when the last error ID is nonzero. It does not check IsDeviceOpen itself, and the
        /// two array parts are skipped when InitErrorReport has not created their handles.
        /// </summary>
        private void GetErrorReport()
        {
            try
            {
                // last error ID
                object value = byteValue;
                ParameterObj hLastErrorID = new ParameterObj(_sa201b_DeviceDataService._hDevice, "lastErrorID");
                DeviceService.GetParameterValueFromDevice(_sa201b_DeviceDataService._hDevice, hLastErrorID, _TLDeviceChannel.NO_CHANNEL, ref value);
                // LastErrorID is a plain auto-property, so storing it here raises no change
                // notification.
                LastErrorID = (byte)value;
                hLastErrorID.Dispose();

                // error list
                if (_hErrors != null)
                {
                    // The eight fixed indexes below need Size1 of at least 8; a shorter array
                    // throws IndexOutOfRangeException, which is rethrown by the catch below.
                    byte[] errors = new byte[_hErrors.Size1];
                    IntPtr buffer = Marshal.AllocHGlobal(errors.Length);
                    try
                    {
                        DeviceService.GetArrayDataFromDevice(_sa201b_DeviceDataService._hDevice, _hErrors, _TLDeviceChannel.NO_CHANNEL, buffer);
                        Marshal.Copy(buffer, errors, 0, errors.Length);
                    }
                    finally
                    {
                        Marshal.FreeHGlobal(buffer);
                    }
                    // Byte k of the list holds the bits for IDs 8k to 8k+7, which is why the bases
                    // passed below step by 8 from 0 to 56.
                    Error1 = errors[0];
                    Error2 = errors[1];
                    Error3 = errors[2];
                    Error4 = errors[3];
                    Error5 = errors[4];
                    Error6 = errors[5];
                    Error7 = errors[6];
                    Error8 = errors[7];

                    // ErrorIDs is rebuilt from empty on every call; each nonzero byte adds its
                    // IDs, separated by "; ". Example: Error1 = 0x01 and Error3 = 0x80 give "0;
                    // 23", since bit 7 with base 16 is ID 23.
                    ErrorIDs = string.Empty;
                    if (Error1 != 0)
                    {
                        ErrorIDs += getErrorID(Error1, 0);
                    }
                    if (Error2 != 0)
                    {
                        if (!string.IsNullOrEmpty(ErrorIDs))
                        {
                            ErrorIDs += "; ";
                        }
                        ErrorIDs += getErrorID(Error2, 8);
                    }
                    if (Error3 != 0)
                    {
                        if (!string.IsNullOrEmpty(ErrorIDs))
                        {
                            ErrorIDs += "; ";
                        }
                        ErrorIDs += getErrorID(Error3, 16);
                    }
                    if (Error4 != 0)
                    {
                        if (!string.IsNullOrEmpty(ErrorIDs))
                        {
                            ErrorIDs += "; ";
                        }
                        ErrorIDs += getErrorID(Error4, 24);
                    }
                    if (Error5 != 0)
                    {
                        if (!string.IsNullOrEmpty(ErrorIDs))
                        {
                            ErrorIDs += "; ";
                        }
                        ErrorIDs += getErrorID(Error5, 32);
                    }
                    if (Error6 != 0)
                    {
                        if (!string.IsNullOrEmpty(ErrorIDs))
                        {
                            ErrorIDs += "; ";
                        }
                        ErrorIDs += getErrorID(Error6, 40);
                    }
                    if (Error7 != 0)
                    {
                        if (!string.IsNullOrEmpty(ErrorIDs))
                        {
                            ErrorIDs += "; ";
                        }
                        ErrorIDs += getErrorID(Error7, 48);
                    }
                    if (Error8 != 0)
                    {
                        if (!string.IsNullOrEmpty(ErrorIDs))
                        {
                            ErrorIDs += "; ";
                        }
                        ErrorIDs += getErrorID(Error8, 56);
                    }
                }
                // error string
                if (_hErrorString != null)
                {
                    byte[] errorString = new byte[_hErrorString.Size1];
                    IntPtr buffer = Marshal.AllocHGlobal(errorString.Length);
                    try
                    {
                        DeviceService.GetArrayDataFromDevice(_sa201b_DeviceDataService._hDevice, _hErrorString, _TLDeviceChannel.NO_CHANNEL, buffer);
                        Marshal.Copy(buffer, errorString, 0, errorString.Length);
                    }
                    finally
                    {
                        Marshal.FreeHGlobal(buffer);
                    }
                    // The decoded text is cut at its first NUL when it is appended to the status
                    // entries below.
                    string parsedStr = Encoding.UTF8.GetString(errorString, 0, errorString.Length);
                    // A last error ID of 0 adds no entry, so the lists grow only while the device
                    // reports an error.
                    if (LastErrorID != 0)
                    {
                        // One timestamp is taken and reused so the main and popup entries show the
                        // same time.
                        DateTime timeStamp = DateTime.Now;
                        // Entries read "<time>; Error ID <id>; <text>", e.g. "...; Error ID 5;
                        // <text>"; the time format is month/day/year with a 12-hour clock (no
                        // AM/PM marker) and milliseconds.
                        StatusList.Add(timeStamp.ToString("MM/dd/yyyy hh:mm:ss.fff") + "; Error ID " + LastErrorID.ToString() + "; " +parsedStr.Split(new char[] { (Char)0x00 }, 2)[0]);
                        IsStatusListEmpty = false;
                        // StatusList is updated on the calling thread, while StatusList_Popup is
                        // updated through the application dispatcher at Render priority; Invoke
                        // blocks until that update has run.
                        Application.Current.Dispatcher.Invoke(DispatcherPriority.Render, (Action)(() =>
                        {
                            StatusList_Popup.Add(timeStamp.ToString("MM/dd/yyyy hh:mm:ss.fff") + "; Error ID " + LastErrorID.ToString() + "; " + parsedStr.Split(new char[] { (Char)0x00 }, 2)[0]);
                            IsStatusListEmpty_Popup = false;
                        }));
                    }
                }
            }
            catch (Exception e)
            {
                // As in GetCoreInfoReport, only the message survives the rethrow.
                throw new Exception(e.Message);
            }
            
        }
        /// <summary>
        /// Last error ID
        /// </summary>
        public byte LastErrorID { get;set; }

        /// <summary>
        /// Error 1 status
        /// </summary>
        public byte Error1 { get; set; }
        /// <summary>
        /// Error 2 status
        /// </summary>
        public byte Error2 { get; set; }
        /// <summary>
        /// Error 3 status
        /// </summary>
        public byte Error3 { get; set; }
        /// <summary>
        /// Error 4 status
        /// </summary>
        public byte Error4 { get; set; }
        /// <summary>
        /// Error 5 status
        /// </summary>
        public byte Error5 { get; set; }
        /// <summary>
        /// Error 6 status
        /// </summary>
        public byte Error6 { get; set; }
        /// <summary>
        /// Error 7 status
        /// </summary>
        public byte Error7 { get; set; }
        /// <summary>
        /// Error 8 status
        /// </summary>
        public byte Error8 { get; set; }

        /// <summary>
        /// Errors that can be read off the device
        /// </summary>
        public string ErrorIDs { get; set; }
        #endregion

        #region Extra Info Report
        /// <summary>
        /// With the device open, the friendly-name handle is created once and reused; with it
        /// closed, the name falls back to a fixed default and its notification is raised.
        /// </summary>
        private void InitExtraInfoReport(bool is_Device_Open)
        {
            if (is_Device_Open)
            {
                if (_hFriendlyName == null)
                {
                    _hFriendlyName = new ArrayObj(_sa201b_DeviceDataService._hDevice, "friendlyName");
                }
            }
            else
            {
                _friendlyName = "SA201B";
                OnPropertyChanged("FriendlyName");
            }
        }
        /// <summary>
        /// Reads the stored name, cuts it at the first NUL and raises FriendlyName only when the
        /// text differs from the cached value. Equals is called on _friendlyName, so the field must
        /// already be non-null before this runs.
        /// </summary>
        private void GetExtraInfoReport()
        {
            try
            {
                // friendly name
                if (_hFriendlyName != null)
                {
                    byte[] friendlyName = new byte[_hFriendlyName.Size1];
                    IntPtr buffer = Marshal.AllocHGlobal(friendlyName.Length);
                    try
                    {
                        DeviceService.GetArrayDataFromDevice(_sa201b_DeviceDataService._hDevice, _hFriendlyName, _TLDeviceChannel.NO_CHANNEL, buffer);
                        Marshal.Copy(buffer, friendlyName, 0, friendlyName.Length);
                    }
                    finally
                    {
                        Marshal.FreeHGlobal(buffer);
                    }
                    string parsedStr = Encoding.UTF8.GetString(friendlyName, 0, friendlyName.Length);
                    parsedStr = parsedStr.Split(new char[] { (Char)0x00 }, 2)[0];
                    if (!_friendlyName.Equals(parsedStr))
                    {
                        _friendlyName = parsedStr;
                        OnPropertyChanged("FriendlyName");
                    }
                }
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }
        }
        
        /// <summary>
        /// Friendly name stored on the device
        /// </summary>
        public string FriendlyName
        {
            get
            {
                return _friendlyName;
            }
            // The new value is stored first and the notification is raised whether or not the
            // device is open; the device write happens only while the device is open.
            set
            {
                _friendlyName = value;
                if (IsDeviceOpen)
                {
                    // The outgoing buffer is sized from the handle's Size1, so _hFriendlyName must
                    // exist whenever IsDeviceOpen is true.
                    byte[] friendlyName = new byte[_hFriendlyName.Size1];
                    byte[] byteStr = Encoding.UTF8.GetBytes(_friendlyName);
                    int iStrLength;
                    // At most Size1 - 1 bytes are copied so one slot stays free for the
                    // terminator; e.g. Size1 16 with a 20-byte name copies 15 bytes and puts 0 at
                    // index 15. The cached _friendlyName still holds the full text.
                    for (iStrLength = 0; iStrLength < byteStr.Length && iStrLength < friendlyName.Length - 1; iStrLength++)
                    {
                        friendlyName[iStrLength] = byteStr[iStrLength];
                    }
                    // For a shorter name the remaining bytes are already zero from the new array,
                    // so the device receives a NUL-padded buffer.
                    friendlyName[iStrLength] = 0x00; // adding string end for the name when sending it to the device

                    IntPtr pBuffer = Marshal.AllocHGlobal(friendlyName.Length);
                    try
                    {
                        Marshal.Copy(friendlyName, 0, pBuffer, friendlyName.Length);

                        DeviceService.SetArrayDataToDevice(_sa201b_DeviceDataService._hDevice, _hFriendlyName, _TLDeviceChannel.NO_CHANNEL, pBuffer);
                    }
                    finally
                    {
                        Marshal.FreeHGlobal(pBuffer);
                    }
                }
                OnPropertyChanged("FriendlyName");
            }
        }
        #endregion

        #region Front Panel Setting Report
        /// <summary>
        /// With the device open, the fifteen parameter handles (timeout, brightness, backlight, six
        /// colors, six sensitivities) are created once each and reused by
        /// GetFrontPanelSettingReport. With it closed, the backing fields get fixed defaults and
        /// are pushed into Knob_Controls, the knob brushes and the increments, without raising
        /// notifications.
        /// </summary>
        private void InitFrontPanelSettingReport(bool is_Device_Open)
        {
            if (is_Device_Open)
            {
                // knob timeout
                if (_hKnobTimeout == null)
                {
                    _hKnobTimeout = new ParameterObj(_sa201b_DeviceDataService._hDevice, "knobTimeout");
                }
                // knob brightness
                if (_hKnobBrightness == null)
                {
                    _hKnobBrightness = new ParameterObj(_sa201b_DeviceDataService._hDevice, "knobBrightness");
                }
                // knob backlight disable
                if (_hKnobBacklightDisable == null)
                {
                    _hKnobBacklightDisable = new ParameterObj(_sa201b_DeviceDataService._hDevice, "knobBacklightDisable");
                }
                // dc offset knob color
                if (_hDCOffsetClr == null)
                {
                    _hDCOffsetClr = new ParameterObj(_sa201b_DeviceDataService._hDevice, "dcOffsetClr");
                }
                // sweep expansion knob color
                if (_hSweepExpansionClr == null)
                {
                    _hSweepExpansionClr = new ParameterObj(_sa201b_DeviceDataService._hDevice, "sweepExpansionClr");
                }
                // PD amp gain knob color
                if (_hPDAmpGainClr == null)
                {
                    _hPDAmpGainClr = new ParameterObj(_sa201b_DeviceDataService._hDevice, "pdAmpGainClr");
                }
                // trigger knob color
                if (_hTriggerClr == null)
                {
                    _hTriggerClr = new ParameterObj(_sa201b_DeviceDataService._hDevice, "triggerClr");
                }
                // rise time knob color
                if (_hRiseTimeClr == null)
                {
                    _hRiseTimeClr = new ParameterObj(_sa201b_DeviceDataService._hDevice, "riseTimeClr");
                }
                // amplitude knob color
                if (_hAmplitudeClr == null)
                {
                    _hAmplitudeClr = new ParameterObj(_sa201b_DeviceDataService._hDevice, "amplitudeClr");
                }
                // dc offset knob sensitivity
                if (_hDCOffsetSensitivity == null)
                {
                    _hDCOffsetSensitivity = new ParameterObj(_sa201b_DeviceDataService._hDevice, "dcOffsetSensitivity");
                }
                // sweep expansion knob sensitivity
                if (_hSweepExpansionSensitivity == null)
                {
                    _hSweepExpansionSensitivity = new ParameterObj(_sa201b_DeviceDataService._hDevice, "sweepExpansionSensitivity");
                }
                // PD amp gain knob sensitivity
                if (_hPDAmpGainSensitivity == null)
                {
                    _hPDAmpGainSensitivity = new ParameterObj(_sa201b_DeviceDataService._hDevice, "pdAmpGainSensitivity");
                }
                // trigger knob sensitivity
                if (_hTriggerSensitivity == null)
                {
                    _hTriggerSensitivity = new ParameterObj(_sa201b_DeviceDataService._hDevice, "triggerSensitivity");
                }
                // rise time knob sensitivity
                if (_hRiseTimeSensitivity == null)
                {
                    _hRiseTimeSensitivity = new ParameterObj(_sa201b_DeviceDataService._hDevice, "riseTimeSensitivity");
                }
                // amplitude knob sensitivity
                if (_hAmplitudeSensitivity == null)
                {
                    _hAmplitudeSensitivity = new ParameterObj(_sa201b_DeviceDataService._hDevice, "amplitudeSensitivity");
                }
            }
            else 
            {
                // Defaults assigned straight to the fields, so the property setters and their
                // device writes are bypassed.
                _knobTimeout = 30;
                _knobBrightness = 75;
                _knobBacklightDisable = 0;

                _dcOffsetColor_RGB565 = 31;
                // The two brushes are built from Knob_Controls.DCOffset_KnobColor read after this
                // assignment, so the RGB565 value is set first; the trigger, rise time and
                // amplitude blocks follow the same order.
                Knob_Controls.DCOffset_KnobColor_RGB565 = _dcOffsetColor_RGB565;
                DCOffset_Knob_SolidColorBrush = new SolidColorBrush(Knob_Controls.DCOffset_KnobColor);
                DCOffset_Knob_SolidColorBrush_Lighter = CreateFromColor(Knob_Controls.DCOffset_KnobColor, 0.6);

                // Sweep expansion and PD amp gain get only their fields here, with no
                // Knob_Controls update or brush.
                _sweepExpansionColor_RGB565 = 65520;

                _pdAmpGainColor_RGB565 = 63488;

                _triggerColor_RGB565 = 2016;
                Knob_Controls.Trigger_KnobColor_RGB565 = _triggerColor_RGB565;
                Trigger_Knob_SolidColorBrush = new SolidColorBrush(Knob_Controls.Trigger_KnobColor);
                Trigger_Knob_SolidColorBrush_Lighter = CreateFromColor(Knob_Controls.Trigger_KnobColor, 0.6);

                _riseTimeColor_RGB565 = 63519;
                Knob_Controls.RiseTime_KnobColor_RGB565 = _riseTimeColor_RGB565;
                RiseTime_Knob_SolidColorBrush = new SolidColorBrush(Knob_Controls.RiseTime_KnobColor);
                RiseTime_Knob_SolidColorBrush_Lighter = CreateFromColor(Knob_Controls.RiseTime_KnobColor, 0.6);

                _amplitudeColor_RGB565 = 64512;
                Knob_Controls.Amplitude_KnobColor_RGB565  = _amplitudeColor_RGB565 ;
                Amplitude_Knob_SolidColorBrush = new SolidColorBrush(Knob_Controls.Amplitude_KnobColor);
                Amplitude_Knob_SolidColorBrush_Lighter = CreateFromColor(Knob_Controls.Amplitude_KnobColor, 0.6);

                _dcOffset_Sensitivity = 1;
                // Each increment is sensitivity times its base step, so sensitivity 1 gives
                // exactly the base step and 3 gives three times it.
                DCOffsetIncrement = _dcOffset_Sensitivity * _dcOffsetIncr_base;

                _sweepExpansion_Sensitivity = 1;

                _pdAmpGain_Sensitivity = 1;

                _trigger_Sensitivity = 1;
                TriggerIncrement = _trigger_Sensitivity * _triggerInc_base;

                _riseTime_Sensitivity = 1;
                RiseTimeIncrement = _riseTime_Sensitivity * _riseTimeInc_base;

                _amplitude_Sensitivity = 1;
                AmplitudeIncrement = _amplitude_Sensitivity * _amplitudeInc_base;

            }
        }      
        /// <summary>
        /// Reads all fifteen front-panel parameters through the handles made by
        /// InitFrontPanelSettingReport(true), with no open or null check here. Each read is
        /// compared with its backing field, and only changed values are stored, mirrored into
        /// Device_General_Settings or Knob_Controls, and announced. Fields are written directly, so
        /// the KnobTimeout and KnobBrightness setters and their device writes are not triggered by
        /// these reads.
        /// </summary>
        private void GetFrontPanelSettingReport()
        {
            // knob timeout
            uint16Value = 0;
            object value = uint16Value;
            // One box is reused for every read; Convert.ToUInt16 and Convert.ToByte accept
            // whatever numeric type the box holds, unlike the unboxing casts in GetCoreInfoReport,
            // but throw OverflowException for out-of-range values.
            DeviceService.GetParameterValueFromDevice(_sa201b_DeviceDataService._hDevice, _hKnobTimeout, _TLDeviceChannel.NO_CHANNEL, ref value);
            if (_knobTimeout != Convert.ToUInt16(value))
            {
                Device_General_Settings.KnobTimeout = Convert.ToUInt16(value);
                _knobTimeout = Convert.ToUInt16(value);
                OnPropertyChanged("KnobTimeout");
            }

            // knob brightness
            DeviceService.GetParameterValueFromDevice(_sa201b_DeviceDataService._hDevice, _hKnobBrightness, _TLDeviceChannel.NO_CHANNEL, ref value);
            if (_knobBrightness != Convert.ToUInt16(value))
            {
                Device_General_Settings.KnobBrightness = Convert.ToUInt16(value);
                _knobBrightness = Convert.ToUInt16(value);
                OnPropertyChanged("KnobBrightness");
            }
            // knob backlight disable
            DeviceService.GetParameterValueFromDevice(_sa201b_DeviceDataService._hDevice, _hKnobBacklightDisable, _TLDeviceChannel.NO_CHANNEL, ref value);
            if (_knobBacklightDisable != Convert.ToByte(value))
            {
                // Any nonzero byte maps to true, e.g. 2 gives true, while the field keeps the raw
                // byte 2.
                Device_General_Settings.DisableKnobBacklight = (Convert.ToByte(value) == 0) ? false : true;
                _knobBacklightDisable = Convert.ToByte(value);
                OnPropertyChanged("KnobBacklightDisable");
            }

            // dc offset knob color
            DeviceService.GetParameterValueFromDevice(_sa201b_DeviceDataService._hDevice, _hDCOffsetClr, _TLDeviceChannel.NO_CHANNEL, ref value);
            // On a color change the RGB565 value goes to Knob_Controls before both brushes are
            // rebuilt from the resulting color; sweep expansion and PD amp gain only update
            // Knob_Controls.
            if (_dcOffsetColor_RGB565 != Convert.ToUInt16(value))
            {
                _dcOffsetColor_RGB565 = Convert.ToUInt16(value);
                Knob_Controls.DCOffset_KnobColor_RGB565 = _dcOffsetColor_RGB565;
                DCOffset_Knob_SolidColorBrush = new SolidColorBrush(Knob_Controls.DCOffset_KnobColor);
                DCOffset_Knob_SolidColorBrush_Lighter = CreateFromColor(Knob_Controls.DCOffset_KnobColor, 0.6);
                OnPropertyChanged("DCOffsetColor_RGB565");
            }
            // sweep expansion knob color
            DeviceService.GetParameterValueFromDevice(_sa201b_DeviceDataService._hDevice, _hSweepExpansionClr, _TLDeviceChannel.NO_CHANNEL, ref value);
            if (_sweepExpansionColor_RGB565 != Convert.ToUInt16(value))
            {

                _sweepExpansionColor_RGB565 = Convert.ToUInt16(value);
                Knob_Controls.SweepExpansion_KnobColor_RGB565 = _sweepExpansionColor_RGB565;
                OnPropertyChanged("SweepExpansionColor_RGB565");
            }
            // PD amp gain knob color
            DeviceService.GetParameterValueFromDevice(_sa201b_DeviceDataService._hDevice, _hPDAmpGainClr, _TLDeviceChannel.NO_CHANNEL, ref value);
            if (_pdAmpGainColor_RGB565 != Convert.ToUInt16(value))
            {
                _pdAmpGainColor_RGB565 = Convert.ToUInt16(value);
                Knob_Controls.PDAmpGain_KnobColor_RGB565 = _pdAmpGainColor_RGB565;
                OnPropertyChanged("PDAmpGainColor_RGB565");
            }
            // trigger knob color
            DeviceService.GetParameterValueFromDevice(_sa201b_DeviceDataService._hDevice, _hTriggerClr, _TLDeviceChannel.NO_CHANNEL, ref value);
            if (_triggerColor_RGB565 != Convert.ToUInt16(value))
            {

                _triggerColor_RGB565 = Convert.ToUInt16(value);
                Knob_Controls.Trigger_KnobColor_RGB565 = _triggerColor_RGB565;
                Trigger_Knob_SolidColorBrush = new SolidColorBrush(Knob_Controls.Trigger_KnobColor);
                Trigger_Knob_SolidColorBrush_Lighter = CreateFromColor(Knob_Controls.Trigger_KnobColor, 0.6);
                OnPropertyChanged("TriggerColor_RGB565");
            }
            // rise time knob color
            DeviceService.GetParameterValueFromDevice(_sa201b_DeviceDataService._hDevice, _hRiseTimeClr, _TLDeviceChannel.NO_CHANNEL, ref value);
            if (_riseTimeColor_RGB565 != Convert.ToUInt16(value))
            {
                _riseTimeColor_RGB565 = Convert.ToUInt16(value);
                Knob_Controls.RiseTime_KnobColor_RGB565 = _riseTimeColor_RGB565;
                RiseTime_Knob_SolidColorBrush = new SolidColorBrush(Knob_Controls.RiseTime_KnobColor);
                RiseTime_Knob_SolidColorBrush_Lighter = CreateFromColor(Knob_Controls.RiseTime_KnobColor, 0.6);
                OnPropertyChanged("RiseTimeColor_RGB565");
            }
            // amplitude knob color
            DeviceService.GetParameterValueFromDevice(_sa201b_DeviceDataService._hDevice, _hAmplitudeClr, _TLDeviceChannel.NO_CHANNEL, ref value);
            if (_amplitudeColor_RGB565 != Convert.ToUInt16(value))
            {
                _amplitudeColor_RGB565 = Convert.ToUInt16(value);
                Knob_Controls.Amplitude_KnobColor_RGB565 = _amplitudeColor_RGB565;
                Amplitude_Knob_SolidColorBrush = new SolidColorBrush(Knob_Controls.Amplitude_KnobColor);
                Amplitude_Knob_SolidColorBrush_Lighter = CreateFromColor(Knob_Controls.Amplitude_KnobColor, 0.6);
                OnPropertyChanged("AmplitudeColor_RGB565");
            }

            // dc offset knob sensitivity
            DeviceService.GetParameterValueFromDevice(_sa201b_DeviceDataService._hDevice, _hDCOffsetSensitivity, _TLDeviceChannel.NO_CHANNEL, ref value);
            if (_dcOffset_Sensitivity != Convert.ToUInt16(value))
            {
                Knob_Controls.DCOffset_Sensitivity = Convert.ToUInt16(value);
                _dcOffset_Sensitivity = Convert.ToUInt16(value);
                // The increment is recomputed from the new sensitivity, e.g. a device value of 4
                // makes DCOffsetIncrement four times _dcOffsetIncr_base.
                DCOffsetIncrement = _dcOffset_Sensitivity * _dcOffsetIncr_base;
                OnPropertyChanged("DCOffset_Sensitivity");
            }
            // sweep expansion knob sensitivity
            DeviceService.GetParameterValueFromDevice(_sa201b_DeviceDataService._hDevice, _hSweepExpansionSensitivity, _TLDeviceChannel.NO_CHANNEL, ref value);
            if (_sweepExpansion_Sensitivity != Convert.ToUInt16(value))
            {
                Knob_Controls.SweepExpansion_Sensitivity = Convert.ToUInt16(value);
                _sweepExpansion_Sensitivity = Convert.ToUInt16(value);
                OnPropertyChanged("SweepExpansion_Sensitivity");
            }
            // PD amp gain knob sensitivity
            DeviceService.GetParameterValueFromDevice(_sa201b_DeviceDataService._hDevice, _hPDAmpGainSensitivity, _TLDeviceChannel.NO_CHANNEL, ref value);
            if (_pdAmpGain_Sensitivity != Convert.ToUInt16(value))
            {
                Knob_Controls.PDAmpGain_Sensitivity = Convert.ToUInt16(value);
                _pdAmpGain_Sensitivity = Convert.ToUInt16(value);
                OnPropertyChanged("PDAmpGain_Sensitivity");
            }
            // trigger knob sensitivity
            DeviceService.GetParameterValueFromDevice(_sa201b_DeviceDataService._hDevice, _hTriggerSensitivity, _TLDeviceChannel.NO_CHANNEL, ref value);
            if (_trigger_Sensitivity != Convert.ToUInt16(value))
            {
                Knob_Controls.Trigger_Sensitivity = Convert.ToUInt16(value);
                _trigger_Sensitivity = Convert.ToUInt16(value);
                TriggerIncrement = _trigger_Sensitivity * _triggerInc_base;
                OnPropertyChanged("Trigger_Sensitivity");
            }
            // rise time knob sensitivity
            DeviceService.GetParameterValueFromDevice(_sa201b_DeviceDataService._hDevice, _hRiseTimeSensitivity, _TLDeviceChannel.NO_CHANNEL, ref value);
            if (_riseTime_Sensitivity != Convert.ToUInt16(value))
            {
                Knob_Controls.RiseTime_Sensitivity = Convert.ToUInt16(value);
                _riseTime_Sensitivity = Convert.ToUInt16(value);
                RiseTimeIncrement = _riseTime_Sensitivity * _riseTimeInc_base;
                OnPropertyChanged("RiseTime_Sensitivity");
            }
            // amplitude knob sensitivity
            DeviceService.GetParameterValueFromDevice(_sa201b_DeviceDataService._hDevice, _hAmplitudeSensitivity, _TLDeviceChannel.NO_CHANNEL, ref value);
            if (_amplitude_Sensitivity != Convert.ToUInt16(value))
            {
                Knob_Controls.Amplitude_Sensitivity = Convert.ToUInt16(value);
                _amplitude_Sensitivity = Convert.ToUInt16(value);
                AmplitudeIncrement = _amplitude_Sensitivity * _amplitudeInc_base;
                OnPropertyChanged("Amplitude_Sensitivity");
            }
        }

        /// <summary>
        /// KnobTimeout : contains actual value of knobTimeout from device
        /// </summary>
        public ushort KnobTimeout
        {
            get
            {
                return _knobTimeout;
            }
            // The equality check skips unchanged values; SetProperty then stores the value and
            // raises the notification before the device write. If the write fails, ErrorHandle
            // receives the exception, nothing is thrown to the binding, and the field keeps the
            // new value.
            set
            {
                if (_knobTimeout != value)
                {
                    SetProperty(ref _knobTimeout, value);
                    if (IsDeviceOpen)
                    {
                        try
                        {
                            // Boxing the ushort field sends the device a ushort value.
                            object tmp = _knobTimeout;
                            DeviceService.SetParameterValueToDevice(_sa201b_DeviceDataService._hDevice, _hKnobTimeout, _TLDeviceChannel.NO_CHANNEL, ref tmp);
                        }
                        catch (Exception e)
                        {
                            ErrorHandle(e);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// KnobBrightness : contains actual value of knobBrightness from device
        /// </summary>
        public ushort KnobBrightness
        {
            get
            {
                return _knobBrightness;
            }
            // Same flow as KnobTimeout: store and notify, then write while the device is open,
            // with write errors passed to ErrorHandle.
            set
            {
                if (_knobBrightness != value)
                {
                    SetProperty(ref _knobBrightness, value);
                    if (IsDeviceOpen)
                    {
                        try
                        {
                            object tmp = _knobBrightness;
                            DeviceService.SetParameterValueToDevice(_sa201b_DeviceDataService._hDevice, _hKnobBrightness, _TLDeviceChannel.NO_CHANNEL, ref tmp);
                        }
                        catch (Exception e)
                        {
                            ErrorHandle(e);
                        }
                    }
                }
            }
        }
        #endregion
    }
}
