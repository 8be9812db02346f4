/*
 * Builds the MainService web service object used by the version checks and URL lookups. If
 * construction throws, the exception is written to the event log and null is returned.
 */
using System;
using EvleTra.ActiveDirectoryJanitor.ActiveDirectoryJanitorWebService;
using DalnoVik.Diagnostics;

namespace EvleTra.ActiveDirectoryJanitor
{
	class WebServiceManager
	{
		public static MainService GetWebService()
		{
			Tracer.LogEntrance();
			MainService webService = null;
			try
			{
				webService = new MainService();
				Tracer.Log("Web service succesfully created and procy settings configured.");
			}
			catch(Exception ex)
			{
				Logger.LogExceptionToEventLog(ex);
			}
			Tracer.LogExit();
			return webService;
		}
	}
}
