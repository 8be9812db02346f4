namespace DalnoVik.GroupPolicy.Targets
{
	using System.Security.Principal;
	using System.Xml;
	using System.Windows.Forms;
	using DalnoVik.Diagnostics;
	using System.Management;
	using System.Net;
	using System.Net.Sockets;


	/// <summary>
	/// Use this item to create a target criterion
	/// </summary>
	public class IpRangeTargetCriterionItem : TargetCriterionItemBase
	{
		/// <summary>
		/// The first IP address of the range
		/// </summary>
		public string StartIp;

		/// <summary>
		/// The last IP address of the range
		/// </summary>
		public string EndIp;

		///<summary>
		///Use this method to evaluate if the user should see the GP
		/// </summary>
		/// <param name="user">The current user sent by the infrastructure</param>
		/// <returns>Returns true if the ip address of the computer is within the range specified</returns>
		public override bool IsSatisfied(
			WindowsIdentity user) 
		{
			Tracer.LogEntrance();
            //must be set to false by default
            bool returnBool = false;

            string hostName = Dns.GetHostName();

			if(Tracer.Enabled) 
			{
				Tracer.Log("Computer name is '{0}', IP min address is {1} and IP max address is {2}.", hostName, 
					this.StartIp, this.EndIp);
			}

			IPHostEntry hostEntery = Dns.GetHostEntry(hostName);

			foreach(IPAddress ip in hostEntery.AddressList) 
			{
				if(Tracer.Enabled) 
				{
					Tracer.Log("IP address is '{0}'", ip.ToString());
				}
				if(ip.AddressFamily != AddressFamily.InterNetwork) 
				{
					continue;
				}
                if(IsIpAddressInRange(ip, IPAddress.Parse(this.StartIp), IPAddress.Parse(this.EndIp))) 
                {
					if(Tracer.Enabled) 
					{
						Tracer.Log("Matching IP address found");
					}
					returnBool = true;
					break;
				}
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
			this.StartIp = xmlTargetCriterionItem.GetAttribute("StartIp");
			this.EndIp = xmlTargetCriterionItem.GetAttribute("EndIp");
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
		/// Use this element in order to set attributes: SetAttribute("MyAttr", "foobar");
		/// </param>
		public override void SaveToXml(XmlDocument xmlDocument, XmlElement xmlTargetCriterionItem) 
		{
			xmlTargetCriterionItem.SetAttribute("StartIp", this.StartIp);
			xmlTargetCriterionItem.SetAttribute("EndIp", this.EndIp);
		}

		/// <summary>
		/// Returns the both the IP address range
		/// </summary>
		/// <returns>
		/// Returns the StartIp and EndIp values
		/// </returns>
		public override string ToString() 
		{
			return this.StartIp + " - " + this.EndIp;
		}


		/// <summary>
		/// Converts the IP address to an uint value.
		/// </summary>
		/// <param name="ipAddress">the ip address to convert</param>
		/// <returns>
		/// Returns an unsigned int representing the IP address
		/// </returns>
		private uint convertIpStringToIpAddressValue(IPAddress ipAddress) 
		{
			Tracer.LogEntrance();
			uint ip1 = 0;
			int shiftBy = 3;
			foreach(byte b in ipAddress.GetAddressBytes()) 
			{
				ip1 += ((uint)b << shiftBy * 8);
				shiftBy--;
			}
			if(Tracer.Enabled) 
			{
				Tracer.Log("The value of the IP address is {0}", ip1);
			}
			Tracer.LogExit();
			return ip1;
		}
		/// <summary>
		/// Verfies that an IP address is within a range.
		/// </summary>
		/// <param name="ipToVerify">the ip address to verify</param>
		/// <param name="minRange">the min ip address</param>
		/// <param name="maxRange">the max ip address</param>
		/// <returns>
		/// Returns true is the ip address is between the min and max address, else it returns false
		/// </returns>
		private bool IsIpAddressInRange(IPAddress ipToVerify, IPAddress minRange, IPAddress maxRange) 
		{
			Tracer.LogEntrance();
			bool isInRange = false;
			uint ipInDotNowhereFormat = convertIpStringToIpAddressValue(ipToVerify);
			uint fromAddresInDotNowhereFormat = convertIpStringToIpAddressValue(minRange);
			uint toAddressInDotNowhereFormat = convertIpStringToIpAddressValue(maxRange);

			if((ipInDotNowhereFormat >= fromAddresInDotNowhereFormat) && (ipInDotNowhereFormat <= toAddressInDotNowhereFormat)) 
			{
				if(Tracer.Enabled) 
				{
					Tracer.Log("IP Address is in range.");
				}
				isInRange = true;
			}
			else 
			{
				if(Tracer.Enabled) 
				{
					Tracer.Log("IP Address is NOT in range.");
				}
				isInRange = false;
			}
			Tracer.LogExit();
			return isInRange;
		}
	}
}
