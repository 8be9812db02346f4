/*
 * Keeps the list of directory objects chosen for a scan, using a dictionary keyed on each object's
 * lower-cased LDAP path so the same object is never listed twice. Objects can be added from a
 * directory container, from a name, or from a text file. A file import parses one name per line
 * and starts one worker thread per name, with a semaphore capping how many run at once. Each
 * worker resolves its name and reports through ObjectImported, which moves onto the list view's
 * thread, updates the counters and shows one summary when the last name is done. The constructor
 * lets the subclass build the scan properties and then overlays the column settings saved under
 * the current user's registry; WriteSettingsToRegistry stores them again.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Collections;
using System.Collections.Specialized;
using System.DirectoryServices;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using DalnoVik.Diagnostics;
using DalnoVik.Net.ActiveDirectory;
using DalnoVik.Threading;
using Microsoft.Win32;

namespace EvleTra.ActiveDirectoryJanitor
{
	/// <summary>
	/// Summary description for ScanOperationBase.
	/// </summary>
	internal abstract class ScanOperationBase
	{
		#region Fields
		
		// Local members
		private ArrayList scanProperties;
		/// <summary>
		/// Actions registered through AddAction; the Actions getter hands out this same list, so
		/// callers can change it directly.
		/// </summary>
		private ArrayList actions = new ArrayList();
		/// <summary>
		/// Keys are the lower-cased LdapPath of every object now in the selection list. Values are
		/// never read (null or ""), so only membership matters, and paths that differ only in case
		/// count as the same object.
		/// </summary>
		private StringDictionary scanObjects;
		private IWin32Window owner;
        /// <summary>
        /// State for the file import in progress, reset by AddObjectsFromFile and updated by
        /// ObjectImported. The import is finished when the current count reaches the total.
        /// </summary>
        private int currentImportTotalCount;
        private int currentImportSucceededCount;
        private int currentImportFailedCount;
        private int currentImportCurrentCount;
        /// <summary>
        /// Starts true and is set again by every add or remove; nothing in this class clears it.
        /// </summary>
        private bool selectionIsDirty = true;
		private AdjDomain currentDomain;

        private Bitmap searchImage;
		private bool clearSelection;
		#endregion

		#region Class members
		/// <summary>
		/// Must fill scanProperties, because the constructor calls it before
		/// ReadSettingsFromRegistry, which only adjusts properties that are already in the list.
		/// </summary>
		protected abstract void InitializeProperties();

		public abstract Bitmap ObjectImage { get; }
		public abstract Bitmap ObjectImageDisabled { get; }
		public abstract Bitmap ObjectImageAborted { get; }

		public abstract PropertyScannerBase CreatePropertyScanner(AdObjectName scanObject, int dcRetryCount);
		protected abstract ArrayList GetAdObjectsFromAdContainer(ADContainer container, bool recursive);
		/// <summary>
		/// Called on file-import worker threads; a null result or an exception is counted as a
		/// failed name.
		/// </summary>
		protected abstract AdObjectName GetAdObjectFromName(string name);

        protected abstract int ScanObjectIconIndex { get; }
        public abstract int ScanObjectIconIndex2 { get; }
		public abstract string GetUserMessage(UserMessages message);
        /// <summary>
        /// May return null, which AddObjectsFromName treats as no matches.
        /// </summary>
        protected abstract AdObjectName[] GetAdObjectsNamesFromName(string name);
		#endregion
		#region Constructors/destructors/dispose
        public ScanOperationBase()
		{
            scanObjects = new StringDictionary();
			currentDomain = DomainManager.LocalDomain;
			scanProperties = new ArrayList();
			
			// Set common images
			using(Stream s = Assembly.GetExecutingAssembly().GetManifestResourceStream("EvleTra.ActiveDirectoryJanitor.Images.search.png"))
			{
				// Copying into a new Bitmap breaks the bitmap's tie to the resource stream, which
				// is disposed when the using block ends.
				using(Bitmap tmp = new Bitmap(s)) searchImage = new Bitmap(tmp);
			}

			// Initialize the scan properties
			InitializeProperties();

			// Read the properties from the registry (overwriting the defaults)
			ReadSettingsFromRegistry();
		}

		public Bitmap SearchImage
		{
			get { return searchImage; }
		}
		#endregion
		#region Properties

		public bool ClearSelection
		{
			get	 { return clearSelection; }
			set	 { clearSelection = value; }
		}

		public void AddAction(ActionBase action)  
		{
			actions.Add(action);
		}
		public ArrayList Actions  
		{
			get
			{
				return actions;
			}
		}

		public ArrayList ScanProperties
		{
			get
			{
				return scanProperties;
			}
		}
		#endregion
		#region Methods

        /// <summary>
        /// Chains to the default constructor, so images and settings are loaded before the owner is
        /// stored. The owner is the parent window for every message box shown here.
        /// </summary>
        public ScanOperationBase(IWin32Window owner)
            : this()
		{
            this.owner = owner;
        }

		public void AddScanProperty(ScanProperty property)
		{
			scanProperties.Add(property);
		}

        public IWin32Window Owner
        {
            get
            {
                return owner;
            }
            set
            {
                owner = value;
            }
        }

        public bool SelectionIsDirty
		{
			get	 { return selectionIsDirty; }
			set	 { selectionIsDirty = value; }
		}

		public AdjDomain CurrentDomain
		{
			get	 
			{ 
				return currentDomain; 
			}
			set	
			{ 
				currentDomain = value; 
			}
		}

        /// <summary>
        /// Skips objects whose path is already selected and adds the rest in a single AddRange. Any
        /// exception is shown in an error dialog and not rethrown.
        /// </summary>
        public void AddObjectsFromAd(ADContainer container, bool recursive, ListView lsvSelected)
        {
            try
            {
                ArrayList objects = GetAdObjectsFromAdContainer(container, recursive);

                // Sized for the worst case and trimmed later: with 5 objects of which 2 are
                // already selected, i ends at 3 and only 3 items are added.
                ListViewItem[] objectsToAdd = new ListViewItem[objects.Count];
                int i = 0;

                foreach (AdObjectName obj in objects)
                {
                    // The key is added straight away, so a path repeated within the same batch is
                    // also skipped.
                    if (!scanObjects.ContainsKey(obj.LdapPath.ToLower()))
                    {
                        ListViewItem item = new ListViewItem(obj.Name, ScanObjectIconIndex);
                        item.Tag = obj;

                        objectsToAdd[i] = item;

                        scanObjects.Add(obj.LdapPath.ToLower(), null);
                        SelectionIsDirty = true;

                        i++;
                    }
                }

                ListViewItem[] objectsToAdd2 = new ListViewItem[i];
                for (int j = 0; j <= i - 1; j++)
                {
                    objectsToAdd2[j] = objectsToAdd[j];
                }
                lsvSelected.Items.AddRange(objectsToAdd2);

                if (i > 0)
                {
                    // The count and container name fill the subclass's message; no message is
                    // shown when nothing new was added.
                    MessageBox.Show(owner, string.Format(GetUserMessage(UserMessages.ObjectsAddedFromOu) , i, container.Name),
                        string.Format(GetUserMessage(UserMessages.ObjectsAddedFromOuCaption)),
                        MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                }
            }
            catch (Exception ex)
            {
                DalnoVik.Diagnostics.ErrorDialog.DisplayError(owner, ex, "An error occured when adding the objects.");
            }
        }

        /// <summary>
        /// Get the thread count for importing from a file
        /// </summary>
        private int ImportFromFileThreadCount
        {
            get
            {
                // Falls back to 20 when the machine-wide key is missing or its value is absent or
                // not a number. A missing value makes ToString throw, and the empty catch keeps
                // the default.
                int threads = 20;
                RegistryKey pLocalMachineKey = Microsoft.Win32.Registry.LocalMachine;
                RegistryKey pRunKey = null;
				
                pRunKey = pLocalMachineKey.OpenSubKey(@"Software\DalnoVik\Active Directory Janitor");
                if (pRunKey != null) 
                {
                    try
                    {
                        threads = int.Parse(pRunKey.GetValue("FileImportFileCount").ToString());
                    }
                    catch
                    {
                    }
                    finally
                    {
                        pRunKey.Close();
                    }
                }

                return threads;
            }
        }

        /// <summary>
        /// Determine the encoding of the specified file by reading it
        /// </summary>
        /// <returns></returns>
        private Encoding DetermineFileEncoding(string fileName)
        {
            // StreamReader detects a byte-order mark only once it starts reading, so the whole
            // file is read before CurrentEncoding is checked.
            StreamReader sr = new StreamReader(fileName, true);
            sr.ReadToEnd();	// we need to read the file to detect encoding.
            Encoding enc = sr.CurrentEncoding;
            sr.Close();

            return enc;
        }

        /// <summary>
        /// Determines a text file's encoding by reading is BOM
        /// </summary>
        /// <exception cref="System.IO.IOException"><paramref name="path">file</paramref> is a directory-or-<see cref="fileName">fileName</see> is invalid (e.g. it is on an unmapped drive).</exception>
        /// <exception cref="System.ArgumentException"><paramref name="path">file</paramref> is a zero-length <see cref="String">String</see>, contains only white space, or contains one or more invalid characters.</exception>
        /// <exception cref="System.ArgumentNullException"><paramref name="path">file</paramref> is <b>null</b>.</exception>
        /// <exception cref="System.UnauthorizedAccessException"><see cref="fileName">fileName</see> specified a directory.</exception>
        /// <exception cref="System.Security.SecurityException">The caller does not have the required permission.</exception>
        /// <param name="fileName">Name of the text file</param>
        /// <returns>Returns the encoding</returns>
        private Encoding GetFileEncoding(string fileName)
        {
            FileStream sr = null;

            // ASCII is returned when the stream can't seek or none of the byte-order marks below
            // match; any match returns Encoding.Unicode.
            Encoding encoding = Encoding.ASCII;

            try
            {
                sr = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read);

                // Determine the file's encoding

                // If we can seek, read the BOM bytes, otherwise return a default of ANSI=ASCII
                if (sr.CanSeek)
                {
                    // Read the magic
                    byte[] buffer = new byte[4];
                    // If the file is shorter than four bytes, the unread buffer slots stay zero
                    // and the checks run against them.
                    sr.Read(buffer, 0, 4);

                    // Does the file start with a Unicode BOM?
                    if ((buffer[0] == 0xEF) && (buffer[1] == 0xBB) && (buffer[2] == 0xBF)
                        || (buffer[0] == 0xFF) && (buffer[1] == 0xFE)
                        || (buffer[0] == 0xFE) && (buffer[1] == 0xFF)
                        || (buffer[0] == 0x00) && (buffer[1] == 0x00) && (buffer[2] == 0xFE) && (buffer[3] == 0xFF)
                        )
                	{
                        encoding = Encoding.Unicode;
                    }
                    else
                        encoding = Encoding.ASCII;;
                }
            }
            finally
            {
                // sr is still null when the FileStream constructor throws, so the guard keeps the
                // finally from throwing a second time.
                if (sr != null)
	             {
                    sr.Close();
                }
            }

            return encoding;
        }

        /// <summary>
        /// Returns as soon as every worker has been started, without waiting for them. The result
        /// arrives later through ObjectImported and onImportCompleted. The file is read with the
        /// system ANSI code page unless it has a byte-order mark.
        /// </summary>
        public void AddObjectsFromFile(string fileName, bool excludeFirstLine, ListView lsvSelected, OnFileImportCompleted onImportCompleted, ProgressBar progFileImport)
        {
            Tracer.LogEntrance();
            using (StreamReader sr = new StreamReader(fileName, Encoding.Default, true))
            {
                string line;
                // Matches the first tab, space, comma or semicolon (or newline), so the name is
                // whatever comes before it, which is the leftmost column.
                Regex r = new Regex(@"[\n\t ,;]");

                line = sr.ReadLine();

                if (excludeFirstLine && line != null)
                {
                    line = sr.ReadLine();
                }

                ArrayList names = new ArrayList();
                Match m;
                string name;

                Tracer.Log("Enumerating the file looking for matching object names.");

                // Enumarate the file and find all valid object names
                while (line != null)
                {
                    m = r.Match(line);
                    // Index > 0 means text comes before the first separator. Example: "pc01",Sales
                    // matches the comma at index 6, giving "pc01" and then pc01 once the quotes
                    // are removed. A separator at index 0 falls to the branch below.
                    if (m.Success && m.Index > 0)
                    {
                        name = line.Substring(0, m.Index);
                        name = name.Replace(@"""", "");
                        name = name.Trim();
                        // Make sure that we don't add a blank name. This can
                        // happen if the string starts with a space.
                        if (name != "")
                        {
                            names.Add(name);
                        }
                    }
                    else if (line != "")
                    {
                        name = line.Replace(@"""", "");
                        name = name.Trim();
                        // Make sure that we don't add a blank name. This can
                        // happen if the string starts with a space.
                        if (name != "")
                        {
                            names.Add(name);
                        }
                    }
                    line = sr.ReadLine();
                }

                Tracer.Log(names.Count.ToString() + " object names found in file.");

                // The counters are reset before any worker starts, so ObjectImported compares
                // against the right total. With zero names no worker runs, so neither the summary
                // nor onImportCompleted is reached.
                currentImportTotalCount = names.Count;
                currentImportCurrentCount = 0;
                currentImportSucceededCount = 0;
                currentImportFailedCount = 0;
                // Each ObjectImported call advances the bar by one, so it fills exactly when every
                // name has reported.
                progFileImport.Maximum = names.Count;
                progFileImport.Value = 0;

                // The name includes the calling thread's id, and the capacity comes from
                // ImportFromFileThreadCount. Every worker releases its slot in a finally block.
                DalnoVik.Threading.Semaphore sem = new DalnoVik.Threading.Semaphore("_ADJanitorFileImport" + System.Threading.Thread.CurrentThread.ManagedThreadId.ToString(), ImportFromFileThreadCount);
                
                // For each found object name, find the matching object in the
                // Active Directory and add it
                foreach (string tmpName in names)
                {
                    Tracer.Log("Spawning worker thread for object name " + tmpName);

                    ObjectAdder adder = new ObjectAdder(tmpName, lsvSelected, new OnObjectImported(ObjectImported), onImportCompleted, progFileImport, this, sem);
                    // Taken before the thread starts, so this loop blocks once the limit of
                    // workers are running and continues as each one finishes.
                    sem.take();
                    
                    Thread t = new Thread(new ThreadStart(adder.AddObject));
                    t.Name = tmpName;
                    t.Start();
                }
            }

            Tracer.LogExit();
        }

        /// <summary>
        /// Holds one name plus everything the callback needs, so a parameterless ThreadStart can
        /// run the lookup.
        /// </summary>
        private class ObjectAdder
        {
            private string name;
            private OnObjectImported onObjectImported;
            private OnFileImportCompleted onFileImportCompleted;
            private ScanOperationBase scanOperation;
            private DalnoVik.Threading.Semaphore semaphore;
            private ProgressBar progFileImport;
            private ListView lsvSelected;

            public ObjectAdder(string name, ListView lsvSelected, OnObjectImported onObjectImported, OnFileImportCompleted onFileImportCompleted, ProgressBar progFileImport, ScanOperationBase scanOperation, DalnoVik.Threading.Semaphore semaphore)
            {
                this.name = name;
                this.onObjectImported = onObjectImported;
                this.onFileImportCompleted = onFileImportCompleted;
                this.progFileImport = progFileImport;
                this.lsvSelected = lsvSelected;
                this.scanOperation = scanOperation;
                this.semaphore = semaphore;
            }

            public void AddObject()
            {
                Tracer.LogEntrance();
                AdObjectName adName = null;
                try
                {
                    adName = scanOperation.GetAdObjectFromName(name);
                }
                catch (Exception e)
                {
                    // The exception is only logged; adName stays null and the name is counted as
                    // failed.
                    Tracer.Log("EXCEPTION: " + e.ToString());
                }
                finally
				{
					// Both calls sit in the finally block, so every worker reports exactly once
					// and frees its semaphore slot even when the lookup throws.
					onObjectImported(adName, lsvSelected, onFileImportCompleted, progFileImport);
                    semaphore.release();
                }
                Tracer.LogExit();
            }
        }

        /// <summary>
        /// Called from worker threads. When invoked off the list view's thread, it re-posts itself
        /// with the same arguments through BeginInvoke and returns, so everything after that runs
        /// on the UI thread.
        /// </summary>
        private void ObjectImported(AdObjectName obj, ListView lsvSelected, OnFileImportCompleted onFileImportCompleted, ProgressBar progFileImport)
        {
            if (lsvSelected.InvokeRequired)
            {
                lsvSelected.BeginInvoke(new OnObjectImported(ObjectImported), new object[] { obj, lsvSelected, onFileImportCompleted, progFileImport });
                return;
            }
            SelectionIsDirty = true;
             // Guards the dictionary and the success and failure counters.
             lock (this)
            {
                if (obj == null)
                {
                    currentImportFailedCount++;
                }
                else
                {
                    if (!scanObjects.ContainsKey(obj.LdapPath.ToLower()))
                    {
                        currentImportSucceededCount++;
                        ListViewItem item = lsvSelected.Items.Add(obj.Name, ScanObjectIconIndex);
                        item.Tag = obj;
                        scanObjects.Add(obj.LdapPath.ToLower(), "");
                    }
                    else
                    {
                        // A duplicate counts as neither success nor failure and only advances the
                        // progress. Example: 10 names with 7 new, 2 not found and 1 duplicate
                        // gives "7 … were added. 2 … could not be added …".
                        obj = null;
                    }
                }
            }


            progFileImport.Increment(1);
            // Reaches the total only on the last callback, so the summary below is shown once per
            // import.
            currentImportCurrentCount++;

			string singular, plural;
			// The nouns come from Program.CurrentScanOperation rather than from this instance.
			singular = Program.CurrentScanOperation.GetUserMessage(UserMessages.ObjectName);
			plural = Program.CurrentScanOperation.GetUserMessage(UserMessages.ObjectsName);

            MessageBoxIcon icon = MessageBoxIcon.Asterisk;

            if (currentImportCurrentCount == currentImportTotalCount)
            {
				string message = "";
				// A run that added nothing gets the exclamation icon even when nothing failed.
				if (currentImportSucceededCount == 0)
				{
                    message = string.Format(@"No new {0} were added.", plural);
                	icon = MessageBoxIcon.Exclamation;
				}
				else if (currentImportSucceededCount == 1)
				{
					message += string.Format(@"1 {0} was added.", singular);
				}
				else
				{
					message += string.Format(@"{0} {1} were added.", currentImportSucceededCount, plural);
				}

                if (currentImportFailedCount > 0)
                {
                    icon = MessageBoxIcon.Exclamation;
                    if (currentImportFailedCount == 1)
                    {
                    	message += string.Format(@" 1 {0} could not be added because no matching object could be found in the Active Directory.", singular);
                    }
                    else
                    {
                    	message += string.Format(@" {0} {1} could not be added because no matching objects could be found in the Active Directory.", currentImportFailedCount, plural);
                    }	
                    // The hint about file layout and domain choice is appended only when some
                    // names failed.
                    message += string.Format("\n\nThe file with {0} names must contain {0} names in the leftmost column and be separated with line breaks. Also make sure that the correct domain is selected in the domain box at the top of this panel.", singular);
                }

                MessageBox.Show(owner,
                    message, 
                    @"File result",
                    MessageBoxButtons.OK,
                    icon);
                // Runs after the modal message box is closed.
                onFileImportCompleted();
            }
        }

        /// <summary>
        /// Returns how many objects were actually added; already selected paths and a null lookup
        /// result add nothing, and the dirty flag is set only when the count is above zero.
        /// </summary>
        public int AddObjectsFromName(string name, ListView lsvSelected)
        {
            Tracer.LogEntrance();
            AdObjectName[] objects = GetAdObjectsNamesFromName(name);

            int count = 0;
            if (objects != null)
            {
                foreach (AdObjectName ador in objects)
                {
                    if (!scanObjects.ContainsKey(ador.LdapPath.ToLower()))
                    {
                        ListViewItem item = lsvSelected.Items.Add(ador.Name, ScanObjectIconIndex);
                        item.Tag = ador;
                        scanObjects.Add(ador.LdapPath.ToLower(), "");
                        count++;
                    }
                }
            }

            if (count > 0)
            {
                SelectionIsDirty = true;
            }
            Tracer.LogExit();

            return count;
        }
        public void RemoveObject(ListViewItem itm)
        {
            AdObjectName ao = (AdObjectName)itm.Tag;
            // Tag must hold the AdObjectName set when the item was added. Removing the key lets
            // the same object be added again later.
            scanObjects.Remove(ao.LdapPath.ToLower());

            selectionIsDirty = true;

            itm.Remove();
        }

		#endregion
		#region Private methods

		/// <summary>
		/// Each property has a subkey named after it. An empty or missing Visible value leaves
		/// Enabled as it is, and any value other than "1" disables the column.
		/// </summary>
		private void ReadSettingsFromRegistry()
		{
			RegistryKey pCurrentUserKey = Microsoft.Win32.Registry.CurrentUser;
			RegistryKey pRunKey2 = pCurrentUserKey.OpenSubKey(@"Software\DalnoVik\Active Directory Janitor\ComputerColumns");

			if (pRunKey2 != null) 
			{
				try
				{
					foreach(ScanProperty sp in scanProperties)
					{
						RegistryKey subKey = pRunKey2.OpenSubKey(sp.Name);

						if (subKey != null)
						{
							try
							{
								// The visiblity only applies to the optional columns
								if (sp.Optional)
								{
									string res = subKey.GetValue("Visible", "").ToString();
									if (res != "")
										sp.Enabled = res == "1";
								}
						
								// The stored width is raised to at least 20, so a saved 5 is read
								// as 20; a missing value keeps the current width.
								sp.ColumnWidth = Math.Max((int)subKey.GetValue("Width", sp.ColumnWidth), 20);
							}
							finally
							{
								subKey.Close();
							}
						}
					}
				}
				finally
				{
					pRunKey2.Close();
				}
			}
		}

		public void WriteSettingsToRegistry()
		{
			RegistryKey pCurrentUserKey = Microsoft.Win32.Registry.CurrentUser;
			// CreateSubKey opens the key or creates it, so the first save builds the same tree
			// that ReadSettingsFromRegistry reads.
			RegistryKey pRunKey2 = pCurrentUserKey.CreateSubKey(@"Software\DalnoVik\Active Directory Janitor\ComputerColumns");
			if (pRunKey2 != null) 
			{
				try
				{
					foreach(ScanProperty sp in scanProperties)
					{
						RegistryKey subKey = pRunKey2.CreateSubKey(sp.Name);
						if (subKey != null)
						{
							try
							{
								// The conditional binds looser than ||, so required columns are
								// always saved as "1" and optional ones follow Enabled.
								subKey.SetValue("Visible", sp.Enabled || !sp.Optional?"1":"0");
								// Stored as an int, which is what ReadSettingsFromRegistry casts
								// the value back to.
								subKey.SetValue("Width", sp.ColumnWidth);
							}
							finally
							{
								subKey.Close();
							}
						}
					}
				}
				finally
				{
					pRunKey2.Close();
				}
			}
		}

		#endregion
	}
}
