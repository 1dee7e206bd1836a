using System;
using System.Runtime.InteropServices;

namespace BriveTix {
	/// <summary>
	/// Device access: open and close, parameter values, arrays, commands, HID report subscription,
	/// the COM port and the export of the device's definitions. Calls that read or write the device
	/// throw a tlException carrying the SDK's error text when the SDK reports a failure.
	/// </summary>
	public static class DeviceService {
		#region Wrapper Declaration

		private class Wrapper {
			#region Device Interface
			[DllImport( "TL_DeviceSDK.dll", CallingConvention = CallingConvention.Cdecl, BestFitMapping = false, CharSet = CharSet.Ansi )]
			public static extern void GetParameterHandle( HandleRef hDev, string parameter_name, ref IntPtr hParam );

			[DllImport( "TL_DeviceSDK.dll", CallingConvention = CallingConvention.Cdecl )]
			public static extern void GetParameterValueFromDevice( HandleRef hDev, HandleRef hParam, _TLDeviceChannel channel_id, IntPtr value, int size_of_variable );

			[DllImport( "TL_DeviceSDK.dll", CallingConvention = CallingConvention.Cdecl )]
			public static extern void SetParameterValueToDevice( HandleRef hDev, HandleRef hParam, _TLDeviceChannel channel_id, IntPtr value, int size_of_variable );

			[DllImport( "TL_DeviceSDK.dll", CallingConvention = CallingConvention.Cdecl )]
			public static extern void GetArrayDataFromDevice( HandleRef hDev, HandleRef hArray, _TLDeviceChannel channel_id, IntPtr buffer );

			[DllImport( "TL_DeviceSDK.dll", CallingConvention = CallingConvention.Cdecl )]
			public static extern void SetArrayDataToDevice( HandleRef hDev, HandleRef hArray, _TLDeviceChannel channel_id, IntPtr buffer );

			[DllImport( "TL_DeviceSDK.dll", CallingConvention = CallingConvention.Cdecl )]
			public static extern void ExecuteCommand( HandleRef hDev, HandleRef hCommand, _TLDeviceChannel channel_id );

			[DllImport( "TL_DeviceSDK.dll", CallingConvention = CallingConvention.Cdecl )]
			public static extern int OpenDevice( HandleRef hDev );

			[DllImport( "TL_DeviceSDK.dll", CallingConvention = CallingConvention.Cdecl )]
			public static extern int CloseDevice( HandleRef hDev );

			[DllImport( "TL_DeviceSDK.dll", CallingConvention = CallingConvention.Cdecl )]
			public static extern void SubscribeToHIDEvent( HandleRef hDev, HIDReportRead_EventHandler eventHandler, ref UInt32 handlerID );

			[DllImport( "TL_DeviceSDK.dll", CallingConvention = CallingConvention.Cdecl )]
			public static extern void UnSubscribeToHIDEvent( HandleRef hDev, UInt32 handlerID );

			[DllImport( "TL_DeviceSDK.dll", CallingConvention = CallingConvention.Cdecl )]
			public static extern bool IsHIDEventUnsubscribed( HandleRef hDev );

			[DllImport( "TL_DeviceSDK.dll", CallingConvention = CallingConvention.Cdecl )]
			public static extern bool OpenComPort( HandleRef hDev );

			[DllImport( "TL_DeviceSDK.dll", CallingConvention = CallingConvention.Cdecl )]
			public static extern void CloseComPort( HandleRef hDev );

			[DllImport( "TL_DeviceSDK.dll", CallingConvention = CallingConvention.Cdecl, BestFitMapping = false, CharSet = CharSet.Ansi )]
			public static extern void ExportConfigurationToFile( HandleRef hDev, string file_path );
			#endregion
		}

		private delegate void ValueCall( HandleRef hDev, HandleRef hParam, _TLDeviceChannel channel_id, IntPtr value, int size_of_variable );
		#endregion

		#region Parameters

