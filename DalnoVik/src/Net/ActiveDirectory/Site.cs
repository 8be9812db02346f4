using System;
using System.DirectoryServices;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Collections;
using DalnoVik.Diagnostics;

namespace DalnoVik.Net.ActiveDirectory
{
  /// <summary>
  /// Provides access to AD related methods in regards to site membership
  /// </summary>
  public class Site
  {
    [DllImport("NETAPI32.DLL", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern Int32 DsGetSiteName(string computer, out IntPtr buffer);

    [DllImport("NETAPI32.DLL")]
    private static extern Int32 NetApiBufferFree(IntPtr buffer);


    private Site()
    {
      // No instances at this time.
    }


    /// <summary>
    /// Gets the local computer's site name.
    /// </summary>
    /// <returns>The local computer's site name</returns>
    public static string GetSiteName()
    {
      return GetSiteName(null);
    }

    /// <summary>
    /// Gets the site name for the specified computer.
    /// </summary>
    /// <param name="computerName">Name of the computer.</param>
    /// <returns>The site name</returns>
    public static string GetSiteName(string computerName)
    {
      Tracer.LogEntrance();
      IntPtr buffer;
      string siteName = "";

      if (Tracer.Enabled)
      {
        Tracer.Log("Finding site for computer '{0}'.", computerName);
      }

      int returnCode = Site.DsGetSiteName(computerName, out buffer);
      if (returnCode == 0)
      {
        siteName = Marshal.PtrToStringUni(buffer);
        if (Tracer.Enabled)
        {
          if (computerName != null)
          {
            Tracer.Log("The site name is for computer '{0}' is '{1}'.", computerName, siteName);
          }
          else
          {
            Tracer.Log("The site name is the local computer is '{0}'.", siteName);
          }

        }

        NetApiBufferFree(buffer);
        buffer = IntPtr.Zero;
      }
      else
      {
        if (Tracer.Enabled)
        {
          Tracer.Log("An error with error code {0} occurred when calling DsGetSiteName.", returnCode.ToString());
        }
        throw new Win32Exception(returnCode);
      }

      Tracer.LogExit();
      return siteName;

    }

    /// <summary>
    /// Returns a string array of sites within the current forest.
    /// </summary>
    /// <returns>String array with name of sites in current domain</returns>
    public static string[] GetAllSites()
    {
      Tracer.LogEntrance();

      ArrayList arStringList = new ArrayList();

      using (DirectoryEntry defaultDomain = new DirectoryEntry("LDAP://rootDSE"))
      using (DirectoryEntry siteDirectory = new DirectoryEntry("LDAP://CN=Sites,CN=Configuration," + defaultDomain.Properties["rootDomainNamingContext"].Value))
      {
        ArrayList children = new ArrayList();
        foreach (DirectoryEntry childEntry in siteDirectory.Children)
        {
          children.Add(childEntry);
          if (childEntry.SchemaClassName.ToLower() == "site")
          {
            arStringList.Add(childEntry.Properties["name"][0].ToString());
          }
        }
        foreach (DirectoryEntry childEntry in children) childEntry.Dispose();
      }

      Tracer.LogExit();

      return (string[])arStringList.ToArray(typeof(string));
    }

  }
}
