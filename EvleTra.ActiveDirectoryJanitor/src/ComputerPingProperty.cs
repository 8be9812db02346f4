/*
 * Formats a computer's ping result as a scan column value, reading it from the
 * ComputerPropertyScanner passed in; both constructors only forward their arguments to
 * ScanProperty.
 */
using System;
using System.Net.NetworkInformation;

namespace EvleTra.ActiveDirectoryJanitor
{
	/// <summary>
	/// Scan property showing the ping result of a computer.
	/// </summary>
	class ComputerPingProperty : ScanProperty
	{

		public ComputerPingProperty(string name, Type providerType, string displayName, int columnWidth, bool enabled, PropertyCost  cost, string tip, bool optional, Type dataType, string replaceText, bool useWeightGraph) :
			base(name, providerType, displayName, columnWidth, enabled, cost, tip, optional, dataType, replaceText, useWeightGraph)
		{
		}



		public ComputerPingProperty(string name, Type providerType, string displayName, int columnWidth, bool enabled, PropertyCost cost, string tip, bool optional, Type dataType) :
			base(name, providerType, displayName, columnWidth, enabled, cost, tip, optional, dataType)
		{
		}



		/// <summary>
		/// Any exception from the cast or from reading Ping becomes an offline result carrying the
		/// exception message, so the column shows text instead of failing. An online result reads
		/// like "12 ms".
		/// </summary>
		public override object InvokeProperty(object provider)
		{
			PingResult pingResult = new PingResult();
			string s;
			try
			{
				pingResult = ((ComputerPropertyScanner)provider).Ping;
			}
			catch(Exception exception)
			{
				pingResult.online = false;
				pingResult.errorMessage = exception.Message;
			}
			if (pingResult.online)
			{
				s = pingResult.pingTime.ToString() + " ms";
			}
			else
			{
				s = pingResult.errorMessage;
			}
			return s;
		}
	}
}