		/// <summary>
		/// Leaves handle at IntPtr.Zero when the device has no parameter of that name.
		/// </summary>
		public static void GetParameterHandle( TL_Device hDev, string parameterName, ref IntPtr handle ) {
			Wrapper.GetParameterHandle( hDev.DeviceHandleRef, parameterName, ref handle );
		}

		/// <summary>
		/// The runtime type of value picks the native size (byte and sbyte 1, short and ushort 2,
		/// int, uint and float 4, double 8), and the value read comes back boxed as that same type.
		/// On failure value is left as it was.
		/// </summary>
		public static void GetParameterValueFromDevice( TL_Device hDev, ParameterObj hParam, _TLDeviceChannel channel_id, ref object value ) {
			value = TransferValue( hDev, hParam, channel_id, value, Wrapper.GetParameterValueFromDevice );
		}

		/// <summary>
		/// Writes value with the native size its runtime type picks, as for the read. value is left
		/// as it was.
		/// </summary>
		public static void SetParameterValueToDevice( TL_Device hDev, ParameterObj hParam, _TLDeviceChannel channel_id, ref object value ) {
			TransferValue( hDev, hParam, channel_id, value, Wrapper.SetParameterValueToDevice );
		}

		/// <summary>
		/// Passes the value through an unmanaged block of its own size and returns the block's
		/// contents afterwards, boxed as the value's type. The device lock keeps the error status
		/// read afterwards tied to this call.
		/// </summary>
		private static object TransferValue( TL_Device hDev, ParameterObj hParam, _TLDeviceChannel channel_id, object value, ValueCall call ) {
			TypeCode typeCode = Convert.GetTypeCode( value );
			byte[] data = ToBytes( value, typeCode );

			lock ( hDev._parametersLock ) {
				IntPtr ptr = Marshal.AllocHGlobal( data.Length );
				try {
					Marshal.Copy( data, 0, ptr, data.Length );
					call( hDev.DeviceHandleRef, hParam.ParamRef, channel_id, ptr, data.Length );
					Marshal.Copy( ptr, data, 0, data.Length );
				} finally {
					Marshal.FreeHGlobal( ptr );
				}
				ErrorHandler.ThrowException( hDev.DeviceHandleRef, String.Empty );
			}

			return FromBytes( data, typeCode );
		}

		private static byte[] ToBytes( object value, TypeCode typeCode ) {
			switch ( typeCode ) {
				case TypeCode.Byte: return new byte[] { Convert.ToByte( value ) };
				case TypeCode.SByte: return new byte[] { unchecked( (byte)Convert.ToSByte( value ) ) };
				case TypeCode.Int16: return BitConverter.GetBytes( Convert.ToInt16( value ) );
				case TypeCode.UInt16: return BitConverter.GetBytes( Convert.ToUInt16( value ) );
				case TypeCode.Int32: return BitConverter.GetBytes( Convert.ToInt32( value ) );
				case TypeCode.UInt32: return BitConverter.GetBytes( Convert.ToUInt32( value ) );
				case TypeCode.Single: return BitConverter.GetBytes( Convert.ToSingle( value ) );
				case TypeCode.Double: return BitConverter.GetBytes( Convert.ToDouble( value ) );
				default: throw new ArgumentException( "Unsupported parameter value type " + value.GetType().Name, "value" );
			}
		}

		private static object FromBytes( byte[] data, TypeCode typeCode ) {
			switch ( typeCode ) {
				case TypeCode.Byte: return data[0];
				case TypeCode.SByte: return unchecked( (sbyte)data[0] );
				case TypeCode.Int16: return BitConverter.ToInt16( data, 0 );
				case TypeCode.UInt16: return BitConverter.ToUInt16( data, 0 );
				case TypeCode.Int32: return BitConverter.ToInt32( data, 0 );
				case TypeCode.UInt32: return BitConverter.ToUInt32( data, 0 );
				case TypeCode.Single: return BitConverter.ToSingle( data, 0 );
				default: return BitConverter.ToDouble( data, 0 );
			}
		}

		#endregion

		#region Arrays and Commands

