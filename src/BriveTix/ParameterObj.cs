using System;
using System.Runtime.InteropServices;
using System.Text;

namespace BriveTix {
	/// <summary>
	/// Wraps one named device parameter. Its name, unit, access mode, size, channel count and data
	/// type are read once in the constructor and served from fields afterwards.
	/// </summary>
	public class ParameterObj {
		#region Wrapper Declaration

		private class Wrapper {
			#region Device Interface
			[DllImport( "TL_DeviceSDK.dll", CallingConvention = CallingConvention.Cdecl, BestFitMapping = false, CharSet = CharSet.Ansi )]
			public static extern void GetParameterProperty( HandleRef hParam, StringBuilder param_name, StringBuilder param_unit, StringBuilder data_type, ref int access_mode, ref int data_size, ref int channels );

			[DllImport( "TL_DeviceSDK.dll", CallingConvention = CallingConvention.Cdecl, BestFitMapping = false, CharSet = CharSet.Ansi )]
			public static extern void GetParameterRange( System.Runtime.InteropServices.HandleRef hParam, _TLDeviceChannel channel_id, IntPtr min, IntPtr max, int size_of_variable );
			#endregion
		}
		#endregion

		bool disposed;
		System.Runtime.InteropServices.HandleRef paramRef;
		string _name;
		string _unit;
		int _access_mode;
		int _data_size;
		int _channels;
		_DataType _data_type = _DataType.NotApplicable;

		private object _parametersLock = new object();

		/// <summary>
		/// If no handle comes back for the name, ParamRef is an empty HandleRef, Name and Unit stay
		/// null, the numeric properties stay 0 and Type stays NotApplicable.
		/// </summary>
		public ParameterObj( TL_Device hDev, string parameterName ) {
			IntPtr tempHandle = new IntPtr();
			DeviceService.GetParameterHandle( hDev, parameterName, ref tempHandle );


			if ( tempHandle != IntPtr.Zero ) {
				// Passing this as the wrapper keeps the object from being collected while a native
				// call is using the handle.
				ParamRef = new HandleRef( this, tempHandle );

				// No buffer length is passed to this call, so each of the three buffers is created
				// with a capacity of 32 characters.
				int str_len = 32;
				StringBuilder param_name = new StringBuilder( str_len );
				StringBuilder param_unit = new StringBuilder( str_len );
				StringBuilder param_data_type = new StringBuilder( str_len );

				int access_mode = 0;
				int data_size = 0;
				int channels = 0;


				Wrapper.GetParameterProperty( ParamRef, param_name, param_unit, param_data_type, ref access_mode, ref data_size, ref channels );


				_name = param_name.ToString();
				_unit = param_unit.ToString();
				_access_mode = access_mode;
				_data_size = data_size;
				_channels = channels;

				// Names are matched exactly, with case-sensitive Equals. Any other text, including
				// an empty string, maps to NotApplicable.
				string data_type = param_data_type.ToString();
				if ( data_type.Equals( "char" ) ) {
					_data_type = _DataType.Char;
				} else if ( data_type.Equals( "unsigned char" ) ) {
					_data_type = _DataType.UChar;
				} else if ( data_type.Equals( "short" ) ) {
					_data_type = _DataType.Short;
				} else if ( data_type.Equals( "unsigned short" ) ) {
					_data_type = _DataType.UShort;
				} else if ( data_type.Equals( "int" ) ) {
					_data_type = _DataType.Int32;
				} else if ( data_type.Equals( "unsigned int" ) ) {
					_data_type = _DataType.UInt32;
				} else if ( data_type.Equals( "float" ) ) {
					_data_type = _DataType.Float;
				} else if ( data_type.Equals( "double" ) ) {
					_data_type = _DataType.Double;
				} else {
					_data_type = _DataType.NotApplicable;
				}
			} else {
				ParamRef = new HandleRef();
			}
		}

		public HandleRef ParamRef {
			get { return paramRef; }
			set { paramRef = value; }
		}

		public string Name {
			get { return _name; }
		}

