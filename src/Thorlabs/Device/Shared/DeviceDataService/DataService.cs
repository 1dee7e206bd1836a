using System;
using System.Windows;

namespace Thorlabs.Device.Shared.DeviceDataService
{
    /// <summary>
    /// Base of a device's data service. While a device is open, the calls given to Invoke and
    /// InvokeAsync run on the application's dispatcher (the view model's thread), in order.
    /// </summary>
    public abstract class DataService
    {
        private volatile bool isOpenForCalls;

        /// <summary>
        /// Handle of the open device; -1 while none is open.
        /// </summary>
        protected int deviceHandle = -1;

        public string SerialNO { get; set; }

        public bool IsConnected
        {
            get { return deviceHandle >= 0; }
        }

        public abstract int TryOpenDevice(string serialNo);

        public abstract int TryCloseDevice();

        /// <summary>
        /// Opens the service for calls.
        /// </summary>
        protected void StartQueueThread()
        {
            isOpenForCalls = true;
        }

        /// <summary>
        /// Closes the service for calls; a call after this throws.
        /// </summary>
        protected void StopQueueThread()
        {
            isOpenForCalls = false;
        }

        /// <summary>
        /// Runs the call on the dispatcher and returns its result after it ran. An exception of
        /// the call is thrown here.
        /// </summary>
        protected T Invoke<T>(Func<T> call)
        {
            CheckOpenForCalls();
            return Application.Current.Dispatcher.Invoke(call);
        }

        /// <summary>
        /// Queues the call on the dispatcher and returns at once. An exception of the call has no
        /// caller to go to and is dropped.
        /// </summary>
        protected void InvokeAsync(Action call)
        {
            CheckOpenForCalls();
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    call();
                }
                catch (Exception)
                {
                }
            }));
        }

        /// <summary>
        /// Throws InvalidOperationException when the service is closed for calls.
        /// </summary>
        private void CheckOpenForCalls()
        {
            if (!isOpenForCalls)
                throw new InvalidOperationException("No device is open.");
        }
    }
}