		/// <summary>
		/// buffer must hold hArray.Size1 bytes; the SDK fills all of them.
		/// </summary>
		public static void GetArrayDataFromDevice( TL_Device hDev, ArrayObj hArray, _TLDeviceChannel channel_id, IntPtr buffer ) {
			lock ( hDev._parametersLock ) {
				Wrapper.GetArrayDataFromDevice( hDev.DeviceHandleRef, hArray.ArrayRef, channel_id, buffer );
				ErrorHandler.ThrowException( hDev.DeviceHandleRef, String.Empty );
			}
		}

		/// <summary>
		/// buffer must hold hArray.Size1 bytes; all of them are written to the device.
		/// </summary>
		public static void SetArrayDataToDevice( TL_Device hDev, ArrayObj hArray, _TLDeviceChannel channel_id, IntPtr buffer ) {
			lock ( hDev._parametersLock ) {
				Wrapper.SetArrayDataToDevice( hDev.DeviceHandleRef, hArray.ArrayRef, channel_id, buffer );
				ErrorHandler.ThrowException( hDev.DeviceHandleRef, String.Empty );
			}
		}

		/// <summary>
		/// The device may answer with HID reports, delivered to the subscribed handler before this
		/// call returns or later.
		/// </summary>
		public static void ExecuteCommand( TL_Device hDev, CommandObj hCommand, _TLDeviceChannel channel_id ) {
			lock ( hDev._parametersLock ) {
				Wrapper.ExecuteCommand( hDev.DeviceHandleRef, hCommand.CommandRef, channel_id );
				ErrorHandler.ThrowException( hDev.DeviceHandleRef, String.Empty );
			}
		}

		#endregion

		#region Open and Close

		/// <summary>
		/// Returns a non-negative value when the device opened, a negative one otherwise.
		/// </summary>
		public static int OpenDevice( TL_Device hDev ) {
			return Wrapper.OpenDevice( hDev.DeviceHandleRef );
		}

		/// <summary>
		/// Returns a non-negative value when the device closed. Closing a closed device succeeds.
		/// </summary>
		public static int CloseDevice( TL_Device hDev ) {
			return Wrapper.CloseDevice( hDev.DeviceHandleRef );
		}

		#endregion

		#region HID Reports

		/// <summary>
		/// handlerID receives a nonzero id to unsubscribe with. The caller keeps eventHandler
		/// referenced while it is subscribed, and checks the device error afterwards.
		/// </summary>
		public static void SubscribeToHIDEvent( TL_Device hDev, HIDReportRead_EventHandler eventHandler, ref UInt32 handlerID ) {
			Wrapper.SubscribeToHIDEvent( hDev.DeviceHandleRef, eventHandler, ref handlerID );
		}

		public static void UnSubscribeToHIDEvent( TL_Device hDev, UInt32 handlerID ) {
			Wrapper.UnSubscribeToHIDEvent( hDev.DeviceHandleRef, handlerID );
		}

		/// <summary>
		/// True once no report handler is subscribed on the device any more.
		/// </summary>
		public static bool IsHIDEventUnsubscribed( TL_Device hDev ) {
			return Wrapper.IsHIDEventUnsubscribed( hDev.DeviceHandleRef );
		}

		#endregion

		#region COM Port and Export

		/// <summary>
		/// False when the port could not be opened.
		/// </summary>
		public static bool OpenComPort( TL_Device hDev ) {
			return Wrapper.OpenComPort( hDev.DeviceHandleRef );
		}

		public static void CloseComPort( TL_Device hDev ) {
			Wrapper.CloseComPort( hDev.DeviceHandleRef );
			ErrorHandler.ThrowException( hDev.DeviceHandleRef, String.Empty );
		}

		/// <summary>
		/// Writes the device's parameter, array and command definitions to filePath as XML.
		/// </summary>
		public static void ExportConfigurationToFile( TL_Device hDev, string filePath ) {
			Wrapper.ExportConfigurationToFile( hDev.DeviceHandleRef, filePath );
			ErrorHandler.ThrowException( hDev.DeviceHandleRef, String.Empty );
		}

		#endregion
	}
}
