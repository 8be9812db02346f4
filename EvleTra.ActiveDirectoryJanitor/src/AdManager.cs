/*
 * Fetches an ad list from the web service and rotates the ads in an embedded browser. GetAds
 * parses the returned XML into Ad entries and shows the first one. DisplayNextAd then shows each
 * ad in turn and re-arms a timer with that ad's display time. The timer callback runs
 * DisplayNextAd again on the form's thread.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Timers;
using System.Xml;
using System.Web.Services.Protocols;
using AxSHDocVw;
using DalnoVik.Diagnostics;

namespace EvleTra.ActiveDirectoryJanitor
{
	internal class AdManager
	{
		struct Ad
		{
			public string HTML;
			public int DisplayTime;
		}

		AxWebBrowser webBrowser;
		
		ArrayList ads;	//List of Ad
		int curentAd;

		System.Timers.Timer timSwitchAd;
		
		FormMain frmMain;
		ShowAdDelegate showAdDelegate;
		ShowAdDelegate hideAdDelegate;

		public AdManager(AxWebBrowser webBrowser, FormMain frmMain)
		{
			this.frmMain = frmMain;
			showAdDelegate = new ShowAdDelegate(frmMain.ShowAdPanel);
			hideAdDelegate = new ShowAdDelegate(frmMain.HideAdPanel);
			this.webBrowser = webBrowser;

			//Timer for switching ad
			timSwitchAd = new System.Timers.Timer();
			timSwitchAd.Enabled = false;
			timSwitchAd.Elapsed += new ElapsedEventHandler(timSwitchAd_Elapsed);
		}

		public void GetAds()
		{
			Tracer.LogEntrance();
			try
			{
				ActiveDirectoryJanitorWebService.MainService service = WebServiceManager.GetWebService();
				Tracer.Log("Calling GetAdList of web service.");
				
				string x = service.GetAdList();
				// Starts before the first entry so that the first DisplayNextAd lands on index 0.
				curentAd = -1;
				ads = new ArrayList();
				Ad ad;

				XmlTextReader reader = new XmlTextReader(x, XmlNodeType.Document, null);
				reader.XmlResolver = null;

				Tracer.Log("Parsing the xml-document.");
				reader.Read();
				while (!reader.EOF)
				{
					if (reader.NodeType == XmlNodeType.Element && reader.Name.Equals("ad"))
					{
						ad.DisplayTime = int.Parse(reader.GetAttribute("DisplayTime"));
						// ReadElementString moves past the element, so only the other branch calls
						// Read; a missing or non-numeric DisplayTime throws and ends parsing in
						// the catch below.
						ad.HTML = reader.ReadElementString();
						ads.Add(ad);
					}
					else
					{
						reader.Read();
					}
				}
				if (ads.Count > 0)
				{
					DisplayNextAd();
				}
			}
			catch (Exception exc)
			{
				Tracer.Log("EXCEPTION: " + exc.ToString());
			}
			Tracer.LogExit();
		}

		void timSwitchAd_Elapsed(object sender, ElapsedEventArgs e)
		{
			// The timer fires off the UI thread, so the call is marshalled through the form.
			frmMain.Invoke(new MethodInvoker(DisplayNextAd));
		}

		void DisplayNextAd()
		{
			if (ads.Count > 0)
			{
				curentAd++;
				// Wraps around: with 3 ads, index 2 becomes 3 and is reset to 0.
				if (curentAd > ads.Count - 1) curentAd = 0;
				Ad ad = (Ad)ads[curentAd];

				// An ad with empty HTML hides the panel instead of navigating.
				if (ad.HTML == "")
				{
					frmMain.Invoke(hideAdDelegate); 
				}
				else
				{
					try
					{
						object targetframename = 0, PostData = "", Headers = "";

						object URL = "about:" + ad.HTML;
						webBrowser.Navigate2(ref URL, ref targetframename, ref PostData, ref Headers, ref Headers);
						frmMain.Invoke(showAdDelegate); //Show the ad control
					}
					catch { }
				}
				// DisplayTime is in seconds: 15 gives 15000 ms. The timer is re-armed even when
				// the ad was hidden or navigation failed.
				timSwitchAd.Interval = ad.DisplayTime * 1000;
				timSwitchAd.Enabled = true;
			}
		}
	}
}
