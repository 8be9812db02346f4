/*
 * Plain data holders for Windows Installer products: a product's install context and user SID,
 * plus per-feature usage counts and last use.
 */
using System;
using System.Runtime.InteropServices;

namespace DalnoVik.Setup {
	/// <summary>
	/// The values are distinct powers of two.
	/// </summary>
	public enum InstallContexts {
		UserManaged = 1,
		UserUnmanaged = 2,
		Machine = 4
	}

	public struct WindowsInstallerProductContextInformation {
		public Guid ProductGuid;
		public InstallContexts InstallContext;
		public string UserSid;
	}

	public struct WindowsInstallerProductFeatureInfo {
		public string FeatureName;
		public string FeatureParentName;
		public Int32 FeatureUsageCount;
		public DateTime FeatureLastUsage;
	}
}
