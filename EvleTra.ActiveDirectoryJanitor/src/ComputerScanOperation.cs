/*
 * Defines how computers are scanned. Construction loads three computer icons and registers the
 * disable, enable, delete and move actions. InitializeProperties lists the columns a scan can
 * fill. The remaining members supply the computer-specific lookups and wording the base operation
 * asks for. Computers are found in a directory container or by name, and each one is handed to its
 * own ComputerPropertyScanner; every column registered here names that same scanner type as its
 * provider.
 */
using System;
using System.Collections;
using System.DirectoryServices;
using System.Drawing;
using System.IO;
using System.Management;
using System.Windows.Forms;
using Microsoft.Win32;
using DalnoVik.Net.ActiveDirectory;
using DalnoVik.Diagnostics;

namespace EvleTra.ActiveDirectoryJanitor
{
	/// <summary>
	/// ScanOperation for scanning computers.
	/// </summary>
	class ComputerScanOperation : ScanOperationBase
	{
		private Bitmap objectImage;
		private Bitmap objectImageDisabled;
		private Bitmap objectImageAborted;



		#region Interface implementation
		/// <summary>
		/// Each image is copied out of a temporary Bitmap built on the resource stream. A GDI+
		/// Bitmap keeps reading its source stream, so making the copy is what lets the stream be
		/// closed right after. Resource names must match the embedded names exactly, including the
		/// namespace and folder.
		/// </summary>
		public ComputerScanOperation(IWin32Window owner) : base(owner)
		{
			Stream s;
			s = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("EvleTra.ActiveDirectoryJanitor.Images.workplace.png");
			using(Bitmap tmp = new Bitmap(s)) objectImage = new Bitmap(tmp);
			s.Close();
			s = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("EvleTra.ActiveDirectoryJanitor.Images.workplaceGray.png");
			using(Bitmap tmp = new Bitmap(s)) objectImageDisabled = new Bitmap(tmp);
			s.Close();
			s = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("EvleTra.ActiveDirectoryJanitor.Images.workplaceCrossed.png");
			using(Bitmap tmp = new Bitmap(s)) objectImageAborted = new Bitmap(tmp);
			s.Close();

			AddAction(new DisableAction());
			AddAction(new EnableAction());
			AddAction(new DeleteAction());
			AddAction(new MoveAction());
		}

		public override Bitmap ObjectImage
		{
			get
			{
				return objectImage;
			}
		}

		public override Bitmap ObjectImageDisabled
		{
			get
			{
				return objectImageDisabled;
			}
		}

		public override Bitmap ObjectImageAborted
		{
			get
			{
				return objectImageAborted;
			}
		}
		#endregion

		/// <summary>
		/// Adds properties.
		/// </summary>
		protected override void InitializeProperties()
		{
			// Unlicensed copies get a replacement text that is passed only to the IP address
			// column; licensed copies pass an empty string.
			string registerText = "";
			if (!Licensing.LicenseIsOk)
			{
				registerText = "(Register to see IP Address)";
			}
			// Every column uses this scanner type as its provider, matching the object
			// CreatePropertyScanner returns, and the first argument names the value read from it.
			// The cost tag sorts columns by where their data comes from: from cheap directory
			// reads (AD_Cheap), through domain controller and network queries, up to reads on the
			// computer itself (Client_VeryExpensive).
			Type type = typeof(ComputerPropertyScanner);
			// Only Ping uses ComputerPingProperty, so its value becomes text such as "12 ms" or an
			// error message instead of a raw result.
			AddScanProperty(new ComputerPingProperty("Ping", type, "Ping", 50, true, PropertyCost.Net_Expensive, "Flag indicating if the computer is\ncurrently online (based on ping).", true, typeof(string)));
			AddScanProperty(new ScanProperty("OU", type, "OU", 242, true, PropertyCost.AD_Cheap, "The organizational unit that the\ncomputer is contained in.", true, typeof(string)));
			AddScanProperty(new ScanProperty("LogonCount", type, "Logons", 50, true, PropertyCost.DC_Medium, "The number of times the computer account has logged on.", true, typeof(int)));
			// Only this column uses the longer constructor: it carries the licence replacement
			// text and passes false for the weight graph flag.
			AddScanProperty(new ScanProperty("DNSIPAdresses", type, "IP address", 80, true, PropertyCost.Net_Expensive, "The IP address(es) of the computer.", true, typeof(string), registerText, false));
			AddScanProperty(new ScanProperty("LastLogon", type, "Last logon", 77, true, PropertyCost.DC_Medium, "The date that the computer account last\nlogged on to a domain controller.\nThe value is displayed as GMT time.", true, typeof(DateTime)));
			AddScanProperty(new ScanProperty("LastLogonServer", type, "Last DC", 107, true, PropertyCost.DC_Medium, "The domain controller that the\ncomputer account last logged on to.", true, typeof(string)));
			// This column and the five MSMQ and CaltaFen columns at the end pass false for
			// enabled; all the others pass true.
			AddScanProperty(new ScanProperty("PasswordLastSet", type, "Password changed", 77, false, PropertyCost.AD_Cheap, "The date that the computer account's internal password was updated.\nThe value is displayed as GMT time.", true, typeof(DateTime)));
			AddScanProperty(new ScanProperty("AccountDisabled", type, "Disabled", 77, true, PropertyCost.AD_Cheap, "Flag indicating if the computer account\nis enabled or disabled.", true, typeof(bool)));
			AddScanProperty(new ScanProperty("CreatedTime", type, "Created", 70, true, PropertyCost.AD_Cheap, "The date that the computer account\nwas created in Active Directory.\nThe value is displayed as GMT time.", true, typeof(DateTime)));
			AddScanProperty(new ScanProperty("Description", type, "Description", 100, true, PropertyCost.AD_Cheap, "The description of the computer object.", true, typeof(string)));
			AddScanProperty(new ScanProperty("OsVersion", type, "Operating System", 152, true, PropertyCost.AD_Cheap, "The operating system installed on the computer.", true, typeof(string)));
			AddScanProperty(new ScanProperty("OsSP", type, "Service Pack", 96, true, PropertyCost.AD_Cheap, "The service pack of the installed\noperating system on the computer.", true, typeof(string)));
			AddScanProperty(new ScanProperty("MSMQInstalled", type, "MSMQ", 47, false, PropertyCost.AD_Cheap, "Flag indicating if Microsoft Message Queing\nis installed on the computer.", true, typeof(bool)));
			AddScanProperty(new ScanProperty("MSMQInstalldate", type, "MSMQ Date", 77, false, PropertyCost.AD_Cheap, "The date that MSMQ was installed.", true, typeof(string)));
			AddScanProperty(new ScanProperty("CaltaFenInstalled", type, "CaltaFen", 46, false, PropertyCost.AD_Cheap, "Flag indicating if EvleTra Suite\nis installed on the computer.", true, typeof(bool)));
			AddScanProperty(new ScanProperty("CaltaFenInstalledDate", type, "CaltaFen Date", 77, false, PropertyCost.AD_Cheap, "The date that CaltaFen was installed.", true, typeof(string)));
			AddScanProperty(new ScanProperty("MSMQServers", type, "MSMQ Servers", 77, false, PropertyCost.Client_VeryExpensive, "The MSMQ servers the computer is using.\nCollected from the registry of the computer.", true, typeof(string)));
		}



