/*
 * An Active Directory organizational unit, a container whose root domain is found by walking up
 * its parents.
 */
using System.DirectoryServices;

namespace DalnoVik.Net.ActiveDirectory
{
	/// <summary>
	/// This class represents an OU from Active Directory.
	/// </summary>
	public class OU : ADContainer
	{
		#region Constructors and Destructor

		public OU(string ldapPath, string name, string className, ADContainer parent) 
			: base( ldapPath, name, className, parent )
		{ }

		#endregion

		#region Member properties

		public override Domain RootDomain
		{
			get
			{
				// Climbs until it reaches a container with no parent. That top container must be a
				// Domain, or the cast throws.
				ADContainer c = this.Parent;
				while( c.Parent != null )
				{
					c = c.Parent;
				}
				return (Domain)c;
			}
		}

		#endregion
	}
}
