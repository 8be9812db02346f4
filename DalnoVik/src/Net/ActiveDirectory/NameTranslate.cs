/*
 * Wraps the secur32 TranslateName call to convert an account name between formats given as
 * NameFormat values. Translate calls first with a 1024-character buffer. If the buffer was too
 * small, it retries once with the size the API reports. Any other failure, or a failed retry,
 * throws Win32Exception. ObjectPicker uses it to turn a UPN's domain into a SAM-compatible prefix.
 */
using System;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Text;

namespace DalnoVik.Net.ActiveDirectory
{
	/// <summary>
	/// Contains methods that translate string names between various formats.
	/// </summary>
	public class NameTranslate
	{
		/// <summary>
		/// SetLastError=true makes the runtime keep the API's error code so GetLastWin32Error below
		/// can read it; nSize is a character count that the call can rewrite.
		/// </summary>
		[DllImport("secur32.dll", CharSet=CharSet.Unicode, SetLastError=true)] 
		private static extern int TranslateName(string lpAccountName, NameFormat AccountNameFormat, NameFormat DesiredNameFormat,
			StringBuilder lpTranslatedName, ref int nSize);
		// Ref http://msdn.microsoft.com/library/default.asp?url=/library/en-us/secauthn/security/translatename.asp

		private NameTranslate() {} // Sealed - Prevent instantiation.

		/// <summary>
		/// Translates an account name from one format to another.
		/// </summary>
		/// <param name="nameToTranslate">The name to translate. </param>
		/// <param name="currentFormat">The format of the name specified in the nameToTranslate parameter.</param>
		/// <param name="desiredFormat">The format in which the name is to be returned. </param>
		/// <returns>The translated name.</returns>
		public static string Translate(string nameToTranslate, NameFormat currentFormat, NameFormat desiredFormat) 
		{
			// Execute TranslateName with a string buffer that we hope is large enough to hold the thing
			// we are looking for.
			int initialSize = 1024; // do not use const, may change this variable later
			// Capacity matches initialSize, which is passed by ref as the buffer length and may
			// come back holding the required length.
			StringBuilder translatedName = new StringBuilder(initialSize);
			// Supercruft to workaround a stupid Active Directory bug.
			if (currentFormat == NameFormat.NameFullyQualifiedDN)
				nameToTranslate = nameToTranslate.Replace("\\/", "/"); // Fix escape char madness
			int retValue = TranslateName(nameToTranslate, currentFormat, desiredFormat, translatedName,	ref initialSize);
			// if the return value is zero, that indicates failure, at which point we need to obtain
			// the reason for that failure by calling GetLastError.
			int errorCode = 0; // no error, initialize with a value anyway.
			// Any return value other than 1 is treated as failure and leads to the error checks
			// below.
			if (retValue!=1) 
			{
				// Calling app should display it's own error message
				errorCode = Marshal.GetLastWin32Error();
				// 122 is the Win32 insufficient-buffer error; in that case initialSize now holds
				// the length the API asked for.
				if (errorCode==122) // buffer too small
				{
					// Growing the StringBuilder to the reported length allows one retry; a second
					// failure of any kind throws with its own error code.
					translatedName.Capacity = initialSize; // set buffer size to value suggested by API
					retValue = 0; // reset retvalue
					retValue = TranslateName(nameToTranslate, currentFormat, desiredFormat, translatedName, ref initialSize);
					if (retValue!=1) 
					{
						errorCode =  Marshal.GetLastWin32Error();
						throw new Win32Exception(errorCode); // EXCEPTION: TranslateName failed.
					}
				}
				else 
				{
					// Any error other than an insufficient buffer is thrown at once with the
					// captured Win32 code.
					throw new Win32Exception(errorCode); // EXCEPTION: TranslateName failed.
				}
			}
			// Return the results.
			return translatedName.ToString();
		}
	}
}
