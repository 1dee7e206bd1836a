using System;
using System.Runtime.InteropServices;
using System.Text;

namespace BriveTix {
	/// <summary>
	/// Wraps one named device array. Its name, unit, data type, dimensions and sizes are read once
	/// in the constructor and served from fields afterwards.
	/// </summary>
	public class ArrayObj {
		#region Wrapper Declaration

		private class Wrapper {
			#region Device Interface
			[DllImport( "TL_DeviceSDK.dll", CallingConvention = CallingConvention.Cdecl, BestFitMapping = false, CharSet = CharSet.Ansi )]
			public static extern void GetArrayHandle( HandleRef hDev, string array_name, ref IntPtr hArray );

			[DllImport( "TL_DeviceSDK.dll", CallingConvention = CallingConvention.Cdecl, BestFitMapping = false, CharSet = CharSet.Ansi )]
			public static extern void GetArrayProperty( HandleRef hArray, StringBuilder array_name, StringBuilder array_unit, StringBuilder data_type, ref int dimensions, ref int size1, ref int size2, ref int size3, ref int total_bytes );
			#endregion
		}
		#endregion

		bool disposed;
		HandleRef arrayRef;
		string _name;
		string _unit;
		int _dimensions;
		int _size1;
		int _size2;
		int _size3;
		int _total_bytes;
		_DataType _data_type = _DataType.NotApplicable;

		/// <summary>
		/// If no handle comes back for the name, ArrayRef is an empty HandleRef, Name and Unit stay
		/// null, the sizes stay 0 and Type stays NotApplicable.
		/// </summary>
		public ArrayObj( TL_Device hDev, string arrayName ) {
			IntPtr tempHandle = IntPtr.Zero;
			Wrapper.GetArrayHandle( hDev.DeviceHandleRef, arrayName, ref tempHandle );

			if ( tempHandle != IntPtr.Zero ) {
				ArrayRef = new HandleRef( this, tempHandle );

				// As for parameters, no buffer length is passed, so each buffer holds 32 characters.
				StringBuilder array_name = new StringBuilder( 32 );
				StringBuilder array_unit = new StringBuilder( 32 );
				StringBuilder array_data_type = new StringBuilder( 32 );

				Wrapper.GetArrayProperty( ArrayRef, array_name, array_unit, array_data_type, ref _dimensions, ref _size1, ref _size2, ref _size3, ref _total_bytes );

				_name = array_name.ToString();
				_unit = array_unit.ToString();
				switch ( array_data_type.ToString() ) {
					case "char": _data_type = _DataType.Char; break;
					case "unsigned char": _data_type = _DataType.UChar; break;
					case "short": _data_type = _DataType.Short; break;
					case "unsigned short": _data_type = _DataType.UShort; break;
					case "int": _data_type = _DataType.Int32; break;
					case "unsigned int": _data_type = _DataType.UInt32; break;
					case "float": _data_type = _DataType.Float; break;
					case "double": _data_type = _DataType.Double; break;
				}
			} else {
				ArrayRef = new HandleRef();
			}
		}

		public HandleRef ArrayRef {
			get { return arrayRef; }
			set { arrayRef = value; }
		}

		public string Name {
			get { return _name; }
		}

		public string Unit {
			get { return _unit; }
		}

		public _DataType Type {
			get { return _data_type; }
		}

		public int Dimensions {
			get { return _dimensions; }
		}

		/// <summary>
		/// Number of elements in the first dimension; for the byte arrays of the SA201B this is the
		/// buffer length in bytes.
		/// </summary>
		public int Size1 {
			get { return _size1; }
		}

		public int Size2 {
			get { return _size2; }
		}

		public int Size3 {
			get { return _size3; }
		}

		public int TotalBytes {
			get { return _total_bytes; }
		}

		#region Dispose members
		/// <summary>
		/// Clears ArrayRef. A second call does nothing.
		/// </summary>
		public void Dispose() {
			if ( !disposed ) {
				ArrayRef = new HandleRef();
			}
			disposed = true;
		}
		#endregion
	}
}
