/*
 * Runs a delegate on its own named thread and gives that delegate a cancellation signal it can
 * wait on. The constructors store either the parameterless or the parameterized delegate and point
 * the thread at a matching wrapper; if the delegate throws, the wrapper ends the whole process.
 * Start resets the shared CancelEvent before launching the thread. Join sets that event, waits for
 * the thread to finish and then disposes, which closes the event. A worker body that calls WaitOne
 * gets true once Join has signalled.
 */
using System;
using System.Threading;

namespace Igc2GoogleEarth
{
    public class WorkerThread : IDisposable
    {
        /// <summary>
        /// An AutoResetEvent lets one WaitOne through per Set and then resets itself, so each
        /// cancel signal is seen by one wait only. Dispose closes it and sets this field to null.
        /// </summary>
        internal AutoResetEvent CancelEvent = new AutoResetEvent(false);
        private Thread workThread;
        private ThreadStart originalThreadStart;
        /// <summary>
        /// Each constructor sets only one of these two delegate fields, the one that matches the
        /// wrapper its thread runs.
        /// </summary>
        private ParameterizedThreadStart originalParameterizedThreadStart;
        public WorkerThread(string name, ParameterizedThreadStart start)
        {
            this.originalParameterizedThreadStart = start;
            this.workThread = new Thread(ParameterizedThreadStartWrapper);
            this.workThread.Name = name;
        }
        public WorkerThread(string name, ThreadPriority priority, ParameterizedThreadStart start)
        {
            this.originalParameterizedThreadStart = start;
            this.workThread = new Thread(ParameterizedThreadStartWrapper);
            this.workThread.Name = name;
            this.workThread.Priority = priority;
        }
        public WorkerThread(string name, ThreadStart start)
        {
            this.originalThreadStart = start;
            this.workThread = new Thread(ThreadStartWrapper);
            this.workThread.Name = name;
        }
        public WorkerThread(string name, ThreadPriority priority, ThreadStart start)
        {
            this.originalThreadStart = start;
            this.workThread = new Thread(ThreadStartWrapper);
            this.workThread.Name = name;
            this.workThread.Priority = priority;
        }
        public WorkerThread(string name, ParameterizedThreadStart start, int maxStackSize)
        {
            this.originalParameterizedThreadStart = start;
            this.workThread = new Thread(ParameterizedThreadStartWrapper, maxStackSize);
            this.workThread.Name = name;
        }
        public WorkerThread(string name, ThreadStart start, int maxStackSize)
        {
            this.originalThreadStart = start;
            this.workThread = new Thread(ThreadStartWrapper, maxStackSize);
            this.workThread.Name = name;
        }

        /// <summary>
        /// Blocks until Join sets the event and then returns true. The timeout overloads return
        /// false when time runs out, so a loop can call WaitOne(100) and stop on true.
        /// </summary>
        virtual public bool WaitOne()
        {
            return this.CancelEvent.WaitOne();
        }
        virtual public bool WaitOne(int millisecondsTimeout)
        {
            return this.CancelEvent.WaitOne(millisecondsTimeout);
        }
        virtual public bool WaitOne(TimeSpan timeout)
        {
            return this.CancelEvent.WaitOne(timeout);
        }
        virtual public bool WaitOne(int millisecondsTimeout, bool exitContext)
        {
            return this.CancelEvent.WaitOne(millisecondsTimeout, exitContext);
        }
        virtual public bool WaitOne(TimeSpan timeout, bool exitContext)
        {
            return this.CancelEvent.WaitOne(timeout, exitContext);
        }
        public void Start()
        {
            // Clearing any earlier signal keeps the worker from seeing a cancellation at its first
            // wait. A Thread object can be started only once, so a second Start throws.
            this.CancelEvent.Reset();
            this.workThread.Start();
        }
        public void Start(object parameter)
        {
            this.CancelEvent.Reset();
            this.workThread.Start(parameter);
        }
        public void Join()
        {
            // The event is set first so a worker waiting in WaitOne wakes up and can return. The
            // event is closed only after the thread has ended.
            this.CancelEvent.Set();
            this.workThread.Join();
            this.Dispose();
        }
        public ThreadPriority Priority
        {
            get { return this.workThread.Priority; }
            set { this.workThread.Priority = value; }
        }
        /// <summary>
        /// Disposes only when the thread has ended; a worker still running keeps its CancelEvent.
        /// </summary>
        public bool Join(int millisecondsTimeout)
        {
            this.CancelEvent.Set();
            bool ret = this.workThread.Join(millisecondsTimeout);
            if (ret)
            {
                this.Dispose();
            }
            return ret;
        }
        public bool Join(TimeSpan timeout)
        {
            this.CancelEvent.Set();
            bool ret = this.workThread.Join(timeout);
            if (ret)
            {
                this.Dispose();
            }
            return ret;
        }

        /// <summary>
        /// Builds a message from the thread name and the exception message, adding the source and
        /// the stack trace when they are non-empty. Environment.FailFast then ends the process at
        /// once, without running finally blocks or finalizers.
        /// </summary>
        private void ErrorMessage(Exception ex)
        {
            string msg = "Ausnahme in Thread: " +
                          this.workThread.Name +
                          "\n" +
                          ex.Message;
            if (ex.Source.Length > 0)
            {
                msg = msg + "\nQuelle: " + ex.Source;
            }
            if (ex.StackTrace.Length > 0)
            {
                msg = msg + "\nAufrufliste: " + ex.StackTrace;
            }

            Environment.FailFast(msg);
        }

        /// <summary>
        /// Exceptions from the delegate never leave the thread, because ErrorMessage terminates the
        /// process instead.
        /// </summary>
        private void ParameterizedThreadStartWrapper(object obj)
        {
            try
            {
                this.originalParameterizedThreadStart(obj);
            }
            catch (Exception ex)
            {
                ErrorMessage(ex);
            }
        }

        private void ThreadStartWrapper()
        {
            try
            {
                this.originalThreadStart();
            }
            catch (Exception ex)
            {
                ErrorMessage(ex);
            }
        }

        #region IDisposable Members
        private bool isDisposed = false;
        ~WorkerThread()
        {
            Dispose(false);
        }
        /// <summary>
        /// Only the explicit Dispose path closes CancelEvent. The finalizer passes false and only
        /// marks the object disposed, and isDisposed makes any later call do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!isDisposed)
            {
                if (disposing)
                {
                    if (CancelEvent != null)
                    {
                        CancelEvent.Close();
                        CancelEvent = null;
                    }
                }
                isDisposed = true;
            }
        }
        public void Dispose()
        {
            Dispose(true);
            // The event is already closed at this point, so the finalizer has no work left to do.
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
