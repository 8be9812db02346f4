namespace DalnoVik.GroupPolicy.Targets
{
	using System;
	using System.Security.Principal;
	using System.Xml;
	using System.Windows.Forms;
	using System.IO;
	using System.Management;
	using DalnoVik.Diagnostics;

	/// <summary>
	/// Use this item to create a target criterion
	/// </summary>
	public class HarddriveSizeTargetCriterionItem : TargetCriterionItemBase
	{
		/// <summary>
		/// The size in MB that the disk to use must have available
		/// </summary>
		public int MinSize;
		/// <summary>
		/// The drive to check, a path on a drive with a drive letter.
		/// Possible to use environment variables such as, %TEMP% and you can use relative path aswell.
		/// </summary>
		public string DiskName;

		///<summary>
		///Use this method to evaluate if the user should see the GP
		/// </summary>
		/// <param name="user">The current user sent by the infrastructure</param>
		/// <returns>Returns true if the harddrive has enough hard drive space</returns>
		public override bool IsSatisfied(
			WindowsIdentity user) 
		{
			Tracer.LogEntrance();
			//must be set to false by default
			bool returnBool = false;
			string driveLetter = CalculateDiskDriveLetterFromPath(DiskName);
			int mbFreeSpace = GetFreeDriveSpaceInMb(driveLetter);

			if(MinSize <= mbFreeSpace) 
			{
				if(Tracer.Enabled) 
				{
					Tracer.Log("Criterion fullfilled, the drive '{0}' has '{1}' MB free, criterion is set to '{2}' MB.",
						driveLetter, mbFreeSpace, MinSize);
				}
				returnBool = true;
			}
			else 
			{
				if(Tracer.Enabled) 
				{
					Tracer.Log("Criterion NOT fullfilled, the drive '{0}' has '{1}' MB free, criterion is set to '{2}' MB.",
						driveLetter, mbFreeSpace, MinSize);
				}
				returnBool = false;
			}
			Tracer.LogExit();
			return returnBool;
		}

		/// <summary>
		/// Do not call this method, it is only called by the infrastructure. 
		/// It loads the content from the XML and initializes the item
		/// </summary>
		/// <param name="xmlTargetCriterionItem">
		/// A XmlElement that is the root node representing the item node in the XML.
		/// </param>
		public override void LoadFromXml(XmlElement xmlTargetCriterionItem) 
		{
			this.MinSize = Int32.Parse(xmlTargetCriterionItem.GetAttribute("MinSize"));
			this.DiskName = xmlTargetCriterionItem.GetAttribute("DiskName");
		}


		/// <summary>
		/// Do not call this method, it is only called by the infrastructure. 
		/// It saves the values of properties to a XmlDocument, the root node is sent for easier manipulation
		/// </summary>
		/// <param name="xmlDocument">
		/// A reference to the xml document this item belongs to
		/// </param>
		/// <param name="xmlTargetCriterionItem">
		/// A XmlElement that is the root node representing the item node in the XML.
		/// Use this element in order to set attributes: SetAttribute("MinSize", "");
		/// </param>
		public override void SaveToXml(XmlDocument xmlDocument, XmlElement xmlTargetCriterionItem) 
		{
			xmlTargetCriterionItem.SetAttribute("MinSize", this.MinSize.ToString());
			xmlTargetCriterionItem.SetAttribute("DiskName", this.DiskName.ToString());
		}

		/// <summary>
		/// returns the concat of the disk and the size
		/// </summary>
		/// <returns>
		/// Returns the concat of the disk and the size
		/// </returns>
		public override string ToString()
		{
			return String.Format("{0} - {1} MB", DiskName, MinSize.ToString());
		}

		/// <summary>
		/// Calculates the drive letter from a path
		/// Normal path return C:
		/// Paths without a drive letter are invalid
		/// Path may contain system variables
		/// </summary>
		/// <param name="path">the path</param>
		/// <returns>
		/// Returns the path to the disk from the path
		/// </returns>
		private string CalculateDiskDriveLetterFromPath(string path) 
		{
			Tracer.LogEntrance();
			
			// First store the expanded path for future use
			string tmpPath = Environment.ExpandEnvironmentVariables(path);
			if(Tracer.Enabled) 
			{
				Tracer.Log("Expanded path is '{0}'", tmpPath);
			}
			// We can finally get the driveletter
			tmpPath = Path.GetPathRoot(tmpPath);
			if(Tracer.Enabled) 
			{
				Tracer.Log("Root path is '{0}'", tmpPath);
			}
			// we have to reduce the size since a root path such as C:\ is
			// longer than two letters. 
			if(tmpPath.Length > 2) 
			{
				tmpPath = tmpPath.Substring(0, 2);
			}
			// the drive must have a minimum size of two letters
			if(tmpPath.Length < 2) 
			{
				throw new ArgumentException(
					String.Format("The path is invalid it must not be shorter than two characters, path is '{0}'", path), "path");
			}
			// if the second letter is not : then the path is invalid
			if(tmpPath[1] != ':') 
			{
				throw new ArgumentException(
					String.Format("The path is invalid the second letter must be ':', path is '{0}'", path), "path");
			}
			if(Tracer.Enabled) 
			{
				Tracer.Log("The path to return is '{0}'", tmpPath);
			}
			Tracer.LogExit();
			return tmpPath;
		}


		/// <summary>
		/// Returns the free drive space in MB
		/// </summary>
		/// <param name="driveLetter">the drive letter to get free megabytes from, needs to end with : example C:</param>
		/// <returns>Returns an int with the free size in megabytes for the drive letter specified</returns>
		private int GetFreeDriveSpaceInMb(string driveLetter) 
		{
			Tracer.LogEntrance();
			ulong freeSpace = UInt64.Parse(CheckWmiQueryForResults("Win32_LogicalDisk", "FreeSpace", String.Format("Caption='{0}'", driveLetter))[0]);
			if(Tracer.Enabled) 
			{
				Tracer.Log("Availible Bytes on drive '{0}' is '{1}'.", driveLetter, 
					freeSpace.ToString());
			}
			int freeMbSpace =  (int)(freeSpace / 1024 / 1024);
			if(Tracer.Enabled) 
			{
				Tracer.Log("Availible Megabytes on drive '{0}' is '{1}'.", driveLetter, 
					freeMbSpace.ToString());
			}
			Tracer.LogExit();
			return freeMbSpace;
		}


	}
}
