/*
 * Provides the local host's upper-cased DNS name, MD5 checksums of byte arrays, a checksum
 * comparison and TransportMessage, which packs a checksum and its content into one Base64 string.
 * To send, content is hashed with CreateCheckSum, both are stored in a TransportMessage and
 * Serialize is called. After Deserialize, Content is hashed again, and CompareCheckSums throws if
 * the result differs from CheckSum.
 */
using System;
using System.Net;
using DalnoVik.Diagnostics;

namespace DalnoVik.Net.Ifp
{
	internal abstract class TransportLayer
	{
		protected const string ifpFileExt = "Ifp";
		protected const string ifpShare = "IfpData";
		protected string dnsName;
		
		protected TransportLayer()
		{
			// The host name is resolved through DNS at construction, so a failed lookup makes
			// construction throw.
			dnsName = Dns.GetHostEntry(Dns.GetHostName()).HostName.ToUpper();
		}
		
		protected byte[] CreateCheckSum(byte[] data)
		{
			System.Security.Cryptography.MD5 md5 = new System.Security.Cryptography.MD5CryptoServiceProvider();
			
			if(Tracer.Enabled)
			{
				Tracer.Log("Checksum created (MD5 based)");
			}
			
			return md5.ComputeHash(data);
		}

		/// <summary>
		/// A mismatch throws instead of returning false. Arrays of different lengths, such as 16
		/// and 20 bytes, fail before any byte is compared.
		/// </summary>
		protected void CompareCheckSums(byte[] checkSum1, byte[] checkSum2)
		{
			bool same = checkSum1.Length == checkSum2.Length;

			for(int i = 0; same && i < checkSum1.Length; i++)
			{
				if(checkSum1[i] != checkSum2[i])
				{
					same = false;
					break;
				}
			}
			
			if(!same)
			{
				throw new Exception("The computed checksum does not match original checksum");
			}
			if(Tracer.Enabled)
			{
				Tracer.Log("Checksum match OK");
			}
		}

		[Serializable]
		protected struct TransportMessage
		{
			public byte[] CheckSum;
			public byte[] Content;

			public string Serialize()
			{
				if(CheckSum != null && Content != null)
				{
					// The layout is three ASCII digits for the checksum length, then the checksum,
					// then the content. A 16-byte MD5 gives "016", and with 10 content bytes the
					// buffer is 29 bytes before Base64 encoding.
					string csLen = String.Format("{0:d3}", CheckSum.Length);
					
					byte[] tmp = new byte[3 + CheckSum.Length + Content.Length];
					
					Array.Copy(System.Text.Encoding.ASCII.GetBytes(csLen), 0, tmp, 0, 3);
					
					Array.Copy(CheckSum, 0, tmp, 3, CheckSum.Length);
					Array.Copy(Content, 0, tmp, 3 + CheckSum.Length, Content.Length);
					
					return Convert.ToBase64String(tmp);
				}
				// If either field is null, the result is an empty string.
				return "";
			}

			public void Deserialize(string serializedData)
			{
				try
				{
					byte[] tmp = Convert.FromBase64String(serializedData);

					int lenCheckSum = Convert.ToInt32(System.Text.Encoding.ASCII.GetString(tmp, 0, 3));
					CheckSum = new byte[lenCheckSum];
					Array.Copy(tmp, 3, CheckSum, 0, lenCheckSum);
					
					// The content is everything after the checksum, so 29 decoded bytes with
					// prefix "016" leave 29 - 19 = 10 content bytes.
					int lenContent = tmp.Length - (3 + lenCheckSum);
					Content = new byte[lenContent];
					Array.Copy(tmp, 3 + lenCheckSum, Content, 0, lenContent);
				}
				catch(Exception)
				{
					// Every failure here, including bad Base64, a non-numeric prefix, a prefix
					// longer than the data or null input, surfaces as ArgumentNullException naming
					// serializedData.
					throw new ArgumentNullException("serializedData", "Invalid data");
				}
			}
		}
	}
}
