using System;
using System.Diagnostics;
using System.IO;
using System.Security.Principal;
using System.Xml;

namespace DalnoVik.GroupPolicy.Targets
{
	/// <summary>
	/// This criterion item allows the setter to specify 
	/// one exact file that the computer, or user, should have installed.
	/// </summary>
	public class FileTargetCriterionItem : TargetCriterionItemBase
	{
		/// <summary>
		/// The file to search for
		/// </summary>
		public string FileName;

		/// <summary>
		/// The version of the specified file to search for
		/// </summary>
		public string FileVersion;

		/// <summary>
		/// Overwritten by each implementing class to reveal if the target criterion
		/// matches the specific computer, or user
		/// </summary>
		/// <param name="user">The user to compare against</param>
		/// <returns><b>true</b> if the specified user match this criterion, otherwise <b>false</b></returns>
		public override bool IsSatisfied(System.Security.Principal.WindowsIdentity user)
		{
			Diagnostics.Tracer.LogEntrance();
			bool result = false;

			WindowsImpersonationContext impersonatedUser = base.ImpersonateUser(user);
			try
			{
				if (Diagnostics.Tracer.Enabled) Diagnostics.Tracer.Log("File to find is '{0}', version to match is '{1}'", 
					FileName, FileVersion);

				// Expand any environment variables
				string realfile = Environment.ExpandEnvironmentVariables(FileName);
				if(Diagnostics.Tracer.Enabled) Diagnostics.Tracer.Log("Expanded path to file is '{0}'", realfile);

				if(File.Exists(realfile))
				{
					if(Diagnostics.Tracer.Enabled) Diagnostics.Tracer.Log("File found, check version");

					// This will match any file
					if(FileVersion == null) 
					{
						if(Diagnostics.Tracer.Enabled) 
							Diagnostics.Tracer.Log("All versions are valid, this will match.");
						result = true;
					}
					else
					{
						// Get info about the file to check version
						FileVersionInfo fvi = FileVersionInfo.GetVersionInfo(realfile);

						if (Diagnostics.Tracer.Enabled) 
							Diagnostics.Tracer.Log("File version to search for is '{0}' found version is '{1}'"
								, FileVersion
								, fvi.FileMajorPart + "." +
								fvi.FileMinorPart + "." +
								fvi.FileBuildPart + "." +
								fvi.FilePrivatePart
								);

						// Check if this version matches
						string[] versions = FileVersion.Split('.');
						if(versions.Length < 4)
						{
							string[] padded = new string[] { "*", "*", "*", "*" };
							Array.Copy(versions, padded, versions.Length);
							versions = padded;
						}
						if((fvi.FileMajorPart.ToString() == versions[0] || versions[0] == "*") &&
							(fvi.FileMinorPart.ToString() == versions[1] || versions[1] == "*"))
						{
							if((fvi.FileBuildPart.ToString() == versions[2] || versions[2] == "*") &&
								(fvi.FilePrivatePart.ToString() == versions[3] || versions[3] == "*"))
							{
								if(Diagnostics.Tracer.Enabled) 
									Diagnostics.Tracer.Log("The file found matches the settings in the target criterion");
								result = true;
							}
						}			
					}
				}

			}
			finally
			{
				base.RevokeImpersonification(impersonatedUser);
			}

			if(Diagnostics.Tracer.Enabled) Diagnostics.Tracer.Log("The result of the criterion item is '{0}'", result.ToString());

			Diagnostics.Tracer.LogExit();
			

			return result;
		}
		
		/// <summary>
		/// Load correct settings for this criterion. The read settings are based on the information
		/// written by the SaveToXml method
		/// </summary>
		/// <param name="xmlTargetCriterionItem">Contains the information about the settings</param>
		public override void LoadFromXml(XmlElement xmlTargetCriterionItem)
		{
			// Read this criterion settings

			FileName = xmlTargetCriterionItem.GetAttribute("FileName");
			if(xmlTargetCriterionItem.Attributes["FileVersion"] != null)
				FileVersion = xmlTargetCriterionItem.GetAttribute("FileVersion");
			else
				FileVersion = "*.*.*.*";
		}

		/// <summary>
		/// Save all criterion settings. The saved settings can later be read by the LoadFromXml method
		/// </summary>
		/// <param name="xmlDocument">Used to create links to namespaces</param>
		/// <param name="xmlTargetCriterionItem">Where settings should be written</param>
		public override void SaveToXml(XmlDocument xmlDocument, XmlElement xmlTargetCriterionItem)
		{
			// Save this criterions settings

			xmlTargetCriterionItem.SetAttribute("FileName", FileName);
			if(FileVersion != null && FileVersion != "*.*.*.*")
				xmlTargetCriterionItem.SetAttribute("FileVersion", FileVersion);

		}

		/// <summary>
		/// Overriden to view the correct information in the GUI
		/// </summary>
		/// <returns>The Name and the File version</returns>
		public override string ToString()
		{
			return FileName + " " + FileVersion;
		}

	}
}
