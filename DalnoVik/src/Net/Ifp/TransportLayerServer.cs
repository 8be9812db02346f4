using System;
using System.Net;
using System.Diagnostics;
using System.IO;
using DalnoVik.Diagnostics;
using DalnoVik.Security;
using DalnoVik.Net.Shares;

namespace DalnoVik.Net.Ifp
{
  /// <summary>
  /// Transport Layer server side implementation
  /// </summary>
  /// <remarks>
  /// <para>
  /// This class provides handling and processing mthods for reigstration of
  /// incoming data messages. Each Package object is send to any registered
  /// package delegates.
  /// </para>
  /// </remarks>
  /// <include file='Documentation.xml' path='/CaltafenDoc/Class[@name="TransportLayerServer"]/Remarks/*'/>
  internal class TransportLayerServer : TransportLayer
  {

    /// <summary>
    /// SDDL (Security Descriptor in String Form) for output directory
    /// </summary>
    /// <remarks>
    /// <para>
    /// Security descriptor: discretionary access control list (DACL)
    /// </para>
    /// <para>
    /// Security descriptor string format: D:
    /// </para>
    /// <para>
    /// Security descriptor control (optional): AR (SE_DACL_AUTO_INHERIT_REQ)
    /// </para>
    /// <para>
    /// ACE format: ace_type;ace_flags;rights;object_guid;inherit_object_guid;account_sid
    /// </para>
    /// <para>
    /// ACE type:
    ///   A  ACCESS_ALLOWED_ACE_TYPE
    /// </para>
    /// <para>
    /// ACE flag(s) (optional):
    ///   OI  OBJECT_INHERIT_ACE
    ///   CI  CONTAINER_INHERIT_ACE
    /// </para>
    /// <para>
    /// ACE rights:
    ///   FA  FILE_ALL_ACCESS
    ///   0x1301bf FILE_GENERIC_WRITE (see http://msdn2.microsoft.com/en-us/library/aa364399.aspx)
    /// </para>
    /// <para>
    /// ACE object guid (optional): n/a
    /// </para>
    /// <para>
    /// ACE inherit object guid (optional): n/a
    /// </para>
    /// <para>
    /// ACE account SID:
    ///   BA  Builtin (local) administrators
    ///   AU  Authenticated users
    ///   SY  Local system
    /// </para>
    /// </remarks>
    private const string inDirectoryPerm = "D:AR(A;OICI;FA;;;BA)(A;OICI;0x1301bf;;;AU)(A;OICI;FA;;;SY)";

    private PackageDelegate packageDelegate;
    private FileSystemWatcher fsWatcher;
    private string errorDirectory;

    /// <summary>
    /// Initializes a new instance of the <see cref="TransportLayerServer"/> class.
    /// </summary>
    /// <param name="packageDelegate">The package delegate.</param>
    /// <include file='Documentation.xml' path='/CaltafenDoc/Constructor[@class="TransportLayerServer"]/add[@key="PackageDelegate"]/*'/>
    public TransportLayerServer(PackageDelegate packageDelegate)
    {
      Tracer.LogEntrance();

      this.packageDelegate += packageDelegate;

      Tracer.LogExit();
    }

    /// <summary>
    /// Initializes file share listen for incoming IFP messages.
    /// </summary>
    /// <param name="inDirectory">Full path of IFP container (input) directory.</param>
    /// <param name="errorDirectory">Full path of IFP error directory.</param>
    /// <include file='Documentation.xml' path='/CaltafenDoc/Method[@class="TransportLayerServer"][@name="StartListen"]/add[@key="FilePath"]/*'/>
    public void StartListen(string inDirectory, string errorDirectory)
    {
      Tracer.LogEntrance();

      if (packageDelegate == null)
      {
        throw new NullReferenceException("No registered MessageDelegates");
      }

      CreateDirectory(inDirectory, inDirectoryPerm, ifpShare);
      CreateDirectory(errorDirectory, "", "");

      this.errorDirectory = errorDirectory;

      ScanDirectory(inDirectory);

      if (Tracer.Enabled) { Tracer.Log(String.Format("Start watching '{0}'", inDirectory)); }
      fsWatcher = new FileSystemWatcher();
      fsWatcher.Path = inDirectory;
      fsWatcher.NotifyFilter = NotifyFilters.FileName;
      fsWatcher.InternalBufferSize = 200 * 1024;
      fsWatcher.IncludeSubdirectories = false;
      fsWatcher.Renamed += new RenamedEventHandler(OnFileArrived);
      fsWatcher.EnableRaisingEvents = true;

      Tracer.LogExit();
    }

