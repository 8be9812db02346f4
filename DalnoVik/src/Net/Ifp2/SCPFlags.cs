/*
 * Flags enum with a single defined bit: ManualOnly, value 4.
 */
using System;

namespace DalnoVik.Net.Ifp2
{
	[Flags]
	public enum SCPFlags
	{
		ManualOnly = 4
	}
}
