using System;

namespace DalnoVik.Net.WakeOnLan
{
	
	using System.Net;
	using System.Net.Sockets;
	using System.Globalization;
	
	/// <summary>
	/// WakeLan sends a magic packet to a remote network adapter to make it
	/// wake up from shut down. In order to make this work the Bios as well
	/// as the network adapter must be configured to support Wake on LAN.
	/// </summary>
	public class WakeOnLan
	{
		
		private WakeOnLan()
		{
		}
		/// <summary>
		/// Wakes up a remote computer using the magic packet method.
		/// The computer must support and have Wake on LAN enabled.
		/// </summary>
		/// <param name="macAddress">
		/// Mac address of the computer or network adapter to wake up.
		/// </param>
		/// <exception cref="System.ArgumentException">
		/// Thrown when the mac address is invalid.
		/// </exception>
		/// <exception cref="System.Net.Sockets.SocketException">
		/// Thrown when an error occurs while during transmission.
		/// </exception>
		/// <exception cref="System.ObjectDisposedException">
		/// Thrown when the underlying socket has been closed.
		/// </exception>
		/// <exception cref="System.NullReferenceException">
		/// Thrown if buffer is a null reference.
		/// </exception>
		/// <exception cref="System.ObjectDisposedException">
		/// Thrown if the underlying socket has been closed.
		/// </exception>
		public static void WakeUp(string macAddress)
		{
			WakeUp(macAddress, IPAddress.Parse("255.255.255.255"),
			       IPAddress.Parse("255.255.255.255"), 7);
		}
		
		/// <summary>
		/// Wakes up a remote computer or device using the magic packet method.
		/// The computer must support and have Wake on LAN enabled.
		/// </summary>
		/// <param name="macAddress">
		/// Mac address of the computer or network adapter to wake up.
		/// </param>
		/// <param name="ipAdress">The ip address of the machine you wish to wake.
		/// For example 192.168.3.130</param>
		/// <param name="subNet">The subnet mask of the network where the machine to wake
		/// is placed.
		/// For example 255.255.255.240</param>
		/// <exception cref="System.ArgumentException">
		/// Thrown when the mac address is invalid.
		/// </exception>
		/// <exception cref="System.Net.Sockets.SocketException">
		/// Thrown when an error occurs while during transmission.
		/// </exception>
		/// <exception cref="System.ObjectDisposedException">
		/// Thrown when the underlying socket has been closed.
		/// </exception>
		/// <exception cref="System.NullReferenceException">
		/// Thrown if buffer is a null reference.
		/// </exception>
		/// <exception cref="System.ObjectDisposedException">
		/// Thrown if the underlying socket has been closed.
		/// </exception>
		public static void WakeUp(string macAddress, IPAddress ipAdress, IPAddress subNet)
		{
			WakeUp(macAddress, ipAdress, subNet, 7);
		}
		
		/// <summary>
		/// Wakes up a remote computer or device using the magic packet method.
		/// The computer must support and have Wake on LAN enabled.
		/// </summary>
		/// <param name="macAddress">
		/// Mac address of the computer or network adapter to wake up.
		/// </param>
		/// <param name="ipAdress">The ip address of the machine you wish to wake.
		/// For example 192.168.3.130</param>
		/// <param name="subNet">The subnet mask of the network where the machine to wake
		/// is placed.
		/// For example 255.255.255.240</param>
		/// <param name="port">The port to send the magic package to.
		/// Default is port 7.</param>
		/// <exception cref="System.ArgumentException">
		/// Thrown when the mac address is invalid.
		/// </exception>
		/// <exception cref="System.Net.Sockets.SocketException">
		/// Thrown when an error occurs while during transmission.
		/// </exception>
		/// <exception cref="System.ObjectDisposedException">
		/// Thrown when the underlying socket has been closed.
		/// </exception>
		/// <exception cref="System.NullReferenceException">
		/// Thrown if buffer is a null reference.
		/// </exception>
		/// <exception cref="System.ObjectDisposedException">
		/// Thrown if the underlying socket has been closed.
		/// </exception>
		public static void WakeUp(string macAddress, IPAddress ipAdress, IPAddress subNet, int port)
		{
			// Check if the mac address is in a valid format.
			if(!IsValidMacAddress(macAddress))
			{
				throw new ArgumentException(
					"The MAC address is not valid, valid addresses contains " +
					"12 alphanumeric characters and no ':' or '-', " +
					"for example 00B0D0BE7435", "macAddress");
			}
			
			IPAddress broadcastAddress = GetBroadcastAddress(ipAdress, subNet);
			
			// Send the magic packet to the subnet broadcast address.
			SendMagicPacket(macAddress, broadcastAddress, port);
		}
		
