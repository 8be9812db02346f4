using System;
using System.Xml;
using DalnoVik.Diagnostics;
using DalnoVik.Io;
using DalnoVik.Settings;

namespace DalnoVik.Net.Ifp2
{
    /// <summary>
    /// Holds/performes all the common stuff between IfpSender and IfpReceiver
    /// </summary>
    public class IfpBase
    {
        /// <summary>
        /// Used in the SCP. Value must be same as the share in IfpData
        /// </summary>
        internal const string ScpNameFormat = "Caltafen_{0}";

        /// <summary>
        /// This is the name of the network share
        /// </summary>
        internal const string IfpShare = "IFPDATA";

        /// <summary>
        /// All data files must have this extension
        /// </summary>
        internal const string IfpFileExt = "IFP";

        [Flags]
        public enum ScpFlags
        {
            PreferredServer = 1,
            RoutingOnlyServer = 2
        } ;

        /// <summary>
        /// Writes a file, ready to be moved IFPDATA share
        /// </summary>
        /// <param name="destination">Name of server where IFPDATA is located</param>
        /// <param name="file">Full path to the packet</param>
        internal void SendPackage(string destination, string file)
        {
            Tracer.LogEntrance("Send file {0}", file);

            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            xmlDoc.Load(file);

            SendPackage(destination, xmlDoc);

            Tracer.LogExit();
        }

