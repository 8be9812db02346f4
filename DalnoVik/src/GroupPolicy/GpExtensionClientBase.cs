using System;
using System.Management;
using System.Security.Principal;
using DalnoVik.Diagnostics;
using DalnoVik.Net.ActiveDirectory;
using DalnoVik.Net.Ifp;

namespace DalnoVik.GroupPolicy
{
    /// <summary>
    /// Base class for client-side Group Policy extensions.
    /// </summary>
    public abstract class GpExtensionClientBase
    {
        /// <summary>
        /// Implement this abstract property to return the Guid that identifies the type of
        /// extension data that can be processed by instances of the concrete implementation 
        /// of this class.
        /// </summary>
        public abstract Guid GpExtensionGuid { get;}

        /// <summary>
        /// Implement this abstract property to return the Guid that identifies the snap-in
        /// belonging to the extension.
        /// </summary>
        public abstract Guid GpExtensionSnapInGuid { get;}

        /// <summary>
        /// This is the type of data that will be passed to the ProcessGpos methods when the
        /// method is called.
        /// If implemented with the CaltafenExtensionFramework for the specifc extension this could
        /// just return more explictly typed data e.g: <c>return typeof(AccountIdExtensionData): </c>
        /// </summary>
        public abstract Type GpExtensionDataType { get; }

        /// <summary>
        /// Abstract methods for processing of Group Policy Objects when a background update "tick"
        /// </summary>
        /// <param name="deletedGpos"></param>
        /// <param name="changedGpos"></param>
        /// <param name="userIdentity"></param>
        /// <param name="gpoFlags"></param>
        /// <param name="rsopWmiNamespace"></param>
        public abstract void ProcessGpos(GroupPolicyObject[] deletedGpos,
            GpExtensionDataBase[] changedGpos,
            WindowsIdentity userIdentity,
            GpoFlags gpoFlags,
            ManagementScope rsopWmiNamespace);

        /// <summary>
        /// The name of the server found in AD to use for sending sending data to the collection server
        /// </summary>
        private string scpServerName = null;

        /// <summary>
        /// Define the event source to be used when errors are reported to the event log
        /// </summary>
        public virtual string EventLogSource
        {
            get
            {
                // By default, use this name.                
                return "Caltafen GPX";
            }
        }

        /// <summary>
        /// Define the name of the debug log file.
        /// </summary>
        public virtual string TraceLogFile
        {
            get
            {
                // By default, use this name.                
                return @"%windir%\Debug\UserMode\CaltaFenGpProcessor.log";
            }
        }
        /// <summary>
        /// The delegate that is used to show messages in the foreground window
        /// </summary>
        /// <param name="messageToDisplay"></param>
        public delegate void ShowMessageInForegroundWindowDelegate(string messageToDisplay);
        /// <summary>
        /// The instance variable that will hold the delegate, which is initialized by the infrastructure when the
        /// user-mode tool is used
        /// </summary>
        public GpExtensionClientBase.ShowMessageInForegroundWindowDelegate showMessageInForeground;
        /// <summary>
        /// Method for displaying a message in the foreground window when processing Group Policy Objects.
        /// </summary>
        /// <param name="messageToDisplay">The message to display</param> 
        /// <exception>Thrown if the instance variable "showMessageInForeground" has not been initialized with
        /// a non-null value.</exception>
        protected void ShowMessageInForegroundWindow(string messageToDisplay)
        {
            Tracer.LogEntrance();

            if (this.showMessageInForeground == null)
            {
                throw new GroupPolicyException("The infrastructure for displaying messages in the foreground is not initialized, this can for example happen if the method is called in the constructor of the Extension object.");
            }

            if (Tracer.Enabled)
                Tracer.Log("Displaying message '" + messageToDisplay + "'.");

            this.showMessageInForeground(messageToDisplay);    

            Tracer.LogExit();
        }

        /// <summary>
        /// Sends the given message to the Caltafen Collector IFP Server for processing
        /// </summary>
        /// <param name="messageToSend">The message content to send</param>
        protected virtual void SendMessageToServer(string messageToSend)
        {
            SendMessageToServer(messageToSend, PackagePriority.Normal, false);
        }


        /// <summary>
        /// Sends the given message to the Caltafen Collector IFP Server for processing, using the given package priority
        /// </summary>
        /// <param name="messageToSend">The message content to send</param>
        /// <param name="packagePriority">Priority to use for the IFP package. Default value is PackagePriority.Normal </param>
        protected virtual void SendMessageToServer(string messageToSend, PackagePriority packagePriority)
        {
            SendMessageToServer(messageToSend, packagePriority, false);            
        }

        /// <summary>
        /// Sends the given message to the Caltafen Collector IFP Server for processing, using the given package priority
        /// </summary>
        /// <param name="messageToSend">The message content to send</param>
        /// <param name="packagePriority">Priority to use for the IFP package. Default value is PackagePriority.Normal </param>
        /// <param name="useCompression">Specify whether the data sent to the server should be compressed. Using compression can decrease time to send data acress slow connections. Default value is false. </param>
        protected virtual void SendMessageToServer(string messageToSend, PackagePriority packagePriority, bool useCompression)
        {
            Tracer.LogEntrance();

            if (scpServerName == null)
            {
                if (Tracer.Enabled)
                {
                    Tracer.Log("No server for feedback has been found previously in AD, a search will be performed.");
                }    
                scpServerName = GetFeedbackServerName();
            }

            if (Tracer.Enabled)
            {
                Tracer.Log("Server that will be used is '{0}'.", scpServerName);
            }

            Client ifpClient = new Client();

            try
            {
                ifpClient.Send(scpServerName, GpExtensionGuid.ToString("B"), useCompression,  packagePriority, messageToSend);
            }
            catch (Exception exception)
            {
                if (Tracer.Enabled)
                {
                    Tracer.Log("An error occurred when sending data to the server, the error is: '{0}'", exception.Message);
                }
            }
            
            ifpClient = null;

            Tracer.LogExit();
            
        }

        private string GetFeedbackServerName()
        {
            
            Tracer.LogEntrance();

            if (Tracer.Enabled)
            {
                Tracer.Log("Finding IFP Server in current domain.");
            }

            ServiceConnectionPoint[] scp;

            if (Tracer.Enabled)
            {
                Tracer.Log("Get the SCP objects that support the GP Extension '{0}'.", this.GpExtensionGuid.ToString("B").ToUpper());    
            }

            scp = ServiceConnectionPoint.Find("Caltafen", null, new string[] { this.GpExtensionGuid.ToString("B").ToUpper() });
            
            if (Tracer.Enabled)
            {
                Tracer.Log("Number of SCP objects retrieved is {0}.", scp.Length.ToString());    
            }

            string newestServer = "";
            DateTime creationDate = DateTime.MinValue;
            foreach (ServiceConnectionPoint serverCandidate in scp)
            {

                if (Tracer.Enabled)
                {
                    Tracer.Log("Server '{0}' was created '{1}'", serverCandidate.DnsName, serverCandidate.CreatedTime.ToString());
                }
                    
                if (serverCandidate.CreatedTime > creationDate)
                {
                    if (Tracer.Enabled)
                    {
                        Tracer.Log("Current newest server set to '{0}'", serverCandidate.DnsName);
                    }

                    newestServer = serverCandidate.DnsName;
                    creationDate = serverCandidate.CreatedTime;
                }
            }

            if (Tracer.Enabled)
            {
                Tracer.Log("Name of newest server is: '{0}'", newestServer);    
            }
            
            Tracer.LogExit();

            return newestServer;

        }
      }
}
