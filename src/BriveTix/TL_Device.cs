using System;
using System.Runtime.InteropServices;
using System.Text;

namespace BriveTix {
	/// <summary>
	/// Snapshot of one device. Twelve string properties are read in the constructor and then served
	/// from fields, so later changes on the native side are not reflected.
	/// </summary>
	public class TL_Device : IDisposable {

		#region Wrapper Declaration

		private class Wrapper {
			#region Device Interface
			[DllImport( "TL_DeviceSDK.dll", CallingConvention = CallingConvention.Cdecl, BestFitMapping = false, CharSet = CharSet.Ansi )]
			public static extern void GetDeviceProperty( HandleRef hDev, _DeviceProperty propertySel, StringBuilder info_buffer, ref int info_buffer_size );
			#endregion
		}
	
		#endregion


		private HandleRef _deviceHandleRef;
		IntPtr _deviceHandle;

		private string _configurationVer;
		private string _vendorID;
		private string _productID;
		private string _hid_DevicePath;
		private string _commPort_DevicePath;
		private string _commPortName;
		private string _serialNumber;
		private string _deviceName;
		private string _manufacturerName;
		private string _deviceVersion;
		private string _deviceDisplayVersion;
		private string _deviceDriverPath;

		private bool disposed;

		public object _parametersLock = new object();

		/// <summary>
		/// A zero handle skips every property read, leaving all the string properties null. The
		/// handle fields are still set.
		/// </summary>
		public TL_Device( IntPtr deviceHandle ) {
			DeviceHandle = deviceHandle;
			// Passing this keeps the wrapper from being collected while a native call uses the
			// handle.
			DeviceHandleRef = new HandleRef( this, deviceHandle );

			if ( deviceHandle != IntPtr.Zero ) {
				int str_len;
				
				// str_len is passed by ref and may be changed by the native side, so it is reset
				// to DotNetWrapper.StringLength before every read.
				str_len = DotNetWrapper.StringLength;
				StringBuilder config_version = new StringBuilder( str_len );
				Wrapper.GetDeviceProperty( DeviceHandleRef, _DeviceProperty.Device_Configuration_Version, config_version, ref str_len );
				_configurationVer = config_version.ToString();

				str_len = DotNetWrapper.StringLength;
				StringBuilder vendor_id = new StringBuilder( DotNetWrapper.StringLength );
				Wrapper.GetDeviceProperty( DeviceHandleRef, _DeviceProperty.Device_VendorID, vendor_id, ref str_len );
				_vendorID = vendor_id.ToString();

				str_len = DotNetWrapper.StringLength;
				StringBuilder product_id = new StringBuilder( DotNetWrapper.StringLength );
				Wrapper.GetDeviceProperty( DeviceHandleRef, _DeviceProperty.Device_ProductID, product_id, ref str_len );
				_productID = product_id.ToString();

				str_len = DotNetWrapper.StringLength;
				StringBuilder hid_device_path = new StringBuilder( str_len );
				Wrapper.GetDeviceProperty( DeviceHandleRef, _DeviceProperty.Device_HID_DevicePath, hid_device_path, ref str_len );
				_hid_DevicePath = hid_device_path.ToString();

				str_len = DotNetWrapper.StringLength;
				StringBuilder comm_port_device_path = new StringBuilder( str_len );
				Wrapper.GetDeviceProperty( DeviceHandleRef, _DeviceProperty.Device_CommPort_DevicePath, comm_port_device_path, ref str_len );
				_commPort_DevicePath = comm_port_device_path.ToString();

				str_len = DotNetWrapper.StringLength;
				StringBuilder port_name = new StringBuilder( str_len );
				Wrapper.GetDeviceProperty( DeviceHandleRef, _DeviceProperty.Device_CommPortName, port_name, ref str_len );
				_commPortName = port_name.ToString();

				str_len = DotNetWrapper.StringLength;
				StringBuilder serial = new StringBuilder( str_len );
				Wrapper.GetDeviceProperty( DeviceHandleRef, _DeviceProperty.Device_SN, serial, ref str_len );
				_serialNumber = serial.ToString();

				str_len = DotNetWrapper.StringLength;
				StringBuilder name = new StringBuilder( DotNetWrapper.StringLength );
				Wrapper.GetDeviceProperty( DeviceHandleRef, _DeviceProperty.Device_Name, name, ref str_len );
				_deviceName = name.ToString();

				str_len = DotNetWrapper.StringLength;
				StringBuilder manufacturer = new StringBuilder( DotNetWrapper.StringLength );
				Wrapper.GetDeviceProperty( DeviceHandleRef, _DeviceProperty.Device_Manufacturer, manufacturer, ref str_len );
				_manufacturerName = manufacturer.ToString();

				str_len = DotNetWrapper.StringLength;
				StringBuilder device_version = new StringBuilder( DotNetWrapper.StringLength );
				Wrapper.GetDeviceProperty( DeviceHandleRef, _DeviceProperty.Device_Version, device_version, ref str_len );
				_deviceVersion = device_version.ToString();

				str_len = DotNetWrapper.StringLength;
				StringBuilder device_display_version = new StringBuilder( DotNetWrapper.StringLength );
				Wrapper.GetDeviceProperty( DeviceHandleRef, _DeviceProperty.Device_DisplayVersion, device_display_version, ref str_len );
				_deviceDisplayVersion = device_display_version.ToString();

				str_len = DotNetWrapper.StringLength;
				StringBuilder device_driver_path = new StringBuilder( DotNetWrapper.StringLength );
				Wrapper.GetDeviceProperty( DeviceHandleRef, _DeviceProperty.Device_DriverPath, device_driver_path, ref str_len );
				_deviceDriverPath = device_driver_path.ToString();

			}

		}


