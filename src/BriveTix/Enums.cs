namespace BriveTix {

	/// <summary>
	/// Status that the native GetError reports for a handle. Anything other than TL_Success makes
	/// ErrorHandler throw.
	/// </summary>
	public enum _ErrorStatus {
		TL_Success = 0,
		Error = 1,
		FatalError = 2,
		Exception = 3
	}

	/// <summary>
	/// Data type of a parameter or array, mapped from the native type name.
	/// </summary>
	public enum _DataType {
		NotApplicable,
		Char,
		UChar,
		Short,
		UShort,
		Int32,
		UInt32,
		Float,
		Double
	}

	/// <summary>
	/// Channel passed with every device access. The SA201B has no channels.
	/// </summary>
	public enum _TLDeviceChannel {
		NO_CHANNEL = 0
	}

	/// <summary>
	/// Selects the SDK string that GetSDKPropertyString returns.
	/// </summary>
	public enum _SDKProperty {
		SDK_MajorVersion = 0,
		SDK_MinorVersion = 1
	}

	/// <summary>
	/// Selects the module string that GetModuleProperty returns.
	/// </summary>
	public enum _ModuleProperty {
		Module_Name = 0,
		Module_Path = 1,
		Module_VendorID = 2,
		Module_ProductID = 3,
		Module_MajorVersion = 4,
		Module_MinorVersion = 5
	}

	/// <summary>
	/// Selects the device string that GetDeviceProperty returns.
	/// </summary>
	public enum _DeviceProperty {
		Device_Configuration_Version = 0,
		Device_VendorID = 1,
		Device_ProductID = 2,
		Device_HID_DevicePath = 3,
		Device_CommPort_DevicePath = 4,
		Device_CommPortName = 5,
		Device_SN = 6,
		Device_Name = 7,
		Device_Manufacturer = 8,
		Device_Version = 9,
		Device_DisplayVersion = 10,
		Device_DriverPath = 11
	}

	/// <summary>
	/// Kind of device change carried in _NotificationParam.
	/// </summary>
	public enum _DeviceChangeNotification {
		Device_Removal = 1
	}
}
