/*
 * Reports whether an Active Directory search result holds at least one value for a property; a
 * missing property and an empty value list both give false.
 */
using System.IO;
using System.DirectoryServices;

namespace DalnoVik.Net.ActiveDirectory
{
	/// <summary>
	/// Common routines for Active Directory.
	/// </summary>
	internal class ADUtils
	{
		internal static bool ADPropertyExists(SearchResult searchObject, string propertyName)
		{
			bool returnValue = false;
			ResultPropertyValueCollection propertyCollection = null;

			propertyCollection = searchObject.Properties[propertyName];

			if(propertyCollection != null && propertyCollection.Count > 0)
			{
				returnValue = true;
			}
			return returnValue;
		}
	}
}
