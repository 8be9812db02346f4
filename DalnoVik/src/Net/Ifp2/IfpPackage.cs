/*
 * Holds a message (header fields plus a string payload) and converts it to and from an XmlDocument
 * with XmlSerializer. The parameterless constructor stamps a new id, the sending account or host
 * and the creation time; the string constructor adds the payload. XmlSerializer works through the
 * public read-write properties, each of which reads or writes the private Packet struct, so the
 * private structs themselves are not serialized.
 */
using System;
using System.IO;
using System.Security.Principal;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

using DalnoVik.Diagnostics;

namespace DalnoVik.Net.Ifp2
{
	public class IfpPackage
	{
		// ====================================================================
		// DATA MEMBERS
		// ====================================================================
		private Packet packet;

		// ====================================================================
		// CONSTRUCTORS
		// ====================================================================
		/// <summary>
		/// Create a new IfpPackage
		/// </summary>
		public IfpPackage()
		{
			Tracer.LogEntrance();

			// XmlSerializer also runs this constructor when deserializing. A fresh id, sender and
			// time are set first and then overwritten from the XML, so an element missing from the
			// document keeps the generated value.
			packet.header.id = Guid.NewGuid().ToString();
			using (WindowsIdentity currentIdentity = WindowsIdentity.GetCurrent())
			{
			// Under LocalSystem the sender is the host's DNS name, otherwise the account name;
			// both are upper-cased.
			if (currentIdentity.IsSystem)
				packet.header.sender = System.Net.Dns.GetHostEntry(System.Net.Dns.GetHostName()).HostName.ToUpper();
			else
				packet.header.sender = currentIdentity.Name.ToUpper();
			}
			DateTime now = DateTime.Now;
			packet.header.createdTime = now.ToShortDateString() + " " +
				now.ToShortTimeString();
			packet.header.encoding = null;

			Tracer.LogExit(string.Format("IfpPacket with id {0} created", packet.header.id));
		}

		/// <summary>
		/// Create a new IfpPackage object with the specified data
		/// </summary>
		/// <param name="data">Data to include in the package</param>
		public IfpPackage(string data):
			this()
		{
			Tracer.LogEntrance();

			// The this() call has already filled the header before the payload is stored.
			packet.data = data;

			Tracer.LogExit(string.Format("IfpPacket with id {0} created", packet.header.id));
		}

		// ====================================================================
		// METHODS
		// ====================================================================
		// Serialize a IfpPackage object into an XML document.
		public static XmlDocument Serialize(IfpPackage ifpPackage)
		{
			Tracer.LogEntrance();

			// Serialize
			StringWriter writer = new StringWriter();
			// Produces an IfpPackage root element with one child element per public read-write
			// property; Priority is written as its enum name.
			XmlSerializer ser =
				new XmlSerializer(typeof(IfpPackage));

			ser.Serialize(writer, ifpPackage);

			writer.Close();

			XmlDocument xmlDoc = new XmlDocument();
			// The serialized text is parsed back into a DOM so callers receive an XmlDocument
			// rather than a string.
			xmlDoc.LoadXml(writer.ToString());

			Tracer.LogExit();
			return xmlDoc;
		}

		// Unserialize an XML document into an IfpPackage object.
		public static IfpPackage Deserialize(XmlDocument xmlDoc)
		{
			Tracer.LogEntrance();

			// Unserialize
			StringReader reader = new StringReader(xmlDoc.InnerXml);
			XmlSerializer ser =
				new XmlSerializer(typeof(IfpPackage));
            object o = ser.Deserialize(reader);
            IfpPackage ifpPackage = (IfpPackage)o;
            
            reader.Close();

			Tracer.LogExit();
			return ifpPackage;
		}

		// ====================================================================
		// INNER CLASSES
		// ====================================================================

		public enum PackagePriority
		{
			/// <summary>
			/// Numbered 0 to 4 in declaration order, independent of
			/// DalnoVik.Net.Ifp.PackagePriority.
			/// </summary>
			Lowest, Low, Normal, High, Highest
		}

		private struct Header
		{
			public string id;
			public string extension;
			public string createdTime;
			public string sender;
			public PackagePriority priority;
			public bool isCompressed;
			public string encoding;
		}

		private struct Packet
		{
			public Header header;
			public string data;
		}

		// ====================================================================
		// PROPERTIES
		// ====================================================================
		public string Id
		{
			get { return packet.header.id; }
			set { packet.header.id = value; }
		}

		public string Extension
		{
			get { return packet.header.extension; }
			set { packet.header.extension = value; }
		}

		public string CreatedTime
		{
			get { return packet.header.createdTime; }
			set { packet.header.createdTime = value; }
		}

		public string Sender
		{
			get { return packet.header.sender; }
			set { packet.header.sender = value; }
		}

		public PackagePriority Priority
		{
			get { return packet.header.priority; }
			set { packet.header.priority = value; }
		}

		public bool IsCompressed
		{
			get { return packet.header.isCompressed; }
			set { packet.header.isCompressed = value; }
		}

		public string Encoding
		{
			get { return packet.header.encoding; }
			set { packet.header.encoding = value; }
		}

		public string Data
		{
			get { return packet.data; }
			set { packet.data = value; }
		}
	}
}
