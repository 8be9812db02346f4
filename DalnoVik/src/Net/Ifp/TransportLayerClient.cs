/*
 * Writes one package as a file into the IfpData share of the target computer. The package is
 * stamped with this host's name, serialized and wrapped with a checksum. It is written under a
 * name without an extension and then renamed to end in .Ifp.
 */
using System;
using System.IO;
using DalnoVik.Diagnostics;

namespace DalnoVik.Net.Ifp
{
	internal class TransportLayerClient : TransportLayer
	{
		internal TransportLayerClient()
		{
		}

		internal void SendPackage(IfpPackage ifpPackage)
		{
			Tracer.LogEntrance();

			string remoteDir = @"\\" + ifpPackage.TargetComputer + @"\IfpData";

			if (!Directory.Exists(remoteDir)) {
				throw new DirectoryNotFoundException(@"Network path not found (" + remoteDir.ToUpper() + ")");
			}

			ifpPackage.SourceComputer = dnsName;

			TransportLayer.TransportMessage message = new TransportLayer.TransportMessage();
			message.Content = ifpPackage.Serialize();
			message.CheckSum = CreateCheckSum(message.Content);
			string strMessage = message.Serialize();

			string strSender = ifpPackage.Sender.Replace("\\", "@");
			string fileName = remoteDir + @"\" + strSender + " " + ifpPackage.Guid;

			if (Tracer.Enabled) {
				Tracer.Log(string.Format("Create file {0}", fileName));
			}
			
			using (StreamWriter sw = File.CreateText(fileName)) {
				sw.Write(strMessage);
			}

			if (Tracer.Enabled) {
				Tracer.Log(string.Format("Rename file {0} to .{1}", fileName, ifpFileExt));
			}			

			// The rename comes after the writer is closed, so a file ending in .Ifp is complete
			// once it exists; File.Move throws if that name already exists.
			File.Move(fileName, fileName + ".Ifp");

			Tracer.LogExit();
		}
	}
}
