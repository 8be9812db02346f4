/*
 * Shared base whose Compress and Decompress hand their input back unchanged, only tracing entry
 * and exit.
 */
using DalnoVik.Diagnostics;

namespace DalnoVik.Net.Ifp {
	//base for server and client
	abstract class ApplicationLayer {



		protected ApplicationLayer() {
		}

		protected string Compress(string data) {

			Tracer.LogEntrance();
			
			Tracer.LogExit();
			return data;
		}

		protected string Decompress(string content) {
			Tracer.LogEntrance();

			Tracer.LogExit();
			return content;
		}
	}
}
