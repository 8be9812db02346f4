/*
 * Wraps a message (routing header fields plus a string payload) that is turned to and from bytes
 * with the binary formatter. The first constructor fills the header for sending. Serialize writes
 * the private Packet struct, whose ISerializable members store each field under a fixed key and
 * nest the Header the same way. The byte-array constructor reverses this. A binder maps the
 * stream's type names to the local Packet and Header, and their serialization constructors then
 * read the keys back.
 */
using System;
using System.Security.Principal;
using System.Text;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using DalnoVik.Diagnostics;

namespace DalnoVik.Net.Ifp
{
	public class IfpPackage
	{
		/// <summary>
		/// Stores the payload under the key "Data" and the nested header under "Header". The
		/// constructor below reads back exactly these keys, so renaming either side breaks
		/// deserialization of existing bytes.
		/// </summary>
		[Serializable] private struct Packet : ISerializable {
			
			public Header header;
			public string data;

			/// <summary>
			/// Called by the formatter during deserialization. GetValue for "Header" rebuilds the
			/// header through Header's own serialization constructor.
			/// </summary>
			public Packet(SerializationInfo info, StreamingContext context)
			{
				Tracer.LogEntrance();
				if (Tracer.Enabled)
					Tracer.Log("Number of serialized members is '{0}'.", info.MemberCount.ToString());

				this.data = info.GetString("Data");
				if (Tracer.Enabled)
					Tracer.Log("Data value in packet is '{0}'.", this.data);
				this.header = (Header) info.GetValue("Header", typeof (Header));
				if (Tracer.Enabled)
					Tracer.Log("Source computer value in header is '{0}'.", this.header.sourceComputer);
				Tracer.LogExit();
			}

			public void GetObjectData(SerializationInfo info, StreamingContext context)
			{
				info.AddValue("Data", this.data);
				info.AddValue("Header", header, typeof(Header));  
			}
		}
		
		/// <summary>
		/// Routing fields of a packet. Each field is written as a string or bool under its own key,
		/// and the priority travels as its enum name.
		/// </summary>
		[Serializable] private struct Header : ISerializable {
			public string guid;
			public string createdTime;
			public string sender;
			public string receiver;
			public string sourceComputer;
			public string targetComputer;
			public string recipientType;
			public PackagePriority priority;
			public bool isCompressed;

			public Header(SerializationInfo info, StreamingContext context) {
				Tracer.LogEntrance();
				if (Tracer.Enabled)
					Tracer.Log("Number of serialized members is '{0}'.", info.MemberCount.ToString());

				this.guid = info.GetString("PacketGuid");
				this.createdTime = info.GetString("CreatedTime");
				this.sender = info.GetString("Sender");
				// The key "Reciever" must match the one written in GetObjectData character for
				// character.
				this.receiver = info.GetString("Reciever");
				this.sourceComputer = info.GetString("SourceComputer");
				this.targetComputer = info.GetString("TargetComputer");
				this.recipientType = info.GetString("RecipientType");
				// Parses the name written by GetObjectData, so "High" becomes
				// PackagePriority.High. The lookup is case-sensitive, and a name not in the enum
				// makes Enum.Parse throw ArgumentException.
				this.priority = (PackagePriority) Enum.Parse(typeof(PackagePriority), info.GetString("PackagePriority"));
				this.isCompressed = info.GetBoolean("IsCompressed");
				Tracer.LogExit();
			}

			public void GetObjectData(SerializationInfo info, StreamingContext context) {
				info.AddValue("PacketGuid", this.guid);
				info.AddValue("CreatedTime", this.createdTime);
				info.AddValue("Sender", this.sender);
				info.AddValue("Reciever", this.receiver);
				info.AddValue("SourceComputer", this.sourceComputer);
				info.AddValue("TargetComputer", this.targetComputer);
				info.AddValue("RecipientType", this.recipientType);
				info.AddValue("PackagePriority", this.priority.ToString());
				info.AddValue("IsCompressed", this.isCompressed);
			}
		}

		/// <summary>
		/// Resolves the type names found in the stream to this assembly's Packet and Header,
		/// whatever assembly name the sender recorded.
		/// </summary>
		private sealed class IfpPackageDeserializationBinder : SerializationBinder
		{
			public override Type BindToType( string assemblyName, string typeName )
			{
			   	Tracer.LogEntrance();
			   	if (Tracer.Enabled)
			   		Tracer.Log("Assembly Name in serialized package is '{0}', type name is'{1}'.", assemblyName, typeName);
				Type returnValue;
			   	// An exact match on the nested Packet name gives Packet; any other name, including
			   	// the header's, gives Header.
			   	if ( typeName == "DalnoVik.Net.Ifp.IfpPackage+Packet" )
			    {
					returnValue = typeof(Packet);
			    }
			    else
			    {
						returnValue = typeof(Header);
			    }
			   	if (Tracer.Enabled)
			   		Tracer.Log("Assembly Qualified name of that contains Packet is '{0}'", returnValue.AssemblyQualifiedName);
				Tracer.LogExit();
				return returnValue;
			}
		}

		/// <summary>
		/// Held by value. The properties read and assign its fields in place, and Serialize writes
		/// it as the root object.
		/// </summary>
		private Packet packet;


