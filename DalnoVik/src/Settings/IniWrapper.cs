/*
 * Reads and writes INI settings files through the Win32 private-profile functions in kernel32,
 * making one native call per operation with no caching. Typed values travel as strings: longs as
 * decimal text, byte arrays as Base64, and booleans as 1 or 0, so ReadBoolean and Write(bool)
 * agree. Every typed Write overload funnels into Write(string, ..., bool retry), which turns
 * native failures into exceptions. The delete and section helpers instead return the native
 * success flag, and the section readers decode the null-separated Unicode lists the API fills in.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using DalnoVik.Diagnostics;

namespace DalnoVik.Settings {
	public static class IniWrapper {

		#region NativeMethods

		static class NativeMethods {
			[DllImport("KERNEL32.DLL", CharSet = CharSet.Unicode, SetLastError = true)]
			internal static extern int GetPrivateProfileInt(string lpApplicationName, string lpKeyName, int nDefault, string lpFileName);
			[DllImport("KERNEL32.DLL", CharSet = CharSet.Unicode, SetLastError = true)]
			internal static extern int WritePrivateProfileString(string lpApplicationName, string lpKeyName, string lpString, string lpFileName);
			[DllImport("KERNEL32.DLL", CharSet = CharSet.Unicode, SetLastError = true)]
			internal static extern int GetPrivateProfileString(string lpApplicationName, string lpKeyName, string lpDefault, StringBuilder lpReturnedString, int nSize, string lpFileName);
			[DllImport("KERNEL32.DLL", CharSet = CharSet.Unicode, SetLastError = true)]
			internal static extern int GetPrivateProfileSectionNames(byte[] lpszReturnBuffer, int nSize, string lpFileName);
			[DllImport("KERNEL32.DLL", CharSet = CharSet.Unicode, SetLastError = true)]
			internal static extern int GetPrivateProfileSection(string lpApplicationName, byte[] lpszReturnBuffer, int nSize, string lpFileName);
			[DllImport("KERNEL32.DLL", CharSet = CharSet.Unicode, SetLastError = true)]
			internal static extern int WritePrivateProfileSection(string lpAppName, string lpString, string lpFileName);
		}

		#endregion

		#region member vars
		/// <summary>
		/// Used as a character count in ReadString and as a byte count in the section readers,
		/// which therefore pass MAX_ENTRY / 2 characters to the API.
		/// </summary>
		private const int MAX_ENTRY = 32768;
		#endregion

		#region Read ini values
		public static int ReadInteger(string fileName, string section, string key, int defVal) {
			Tracer.LogEntrance(fileName, section, key, defVal);

			int returnVal = defVal;

			try {
				returnVal = NativeMethods.GetPrivateProfileInt(section, key, defVal, fileName);
			} catch (Exception e) {
				Tracer.LogExit(e);
				return returnVal;
			}

			Tracer.LogExit(returnVal);
			return returnVal;
		}

		public static string ReadString(string fileName, string section, string key, string defVal) {

			StringBuilder sBuilder = new StringBuilder(MAX_ENTRY);
			// When the key is missing the API copies defVal into the buffer; a null defVal leaves
			// it empty, and the check below turns that back into null.
			NativeMethods.GetPrivateProfileString(section, key, defVal, sBuilder, MAX_ENTRY, fileName);

			// just to be sure that we return defVal and not an empty string
			if (sBuilder.Length == 0) {
				return defVal;
			}

			return sBuilder.ToString();
		}

		public static long ReadLong(string fileName, string section, string key, long defVal) {
			// A missing key round-trips the default through its decimal text; a stored value that
			// is not a valid Int64 makes Parse throw FormatException to the caller.
			return Int64.Parse(ReadString(fileName, section, key, defVal.ToString()));
		}

		public static byte[] ReadByteArray(string fileName, string section, string key) {
			try {
				// A missing key makes ReadString return null, so FromBase64String throws and the
				// catch returns null; malformed Base64 ends the same way.
				return System.Convert.FromBase64String(ReadString(fileName, section, key, null));
			} catch { }
			return null;
		}

		public static bool ReadBoolean(string fileName, string section, string key, bool defVal) {
			// Only a stored 1 reads as true, so 0, 2 or -1 all read false; a missing key gives
			// defVal back through 1 or 0.
			return (ReadInteger(fileName, section, key, (defVal == true ? 1 : 0)) == 1);
		}
		#endregion

		#region Write ini values

		public static void Write(string fileName, string section, string key, int value) {
			Write(fileName, section, key, value.ToString());
		}

		public static void Write(string fileName, string section, string key, string value, bool retry) {

			Tracer.LogEntrance(fileName, section, key, value);

			if (NativeMethods.WritePrivateProfileString(section, key, value, fileName) == 0) {
				int err = Marshal.GetLastWin32Error();
				if (err == 5) { // access denied
					Exception ex = new UnauthorizedAccessException();
					// Only the first attempt, with retry false, sleeps and recurses with retry
					// true, so there are at most two tries; a second access-denied throws
					// UnauthorizedAccessException.
					if (!retry) {
						// Most likely access denied because of locking, so we will wait for a little while then try one more time
						System.Threading.Thread.Sleep(200);
						Write(fileName, section, key, value, true);
						Tracer.LogExit();
					} else {
						Tracer.LogExit(ex);
						throw ex;
					}
				} else {
					Exception ex = new Exception(string.Format("WritePrivateProfileString failed with code {0}", err));
					Tracer.LogExit(ex);
					throw ex;
				}
			}

			Tracer.LogExit();
		}

		public static void Write(string fileName, string section, string key, string value) {
			Write(fileName, section, key, value, false);
		}

		public static void Write(string fileName, string section, string key, long value) {
			Write(fileName, section, key, value.ToString());
		}

		public static void Write(string fileName, string section, string key, byte[] value) {
			// A null array writes a null string, which makes WritePrivateProfileString delete the
			// key, so a later ReadByteArray returns null.
			if (value == null) {
				Write(fileName, section, key, (string)null);
				return;
			}

			Write(fileName, section, key, value, 0, value.Length);
		}

		public static void Write(string fileName, string section, string key, byte[] value, int offset, int length) {
			if (value == null) {
				Write(fileName, section, key, (string)null);
				return;
			}

			// offset and length pick the slice to encode; for example, offset 2 and length 3 on a
			// 5-byte array encode bytes 2 to 4 as four Base64 characters.
			Write(fileName, section, key, System.Convert.ToBase64String(value, offset, length));
		}

		public static void Write(string fileName, string section, string key, bool value) {
			Write(fileName, section, key, value ? 1 : 0);
		}

		public static bool DeleteKey(string fileName, string section, string key) {
			return (NativeMethods.WritePrivateProfileString(section, key, null, fileName) != 0);
		}

		public static bool DeleteSection(string fileName, string section) {
			return (NativeMethods.WritePrivateProfileSection(section, null, fileName) != 0);
		}

		public static bool WriteSection(string fileName, string section, string values) {
			return (NativeMethods.WritePrivateProfileSection(section, values, fileName) != 0);
		}

		#endregion

		#region Read section values

		public static string[] GetSectionNames(string fileName) {

			try {

				byte[] buffer = new byte[MAX_ENTRY];
				// The size is given in characters, half the byte length, because each UTF-16
				// character takes two bytes.
				NativeMethods.GetPrivateProfileSectionNames(
					buffer,
					MAX_ENTRY / 2,
					fileName);

				string buf = System.Text.Encoding.Unicode.GetString(buffer);
				// The names come back separated by \0 and followed by zero padding; trimming
				// before the split drops empty trailing entries, and a file with no sections
				// yields one empty string.
				return buf.Trim(new char[] { '\0' }).Split(new char[] { '\0' });

			} catch { }

			return null;
		}
		
		public static Dictionary<string, string> GetSection(string fileName, string sectionName) {
			Dictionary<string, string> iniSectionValues = new Dictionary<string, string>();
			
			// Each value is a key-value pair.
			// String length: 2 * MAX_ENTRY
			// (max length of the string + terminating \0) * 2 (unicode)
			int length = 0;
			byte[] buffer = new byte[0];
			// Starting with length 0 and charsRead -2 makes 0 / 2 - (-2) equal 2, so the loop body
			// runs at least once.
			int charsRead = -2;

			// increase the buffer size until all entries are recieved
			while ((length / 2 - charsRead) == 2)
			{
				// The API reports truncation by returning the size minus 2; for example, 32768
				// bytes offer 16384 chars, and a return of 16382 retries with 65536 bytes.
				length += MAX_ENTRY;
				buffer = new byte[length];
				charsRead = NativeMethods.GetPrivateProfileSection(sectionName, buffer, length / 2, fileName);
			}

			// if we fail to read, charsRead will be 0 or negative
			if (charsRead > 0)
			{
				string buf = System.Text.Encoding.Unicode.GetString(buffer);
				string[] records = buf.Trim(new char[] { '\0' }).Split(new char[] { '\0' });
				
				// the returned buffer is a string list of kvp:s
				foreach (string kvp in records) {
					string[] splitKVP = kvp.Split(new char[] { '=' });
					// The text before the first '=' is the key and the next part is the value; a
					// repeated key name makes Dictionary.Add throw ArgumentException.
					iniSectionValues.Add(splitKVP[0], splitKVP[1]);
				}
			}

			return iniSectionValues;
		}
		
		/// <summary>
		/// Reads once into a single MAX_ENTRY buffer, without GetSection's growing loop; each
		/// record keeps all of its '='-separated parts, and any exception returns null.
		/// </summary>
		public static string[][] GetSection_old(string fileName, string sectionName) {

			try {

				byte[] buffer = new byte[MAX_ENTRY];
				NativeMethods.GetPrivateProfileSection(
					sectionName,
					buffer,
					MAX_ENTRY / 2,
					fileName);

				string buf = System.Text.Encoding.Unicode.GetString(buffer);
				string[] records = buf.Trim(new char[] { '\0' }).Split(new char[] { '\0' });
				string[][] resultValues = new string[records.Length][];

				int i = 0;
				foreach (string str in records) {
					string[] pair = str.Split(new char[] { '=' });
					resultValues[i] = pair;
					i++;
				}
				return resultValues;

			} catch { }

			return null;
		}

		#endregion
	}
}
