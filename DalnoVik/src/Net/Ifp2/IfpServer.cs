/*
 * Runs the receiving side for one extension GUID. The constructor reads DataDirectory from HKLM,
 * creates a shared In directory plus per-GUID In, Out and Error folders, and stores the callback.
 * Start reads flags, parent server and schedule from the service connection point and watches In
 * for *.IFP files. When a parent is set, Start also runs an IfpServerRouting that forwards
 * whatever lands in Out. ProcessFile copies each arriving packet to Out when forwarding. Unless
 * the server is routing-only, it then verifies, unpacks and decodes the packet and passes the text
 * to the delegates. Finally it deletes the file, or moves it to Error on failure.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

using Microsoft.Win32;

using DalnoVik.Diagnostics;
using DalnoVik.Io;
using DalnoVik.Net.Shares;
using DalnoVik.Net.ActiveDirectory;
using DalnoVik.Security;

namespace DalnoVik.Net.Ifp2
{
	public class IfpServer : IfpBase
	{
		// ====================================================================
		// CONSTANTS
		// ====================================================================
		private const string InDirectoryPerm = "D:AR(A;OICI;FA;;;BA)(A;OICI;0x1301bf;;;AU)";

		// Look in software\DalnoVik\Ifp2 for DataDirectory parameter
		const string RegistryPath = @"Software\DalnoVik\Ifp2";

		// ====================================================================
		// FIELDS
		// ====================================================================
		private Guid gpExtensionGuid;
		/// <summary>
		/// A multicast delegate; each combined handler receives the same decoded string. When it is
		/// null, packets are still unpacked and deleted without being handed to anyone.
		/// </summary>
		private ProcessDataDelegate processDataDelegates;
		private string inDirectory;
		private string outDirectory;
		private string errorDirectory;
		/// <summary>
		/// Start fills this from the SCP, and ProcessFile reads it to decide whether to process
		/// packets locally. Before Start it holds no flags unless set through Flags.
		/// </summary>
		private ScpFlags scpFlags;
		/// <summary>
		/// A non-null value makes ProcessFile copy every packet to Out and makes Start launch
		/// routing.
		/// </summary>
		private string parentServer;
		private string schedule;

		private DirectoryWatcher dirWatcher;

		private IfpServerRouting ifpRouting;

		// ====================================================================
		// CONSTRUCTORS
		// ====================================================================
		public IfpServer(Guid gpExtensionGuid, ProcessDataDelegate processDataDelegate)
		{
			Tracer.LogEntrance("{0}", gpExtensionGuid.ToString("B"));

			this.gpExtensionGuid = gpExtensionGuid;

			if (processDataDelegate != null)
				this.processDataDelegates += processDataDelegate;

			// Get data directory path
			string dataDirectory = GetRegistryValue(RegistryPath, "DataDirectory");

			// Every path below depends on this value, so a missing key or value aborts
			// construction instead of falling back to a default.
			if (dataDirectory == null)
				throw new Exception(string.Format("Registry value {0} not found in key {1}",
					"DataDirectory", RegistryPath));

			// Only the shared parent In directory gets the access rules and the network share; the
			// per-GUID folder sits below it. CreateDirectory does nothing for directories that
			// already exist.
			CreateIfpDirectory(dataDirectory + "\\In", InDirectoryPerm, IfpShare);
			// With DataDirectory set to X, packets are read from X\In\{guid}, copied for
			// forwarding to X\Out\{guid} and kept after failures in X\Error\{guid}.
			this.inDirectory = dataDirectory + "\\In\\" + gpExtensionGuid.ToString("B");
			Directory.CreateDirectory(this.inDirectory);

			this.outDirectory = dataDirectory + "\\Out\\" + gpExtensionGuid.ToString("B");
			Directory.CreateDirectory(this.outDirectory);

			this.errorDirectory = dataDirectory + "\\Error\\" + gpExtensionGuid.ToString("B");
			Directory.CreateDirectory(this.errorDirectory);

			Tracer.LogExit();
		}

		// ====================================================================
		// METHODS
		// ====================================================================
		public void Start()
		{
			Tracer.LogEntrance();

			//get the settings of this service from its SCP in the directory
			string scpName = string.Format(ScpNameFormat, gpExtensionGuid.ToString("D").ToUpper());
			ServiceConnectionPoint scp = new ServiceConnectionPoint(scpName);

			// Flags are always overwritten here. The parent and schedule below are assigned only
			// when the SCP has a value, so values set through ParentServer or Schedule before
			// Start survive when the SCP leaves them empty.
			scpFlags = (ScpFlags)scp.Flags;

			if (Tracer.Enabled)
				Tracer.Log(string.Format("SCP Flags = {0}", scpFlags));

			if (scp.ProxyAddress != null) {
				parentServer = scp.ProxyAddress;

				if (Tracer.Enabled)
					Tracer.Log(string.Format("SCP Parent Server = {0}", parentServer));
			}

			if (scp.Url != null) {
				schedule = scp.Url;

				if (Tracer.Enabled)
					Tracer.Log(string.Format("SCP Schedule = {0}", schedule));
			}

			// A routing-only server skips local processing and could not forward without a parent,
			// so it refuses to start.
			if (parentServer == null &&
				(scpFlags & ScpFlags.RoutingOnlyServer) == ScpFlags.RoutingOnlyServer)
				throw new ArgumentException(string.Format("Parent server must be configured for routing-only server"));

			// The SCP settings are assigned before the watcher starts, so the first ProcessFile
			// call already sees the final flags and parent.
			dirWatcher = new DirectoryWatcher(inDirectory, "*.IFP",
				new DirectoryWatcher.DirectoryChangedDelegate(ProcessFile));
			dirWatcher.Start();

			//also start routing packets to the parent IFP server if any
			if (parentServer != null) {
				if (schedule == null) {
					// The schedule overload throws on a null schedule, which is why a missing
					// schedule uses the three-argument constructor.
					ifpRouting = new IfpServerRouting(outDirectory, "*.IFP", parentServer);
				}
				else {
					ifpRouting = new IfpServerRouting(outDirectory, "*.IFP", parentServer, schedule);
				}

				ifpRouting.Start();
			}

			Tracer.LogExit();
		}

		public void Stop()
		{
			Tracer.LogEntrance();

			// Start must have run first, because dirWatcher is assigned only there.
			dirWatcher.Stop();

			if (ifpRouting != null)
				ifpRouting.Stop();

			Tracer.LogExit();
		}

		/// <summary>
		/// Removes the SCP named after the GUID, the same name IfpClient searches for when it looks
		/// up a feedback server.
		/// </summary>
		public static void UnregisterService(Guid gpExtensionGuid)
		{
			//remove the SCP holding the feedback server we are currently using
			string scpName = string.Format(ScpNameFormat, gpExtensionGuid.ToString("D").ToUpper());

			ServiceConnectionPoint.UnregisterService(scpName);
		}

		/// <summary>
		/// Get/set name of parent IFP server
		/// Returns null if not configured
		/// </summary>
		public string ParentServer
		{
			get { return parentServer; }
			set { parentServer = value; }
		}

		public string Schedule
		{
			get { return schedule; }
			set { schedule = value; }
		}

		/// <summary>
		/// Get/set the SCP flags
		/// </summary>
		public ScpFlags Flags
		{
			get { return scpFlags; }
			set { scpFlags = value; }
		}

		// ====================================================================
		// PRIVATE METHODS
		// ====================================================================
		private string GetRegistryValue(string key, string value)
		{
			// Stays null when the key or the value is missing; the cast expects a string value.
			string retVal = null;

			using (RegistryKey reg =
				Registry.LocalMachine.OpenSubKey(key)) {

				if (reg != null) {
					retVal = (string)reg.GetValue(value);
				}
			}

			return retVal;
		}

		private void CreateIfpDirectory(string directoryName, string sddl, string shareName)
		{
			Tracer.LogEntrance("{0}", directoryName);

			Directory.CreateDirectory(directoryName);

			//set up security, if mentioned
			if (sddl.Length > 0) {
				if (Tracer.Enabled)
					Tracer.Log(string.Format("Set security on directory with SDDL {0} as {1}",
						directoryName, sddl));

				Authorization.SetSecurityWithSDDL(directoryName, sddl);
			}

			//share it, if flag is on
			if (shareName.Length > 0) {
				if (Tracer.Enabled)
					Tracer.Log(string.Format("Share directory {0} as {1}",
						directoryName, shareName));

				Share.NetError shareResult = Share.CreateShare(Dns.GetHostName(), directoryName,
					shareName, "", false);

				switch (shareResult) {
					case Share.NetError.Success:
						break;
					// An existing share is accepted so that a restart does not fail; any other
					// NetError aborts with an exception.
					case Share.NetError.DuplicateShare:
						break;
					default:
						throw new Exception(string.Format("Failed to share {0} as {1} ({2})",
							directoryName, shareName, shareResult));
				}
			}

			Tracer.LogExit();

			return;
		}

		// Event handler
		private void ProcessFile(string file)
		{
			Tracer.LogEntrance("{0}", file);

			try {
				// Check if read-only
				FileAttributes attr = File.GetAttributes(file);

				// Clearing read-only lets the File.Delete at the end succeed, since File.Delete
				// refuses read-only files.
				if ((attr & FileAttributes.ReadOnly) == FileAttributes.ReadOnly) {
					if (Tracer.Enabled)
						Tracer.Log("Remove read-only attribute");

					attr = attr & ~FileAttributes.ReadOnly;
					File.SetAttributes(file, attr);
				}

				XmlDocument xmlDoc = new XmlDocument();
				// With no resolver, loading does not fetch external DTDs or entities referenced
				// from the packet.
				xmlDoc.XmlResolver = null;
				xmlDoc.Load(file);

				//if we are routing data on from this server copy the packet to the
				//out directory for a routing thread to find it
				if (parentServer != null) {
					if (Tracer.Enabled)
						Tracer.Log("Copy packet to directory {0}", outDirectory);

					// The copy happens before verification and unpacking, so the packet is
					// forwarded even if local processing then fails. Overwrite allows a same-named
					// packet to replace one still waiting in Out.
					File.Copy(file, outDirectory + "\\" + Path.GetFileName(file), true);
				}

				// A routing-only server only forwards and deletes the file; the signature is not
				// checked and the delegates are not called.
				if ((scpFlags & ScpFlags.RoutingOnlyServer) != ScpFlags.RoutingOnlyServer) {
					//verify XML signature
					VerifyXmlSignature(xmlDoc);

					// Unpack the data
					IfpPackage ifpPackage = IfpPackage.Deserialize(xmlDoc);

					byte[] data = null;

					//uncompress/decode
					if (ifpPackage.IsCompressed)
						data = Decompress(System.Convert.FromBase64String(ifpPackage.Data));
					else
						data = System.Convert.FromBase64String(ifpPackage.Data);

					Encoding encoding = null;

					// A package without an Encoding value is decoded as UTF-16 (Encoding.Unicode),
					// while IfpClient always writes "utf-8".
					if (ifpPackage.Encoding == null)
						encoding = Encoding.Unicode;
					else
						encoding = Encoding.GetEncoding(ifpPackage.Encoding);

					if (Tracer.Enabled)
						Tracer.Log("Decoding data using {0}", encoding.WebName);

					string stringData = encoding.GetString(data);

					//call registered IFP server delegates
					if (Tracer.Enabled)
						Tracer.Log("Forward inventory data to delegates");

					if (processDataDelegates != null)
						processDataDelegates(stringData);
				}

				//delete processed packet
				if (Tracer.Enabled)
					Tracer.Log("Delete file {0} from In directory", file);

				// The file is deleted only after the delegates return; an exception from a
				// delegate sends the file to Error instead.
				File.Delete(file);
			}
			catch (IOException ex) {
				// Always ignore IO file sharing errors (e.g. packet is not fully copied yet)
				// These will be handled the next cycle
				Logger.LogToEventLog(ex.Message, EventLogEntryType.Warning);
			}
			catch (Exception ex) {
				// Track errors (activity tracking)
				Logger.LogExceptionToEventLog(ex);

				if (Tracer.Enabled)
					Tracer.Log("Move file {0} to Error directory", file);

				// Move packet to the Error directory
				File.Delete(errorDirectory + "\\" + Path.GetFileName(file));
				File.Move(file, errorDirectory + "\\" + Path.GetFileName(file));
			}

			Tracer.LogExit();
			return;
		}

		// ====================================================================
		// DELEGATES
		// ====================================================================
		public delegate void ProcessDataDelegate(string data);
	}
}
