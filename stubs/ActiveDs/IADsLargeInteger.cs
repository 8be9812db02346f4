// Stand-in (not the real interop library) for the directory services large-integer interface.
namespace ActiveDs
{
	public interface IADsLargeInteger
	{
		int HighPart { get; }
		int LowPart { get; }
	}
}
