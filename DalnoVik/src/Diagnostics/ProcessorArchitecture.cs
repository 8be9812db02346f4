/*
 * Lists target processor architectures, with Any meaning no particular one.
 */
using System.Reflection;

namespace DalnoVik.Diagnostics {
	public enum ProcessorArchitecture {
		x86,
		x64,
		Any
	}
}
