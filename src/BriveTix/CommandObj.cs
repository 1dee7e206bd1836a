using System;
using System.Runtime.InteropServices;

namespace BriveTix {
	/// <summary>
	/// Wraps one named device command, run with DeviceService.ExecuteCommand.
	/// </summary>
	public class CommandObj {
		#region Wrapper Declaration

		private class Wrapper {
			[DllImport( "TL_DeviceSDK.dll", CallingConvention = CallingConvention.Cdecl, BestFitMapping = false, CharSet = CharSet.Ansi )]
			public static extern void GetCommandHandle( HandleRef hDev, string command_name, ref IntPtr hCommand );
		}
		#endregion

		HandleRef commandRef;

		/// <summary>
		/// If no handle comes back for the name, CommandRef is an empty HandleRef and executing it
		/// fails.
		/// </summary>
		public CommandObj( TL_Device hDev, string commandName ) {
			IntPtr tempHandle = IntPtr.Zero;
			Wrapper.GetCommandHandle( hDev.DeviceHandleRef, commandName, ref tempHandle );
			CommandRef = tempHandle != IntPtr.Zero ? new HandleRef( this, tempHandle ) : new HandleRef();
		}

		public HandleRef CommandRef {
			get { return commandRef; }
			set { commandRef = value; }
		}
	}
}
