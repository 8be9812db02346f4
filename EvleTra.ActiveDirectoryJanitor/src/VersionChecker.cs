/*
 * Checks a web service for newer releases of the running program and keeps a per-user list of
 * versions to ignore. VersionInfo holds four version numbers plus two URLs. It is filled from the
 * service's XML or from Application.ProductVersion, and can be written back as XML for the
 * service. VersionManager compares the local version with two service answers, a latest version
 * and a latest upgrade, and reports through the two callbacks given at construction. It also
 * fetches named URLs from the same service. Ignored versions are stored as value names under a key
 * in HKEY_CURRENT_USER.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Xml;
using System.Text;
using Microsoft.Win32;
using DalnoVik.Diagnostics;

namespace EvleTra.ActiveDirectoryJanitor
{
    /// <summary>
    /// A version information class.
    /// </summary>
    class VersionInfo
    {
        #region Instance variables

        /// <summary>Major version</summary>
        public int major;
        /// <summary>Minor version</summary>
        public int minor;
        /// <summary>Revision version</summary>
        public int revision;
        /// <summary>Build version</summary>
        public int build;
        /// <summary>Download/Update url</summary>
        public string downloadURL;
        /// <summary>Url to Release notes</summary>
        public string notesURL;

        #endregion

        /// <summary>
        /// Leaves every number at zero and both URLs null; GetLocalVersion fills it in.
        /// </summary>
        public VersionInfo()
        {
        }

        /// <summary>
        /// Expects the version element to be the document's first node, so XML with a declaration
        /// or comment before it fails the cast. All four number attributes must be present and
        /// numeric. GetAttribute returns an empty string for a missing attribute, which int.Parse
        /// rejects, while a missing URL attribute just leaves an empty string.
        /// </summary>
        public VersionInfo(string xml)
        {

            XmlDocument doc = new XmlDocument();

            doc.LoadXml(xml);
            XmlElement versionEle = (XmlElement)doc.FirstChild;
            if (versionEle != null)
            {
                major = int.Parse(versionEle.GetAttribute("major").ToString());
                minor = int.Parse(versionEle.GetAttribute("minor").ToString());
                revision = int.Parse(versionEle.GetAttribute("revision").ToString());
                build = int.Parse(versionEle.GetAttribute("build").ToString());
                downloadURL = versionEle.GetAttribute("downloadURL").ToString();
                notesURL = versionEle.GetAttribute("notesURL").ToString();
            }

        }

        /// <summary>
        /// Joins the four numbers with dots and no padding, for example 2.1.0.37.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(String.Format("{0}.", major.ToString()));
            sb.Append(String.Format("{0}.", minor.ToString()));
            sb.Append(String.Format("{0}.", revision.ToString()));
            sb.Append(build.ToString());
            return sb.ToString();
        }

        /// <summary>
        /// Writes only the four numbers, as attributes of an empty minorversion element, for
        /// example &lt;minorversion major = "2" minor = "1" revision = "0" build =
        /// "37"&gt;&lt;/minorversion&gt;; the URLs are left out. GetLatestUpgradeVersionInfo sends
        /// this form to the service.
        /// </summary>
        public string ToXml()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("<minorversion ");
            sb.Append(String.Format("major = \"{0}\" ", major.ToString()));
            sb.Append(String.Format("minor = \"{0}\" ", minor.ToString()));
            sb.Append(String.Format("revision = \"{0}\" ", revision.ToString()));
            sb.Append(String.Format("build = \"{0}\"", build.ToString()));
            sb.Append(">");
            sb.Append("</minorversion>");
            return sb.ToString();
        }
    }

    /// <summary>
    /// Version Manager
    /// </summary>
    class VersionManager
    {
        /// <summary>
        /// Each callback receives a version, the silent flag and an exception. A null version means
        /// an error when the exception is set, or nothing newer when it is null.
        /// </summary>
        private OnNewVersion onNewVersion;
        private OnNewVersion onNewUpdate;

        public VersionManager(OnNewVersion onNewVersion, OnNewVersion onNewUpdate)
        {
            this.onNewVersion = onNewVersion;
            this.onNewUpdate = onNewUpdate;
        }



        /// <summary>
        /// Interactive check: errors and the nothing-newer result are both reported through the
        /// callbacks.
        /// </summary>
        public void CheckForUpdate()
        {
            Tracer.LogEntrance();
            CheckForUpdateInner(false);
            Tracer.LogExit();
        }
        /// <summary>
        /// Silent check: callbacks fire only when something newer is found, and errors go only to
        /// the event log.
        /// </summary>
        public void CheckForUpdateSilent()
        {
            Tracer.LogEntrance();
            CheckForUpdateInner(true);
            Tracer.LogExit();
        }
        private void CheckForUpdateInner(bool silent)
        {
            Tracer.LogEntrance();
            Tracer.Log("Getting current local version");
            VersionInfo localVersion = GetLocalVersion();

            Tracer.Log("Creating web service object");
            ActiveDirectoryJanitorWebService.MainService webService = WebServiceManager.GetWebService();

            VersionInfo latestVersion = null;
            VersionInfo latestUpgradeVersion = null;

            // The two service calls run in order; if the first fails, the second is never made and
            // nothing newer is reported. The error details list the endpoint URL, timeout, user
            // agent and proxy, and wrap the original exception.
            try
            {
                Tracer.Log("Getting latest version info from web service.");
                string latestVersionXml = webService.GetLatestVersionInfo();
                // A null or empty answer leaves latestVersion null, which later counts as nothing
                // newer rather than as an error.
                if (latestVersionXml != null && latestVersionXml != "")
                    latestVersion = new VersionInfo(latestVersionXml);
            }
            catch (Exception exception)
            {
                if (!silent)
                {
                    string errorDetails = "URL:\t" + webService.Url +
                        "\nTimeOut:\t" + webService.Timeout.ToString() +
                        "\nUserAgent:\t" + webService.UserAgent;
                    if (webService.Proxy != null)
                        errorDetails += "\nProxy:\t" + webService.Proxy.ToString();
                    onNewVersion(null, silent, new Exception(errorDetails, exception));
                }
                Logger.LogExceptionToEventLog(exception, "WS URL: " + webService.Url);
                Tracer.LogExit("Leaving with exception.");
                return;
            }
            try
            {
                Tracer.Log("Getting latest upgrade version info from web service.");
                // Unlike the first call, this one sends the local version along, in ToXml form.
                string latestUpgradeVersionXml = webService.GetLatestUpgradeVersionInfo(localVersion.ToXml());
                if (latestUpgradeVersionXml != null && latestUpgradeVersionXml != "")
                    latestUpgradeVersion = new VersionInfo(latestUpgradeVersionXml);
            }
            catch (Exception exception)
            {
                if (!silent)
                {
                    string errorDetails = "URL:\t" + webService.Url +
                        "\nTimeOut:\t" + webService.Timeout.ToString() +
                        "\nUserAgent:\t" + webService.UserAgent;
                    if (webService.Proxy != null)
                        errorDetails += "\nProxy:\t" + webService.Proxy.ToString();
                    onNewUpdate(null, silent, new Exception(errorDetails, exception));
                }
                Logger.LogExceptionToEventLog(exception, "WS URL: " + webService.Url);
                Tracer.LogExit("Leaving with exception.");
                return;
            }

            bool newVersion = latestVersion != null && latestVersion.major > localVersion.major;
            if (latestVersion == null)
            {
                Tracer.Log("latestVersion == null");
            }
            else if (newVersion)
            {
                Tracer.Log(latestVersion.ToString() + " > " + localVersion.ToString() + " New version available!");
            }
            else
            {
                Tracer.Log(latestVersion.ToString() + " < " + localVersion.ToString() + " No new version available");
            }

            // An upgrade counts only when CompareVersions returns exactly 1 for the upgrade
            // compared with the local version.
            bool newUpdate = latestUpgradeVersion != null && CompareVersions(latestUpgradeVersion, localVersion) == 1;
            if (latestUpgradeVersion == null)
            {
                Tracer.Log("latestUpgradeVersion == null");
            }
            else if (newUpdate)
            {
                Tracer.Log(latestUpgradeVersion.ToString() + " > " + localVersion.ToString() + " New upgrade available!");
            }
            else
            {
                Tracer.Log(latestUpgradeVersion.ToString() + " < " + localVersion.ToString() + " No upgrade available");
            }

            // Both callbacks can fire in one check when a new version and an upgrade are found
            // together.
            if (newVersion)
                onNewVersion(latestVersion, silent, null);
            if (newUpdate)
                onNewUpdate(latestUpgradeVersion, silent, null);

            // Only an interactive check that finds nothing newer calls onNewVersion with neither a
            // version nor an exception.
            if (!newVersion && !newUpdate && !silent)
                onNewVersion(null, silent, null);
            Tracer.LogExit();
        }

        private int CompareVersions(VersionInfo v1, VersionInfo v2)
        {
            if (v1.major == v2.major && v1.minor == v2.minor && v1.revision == v2.revision && v1.build == v2.build)
                return 0;
            string val = v1.major.ToString("000") +
                v1.minor.ToString("000") +
                v1.revision.ToString("000") +
                v1.build.ToString("000000");
            string val2 = v2.major.ToString("000") +
                v2.minor.ToString("000") +
                v2.revision.ToString("000") +
                v2.build.ToString("000000");
            return String.Compare(val, val2);
        }

        /// <summary>
        /// Application.ProductVersion must have exactly four dot-separated parts, such as 2.1.0.37.
        /// Any other shape leaves every number at zero, and a non-numeric part makes int.Parse
        /// throw.
        /// </summary>
        private VersionInfo GetLocalVersion()
        {
            VersionInfo localVersion = new VersionInfo();
            string appVersion = Application.ProductVersion;
            string[] vers = appVersion.Split('.');
            if (vers.Length == 4)
            {
                localVersion.major = int.Parse(vers[0]);
                localVersion.minor = int.Parse(vers[1]);
                localVersion.revision = int.Parse(vers[2]);
                localVersion.build = int.Parse(vers[3]);
            }
            return localVersion;
        }

        public string GetPurchaseVersionURL()
        {
            Tracer.LogEntrance();
            string retval = GetURLInner("Purchase");
            Tracer.LogExit();
            return retval;
        }
        public string GetHelpURL()
        {
            Tracer.LogEntrance();
            string retval = GetURLInner("Help");
            Tracer.LogExit();
            return retval;
        }
        /// <summary>
        /// Sends the key ("Purchase" or "Help" from the two public methods) and returns the
        /// service's answer. Unlike the update check, a failure here is logged and then rethrown
        /// with the endpoint details, so callers receive the exception.
        /// </summary>
        private string GetURLInner(string url)
        {
            Tracer.LogEntrance();
            Tracer.Log("Creating web service object.");
            ActiveDirectoryJanitorWebService.MainService webService = WebServiceManager.GetWebService();

            string purchaseVersionURL;
            try
            {
                Tracer.Log("Calling web service method.");
                purchaseVersionURL = webService.GetURL(url);
            }
            catch (Exception ex)
            {
                string errorDetails = "URL:\t" + webService.Url +
                    "\nTimeOut:\t" + webService.Timeout.ToString() +
                    "\nUserAgent:\t" + webService.UserAgent;
                if (webService.Proxy != null)
                    errorDetails += "\nProxy:\t" + webService.Proxy.ToString();
                Logger.LogExceptionToEventLog(ex, "WS URL: " + webService.Url);
                Tracer.LogExit("Throwing error");
                throw new Exception("Could not excute method on web service.\n\n" + errorDetails, ex);
            }
            Tracer.LogExit();
            return purchaseVersionURL;
        }
        /// <summary>
        /// Checks if the specified version is being ignored.
        /// </summary>
        /// <param name="version">version to check</param>
        /// <returns>if is the version is being ignored true is returned, otherwise false</returns>
        public bool IgnoreVersion(string version)
        {
            bool retval = false;

            // A version counts as ignored when a value of that name exists under the Versions key;
            // the value's data is never read. Any failure, including a missing key, is swallowed
            // and leaves the result false.
            try
            {
                RegistryKey mainKey = Registry.CurrentUser;
                RegistryKey versionsKey = mainKey.OpenSubKey(@"Software\DalnoVik\Active Directory Janitor\Versions");

                if (versionsKey != null)
                {
                    retval = versionsKey.GetValue(version) != null;
                }
                versionsKey.Close();
                mainKey.Close();
            }
            catch
            {
            }
            return retval;
        }
        /// <summary>
        /// Saves a version to be ignored.
        /// </summary>
        /// <param name="version">version to ignore</param>
        public void SaveVersionIgnore(string version)
        {
            // Creates the parent key and then the Versions key below it, and stores the version as
            // a value name with empty data, which is all IgnoreVersion checks. Registry errors are
            // not caught here; each created subkey is closed in a finally block.
            RegistryKey mainKey = Registry.CurrentUser;
            RegistryKey swlKey = mainKey.CreateSubKey(@"Software\DalnoVik\Active Directory Janitor");
            if (swlKey != null)
            {
                try
                {
                    RegistryKey versionKey = mainKey.CreateSubKey(@"Software\DalnoVik\Active Directory Janitor\Versions");
                    if (versionKey != null)
                    {
                        try
                        {
                            versionKey.SetValue(version, "");
                        }
                        finally
                        {
                            versionKey.Close();
                        }
                    }
                }
                finally
                {
                    swlKey.Close();
                }
            }
        }
    }
}