		/// <summary>
		/// Sends the magic packet.
		/// </summary>
		/// <param name="macAddress">MAC address of computer to wake up.</param>
		/// <param name="subnetBroadcastAddress">The subnet broadcast address on the network.</param>
		/// <param name="port">The port to send the magic packet to.</param>
		/// <exception cref="System.Net.Sockets.SocketException">
		/// Thrown when an error occurs while during transmission.
		/// </exception>
		/// <exception cref="System.ObjectDisposedException">
		/// Thrown when the underlying socket has been closed.
		/// </exception>
		/// <exception cref="System.NullReferenceException">
		/// Thrown if buffer is a null reference.
		/// </exception>
		/// <exception cref="System.ObjectDisposedException">
		/// Thrown if the underlying socket has been closed.
		/// </exception>
		private static void SendMagicPacket(string macAddress, IPAddress subnetBroadcastAddress, int port)
		{
			IPEndPoint actualEndPoint = new IPEndPoint(subnetBroadcastAddress, port);

			using(Socket client = new Socket(actualEndPoint.AddressFamily, SocketType.Dgram, ProtocolType.Udp))
			{
				client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, 1);

				client.Connect(actualEndPoint);
				client.Send(CreateMagicPacket(macAddress), SocketFlags.None);
			}
		}
		
		/// <summary>
		/// Returns true if the Mac address string is in a valid format.
		/// </summary>
		private static bool IsValidMacAddress(string macAddress)
		{
			bool isValid = false;
			char[] invalidCharacters = new char[2] { ':', '-' };
			
			if(macAddress.Length == 12 && macAddress.IndexOfAny(invalidCharacters) == -1)
			{
				isValid = true;
				foreach(char c in macAddress)
				{
					if(!Uri.IsHexDigit(c))
					{
						isValid = false;
					}
				}
			}
			
			return isValid;
		}
		
		/// <summary>
		/// Creates a magic packet containing 6*0xFF plus the MacAddress 16 times.
		/// </summary>
		/// <param name="macAddress">
		/// MAC Address of the remote network adapter
		/// </param>
		/// <returns>
		/// A byte array containing the magic packet.
		/// </returns>
		private static byte[] CreateMagicPacket(string macAddress)
		{
			int position = 0;
			byte[] magicPacket = new byte[102];
			
			// First bytes is 0xFF
			for(int i = 0; i < 6; i++)
			{
				magicPacket[position++] = 0xFF;
			}
			
			// 16 times MacAddress
			for(int j = 0; j < 16; j++)
			{
				int i = 0;
				for(int s = 0; s < 6; s++)
				{
					magicPacket[position++] = byte.Parse(macAddress.Substring(i, 2),
					                                     NumberStyles.HexNumber);
					i += 2;
				}
			}
			
			return magicPacket;
		}
		/// <summary>
		/// Computes the subnet broadcast address from ip address and subnet mask i.e.
		/// the standard broadcast ip address (255.255.255.255) is becomes an actual
		/// broadcast address as "192.168.0.255".
		/// </summary>
		/// <param name="ipAddress">IP address.</param>
		/// <param name="subnet">Subnet mask.</param>
		/// <returns>
		/// The actual broadcast address as an IP address.
		/// </returns>
		private static IPAddress GetBroadcastAddress(IPAddress ipAddress, IPAddress subnet)
		{
			UInt32 subnet_mask = BitConverter.ToUInt32(subnet.GetAddressBytes(), 0);
			subnet_mask = subnet_mask ^ 0xFFFFFFFF;
			UInt32 host_addr = BitConverter.ToUInt32(ipAddress.GetAddressBytes(), 0);
			UInt32 broadcast_address = host_addr | subnet_mask;
			IPAddress ipBroadcast_address = new IPAddress(broadcast_address);
			
			return ipBroadcast_address;
		}
	}
}
