namespace DalnoVik.Net.ActiveDirectory
{
	/// <summary>
	/// An object chosen in the object picker.
	/// </summary>
	public class AdObject
	{
		public string Name;
		public string Upn;
		public string ClassName;
	}
}
