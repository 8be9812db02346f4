using System;
using DalnoVik.Diagnostics;

namespace DalnoVik.Net.Ifp
{
  /// <summary>
  /// <para>
  /// The client class is used to create and send IFP messages.
  /// </para>
  /// </summary>
  /// <include file='Documentation.xml' path='/CaltafenDoc/Class[@name="Client"]/Remarks/*'/>
  public class Client
  {
    private ApplicationLayerClient ifpApplication;
    private RoutingLayerClient ifpRouting;
    private TransportLayerClient ifpTransport;

    /// <summary>
    /// Initializes a new instance of the <see cref="Client"/> class.
    /// </summary>
    public Client()
    {
      Tracer.LogEntrance();

      ifpApplication = new ApplicationLayerClient();
      ifpRouting = new RoutingLayerClient();
      ifpTransport = new TransportLayerClient();

      Tracer.LogExit();
    }

    /// <summary>
    /// Send the specified package.
    /// </summary>
    /// <param name="destination">DNS name for the destination.</param>
    /// <param name="recipientType">The recipientType (GUID) that identifies interested recipient delegates.</param>
    /// <param name="priority">The package priority.</param>
    /// <param name="compress">if set to <c>true</c> the data will be compressed.</param>
    /// <param name="data">package data contents.</param>
    /// <include file='Documentation.xml' path='/CaltafenDoc/Method[@class="Client"][@name="Send"]/add[@key="Client"]/*'/>
    public void Send(string destination, string recipientType, bool compress, PackagePriority priority, String data)
    {
      Tracer.LogEntrance(String.Format("{0},{1},{2},{3},{4}", destination, recipientType, compress, priority, data));

      if (destination == null) { throw new System.ArgumentNullException("destination"); }
      if (destination == "") { throw new System.ArgumentOutOfRangeException("destination", destination); }
      if (recipientType == null) { throw new System.ArgumentNullException("recipientType"); }
      if (recipientType == "") { throw new System.ArgumentOutOfRangeException("recipientType", recipientType); }
      if (data == null) { throw new System.ArgumentNullException("data"); }
      if (data == "") { throw new System.ArgumentOutOfRangeException("data", data); }
      destination = destination.ToUpper();

      IfpPackage package = new IfpPackage(destination, recipientType, priority, data);
      ifpApplication.HandlePackage(package, compress);
      ifpRouting.HandlePackage(package);
      ifpTransport.SendPackage(package);

      Tracer.LogExit();
    }

  }
}