		/// <summary>
		/// Private, so a device can only be built from a handle.
		/// </summary>
		private TL_Device() { }

		#region Public Access
		
		internal HandleRef DeviceHandleRef {
			get { return _deviceHandleRef; }
			set { _deviceHandleRef = value; }
		}

		public IntPtr DeviceHandle {
			get { return _deviceHandle; }
			set { _deviceHandle = value; }
		}

		/// <summary>
		/// Plain flag. Nothing in this class sets it, so it reflects only what callers assign.
		/// </summary>
		public bool IsOpen { get; set; }

		public string ConfigurationVer {
			get { return _configurationVer; }
		}

		public string VendorID {
			get { return _vendorID; }
		}

		public string ProductID {
			get { return _productID; }
		}

		public string HID_DevicePath {
			get { return _hid_DevicePath; }
		}

		public string CommPort_DevicePath {
			get { return _commPort_DevicePath; }
		}

		public string CommPortName {
			get { return _commPortName; }
		}

		public string SerialNumber {
			get { return _serialNumber; }
		}

		public string DeviceName {
			get { return _deviceName; }
		}

		public string ManufacturerName {
			get { return _manufacturerName; }
		}

		public string DeviceVersion {
			get { return _deviceVersion; }
		}

		public string DeviceDisplayVersion {
			get { return _deviceDisplayVersion; }
		}

		public string DeviceDriverPath {
			get { return _deviceDriverPath; }
		}
		#endregion

		#region IDisposable members
		/// <summary>
		/// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
		/// </summary>
		/// <remarks>
		/// Do not make the method overridable (virtual or abstract).
		/// </remarks>
		public void Dispose() {
			Dispose( true );
			GC.SuppressFinalize( this );
		}

		/// <summary>
		/// Releases unmanaged and - optionally - managed resources
		/// </summary>
		/// <param name="disposing">true to release both managed and unmanaged resources; 
		///                         false to release only unmanaged resources.</param>
		/// <remarks>
		/// Dispose(bool disposing) executes in two distinct scenarios.
		/// If disposing equals true, the method has been called directly
		/// or indirectly by a user's code. Managed and unmanaged resources
		/// can be disposed.
		/// If disposing equals false, the method has been called by the
		/// runtime from inside the finalizer and you should not reference
		/// other objects. Only unmanaged resources can be disposed.
		/// </remarks>
		void Dispose( bool disposing ) {

			// Only sets the disposed flag. The handle fields and cached strings keep their values.
			if ( !this.disposed ) {
				// If disposing equals true, dispose all managed
				// and unmanaged resources.

				// Release unmanaged resources.
				// If disposing is false, only the following code is executed.

			}

			disposed = true;
		}
		#endregion
	}
}
