using System;
using System.Runtime.InteropServices;

namespace BriveTix {

	/// <summary>
	/// Called by the SDK when a device is added or removed. notification_param points to a native
	/// _NotificationParam.
	/// </summary>
	[UnmanagedFunctionPointer( CallingConvention.Cdecl )]
	public delegate void DeviceChangeNotification_EventHandler( IntPtr notification_param );

	/// <summary>
	/// Called by the SDK when the device sends a HID input report; report_id names the report.
	/// </summary>
	[UnmanagedFunctionPointer( CallingConvention.Cdecl )]
	public delegate void HIDReportRead_EventHandler( byte report_id );

	/// <summary>
	/// Payload of a device change notification, laid out as the native struct.
	/// </summary>
	[StructLayout( LayoutKind.Sequential )]
	public struct _NotificationParam {
		public _DeviceChangeNotification _device_change_notification;
	}
}
