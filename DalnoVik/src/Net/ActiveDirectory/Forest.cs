/*
 * Reads forest-wide facts from Active Directory over LDAP. Each read binds to rootDSE to find the
 * forest root naming context. The two role-owner properties open the configuration container that
 * holds the role, read its fsmoRoleOwner and turn it into a host name. ForestMode maps the
 * forest's behavior version to an enum. Nothing is cached, so every property read queries the
 * directory again.
 */
using System;
using System.DirectoryServices;

namespace DalnoVik.Net.ActiveDirectory
{
	/// <summary>
	/// Represents an AD Forest.
	/// </summary>
	public class Forest
	{
		#region Constants & Enums

		public enum ForestModes {	Windows2000, 
															Windows2003Interim,
															Windows2003,
															Unknown }

		#endregion

		#region Member properties

		public string SchemaMaster
		{
			get 
			{
				string fsmoRoleOwner;
				string serverName;

				// fsmoRoleOwner holds the DN of the owning domain controller's NTDS Settings
				// object. Its parent is the server object, whose first dNSHostName value is
				// returned. The schema container carries the schema master role.
				using (DirectoryEntry rootDSE = new DirectoryEntry("LDAP://rootDSE"))
				using (DirectoryEntry schemaEntry = new DirectoryEntry( "LDAP://CN=Schema, CN=Configuration, "  + (string)rootDSE.Properties["rootDomainNamingContext"].Value ))
				using (DirectoryEntry tmpEntry = new DirectoryEntry( "LDAP://" + (string)schemaEntry.Properties["fsmoRoleOwner"].Value ))
				using (DirectoryEntry parentEntry = tmpEntry.Parent)
				{
					fsmoRoleOwner = (string)parentEntry.Properties["dNSHostName"][0];
				}

				serverName = fsmoRoleOwner;
				return serverName;
			} 
		}

		public string DomainNamingMaster
		{
			get 
			{
				string fsmoRoleOwner;
				string serverName;

				// Same lookup as SchemaMaster, except that the Partitions container carries the
				// domain naming master role.
				using (DirectoryEntry rootDSE = new DirectoryEntry("LDAP://rootDSE"))
				using (DirectoryEntry partitionsEntry = new DirectoryEntry( "LDAP://CN=Partitions, CN=Configuration, "  + (string)rootDSE.Properties["rootDomainNamingContext"].Value ))
				using (DirectoryEntry tmpEntry = new DirectoryEntry( "LDAP://" + (string)partitionsEntry.Properties["fsmoRoleOwner"].Value ))
				using (DirectoryEntry parentEntry = tmpEntry.Parent)
				{
					fsmoRoleOwner = (string)parentEntry.Properties["dNSHostName"][0];
				}

				serverName = fsmoRoleOwner;
				return serverName;
			}
		}

		public ForestModes ForestMode
		{
			get
			{
				ForestModes funcLevel = ForestModes.Unknown;

				DirectoryEntry rootDSE = new DirectoryEntry("LDAP://rootDSE");
				DirectoryEntry partitionsEntry = new DirectoryEntry( "LDAP://CN=Partitions, CN=Configuration, "  + (string)rootDSE.Properties["rootDomainNamingContext"].Value );

				int ffl;
				try
				{
					// A missing or unreadable msDS-Behavior-Version lands in the catch as 0, so
					// the forest is reported as Windows2000. Any value above 2 gives Unknown.
					ffl = (int) partitionsEntry.Properties["msDS-Behavior-Version"][0];
				}
				catch
				{
					ffl = 0;
				}

				switch(ffl)
				{
					case 0:
						funcLevel = ForestModes.Windows2000;
						break;
					case 1:
						funcLevel = ForestModes.Windows2003Interim;
						break;
					case 2:
						funcLevel = ForestModes.Windows2003;
						break;
					default:
						funcLevel = ForestModes.Unknown;
						break;
				}
				return funcLevel;
			}
		}

		#endregion

		#region Constructors and destructor

		public Forest()
		{ }

		#endregion
	}
}
