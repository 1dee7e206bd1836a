// Handles exceptions from the SDK 
using System.Runtime.InteropServices;
using System.Text;

namespace BriveTix
{
    /// <summary>
    /// ErrorHandler provides exceptions for the device SDK.
    /// </summary>
    public class ErrorHandler
    {
        #region Wrapper
        private class Wrapper
        {
            /// <summary>
            /// Declared Ansi with best-fit mapping off, so the native text is marshalled as ANSI
            /// without substituting look-alike characters.
            /// </summary>
            [DllImport("TL_DeviceSDK.dll", EntryPoint = "GetError", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, BestFitMapping = false)]
            //Get the last error
            public static extern _ErrorStatus GetError(HandleRef obj_handle, StringBuilder info_buffer, int info_buffer_size);
        }
        #endregion Wrapper

        /// <summary>
        /// Asks the native library for the error state of hObj and hands back its message text
        /// along with the status.
        /// </summary>
        private static _ErrorStatus GetError(HandleRef hObj, out string strBuffer)
        {
            StringBuilder info_buffer = new StringBuilder(DotNetWrapper.StringLength);

            // The size passed matches the StringBuilder capacity, so the native call is told how
            // much room the buffer has.
            int info_buffer_size = DotNetWrapper.StringLength;
            _ErrorStatus status;
            // See if the error is reported by the SDK
            status = Wrapper.GetError(hObj, info_buffer, info_buffer_size);
            // Read whatever the status is, so on success this may be empty.
            strBuffer = info_buffer.ToString();
            return status;
        }

        public static void ThrowException(HandleRef hObj, string message)
        {
            string strBuffer;
            _ErrorStatus status = GetError(hObj, out strBuffer);
            // Returns without throwing when the SDK reports success.
            if (status != _ErrorStatus.TL_Success)
            {
                // The SDK text is joined directly in front of the caller's message, with no
                // separator.
                throw new tlException(strBuffer + message, status);
            }
        }
    }

}