		/// <summary>
		/// Initializes a new instance of the IfpPackage class, for sending data packets.
		/// </summary>
		/// <param name="destination">The computer or user this package is intended for.</param>
		/// <param name="recipientType">The type of recipient of destination</param>
		/// <param name="data">The data to be transferred.</param>
		public IfpPackage(string destination, string recipientType, PackagePriority priority, string data)
		{
			Tracer.LogEntrance();
			this.packet.header.guid = System.Guid.NewGuid().ToString();
			// Under LocalSystem the sender is the host's fully qualified DNS name; otherwise it is
			// the account name, such as DOMAIN\USER. Both are upper-cased.
			using (WindowsIdentity currentIdentity = WindowsIdentity.GetCurrent())
			{
			if (currentIdentity.IsSystem)
			{
				this.packet.header.sender = System.Net.Dns.GetHostEntry(System.Net.Dns.GetHostName()).HostName.ToUpper();
			}
			else
			{
				this.packet.header.sender = currentIdentity.Name.ToUpper();
			}
			}
			DateTime now = DateTime.Now;
			// Formatted with the current culture and without seconds, so the text depends on the
			// sending machine's settings. SourceComputer, TargetComputer and IsCompressed stay
			// null and false until set through their properties.
			this.packet.header.createdTime = now.ToShortDateString() + " " + now.ToShortTimeString();
			this.packet.header.receiver = destination;
			this.packet.header.recipientType = recipientType;
			this.packet.header.priority = priority;
			this.packet.data = data;
			Tracer.LogExit(string.Format("IfpPacket with id {0} created", this.packet.header.guid));
		}

		public IfpPackage(byte[] serializedData)
		{
			Tracer.LogEntrance();
			MemoryStream serializedDataStream = new MemoryStream(serializedData);
			StringBuilder dataString;
			int tempStep;
			BinaryFormatter binaryFormatter;

			try
			{
				// Only when tracing: bytes are appended as decimal numbers with no separator, so
				// {1, 23} and {12, 3} both log as "123".
				if (Tracer.Enabled)
				{
					Tracer.Log("Serialized data is '{0} bytes long.", serializedData.Length.ToString());
					dataString = new StringBuilder(serializedData.Length);
					for (tempStep = 0; tempStep < serializedData.Length; tempStep++)
					{
						dataString.Append(serializedData[tempStep]);
					}
					Tracer.Log("Data is '{0}'", dataString.ToString());
				}
				binaryFormatter = new BinaryFormatter();
				// The simple assembly style lets the formatter load assemblies without matching
				// the recorded version. The binder then picks the concrete types.
				binaryFormatter.AssemblyFormat = FormatterAssemblyStyle.Simple;
				// Bind to IfpPackage, if the class resides in a different assembly
				binaryFormatter.Binder = new IfpPackageDeserializationBinder();
				object o;
				o = binaryFormatter.Deserialize(serializedDataStream);
				if (Tracer.Enabled)
					Tracer.Log("Object String is '{0}'.", o.ToString());
				// If the root object is not a Packet, the cast throws InvalidCastException, which
				// the general handler logs and rethrows.
				this.packet = (Packet) o;
				
			}
			catch (SerializationException seriarlizationException)
			{
				if (Tracer.Enabled)
					Tracer.Log("An Serialization exception occurred when deserializing: {0},", seriarlizationException.ToString());
				throw;
			}
			catch (Exception generalException)
			{
				if (Tracer.Enabled)
					Tracer.Log("An General exception occurred when deserializing: {0}", generalException.ToString());
				throw;
			}
			finally
			{
				serializedDataStream.Close();
			}
			Tracer.LogExit();
		}

		/// <summary>
		/// Writes the packet with a default formatter and returns the bytes that the byte-array
		/// constructor accepts. The catch only rethrows.
		/// </summary>
		public byte[] Serialize()
		{
			byte[] bytes;
			MemoryStream memoryStream = new MemoryStream();
			try
			{
				BinaryFormatter binaryFormatter = new BinaryFormatter();
				binaryFormatter.Serialize(memoryStream, this.packet);
				bytes = memoryStream.ToArray();
			}
			catch (SerializationException )
			{
				throw;
			}
			finally
			{
				memoryStream.Close();
			}

			return bytes;
		}

		public string Guid
		{
			get {return this.packet.header.guid;}
		}

		public string CreatedTime
		{
			get {return this.packet.header.createdTime;}
		}

		public string Sender
		{ 
			get {return this.packet.header.sender;}	
		}
   
		/// <summary>
		/// Guid, CreatedTime and Sender are set by the sending constructor and are read-only. The
		/// remaining header fields and Data can still be changed before Serialize.
		/// </summary>
		public string Receiver
		{
			get {return this.packet.header.receiver;}
			set {this.packet.header.receiver = value;}
			
		}

		public string SourceComputer
		{
			get {return this.packet.header.sourceComputer;}
			set {this.packet.header.sourceComputer = value;}
			
		}

		public string TargetComputer
		{
			get {return this.packet.header.targetComputer;}
			set {this.packet.header.targetComputer = value;}
			
		}

		public string RecipientType
		{
			get {return this.packet.header.recipientType;}
			set {this.packet.header.recipientType = value;}
		}

		public PackagePriority Priority
		{
			get {return this.packet.header.priority;}
			set {this.packet.header.priority = value;}	
		}

		public bool IsCompressed
		{
			get  {return this.packet.header.isCompressed;}
			set {this.packet.header.isCompressed = value;}
		}

		public string Data
		{
			get {return this.packet.data;}
			set {this.packet.data = value;}
		}
	}

}
