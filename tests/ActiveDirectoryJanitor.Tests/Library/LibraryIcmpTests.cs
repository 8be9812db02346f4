// Tests for DalnoVik's Icmp.Echo (Net/Icmp/Icmp.cs) over raw sockets; needs root. Its receiver binds to the host's first
// address (Dns.GetHostEntry(Dns.GetHostName()).AddressList[0]), so the echo goes to that address.
using System.Net;
using DalnoVik.Net.Icmp;
using Xunit;

namespace ActiveDirectoryJanitor.Tests
{
	public class LibraryIcmpTests
	{
		[Fact]
		public void EchoToTheHostsOwnAddressReturnsTheRoundTrip()
		{
			IPAddress host = Dns.GetHostEntry(Dns.GetHostName()).AddressList[0];

			Assert.InRange(Icmp.Echo(host, 64, 2000), 0, 2000);
		}
	}
}
