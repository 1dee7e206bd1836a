using System;
using System.Runtime.InteropServices;
using System.Text;

namespace BriveTix {
	/// <summary>
	/// Snapshot of a plugin module. Its name, path, vendor and product IDs and major and minor
	/// versions are read once in the constructor. Getters return those cached strings, so later
	/// changes on the native side are not seen.
	/// </summary>
	public class PluginModule : IDisposable {

		#region Wrapper Declaration

		private class Wrapper {
			[DllImport( "TL_DeviceSDK.dll", CallingConvention = CallingConvention.Cdecl, BestFitMapping = false, CharSet = CharSet.Ansi )]
			public static extern void GetModuleProperty( HandleRef hModule, _ModuleProperty propertySelection, StringBuilder info_buffer, ref int info_buffer_size );


			[DllImport( "TL_DeviceSDK.dll", CallingConvention = CallingConvention.Cdecl )]
			public static extern int NumDevices( HandleRef hModule );

			[DllImport( "TL_DeviceSDK.dll", CallingConvention = CallingConvention.Cdecl )]
			public static extern IntPtr GetPluginDevice( HandleRef hModule, int deviceIndex );
		}
		#endregion


		bool _disposed = false;

		HandleRef _moduleHandleRef;
		IntPtr _moduleHandle;
		string _name;
		string _path;
		string _vendorID;
		string _productID;
		string _major_version;
		string _minor_version;		

		public PluginModule( IntPtr moduleHandle ) {
			// The HandleRef keeps this wrapper alive during native calls. ModuleHandle keeps the
			// raw pointer as well.
			ModuleHandleRef = new HandleRef( this, moduleHandle );
			ModuleHandle = moduleHandle;

			// len goes to the native side by ref, so it is reset to DotNetWrapper.StringLength
			// before each property read.
			int len;

			//get module's name
			len = DotNetWrapper.StringLength;
			StringBuilder module_name = new StringBuilder( DotNetWrapper.StringLength );
			Wrapper.GetModuleProperty( ModuleHandleRef, _ModuleProperty.Module_Name, module_name, ref len );
			_name = module_name.ToString();

			//get module's path
			len = DotNetWrapper.StringLength;
			StringBuilder module_path = new StringBuilder( DotNetWrapper.StringLength );
			Wrapper.GetModuleProperty( ModuleHandleRef, _ModuleProperty.Module_Path, module_path, ref len );
			_path = module_path.ToString();

			//get module's vendorID
			len = DotNetWrapper.StringLength;
			StringBuilder vendor_id = new StringBuilder( DotNetWrapper.StringLength );
			Wrapper.GetModuleProperty( ModuleHandleRef, _ModuleProperty.Module_VendorID, vendor_id, ref len );
			_vendorID = vendor_id.ToString();

			//get module's product ID
			len = DotNetWrapper.StringLength;
			StringBuilder product_id = new StringBuilder( DotNetWrapper.StringLength );
			Wrapper.GetModuleProperty( ModuleHandleRef, _ModuleProperty.Module_ProductID, product_id, ref len );
			_productID = product_id.ToString();

			//get module's major version
			len = DotNetWrapper.StringLength;
			StringBuilder major_version = new StringBuilder( DotNetWrapper.StringLength );
			Wrapper.GetModuleProperty( ModuleHandleRef, _ModuleProperty.Module_MajorVersion, major_version, ref len );
			_major_version = major_version.ToString();

			//get module's minor version
			len = DotNetWrapper.StringLength;
			StringBuilder minor_version = new StringBuilder( DotNetWrapper.StringLength );
			Wrapper.GetModuleProperty( ModuleHandleRef, _ModuleProperty.Module_MinorVersion, minor_version, ref len );
			_minor_version = minor_version.ToString();
		}

		/// <summary>
		/// Private, so a module can only be built from a handle.
		/// </summary>
		private PluginModule() { }

		#region Public Access
		public string ModuleName {
			get { return _name; }
		}

		public string ModulePath {
			get { return _path; }
		}

		public string ModuleVendorID {
			get { return _vendorID; }
		}

		public string ModuleProductID {
			get { return _productID; }
		}

		public string ModuleMajorVersion {
			get { return _major_version; }
		}

		public string ModuleMinorVersion {
			get { return _minor_version; }
		}
		#endregion
		internal HandleRef ModuleHandleRef {
			get { return _moduleHandleRef; }
			set { _moduleHandleRef = value; }
		}

		public IntPtr ModuleHandle {
			get { return _moduleHandle; }
			set { _moduleHandle = value; }
		}

		#region Device Handling

		public int NumDevices() {
			return Wrapper.NumDevices( ModuleHandleRef );
		}

		/// <summary>
		/// Returns the raw device pointer, which TL_Device takes to read the device properties.
		/// </summary>
		public IntPtr GetDevice( int deviceIndex ) {
			return Wrapper.GetPluginDevice( ModuleHandleRef, deviceIndex );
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

			// Only ModuleHandleRef is cleared. ModuleHandle keeps the raw pointer, and NumDevices
			// or GetDevice called afterwards pass an empty HandleRef.
			if ( !this._disposed ) {
				// If disposing equals true, dispose all managed
				// and unmanaged resources.

				ModuleHandleRef = new HandleRef();

				// Release unmanaged resources.
				// If disposing is false, only the following code is executed.


			}

			_disposed = true;
		}

		#endregion
	}
}
