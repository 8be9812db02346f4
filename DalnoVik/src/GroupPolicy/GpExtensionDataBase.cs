using System;
using DalnoVik.Diagnostics;
using System.Runtime.InteropServices;
using DordaTia;

namespace DalnoVik.GroupPolicy
{
    /// <summary>
    /// Base class for implementing a Group Policy Extension.
    /// </summary>
    abstract public class GpExtensionDataBase
    {
        /// <summary>
        /// The GroupPolicyObject that is being opened.
        /// </summary>
        protected GroupPolicyObject hostingGpo;

        /// <summary>
        /// The GpoPart target for the hostingGpo.
        /// </summary>
        protected GpoPart gpoPartTarget;

        /// <summary>
        /// This constructor is used when editing a GPO from GPOSAdmin.
        /// </summary>
        /// <param name="gpo"></param>
        /// <param name="gpoPart"></param>
        public GpExtensionDataBase(GroupPolicyObject gpo, GpoPart gpoPart)
        {
            hostingGpo = gpo;
            gpoPartTarget = gpoPart;
        }

        /// <summary>
        /// This constructor is used when editing a GroupPolicyObject locally.
        /// </summary>
        /// <param name="openInWriteMode"></param>
        /// <param name="gpoPart"></param>
        public GpExtensionDataBase(bool openInWriteMode, GpoPart gpoPart)
        {
            gpoPartTarget = gpoPart;
            hostingGpo = GroupPolicyObject.OpenLocalGpoOnThisComputer(openInWriteMode);
        }

        /// <summary>
        /// This constructor is used when editing a GroupPolicyObject remotely.
        /// </summary>
        /// <param name="openMode"></param>
        /// <param name="pathToGpo"></param>
        /// <param name="gpoPart"></param>
        public GpExtensionDataBase(RemoteGpoOpenMode openMode, string pathToGpo, GpoPart gpoPart)
        {
            gpoPartTarget = gpoPart;
            switch (openMode)
            {
                case RemoteGpoOpenMode.WriteModeAd:
                    hostingGpo = GroupPolicyObject.OpenExistingGpoInAd(pathToGpo, true);
                    break;
                case RemoteGpoOpenMode.ViewModeAd:
                    hostingGpo = GroupPolicyObject.OpenExistingGpoInAd(pathToGpo, false);
                    break;
                case RemoteGpoOpenMode.CseMode:
                    hostingGpo = GroupPolicyObject.CreateNewGpoFromCseInformation(gpoPart, pathToGpo);
                    break;
                case RemoteGpoOpenMode.ViewModeRemoteComputer:
                case RemoteGpoOpenMode.WriteModeRemoteComputer:
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// This constructor is used when running in a Client Side Extension (CSE) context.
        /// </summary>
        /// <param name="iGpeInformation"></param>
        public GpExtensionDataBase(IGPEInformation iGpeInformation)
        {
            Tracer.LogEntrance();
            hostingGpo = GroupPolicyObject.CreateNewGpoFromIGPEInformation(iGpeInformation);
            Tracer.LogExit();

        }

        /// <summary>
        /// Returns the GpoPart target for the underlying GPO.
        /// </summary>
        public GpoPart GpoPartTarget
        {
            get
            {
                return gpoPartTarget;
            }
        }

        /// <summary>
        /// This method saves the parent GroupPolicyObject, using the default GpAdminToolGuid.
        /// </summary>
        public void SaveGpoSettings()
        {
            SaveGpoSettings(this.GpExtensionSnapInGuid);
        }

        /// <summary>
        /// This method saves the parent GroupPolicyObject.
        /// </summary>
        /// <param name="gpAdminToolGuid">The Guid of the caller which is using this class.</param>
        public virtual void SaveGpoSettings(Guid gpAdminToolGuid)
        {
            Tracer.LogEntrance();
            SaveExtensionData();
            hostingGpo.IncrementGpoVersion(gpoPartTarget, GpExtensionGuid, gpAdminToolGuid);
            Tracer.LogExit();
        }

        /// <summary>
        /// Specializations of this class must implement this method.
        /// </summary>
        abstract protected void SaveExtensionData();

        /// <summary>
        /// Returns the GUID of the Group Policy Extension.
        /// </summary>
        abstract public Guid GpExtensionGuid { get;}

        /// <summary>
        /// Returns the GUID of the default consumer of this class.
        /// </summary>
        abstract public Guid GpExtensionSnapInGuid { get;}

    }
}
