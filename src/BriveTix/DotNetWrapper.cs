using System;
using System.Runtime.InteropServices;
using System.Text;

namespace BriveTix {
	/// <summary>
	/// Shared settings of the wrapper: the string buffer size used with the SDK and the base
	/// directories the application works in.
	/// </summary>
	public static class DotNetWrapper {

		#region Wrapper Declaration

		private class Wrapper {
			[DllImport( "TL_DeviceSDK.dll", CallingConvention = CallingConvention.Cdecl, BestFitMapping = false, CharSet = CharSet.Ansi )]
			public static extern void GetAppDirectory( StringBuilder info_buffer, ref int info_buffer_size );
		}

		#endregion

		/// <summary>
		/// Capacity of every string buffer handed to the SDK and the size passed with it. It holds
		/// the longest property the SDK returns, the device paths included.
		/// </summary>
		public const int StringLength = 256;

		/// <summary>
		/// The software installation directory, as the SDK reports it.
		/// </summary>
		public static string InstallationPath {
			get {
				int len = StringLength;
				StringBuilder info = new StringBuilder( StringLength );
				Wrapper.GetAppDirectory( info, ref len );
				return info.ToString();
			}
		}

		/// <summary>
		/// The user's application data folder (roaming), where per-device settings are kept.
		/// </summary>
		public static string ApplicationDataDirectory {
			get { return Environment.GetFolderPath( Environment.SpecialFolder.ApplicationData ); }
		}

		/// <summary>
		/// The user's documents folder, where exported files go.
		/// </summary>
		public static string UserDataDirectory {
			get { return Environment.GetFolderPath( Environment.SpecialFolder.MyDocuments ); }
		}
	}
}
