using System.Runtime.InteropServices;

namespace DalnoVik.Net.ActiveDirectory
{
	public partial class ObjectPicker
	{
		/// <summary>
		/// The Windows object picker COM class (DsObjectPicker).
		/// </summary>
		[ComImport, Guid("17d6ccd8-3b7b-11d2-b9e0-00c04fd8dbf7")]
		private class DsObjectPicker
		{
		}
	}
}