        internal void SendPackage(string destination, XmlDocument xmlDoc)
        {
            Tracer.LogEntrance("Save XML data to server {0}", destination);

            //Retreive information needed to send data
            string id = xmlDoc.SelectSingleNode("//Id").InnerText;
            string extension = xmlDoc.SelectSingleNode("//Extension").InnerText;

            //Used for receiver to distinquish one sender from another
            string sender = xmlDoc.SelectSingleNode("//Sender").InnerText;

            string networkPath = string.Format(@"\\{0}\{1}\{2}", destination, IfpShare, extension);
            if (!System.IO.Directory.Exists(networkPath))
                throw new System.IO.DirectoryNotFoundException(
                    "Network path not found (" + networkPath.ToUpper() + ")");

            //Change backslashes in computername to avoid confusion
            sender = sender.Replace(@"\", @"@");

            //As long as the file has not the right file type (.IFP), we can write it, and noone will see it
            string file1 = string.Format(@"{0}\{1} {2}", networkPath, sender, id);
            xmlDoc.Save(file1);

            //Now move the file so others will see it
            string file2 = string.Format(@"{0}\{1} {2}.{3}", networkPath, sender, id, IfpFileExt);
            if (Tracer.Enabled)
                Tracer.Log(string.Format("Create file {0}", file2));
            System.IO.File.Move(file1, file2);

            Tracer.LogExit();
        }

        internal byte[] Compress(byte[] data)
        {
            Tracer.LogEntrance();
            System.IO.MemoryStream ms = new System.IO.MemoryStream();
            System.IO.Compression.GZipStream gzip =
                new System.IO.Compression.GZipStream(ms, System.IO.Compression.CompressionMode.Compress, true);
            gzip.Write(data, 0, data.Length);
            gzip.Close();
            ms.Close();
            Tracer.LogExit();
            return ms.ToArray();
        }

        internal byte[] Decompress(byte[] data)
        {
            Tracer.LogEntrance();
            byte[] buffer = new byte[10240];
            int cnt;
            System.IO.MemoryStream target = new System.IO.MemoryStream();
            System.IO.MemoryStream source = new System.IO.MemoryStream();
            source.Write(data, 0, data.Length);
            source.Seek(0, System.IO.SeekOrigin.Begin);
            System.IO.Compression.GZipStream gzip =
                new System.IO.Compression.GZipStream(source, System.IO.Compression.CompressionMode.Decompress, true);
            while ((cnt = gzip.Read(buffer, 0, buffer.Length)) != 0)
            {
                target.Write(buffer, 0, cnt);
            }
            gzip.Close();
            source.Close();
            target.Close();
            Tracer.LogExit();
            return target.ToArray();
        }

        internal void SignXml(XmlDocument xmlDoc, System.Security.Cryptography.X509Certificates.X509Certificate2 certificate)
        {
            Tracer.LogEntrance(certificate.Subject);
            if (xmlDoc == null)
                throw new ArgumentNullException("xmlDoc");
            if (certificate == null)
                throw new ArgumentNullException("certificate");

            // Create a SignedXml object.
            System.Security.Cryptography.Xml.SignedXml signedXml = new System.Security.Cryptography.Xml.SignedXml(xmlDoc);

            // Assign the key to the SignedXml object.
            signedXml.SigningKey = certificate.PrivateKey;

            // Create a reference to be signed.
            System.Security.Cryptography.Xml.Reference reference = new System.Security.Cryptography.Xml.Reference();
            reference.Uri = "";

            // Add an enveloped transformation to the reference.
            System.Security.Cryptography.Xml.XmlDsigEnvelopedSignatureTransform signatureTransform =
                new System.Security.Cryptography.Xml.XmlDsigEnvelopedSignatureTransform();
            reference.AddTransform(signatureTransform);
            signedXml.AddReference(reference);

            // Create a new KeyInfo object.
            System.Security.Cryptography.Xml.KeyInfo keyInfo = new System.Security.Cryptography.Xml.KeyInfo();

            // Load the X509 certificate.
            keyInfo.AddClause(new System.Security.Cryptography.Xml.KeyInfoX509Data(certificate));

            // Add the KeyInfo object to the SignedXml object.
            signedXml.KeyInfo = keyInfo;
            signedXml.ComputeSignature();

            // Get the XML representation of the signature and save
            System.Xml.XmlElement xmlDigitalSignature = signedXml.GetXml();

            // Append the element to the XML document.
            xmlDoc.DocumentElement.AppendChild(xmlDoc.ImportNode(xmlDigitalSignature, true));

            Tracer.LogExit();
        }

        internal void VerifyXmlSignature(XmlDocument xmlDoc)
        {
            Tracer.LogEntrance();
            if (xmlDoc == null) throw new ArgumentNullException("xmlDoc");

            System.Xml.XmlNodeList nodeList = xmlDoc.GetElementsByTagName("Signature");
            if (nodeList.Count > 0)
            {
                Tracer.Log("Signature found in XmlDocument");

                System.Security.Cryptography.Xml.SignedXml signedXml = new System.Security.Cryptography.Xml.SignedXml(xmlDoc);
                XmlElement signature = (System.Xml.XmlElement)nodeList[0];
                signedXml.LoadXml(signature);

                System.Security.Cryptography.X509Certificates.X509Certificate2 certificate =
                    GetSignatureCertificte(signature);

                Tracer.Log("XmlDocument is signed by {0}", certificate.Subject);

                int flag = (int)RegistryWrapper.ReadComputerRegistryPolicy("DalnoVik\\Ifp2", "verifySignatureOnly", 1);
                bool verifySignatureOnly = true;
                if (flag == 0) verifySignatureOnly = false;

                bool verificationResult =
                    signedXml.CheckSignature(certificate, verifySignatureOnly);

                if (!verificationResult)
                {
                    if (verifySignatureOnly)
                        throw new Exception("The signature was not verified");
                    else
                        throw new Exception(
                            string.Format("The signature was not verified. Certificate {0} ({1})",
                            certificate.Subject, certificate.SerialNumber));
                }

                //This must be removed
                xmlDoc.DocumentElement.RemoveChild(signature);
            }
            Tracer.LogExit();
        }

        private System.Security.Cryptography.X509Certificates.X509Certificate2 GetSignatureCertificte(XmlElement signatureElement)
        {
            XmlNodeList certificateElements = signatureElement.GetElementsByTagName("X509Certificate");
            if (certificateElements == null) throw new ArgumentNullException();
            XmlNode node = certificateElements[0];
            return new System.Security.Cryptography.X509Certificates.X509Certificate2(Convert.FromBase64String(node.InnerText));
        }

    }
}
