/*
 * Packages text for one extension GUID and sends it to a feedback server. The constructor fixes
 * the target server once. It uses the name passed in, or else one chosen from the directory's
 * service connection points named after the GUID. It also picks a signing certificate from the
 * local machine store. Send then encodes each payload as UTF-8, optionally compresses it, and
 * Base64-encodes it into an IfpPackage. It serializes the package to XML, signs it when a
 * certificate was found, and hands it to the base class for delivery.
 */
using System;
using System.IO.Compression;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

using DalnoVik.Diagnostics;
using DalnoVik.Net.ActiveDirectory;

namespace DalnoVik.Net.Ifp2
{
	public class IfpClient : IfpBase
	{
		// ====================================================================
		// FIELDS
		// ====================================================================
		private Guid gpExtensionGuid;
		/// <summary>
		/// Never null after construction: it holds either the caller's name or a looked-up name,
		/// otherwise the constructor throws.
		/// </summary>
		private string feedbackServer;
		/// <summary>
		/// May be null, in which case Send transmits packages without a signature.
		/// </summary>
		private X509Certificate2 certificate;

		// ====================================================================
		// CONSTRUCTORS
		// ====================================================================
		public IfpClient(Guid gpExtensionGuid):
			this(null, gpExtensionGuid)
		{
		}

		public IfpClient(string server, Guid gpExtensionGuid)
		{
			Tracer.LogEntrance("{0},{1}", server, gpExtensionGuid.ToString());

			this.gpExtensionGuid = gpExtensionGuid;

			// Only null triggers the directory lookup, so an empty string passed by the caller is
			// kept as the server name.
			if (server != null)
				this.feedbackServer = server;
			else {
				this.feedbackServer = GetFeedbackServerName();

				if (this.feedbackServer == null)
					throw new ArgumentException(string.Format("No feedback server found for service {0}",
						gpExtensionGuid.ToString()));
			}

			// Looked up once here, so a certificate installed later is used only by a client
			// created afterwards.
			this.certificate = FindComputerCertificate();

			Tracer.LogExit();
		}

		// ====================================================================
		// METHODS
		// ====================================================================
		// Send ifp packet
		public void Send(bool compress, IfpPackage.PackagePriority priority, string data)
		{
			Tracer.LogEntrance("{0},{1},{2}",
				compress, priority.ToString(), data);

			if (data == null)
				throw new ArgumentNullException("data");

			IfpPackage ifpPackage = new IfpPackage();

			ifpPackage.Priority = priority;
			// The "B" format writes the GUID as 32 hex digits with hyphens inside braces, 38
			// characters in all.
			ifpPackage.Extension = gpExtensionGuid.ToString("B");//store the GP service GUID in brackets

			// Records the name "utf-8", matching the encoder used on the next line, so the
			// receiver decodes with the same encoding.
			ifpPackage.Encoding = Encoding.UTF8.WebName;
			byte[] encodedData = Encoding.UTF8.GetBytes(data);

			// Either way Data ends up as Base64 text; for example, uncompressed "abc" becomes
			// bytes 61 62 63 and then "YWJj". IsCompressed tells the receiver whether to
			// decompress after Base64-decoding.
			if (compress) {
				// Compress
				byte[] compressedData = Compress(encodedData);

				// Encode to Base64 string
				ifpPackage.Data = Convert.ToBase64String(compressedData);
				ifpPackage.IsCompressed = true;
			}
			else {
				// Do not compress
				ifpPackage.Data = Convert.ToBase64String(encodedData);
				ifpPackage.IsCompressed = false;
			}

			// Signing works on this serialized document, so any change to the package has to
			// happen before this point.
			XmlDocument xmlDoc = IfpPackage.Serialize(ifpPackage);

			// Generate and add signature
			if (certificate != null)
				SignXml(xmlDoc, certificate);

			SendPackage(feedbackServer, xmlDoc);

			Tracer.LogExit();
		}

		// ====================================================================
		// PROPERTIES
		// ====================================================================
		public string FeedbackServer
		{
			get { return this.feedbackServer; }
		}