		public string Unit {
			get { return _unit; }
		}

		public int AccessMode {
			get { return _access_mode; }
		}

		public int DataSize {
			get { return _data_size; }
		}

		public int Channels {
			get { return _channels; }
		}

		public _DataType Type {
			get { return _data_type; }
		}

		/// <summary>
		/// The runtime type of the value passed in as min picks the native size: byte and sbyte use
		/// 1, short and ushort use 2, int, uint and float use 4, and double uses 8.
		/// size_of_variable is not used. min must not be null, because GetType runs outside the
		/// try. Any other type leaves min and max unchanged. A failing read throws.
		/// </summary>
		public void GetParameterRange( _TLDeviceChannel channel_id, ref object min, ref object max, int size_of_variable ) {

			// Serializes range reads on this instance, so two callers never use the same native
			// call at once.
			lock ( _parametersLock ) {

				TypeCode typeCode = System.Type.GetTypeCode( min.GetType() );

				IntPtr min_ptr = IntPtr.Zero;
				IntPtr max_ptr = IntPtr.Zero;

				byte[] minBytes = null;
				byte[] maxBytes = null;

				try {
					switch ( typeCode ) {
						case TypeCode.Byte:

							min_ptr = Marshal.AllocHGlobal( 1 );
							minBytes = new byte[1];

							max_ptr = Marshal.AllocHGlobal( 1 );
							maxBytes = new byte[1];


							// The native side writes the minimum and maximum into the two
							// unmanaged blocks. They are copied to managed arrays before being
							// freed.
							Wrapper.GetParameterRange( ParamRef, channel_id, min_ptr, max_ptr, 1 );

							Marshal.Copy( min_ptr, minBytes, 0, minBytes.Length );
							Marshal.Copy( max_ptr, maxBytes, 0, maxBytes.Length );

							min = minBytes[0];
							max = maxBytes[0];

							Marshal.FreeHGlobal( min_ptr );
							Marshal.FreeHGlobal( max_ptr );

							break;
						case TypeCode.SByte:

							min_ptr = Marshal.AllocHGlobal( 1 );
							minBytes = new byte[1];

							max_ptr = Marshal.AllocHGlobal( 1 );
							maxBytes = new byte[1];

							Wrapper.GetParameterRange( ParamRef, channel_id, min_ptr, max_ptr, 1 );

							Marshal.Copy( min_ptr, minBytes, 0, minBytes.Length );
							Marshal.Copy( max_ptr, maxBytes, 0, maxBytes.Length );

							min = (sbyte)minBytes[0];
							max = (sbyte)maxBytes[0];

							Marshal.FreeHGlobal( min_ptr );
							Marshal.FreeHGlobal( max_ptr );

							break;
						case TypeCode.UInt16:

							min_ptr = Marshal.AllocHGlobal( 2 );
							minBytes = new byte[2];

							max_ptr = Marshal.AllocHGlobal( 2 );
							maxBytes = new byte[2];

							Wrapper.GetParameterRange( ParamRef, channel_id, min_ptr, max_ptr, 2 );

							Marshal.Copy( min_ptr, minBytes, 0, minBytes.Length );
							Marshal.Copy( max_ptr, maxBytes, 0, maxBytes.Length );

							// BitConverter reads in machine byte order. On little-endian x86 the
							// bytes 0x10 0x00 read as 16.
							min = BitConverter.ToUInt16( minBytes, 0 );
							max = BitConverter.ToUInt16( maxBytes, 0 );

							Marshal.FreeHGlobal( min_ptr );
							Marshal.FreeHGlobal( max_ptr );

							break;
						case TypeCode.Int16:

							min_ptr = Marshal.AllocHGlobal( 2 );
							minBytes = new byte[2];

							max_ptr = Marshal.AllocHGlobal( 2 );
							maxBytes = new byte[2];

							Wrapper.GetParameterRange( ParamRef, channel_id, min_ptr, max_ptr, 2 );

							Marshal.Copy( min_ptr, minBytes, 0, minBytes.Length );
							Marshal.Copy( max_ptr, maxBytes, 0, maxBytes.Length );

							min = BitConverter.ToInt16( minBytes, 0 );
							max = BitConverter.ToInt16( maxBytes, 0 );

							Marshal.FreeHGlobal( min_ptr );
							Marshal.FreeHGlobal( max_ptr );

							break;
						case TypeCode.UInt32:

							min_ptr = Marshal.AllocHGlobal( Marshal.SizeOf( typeof( uint ) ) );
							minBytes = new byte[4];

							max_ptr = Marshal.AllocHGlobal( Marshal.SizeOf( typeof( uint ) ) );
							maxBytes = new byte[4];

							Wrapper.GetParameterRange( ParamRef, channel_id, min_ptr, max_ptr, 4 );

							Marshal.Copy( min_ptr, minBytes, 0, minBytes.Length );
							Marshal.Copy( max_ptr, maxBytes, 0, maxBytes.Length );

							min = BitConverter.ToUInt32( minBytes, 0 );
							max = BitConverter.ToUInt32( maxBytes, 0 );

							Marshal.FreeHGlobal( min_ptr );
							Marshal.FreeHGlobal( max_ptr );

							break;
						case TypeCode.Int32:

							min_ptr = Marshal.AllocHGlobal( 4 );
							minBytes = new byte[4];

							max_ptr = Marshal.AllocHGlobal( 4 );
							maxBytes = new byte[4];

							Wrapper.GetParameterRange( ParamRef, channel_id, min_ptr, max_ptr, 4 );

							Marshal.Copy( min_ptr, minBytes, 0, minBytes.Length );
							Marshal.Copy( max_ptr, maxBytes, 0, maxBytes.Length );

							min = BitConverter.ToInt32( minBytes, 0 );
							max = BitConverter.ToInt32( maxBytes, 0 );

							Marshal.FreeHGlobal( min_ptr );
							Marshal.FreeHGlobal( max_ptr );

							break;
						case TypeCode.Single:

							min_ptr = Marshal.AllocHGlobal( 4 );
							minBytes = new byte[4];

							max_ptr = Marshal.AllocHGlobal( 4 );
							maxBytes = new byte[4];

							Wrapper.GetParameterRange( ParamRef, channel_id, min_ptr, max_ptr, 4 );

							Marshal.Copy( min_ptr, minBytes, 0, minBytes.Length );
							Marshal.Copy( max_ptr, maxBytes, 0, maxBytes.Length );

							min = BitConverter.ToSingle( minBytes, 0 );
							max = BitConverter.ToSingle( maxBytes, 0 );

							Marshal.FreeHGlobal( min_ptr );
							Marshal.FreeHGlobal( max_ptr );

							break;
						case TypeCode.Double:

							min_ptr = Marshal.AllocHGlobal( 8 );
							minBytes = new byte[8];

							max_ptr = Marshal.AllocHGlobal( 8 );
							maxBytes = new byte[8];

							Wrapper.GetParameterRange( ParamRef, channel_id, min_ptr, max_ptr, 8 );

							Marshal.Copy( min_ptr, minBytes, 0, minBytes.Length );
							Marshal.Copy( max_ptr, maxBytes, 0, maxBytes.Length );

							min = BitConverter.ToDouble( minBytes, 0 );
							max = BitConverter.ToDouble( maxBytes, 0 );

							Marshal.FreeHGlobal( min_ptr );
							Marshal.FreeHGlobal( max_ptr );

							break;
					}

				} catch ( Exception ) {
					throw;
				}
			}
		}

		#region Dispose members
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
		/// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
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

			// Clearing ParamRef leaves a zero handle in it. Because disposed is set to true, a
			// second call does nothing.
			if ( !this.disposed ) {
				// If disposing equals true, dispose all managed
				// and unmanaged resources.

				// Release unmanaged resources.
				// If disposing is false, only the following code is executed.

				ParamRef = new HandleRef();
			}
			disposed = true;
		}
		#endregion
	}
}
