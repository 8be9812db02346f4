/*
 * Gets the local computer's name in a requested format from Secur32's GetComputerObjectName. It
 * uses the usual two-call pattern: first ask for the needed buffer size, then fill a buffer of
 * that size. A failure of the second call is raised as a Win32Exception.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Text;

namespace DalnoVik.Diagnostics
{
	/// <summary>
	/// The Computer class contains methods to interact with the Windows operating system for retrieving  
	/// computer information.
	/// </summary>
	public class Computer
	{
		/// <summary>
		/// Retrieves the name of the NetBIOS or DNS name (depending on the specified format parameter) for the local computer.
		/// </summary>
		/// <param name="nameFormat">The ExtendedNameFormat enumerator value that specifies the format of the computer name.</param>
		/// <returns>
		/// Nonzero if successful, otherwise zero.
		/// </returns>
		[DllImport("Secur32.dll", CharSet=CharSet.Auto, SetLastError=true)]
		private static extern int GetComputerObjectName(ExtendedNameFormat nameFormat, StringBuilder lpNameBuffer, ref Int32 lpnSize); 

		private Computer()
		{
		}

		/// <summary>
		/// Retrieves the name of the NetBIOS or DNS name (depending on the specified format parameter) for the local computer.
		/// </summary>
		/// <param name="format">The ExtendedNameFormat enumerator value that specifies the format of the computer name.</param>
		/// <returns>
		/// The computer name. A Win32Exception is thrown if the name cannot be retrieved.
		/// </returns>
		public static string GetComputerName(ExtendedNameFormat format) 
		{
			Tracer.LogEntrance();

			int size = 0;  
			// Called with a null buffer, this only writes the required length into size; its
			// return value is overwritten unchecked by the next call.
			int success = GetComputerObjectName(format, null, ref size); 
  
			StringBuilder nameBuffer = new StringBuilder(size); 
            
			success = GetComputerObjectName(format, nameBuffer, ref size);
			if (success == 0) {
				// SetLastError is enabled on the import, so the parameterless Win32Exception picks
				// up the error code left by the failed call.
				throw new Win32Exception();
			}

			if (Tracer.Enabled) {
				Tracer.Log("Computer name is {0}", nameBuffer.ToString());
			}

			Tracer.LogExit();
			return nameBuffer.ToString();
		}
	}
}