		/// <summary>
		/// With exactly one SCP, its DnsName is used whatever its flags. Otherwise the first SCP
		/// with ManualOnly set wins, and failing that the one with the latest CreatedTime. Zero
		/// SCPs yields null, which the constructor turns into an ArgumentException.
		/// </summary>
		private string GetFeedbackServerName()
		{
			string serverName = null;

			Tracer.LogEntrance();

			// Construct the name of the SCP object
			string scpName = string.Format(ScpNameFormat,
				gpExtensionGuid.ToString("D").ToUpper());

			if (Tracer.Enabled)
				Tracer.Log("Get SCP with name '{0}'.", scpName);

			ServiceConnectionPoint[] scps = ServiceConnectionPoint.Find(scpName, null, null);

			if (Tracer.Enabled)
				Tracer.Log("Number of SCP objects retrieved is {0}.", scps.Length.ToString());

			//if only one SCP just return it
			if (scps.Length == 1) {
				serverName = scps[0].DnsName;
			}
			else {
				//do we have any manual SCPs ?
				for (int i = 0; i < scps.Length; i++) {
					// A bitwise test, so other flag bits set alongside ManualOnly do not affect
					// the match.
					if ((scps[i].Flags & (uint)SCPFlags.ManualOnly) == ((uint)SCPFlags.ManualOnly)) {
						serverName = scps[i].DnsName;
						break;
					}
				}

				if (serverName == null) {
					//none found, pick the newest SCP
					DateTime created = DateTime.MinValue;

					for (int i = 0; i < scps.Length; i++) {
						if (Tracer.Enabled)
							Tracer.Log("Server '{0}' was created '{1}'",
								scps[i].DnsName, scps[i].CreatedTime.ToString());

						// The comparison is strict, so when two SCPs share the latest CreatedTime
						// the one earlier in the array is kept.
						if (scps[i].CreatedTime > created) {
							if (Tracer.Enabled)
								Tracer.Log("Current newest server set to '{0}'", scps[i].DnsName);

							serverName = scps[i].DnsName;
							created = scps[i].CreatedTime;
						}
					}
				}
			}

			if (Tracer.Enabled)
				Tracer.Log("Name of feedback server is: '{0}'", serverName);

			Tracer.LogExit();

			return serverName;
		}

		/// <summary>
		/// Find the newest valid computer certificate with a private key that can be used for signing packages.
		/// </summary>
		/// <returns>Returns certificate if found.</returns>
		private X509Certificate2 FindComputerCertificate()
		{
			Tracer.LogEntrance();

			// "MY" is the personal certificate store of the local machine account.
			X509Store store = new X509Store("MY", StoreLocation.LocalMachine);
			X509Certificate2 retCert = null;

			try {
				store.Open(OpenFlags.ReadOnly);

				// Passing true for validOnly returns only certificates the platform considers
				// valid, and the key usage must include DigitalSignature.
				X509Certificate2Collection certificates =
					store.Certificates.Find(X509FindType.FindByKeyUsage,
					X509KeyUsageFlags.DigitalSignature, true);

				if (certificates != null) {
					// Candidates also need a verifiable chain and a private key. They are ranked
					// by NotAfter, so "newest" means the certificate that expires last, and on
					// equal dates the first one found stays.
					foreach (X509Certificate2 cert in certificates)
						// Verify chain and private key
						if (cert.Verify() && cert.HasPrivateKey)
							// Get newest certificate
							if (retCert == null || cert.NotAfter > retCert.NotAfter)
								retCert = cert;
				}
			}
			catch (Exception ex) {
				// A failure is only traced. Whatever was selected before it, possibly null, is
				// still returned and the store is closed.
				if (Tracer.Enabled)
					Tracer.Log(ex.Message);
			}
			finally {
				store.Close();
			}

			Tracer.LogExit("{0}",
				(retCert == null) ? "no certificate found" :
				string.Format("{0} ({1})", retCert.Subject, retCert.SerialNumber));

			return retCert;
		}
	}
}
