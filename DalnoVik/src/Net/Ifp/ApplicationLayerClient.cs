/*
 * Client side of the application layer. It prepares an outgoing package by optionally compressing
 * its data with the inherited Compress.
 */
using System.Windows.Forms;
using DalnoVik.Diagnostics;


namespace DalnoVik.Net.Ifp
{
	/// <summary>
	/// Client side of the application layer.
	/// </summary>
	internal class ApplicationLayerClient : ApplicationLayer
	{
		#region Constructors

		internal ApplicationLayerClient() : base()
		{
		}
		#endregion

		#region Methods

		internal void HandlePackage(IfpPackage ifpPackage, bool compress)
		{
			Tracer.LogEntrance();

			// The flag is recorded in both cases, so it always matches whether Data was
			// compressed.
			ifpPackage.IsCompressed = compress;
			if ( compress ) 
				ifpPackage.Data = Compress( ifpPackage.Data ); 

			Tracer.LogExit();
		}
		#endregion
	}
}