		/// <summary>
		/// Gets computers from a container.
		/// </summary>
		/// <param name="container">The container to get computers from</param>
		/// <param name="recursive">Wheter to get computers recursively</param>
		/// <returns>Collection of computers.</returns>
		protected override ArrayList GetAdObjectsFromAdContainer(ADContainer container, bool recursive)
		{
			// Delegates to the container and passes the recursive flag straight through.
			return container.GetComputers(recursive);
		}
		
		

		/// <summary>
		/// Gets a new ComputerPropertyScanner
		/// </summary>
		/// <returns>Instance of ComputerPropertyScanner</returns>
		public override PropertyScannerBase CreatePropertyScanner(AdObjectName scanObject, int dcRetryCount)
		{
			// A new scanner is created for each scanned object; dcRetryCount is passed through
			// unchanged.
			return new ComputerPropertyScanner(scanObject, dcRetryCount);
		}



		/// <summary>
		/// computer icon index
		/// </summary>
		protected override int ScanObjectIconIndex
		{
			get
			{
				return 2;
			}
		}

		public override int ScanObjectIconIndex2
		{
			get
			{
				return 0;
			}
		}



		#region GUI message
		
		/// <summary>
		/// Gets the appropriate captions/messages for the computer object type.
		/// </summary>
		public override string GetUserMessage(UserMessages message)
		{
			// ObjectsAddedFromOu holds two placeholders, so it must be formatted with two
			// arguments: {0} for the count and {1} for the source. Any message not listed here
			// yields an empty string.
			switch(message)
			{
				case UserMessages.ObjectsAddedFromOu:
					return "{0} computers were added from {1}.";
				case UserMessages.ObjectsAddedFromOuCaption:
					return "Computers added";
				case UserMessages.ObjectName:
					return "computer";
				case UserMessages.ObjectsName:
					return "computers";
				case UserMessages.ObjectNameCapitalized:
					return "Computer";
				case UserMessages.ObjectsNamecapitalized:
					return "Computers";
				case UserMessages.PickCaption:
					return "Select computers to scan";
				default:
					return "";
			}
		}

		#endregion


		protected override AdObjectName GetAdObjectFromName(string name)
		{
			// The name is lower-cased and trimmed before the domain lookup, so " PC01.Example.com
			// " is looked up as "pc01.example.com"; a null name throws here.
			return CurrentDomain.GetComputerNameFromFQDN(name.ToLower().Trim());
		}



		protected override AdObjectName[] GetAdObjectsNamesFromName(string name)
		{
			// Normalises the name the same way as GetAdObjectFromName, but the domain returns an
			// array of matching names.
			return CurrentDomain.GetComputerNamesFromFQDN(name.ToLower().Trim());
		}
	}
}
