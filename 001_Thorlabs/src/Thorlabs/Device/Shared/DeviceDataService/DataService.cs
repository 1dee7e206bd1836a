using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

namespace Thorlabs.Device.Shared.DeviceDataService
{
    /// <summary>
    /// Base of a device's data service. While a device is open, one queue thread runs the calls
    /// given to Invoke and InvokeAsync one after another, in order.
    /// </summary>
    public abstract class DataService
    {
        private BlockingCollection<Action> queue;
        private Thread queueThread;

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
        /// Starts the queue thread; does nothing when it already runs.
        /// </summary>
        protected void StartQueueThread()
        {
            if (queue != null)
                return;
            BlockingCollection<Action> calls = new BlockingCollection<Action>();
            queueThread = new Thread(() =>
            {
                foreach (Action call in calls.GetConsumingEnumerable())
                    call();
            });
            queueThread.IsBackground = true;
            queueThread.Name = "DataService queue";
            queue = calls;
            queueThread.Start();
        }

        /// <summary>
        /// Takes no more calls and waits until the ones already queued have run.
        /// </summary>
        protected void StopQueueThread()
        {
            if (queue == null)
                return;
            queue.CompleteAdding();
            queueThread.Join();
            queue = null;
            queueThread = null;
        }

        /// <summary>
        /// Runs the call on the queue thread and returns its result after it ran. An exception of
        /// the call is thrown here.
        /// </summary>
        protected T Invoke<T>(Func<T> call)
        {
            TaskCompletionSource<T> done = new TaskCompletionSource<T>();
            Enqueue(() =>
            {
                try
                {
                    done.SetResult(call());
                }
                catch (Exception e)
                {
                    done.SetException(e);
                }
            });
            return done.Task.GetAwaiter().GetResult();
        }

        /// <summary>
        /// Queues the call and returns at once. An exception of the call has no caller to go to
        /// and is dropped, so the queue thread keeps running.
        /// </summary>
        protected void InvokeAsync(Action call)
        {
            Enqueue(() =>
            {
                try
                {
                    call();
                }
                catch (Exception)
                {
                }
            });
        }

        /// <summary>
        /// Throws InvalidOperationException when no queue thread runs or it is stopping.
        /// </summary>
        private void Enqueue(Action call)
        {
            BlockingCollection<Action> calls = queue;
            if (calls == null)
                throw new InvalidOperationException("No device is open.");
            calls.Add(call);
        }
    }
}