    /// <summary>
    /// Stops listen for incoming package files.
    /// </summary>
    public void StopListen()
    {
      Tracer.LogEntrance();

      if (fsWatcher != null)
      {
        if (Tracer.Enabled) { Tracer.Log("Stop watching for filesystem events"); }
        fsWatcher.EnableRaisingEvents = false;
      }

      Tracer.LogExit();
    }

    private void CreateDirectory(string directoryName, string sddl, string shareName)
    {
      Tracer.LogEntrance(String.Format("{0}", directoryName));

      Directory.CreateDirectory(directoryName);

      if (sddl.Length > 0)
      {
        if (Tracer.Enabled) { Tracer.Log(String.Format("Set security on directory with SDDL {0} as {1}", directoryName, sddl)); }
        Authorization.SetSecurityWithSDDL(directoryName, sddl);
      }

      if (shareName.Length > 0)
      {
        if (Tracer.Enabled) { Tracer.Log(String.Format("Share directory {0} as {1}", directoryName, shareName)); }
        Share.NetError netError = Share.CreateShare(Dns.GetHostName(), directoryName, shareName, "", false);
        switch (netError)
        {
          case Share.NetError.Success:
          case Share.NetError.DuplicateShare:
            break;
          default:
            throw new Exception(String.Format("Failed to share {0} as {1} ({2})", directoryName, shareName, netError));
        }
      }

      Tracer.LogExit();
    }

    /// <summary>
    /// Scans the input directory for files.
    /// </summary>
    /// <param name="directory">The directory to scan.</param>
    private void ScanDirectory(string directory)
    {
      Tracer.LogEntrance();

      string[] files = Directory.GetFiles(directory, "*.Ifp");
      if (files.Length == 0)
      {
        if (Tracer.Enabled) { Tracer.Log("No existing files found"); }
      }
      else
      {
        if (Tracer.Enabled) { Tracer.Log(String.Format("{0} existing files found to process", files.Length)); }
        foreach (string file in files)
        {
          ProcessFile(file);
        }
      }

      Tracer.LogExit();
    }

    private void OnFileArrived(object source, RenamedEventArgs fsArgs)
    {
      Tracer.LogEntrance();

      ProcessFile(fsArgs.FullPath);

      Tracer.LogExit();
    }

    private void ProcessFile(string file)
    {
      try
      {
        Tracer.LogEntrance();

        if (Tracer.Enabled)
        {
          Tracer.Log("File to process is '{0}'.", file);
        }


        try
        {
          file = file.ToUpper();

          int attempts = 3;

          if (Tracer.Enabled) { Tracer.Log(String.Format("Read file {0} content", file)); }

          string content = null;

          for (int i = 0; i < attempts; i++)
          {
            StreamReader fileReader = null;
            try
            {
              fileReader = File.OpenText(file);
              content = fileReader.ReadToEnd();
              fileReader.Close();
              break;
            }
            catch (IOException ioException)
            {
              if (Tracer.Enabled)
                Tracer.Log(
                  "An IO exeption ocurred when opening the file. This is try {0}, message is '{1}'.",
                  new String[] { i.ToString(), ioException.Message });

              if (i < attempts - 1)
                System.Threading.Thread.Sleep(500); //Sleep half a second and try again.
              else
              {
                if (Tracer.Enabled)
                  Tracer.Log("The file could not be opened after {0} tries.", attempts.ToString());

                throw;
              }
            }
            finally
            {
              if (fileReader != null)
                fileReader.Close();
            }
          }

          if (Tracer.Enabled) { Tracer.Log(String.Format("Close file {0}", file)); }

          TransportMessage transportMessage = new TransportMessage();
          transportMessage.Deserialize(content);
          CompareCheckSums(transportMessage.CheckSum, CreateCheckSum(transportMessage.Content));

          if (Tracer.Enabled) { Tracer.Log("Call delegates"); }

          packageDelegate.Invoke(new IfpPackage(transportMessage.Content));

          if (Tracer.Enabled) { Tracer.Log(String.Format("File processed, remove file {0}", file)); }
          File.Delete(file);
        }
        catch (Exception ex)
        {
          Logger.LogExceptionToEventLog(ex);
          File.Move(file, errorDirectory + @"\" + Path.GetFileName(file));
          Logger.LogToEventLog(
            String.Format("File {0} moved to directory {1}", file, errorDirectory),
            EventLogEntryType.Error);
        }

        Tracer.LogExit();
      }
      catch (Exception ex)
      {
        Logger.LogExceptionToEventLog(ex, "An unexpected error occurred when processing IFP messages.", 13000);
      }
    }

  }
}
