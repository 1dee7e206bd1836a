using System;
using System.Runtime.InteropServices;
using System.Text;

namespace BriveTix {

	/// <summary>
	/// Process-wide singleton. Creating it opens the native plugin manager, so every new instance
	/// calls OpenPluginManager again.
	/// </summary>
	public class PluginManager : IDisposable {
		#region Wrapper Declaration

		private class Wrapper {
			#region Device Interface

			[DllImport("TL_DeviceSDK.dll", CallingConvention = CallingConvention.Cdecl, BestFitMapping = false, CharSet = CharSet.Ansi)]
			public static extern void OpenPluginManager();

			[DllImport("TL_DeviceSDK.dll", CallingConvention = CallingConvention.Cdecl, BestFitMapping = false, CharSet = CharSet.Ansi)]
			public static extern void RegisterDeviceChangeNotification(DeviceChangeNotification_EventHandler eventHandler, ref UInt32 handlerID);

			[DllImport("TL_DeviceSDK.dll", CallingConvention = CallingConvention.Cdecl, BestFitMapping = false, CharSet = CharSet.Ansi)]
			public static extern void UnregisterDeviceChangeNotification(UInt32 handlerID);


			[DllImport("TL_DeviceSDK.dll", CallingConvention = CallingConvention.Cdecl, BestFitMapping = false, CharSet = CharSet.Ansi)]
			public static extern void GetSDKPropertyString(_SDKProperty propertySel, StringBuilder info_buffer, ref int info_buffer_size);

			[DllImport("TL_DeviceSDK.dll", CallingConvention = CallingConvention.Cdecl, BestFitMapping = false, CharSet = CharSet.Ansi)]
			public static extern void GetAppDirectory(StringBuilder info_buffer, ref int info_buffer_size);

			#endregion

			#region Plugin Manager

			[DllImport("TL_DeviceSDK.dll", CallingConvention = CallingConvention.Cdecl)]
			public static extern int NumAvailablePluginModules();

			[DllImport("TL_DeviceSDK.dll", CallingConvention = CallingConvention.Cdecl, BestFitMapping = false, CharSet = CharSet.Ansi)]
			public static extern IntPtr GetPluginModule( int moduleIndex );

			#endregion
		}

		#endregion

		private static PluginManager instance;

		private bool disposed;

		private PluginManager() {
			Wrapper.OpenPluginManager();
		}

		/// <summary>
		/// An empty static constructor stops the type being marked beforefieldinit, so the static
		/// field is set up no earlier than first use.
		/// </summary>
		static PluginManager() { }

		/// <summary>
		/// Created on first access. After Dispose, instance is null, so the next access builds a
		/// new one and reopens the plugin manager.
		/// </summary>
		public static PluginManager Instance {
			get {
				if ( instance == null ) {
					instance = new PluginManager();
				}
				return instance;
			}
		}

		#region SDK Properties

		/// <summary>
		/// The buffer capacity and the length passed by ref both come from
		/// DotNetWrapper.StringLength. len is rebuilt on every call because the native side may
		/// change it.
		/// </summary>
		public string SoftwareInstallationDirectory {
			get {
				int len = DotNetWrapper.StringLength;
				StringBuilder info = new StringBuilder( DotNetWrapper.StringLength );
				Wrapper.GetAppDirectory( info, ref len );
				return info.ToString();
			}
		}

		public string SDK_MajorVersion {
			get {
				int len = DotNetWrapper.StringLength;
				StringBuilder info = new StringBuilder( DotNetWrapper.StringLength );
				Wrapper.GetSDKPropertyString( _SDKProperty.SDK_MajorVersion, info, ref len );
				return info.ToString();
			}
		}

		public string SDK_MinorVersion {
			get {
				int len = DotNetWrapper.StringLength;
				StringBuilder info = new StringBuilder( DotNetWrapper.StringLength );
				Wrapper.GetSDKPropertyString( _SDKProperty.SDK_MinorVersion, info, ref len );
				return info.ToString();
			}
		}

		#endregion
		

		#region Device Handling

		public int NumAvailablePluginModules() {
			return Wrapper.NumAvailablePluginModules();
		}

		public IntPtr GetPluginModule( int moduleIndex ) {
			return Wrapper.GetPluginModule( moduleIndex );
		}



		#region HotPlug Notification

		/// <summary>
		/// handlerID is filled in by the native side and must be kept for
		/// UnregisterDeviceChangeNotification. The caller must keep the delegate referenced while
		/// it is registered, because the marshaller only keeps it alive for the length of this
		/// call.
		/// </summary>
		public void RegisterDeviceChangeNotification( DeviceChangeNotification_EventHandler eventHandler, ref uint handlerID ){
			Wrapper.RegisterDeviceChangeNotification( eventHandler, ref handlerID );
		}

		public void UnregisterDeviceChangeNotification( uint handlerID ) {
			Wrapper.UnregisterDeviceChangeNotification( handlerID );
		}
		#endregion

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
		/// <param name="disposing">true to release both managed and unmanaged 
		/// resources; false to release only unmanaged resources.</param>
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

			// Only drops the static reference, so the next Instance access creates a fresh
			// manager.
			if ( !this.disposed ) {
				// If disposing equals true, dispose all managed
				// and unmanaged resources.

				instance = null;

				// Release unmanaged resources.
				// If disposing is false, only the following code is executed.


			}

			disposed = true;
		}

		#endregion
	}
}
