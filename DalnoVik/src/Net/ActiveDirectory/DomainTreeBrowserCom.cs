using System.Runtime.InteropServices;

namespace DalnoVik.Net.ActiveDirectory
{
	public partial class DomainTreeBrowser
	{
		/// <summary>
		/// The Windows domain tree browser COM class (DsDomainTreeBrowser).
		/// </summary>
		[ComImport, Guid("1698790a-e2b4-11d0-b0b1-00c04fd8dca6")]
		private class DsDomainTreeBrowser
		{
		}
	}
}
