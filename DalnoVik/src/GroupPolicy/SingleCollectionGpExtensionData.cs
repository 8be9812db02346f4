using System;
using System.Collections;
using System.IO;

namespace DalnoVik.GroupPolicy
{
	/// <summary>
	/// Handles the reading and writing of "Group Policy Extension Data (GPOs)". The extension data 
	/// is stored on the SysVol folder under "Machine\***" and/or "User\****". Extension data can
	/// be menu favorites, printers, SysVol folders or files that are installed on user/computer.
	/// </summary>
	public abstract class SingleCollectionGpExtensionData : GpExtensionDataBase
	{
		#region Protected properties and methods
		protected abstract string  pathToExtensionData  {get;}
		protected abstract string  extensionDataFile  {get;}
		#endregion

		#region Private variables and constants
		// Contains the loaded extension data settings as GpoSetting-objects. See GpoSetting and the descendant GpoSettingXXXX classes
		protected ArrayList gpoSettings = new ArrayList();

		private void createGpExtensionDataFolders()
		{
			string pathToSysVolFolder = GetPathToSysVolFolder();
			if(!Directory.Exists(pathToSysVolFolder))
			{
				Directory.CreateDirectory(pathToSysVolFolder);
			}

		}

		private string GetPathToSysVolFolder() {
			// First calculate the total path to the extension data folder, constructed out of several parts		
			string pathToGpExtensionData = "";
			if (gpoPartTarget == GpoPart.Computer )
				pathToGpExtensionData = hostingGpo.SysVolPathComputer;
			else
				pathToGpExtensionData = hostingGpo.SysVolPathUser;

			// Prevent double backslashes and append the extensionData path which belongs to the manager.
			pathToGpExtensionData = stripTrailingBackslash(pathToGpExtensionData);
			pathToGpExtensionData = pathToGpExtensionData+ @"\" + pathToExtensionData;
			pathToGpExtensionData = stripTrailingBackslash(pathToGpExtensionData);
			return pathToGpExtensionData;
		}

		private string stripTrailingBackslash(string stringToFix)
		{
			return stringToFix.TrimEnd(new char[] { ' ', '\\' });
		}
		#endregion

		#region Constructors
		/// <summary>
		/// Loads or creates a new extensiondataobject.
		/// </summary>
		/// <param name="openInWriteMode">True = Open in write mode. All other options = fall through.</param>
		/// <param name="gpoPart">Reading Machine or User part of Gpo?</param>
		public SingleCollectionGpExtensionData(bool openInWriteMode, GpoPart gpoPart) : base(openInWriteMode, gpoPart) 
		{
			LoadExtensionData(gpoPart);
		}

		/// <summary>
		/// Loads or creates a new extensiondataobject.
		/// </summary>
		/// <param name="openMode">Security acces level.</param>
		/// <param name="pathToGpo">Path to GpoInstance.</param>
		/// <param name="gpoPart">Reading Machine or User part of adm file?</param>
		public SingleCollectionGpExtensionData(RemoteGpoOpenMode openMode, string pathToGpo, GpoPart gpoPart) : base(openMode, pathToGpo, gpoPart) 
		{
			LoadExtensionData(gpoPart);
		}

		#endregion

		#region Public properties
		/// <summary>
		/// The gponext-values as stored in the GPO-extensiondatafile. These settings can be any of 
		/// the GpoSettingXXXX classes.
		/// </summary>
		public ArrayList GpoSettings 
		{
			get { return gpoSettings; }
		}
		#endregion

		protected override void SaveExtensionData() 
		{
			string pathToADMfile = "";
			// Save the extensionData into the corresponding GpExtensionData-folder on sysvol
			createGpExtensionDataFolders();
			// First calculate the total path & filename to the ADM file, constructed out of several parts
			pathToADMfile = GetPathToSysVolFolder()	+ @"\" + extensionDataFile;
			FileStream    fileStream    = new FileStream(pathToADMfile, FileMode.Create, FileAccess.Write, FileShare.Read);

			System.Runtime.Serialization.Formatters.Soap.SoapFormatter soapFormatter = 
				new System.Runtime.Serialization.Formatters.Soap.SoapFormatter();
			try
			{
				soapFormatter.Serialize(fileStream,gpoSettings);
			}
			catch
			{
				throw;
			}
			finally
			{
				fileStream.Close();
				fileStream = null;
			}
		}

		protected void LoadExtensionData(GpoPart gpoPart)
		{
			string pathToADMfile="";
			// First calculate the total path & filename to the ADM file, constructed out of several parts
			if ( gpoPartTarget == GpoPart.Computer )
				pathToADMfile = pathToADMfile + hostingGpo.SysVolPathComputer + @"\" + pathToExtensionData + @"\" + extensionDataFile;
			else
				pathToADMfile = pathToADMfile + hostingGpo.SysVolPathUser + @"\" + pathToExtensionData +@"\" + extensionDataFile;

			bool exists = File.Exists(pathToADMfile);
			if(exists){
				FileStream    fileStream    = new FileStream(pathToADMfile, FileMode.Open, FileAccess.Read, FileShare.Read);

				System.Runtime.Serialization.Formatters.Soap.SoapFormatter soapFormatter = 
					new System.Runtime.Serialization.Formatters.Soap.SoapFormatter();
				try
				{
					gpoSettings = (ArrayList)soapFormatter.Deserialize(fileStream);					
				}
				catch
				{
					throw;
				}
				finally
				{
					fileStream.Close();
				}
			}else{
				gpoSettings = new ArrayList();

			}
		}		
	}
}
