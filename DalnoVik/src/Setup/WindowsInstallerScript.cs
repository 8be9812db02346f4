/*
 * Reads the product code, language, name and package name from a Windows Installer advertise
 * script through the MsiGetProductInfoFromScript function in msi.dll. The constructor only checks
 * that the file exists and stores its path. The first read of any property calls
 * LoadValuesFromAasFile, which fills all four fields in one call and sets valuesAreLoaded, so
 * later reads return the cached values. A nonzero return code is logged and thrown as a
 * Win32Exception, and the flag stays false.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using DalnoVik.Diagnostics;

namespace DalnoVik.Setup
{
	/// <summary>
	/// Reads the product information from a Windows Installer advertise script file.
	/// </summary>
	public class WindowsInstallerScript
	{
		private bool valuesAreLoaded;
		private string aasFile;
		private Guid productGuid;
		private int productLanguage;
		private string productName;
		private string packageName;

		public WindowsInstallerScript(string pathToScriptFile)
		{
			if(!System.IO.File.Exists(pathToScriptFile))
				throw new ArgumentException(String.Format("The Windows Installer Script file '{0}' does not exist.", pathToScriptFile), pathToScriptFile);

			aasFile = pathToScriptFile;
		}

		#region public member fields
		public string ProductName
		{
			get
			{
				if(!valuesAreLoaded)
					LoadValuesFromAasFile();

				return productName;
			}
		}

		public int ProductLocale
		{
			get
			{
				if(!valuesAreLoaded)
					LoadValuesFromAasFile();

				return productLanguage;
			}
		}

		public string PackageName
		{
			get
			{
				if(!valuesAreLoaded)
					LoadValuesFromAasFile();

				return packageName;
			}
		}

		public Guid ProductGuid
		{
			get
			{
				if(!valuesAreLoaded)
					LoadValuesFromAasFile();

				return productGuid;
			}
		}
		#endregion

		#region private member fields
		private void LoadValuesFromAasFile()
		{
			Tracer.LogEntrance();

			int cch = 255;
			// Capacity 39 fits a braced product code GUID of 38 characters plus the terminating
			// null, as the lpProductBuf39 parameter name indicates.
			StringBuilder productCodeString = new StringBuilder(39);
			int productVersion, productLanguage;
			// ccUName and ccVPackage pass the buffer capacities in characters (255) by ref,
			// matching the StringBuilder sizes given to the native call.
			StringBuilder productNameString = new StringBuilder(cch); int ccUName = cch;        
			StringBuilder packageNameString = new StringBuilder(cch); int ccVPackage = cch;

			int errorCode = Win32.MsiGetProductInfoFromScript(
				this.aasFile, 
				productCodeString,
				out productLanguage,
				out productVersion, 
				productNameString, 
				ref ccUName, 
				packageNameString, 
				ref ccVPackage);

			// When this throws, valuesAreLoaded is still false, so the next property read tries
			// the native call again.
			if(errorCode != 0)
			{
				if(Tracer.Enabled)
					Tracer.Log("An exception occurred when getting the information from the script file '{0}', the error number is '{1}'.",
						this.aasFile, errorCode.ToString());
				
				throw new System.ComponentModel.Win32Exception(errorCode);
			}

			this.packageName = packageNameString.ToString();
			if(Tracer.Enabled)
				Tracer.Log("The Package Name is '{0}'.", this.packageName.ToString());

			// The Guid constructor parses the braced text; if it throws, packageName is already
			// set but the flag stays false.
			this.productGuid = new Guid(productCodeString.ToString());
			if(Tracer.Enabled)
				Tracer.Log("The Product GUID is '{0}'.", this.productGuid.ToString("B"));

			// The local out variable shadows the field, so "this." is needed to store it.
			this.productLanguage = productLanguage;
			if(Tracer.Enabled)
				Tracer.Log("The Product Language is '{0}'.", this.productLanguage.ToString());

			this.productName = productNameString.ToString();
			if(Tracer.Enabled)
				Tracer.Log("The Product Name is '{0}'.", this.productName);

			// The flag is set last, so only a load that finished all steps is cached.
			this.valuesAreLoaded = true;

			Tracer.LogExit();
		}
		#endregion

		#region member interop
		private class Win32
		{
			// Details on this method are at http://msdn.microsoft.com/library/default.asp?url=/library/en-us/msi/setup/msigetproductinfofromscript.asp
			[DllImport("msi.dll", CharSet=CharSet.Unicode, SetLastError=true)]
			public static extern int MsiGetProductInfoFromScript(
				string      						szScriptFile,
				StringBuilder   				lpProductBuf39, 

				// This really is an out parameter; once the variable is passed as ref its type cannot be changed.
				out int       					plgidLanguage, 
                
				// This really is an out parameter; once the variable is passed as ref its type cannot be changed.
				out int       					pdwVersion,

				StringBuilder   				lpNameBuf,   
				ref int     						pcchNameBuf, 
				StringBuilder   				lpPackageBuf, 
				ref int     						pcchPackageBuf);
		}
		#endregion
	}
}
