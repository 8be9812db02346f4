/*
 * Watches one directory on a background thread and passes each file that matches a wildcard filter
 * to a callback. Start creates a manual-reset stop event and the worker thread. The worker handles
 * files already present, then waits on the stop event and a Win32 change-notification handle,
 * rescanning whenever the handle fires and then rearming it. Stop sets the event, waits up to 60
 * seconds for the worker, aborts it after that, and closes the event. The watcher neither moves
 * nor remembers files, so each rescan passes every matching file to the callback again.
 */
using System;
using System.IO;
using DalnoVik.Diagnostics;
using System.Threading;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace DalnoVik.Io
{
    /// <summary>
    /// Contains file/directory change info
    /// </summary>
    internal class DirectoryWatcher
    {
        #region Custom delegates
        /// <summary>
        /// Delegate declaration to encapsulate the <see cref="DirectoryChangedDelegate"/> function.
        /// </summary>
        /// <remarks>
        /// This delegate maps to the function in the class that will handle the directory change event.
        /// </remarks>
        /// <param name="file">The changed file</param>
        public delegate void DirectoryChangedDelegate(string file);
        #endregion

        #region Wrappers for Native Methods

        /// <summary>
        /// Bits mirror the Win32 FILE_NOTIFY_CHANGE values; only the file-name bit is passed below,
        /// so creation, deletion and renames trigger a rescan but writes to existing files do not.
        /// </summary>
        [Flags]
        enum FileNotifyFilter
        {
            FileNotifyChangeFileName = 0x00000001,
            
            FileNotifyChangeDirName = 0x00000002,

            FileNotifyChangeAttributes = 0x00000004,

            FileNotifyChangeSize = 0x00000008,
            
            FileNotifyChangeLastWrite = 0x00000010,

            FileNotifyChangeLastAccess = 0x00000020,

            FileNotifyChangeCreation = 0x00000040,
            
            FileNotifyChangeSecurity = 0x00000100
        }

        /// <summary>
        /// Returns an invalid handle on failure; SetLastError lets Marshal.GetLastWin32Error read
        /// the error code afterwards.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        static extern SafeWaitHandle FindFirstChangeNotification(string path, bool sub, FileNotifyFilter filter);

        /// <summary>
        /// Rearms a handle after it was signalled; returns false on failure.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true, ExactSpelling = true)]
        static extern bool FindNextChangeNotification(SafeWaitHandle handle);

        /// <summary>
        /// Closes a change-notification handle, which needs this call instead of an ordinary handle
        /// close.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true, ExactSpelling = true)]
        static extern bool FindCloseChangeNotification(SafeWaitHandle handle);

        #endregion

        private string directory;
        /// <summary>
        /// The constructor always overwrites this default.
        /// </summary>
        private string filter = "*.*";
        private DirectoryWatcher.DirectoryChangedDelegate dirChangedDelegates;
        /// <summary>
        /// Created by Start and read by Stop, the wait loop and the per-file check in
        /// ProcessDirectory.
        /// </summary>
        private EventWaitHandle waitStop;

        private Thread workerThread;

        /// <summary>
        /// Initializes a new instance of the <see cref="T:FileSystemWatcher"></see> class.
        /// </summary>
        /// <param name="directory">The directory to see</param>
        /// <param name="filter">The file type, that what are you looking for</param>
        /// <param name="dirChangedDelegate">The delegate to fire when something happens</param>
        public DirectoryWatcher(string directory, string filter, DirectoryWatcher.DirectoryChangedDelegate dirChangedDelegate)
        {
            if (directory == null)
            {
                throw new ArgumentNullException("directory");
            }
            if (filter == null)
            {
                throw new ArgumentNullException("filter");
            }
            if (dirChangedDelegate == null)
            {
                throw new ArgumentNullException("dirChangedDelegate");
            }

            Tracer.LogEntrance("{0},{1}", directory, filter);

            // Checked after tracing entry, so a missing directory fails before any field is set.
            if (!Directory.Exists(directory))
                throw new DirectoryNotFoundException();

            this.directory = directory;
            this.filter = filter;
            // Adding to a null delegate field simply stores the callback.
            dirChangedDelegates += dirChangedDelegate;

            Tracer.LogExit();
        }

        /// <summary>
        /// Must be called before Stop, because Stop uses both objects created here.
        /// </summary>
        public void Start()
        {
            Tracer.LogEntrance();
            // Manual reset keeps the event set once it fires, so both WaitAny and the zero-timeout
            // poll observe it.
            waitStop = new EventWaitHandle(false, EventResetMode.ManualReset);
            workerThread = new Thread(new ThreadStart(ListenerThread));
            workerThread.Start();
            Tracer.LogExit();
        }

        public void Stop()
        {
            Tracer.LogEntrance();
            waitStop.Set();

            // Allows 60000 ms for a callback that is still running before aborting the thread.
            if (!workerThread.Join(60000))
            {
                workerThread.Abort();
            }
            waitStop.Close();
            Tracer.LogExit();
        }

        private void ListenerThread()
        {
            Tracer.LogEntrance();

            try
            {
                // The order matters: WaitAny returns the lowest signalled index, so the stop event
                // at 0 wins over a change at 1.
                WaitHandle[] waitHandles = new WaitHandle[]
                {
                    waitStop,
                    new EventWaitHandle( false,EventResetMode.ManualReset )
                };

                // Set up the initial notification.
                waitHandles[1].SafeWaitHandle.Close();
                // The event only wraps a handle; its own handle was closed just before, and false
                // means subdirectories are not watched.
                waitHandles[1].SafeWaitHandle = DirectoryWatcher.FindFirstChangeNotification(directory, false,
                DirectoryWatcher.FileNotifyFilter.FileNotifyChangeFileName);
                try
                {

                // If the handle could not be created, the error is logged and the thread ends
                // without scanning.
                if (waitHandles[1].SafeWaitHandle.IsInvalid)
                {
                    int err = Marshal.GetLastWin32Error();
                    Logger.LogToEventLog(string.Format("FindFirstChangeNotification failed with code {0}", err), System.Diagnostics.EventLogEntryType.Error);
                }
                else
                {
                    if (Tracer.Enabled)
                        Tracer.Log("Process existing files");
                    // The first scan runs before any wait, so files present before Start are also
                    // handled.
                    bool success = ProcessDirectory();
                    while (success)
                    {
                        if (Tracer.Enabled)
                            Tracer.Log("Wait for changes in directory or stop event...");
                        int index = WaitHandle.WaitAny(waitHandles);
                        if (index == 0)
                        {
                            //Die!
                            if (Tracer.Enabled)
                                Tracer.Log("Time to stop listening for changes in directory!");
                            break;
                        }
                        else if (index == 1)
                        {
                            if (Tracer.Enabled)
                                Tracer.Log("File change notifications received, process files");
                            // Returns false only when stop was seen between files.
                            success = ProcessDirectory();
                            if (!success)
                                break;
                        }
                        // Without rearming, the handle would stay signalled and WaitAny would
                        // return 1 again at once.
                        success = DirectoryWatcher.FindNextChangeNotification(waitHandles[1].SafeWaitHandle);
                        if (!success)
                        {
                            int err = Marshal.GetLastWin32Error();
                            Logger.LogToEventLog(string.Format("FindNextChangeNotification failed with code {0}", err), System.Diagnostics.EventLogEntryType.Error);
                            break;
                        }
                    }

                }
                }
                finally
                {
                    // Marking the handle invalid after the native close stops Close on the next
                    // line from releasing it a second time.
                    if (!waitHandles[1].SafeWaitHandle.IsInvalid)
                    {
                        DirectoryWatcher.FindCloseChangeNotification(waitHandles[1].SafeWaitHandle);
                        waitHandles[1].SafeWaitHandle.SetHandleAsInvalid();
                    }
                    waitHandles[1].Close();
                }
            }
            catch (ThreadAbortException ex)
            {
                // Reached when Stop aborts the thread after its 60-second wait.
                Logger.LogExceptionToEventLog(ex);
            }
            catch (Exception ex)
            {
                // Exceptions from the callback or GetFiles end the worker; no later changes are
                // processed.
                Logger.LogExceptionToEventLog(ex);
            }
            Tracer.LogExit();
        }

        /// <summary>
        /// Returns true when no files match or all were handled, and false only when stop is
        /// signalled.
        /// </summary>
        private bool ProcessDirectory()
        {
            Tracer.LogEntrance();
            // Get a list of files in the folder, see if any of them match our filter
            string[] files =
                System.IO.Directory.GetFiles(directory, filter, System.IO.SearchOption.TopDirectoryOnly);

            if (Tracer.Enabled)
                Tracer.Log("Number of files to process is '{0}', directory is '{1}', filter is '{2}'",
                    files.Length.ToString(), directory, filter);


            // The 500 ms pause runs once per scan, not per file.
            if (files.Length > 0)
            {
                //Wait for file to be finished
                System.Threading.Thread.Sleep(500);

                // Callbacks run one after another on the worker thread, so a slow callback delays
                // the next file.
                foreach (string file in files)
                {
                    if (Tracer.Enabled)
                        Tracer.Log("Processing file '{0}'.", file);
                    //Parse packet, store in datastore
                    dirChangedDelegates(file);
                    if (Tracer.Enabled)
                        Tracer.Log("File is now processed.");

                    // A zero timeout polls without blocking; stop is checked only between files.
                    bool stop = waitStop.WaitOne(0, false);
                    if (stop)
                    {
                        if (Tracer.Enabled)
                            Tracer.Log("Time to stop listening for changes in directory!");
                        return false;
                    }
                }
            }
            Tracer.LogExit();
            return true;
        }

    }
}
