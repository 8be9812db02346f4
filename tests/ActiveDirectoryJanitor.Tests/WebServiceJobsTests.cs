// The jobs that use the vendor web service (version check, purchase URL, ads) and registration, run through the program's
// classes against the stand-in server (stubs/webservice), which each test starts on the port App.config names. Needs python3 and an X display.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using AxSHDocVw;
using EvleTra.ActiveDirectoryJanitor;
using Xunit;

namespace ActiveDirectoryJanitor.Tests
{
	public class WebServiceJobsTests
	{
		static readonly string Here = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../stubs/webservice"));

		class Server : IDisposable
		{
			Process process;

			public Server(string dataFile)
			{
				ProcessStartInfo info = new ProcessStartInfo("python3", "\"" + Path.Combine(Here, "server.py") + "\" 8643 \"" + Path.Combine(Here, dataFile) + "\"");
				info.UseShellExecute = false;
				info.RedirectStandardError = true;
				process = Process.Start(info);
				for (int i = 0; i < 50; i++)
				{
					try
					{
						new TcpClient("127.0.0.1", 8643).Close();
						return;
					}
					catch (SocketException)
					{
						Thread.Sleep(100);
					}
				}
			}

			public void Dispose()
			{
				process.Kill();
				process.WaitForExit();
			}
		}

		// Runs a manual check with callbacks in place of FormMain's NewVersionAvailable and NewUpdateAvailable.
		static List<string> Check()
		{
			List<string> calls = new List<string>();
			new VersionManager(
				delegate(VersionInfo v, bool silent, Exception e) { calls.Add("version " + v + " " + silent + " " + (e != null)); },
				delegate(VersionInfo v, bool silent, Exception e) { calls.Add("update " + v + " " + silent + " " + (e != null)); }).CheckForUpdate();
			return calls;
		}

		[Fact]
		public void NewVersionAndUpdate()
		{
			using (new Server("data.xml"))
			{
				Assert.Equal(new[] { "version 2.0.0.0 False False", "update 1.0.1.0 False False" }, Check());
				Assert.Equal("http://www.vendor-shop.example/products/adjanitor", new VersionManager(null, null).GetPurchaseVersionURL());
			}
		}

		[Fact]
		public void UpdateOnly()
		{
			using (new Server("update.xml"))
			{
				Assert.Equal(new[] { "update 1.0.1.0 False False" }, Check());
			}
		}

		[Fact]
		public void UpToDate()
		{
			using (new Server("current.xml"))
			using (ProgramWindow w = new ProgramWindow())
			{
				w.ClickMenu("Check for updates");
				Assert.Equal(new[] { "Version up to date: There are currently no new versions or updates available for downloading." }, w.Dialogs);
			}
		}

		[Fact]
		public void ServerDown()
		{
			using (ProgramWindow w = new ProgramWindow())
			{
				w.ClickMenu("Check for updates");
				Assert.StartsWith("Error: An error occured when retreiving version information from the Active Directory Janitor web service.\n\nURL:\thttp://127.0.0.1:8643/", w.LastDialog);
			}
			// DisplayPurchase falls back to its fixed URL on this exception.
			Exception e = Assert.Throws<Exception>(() => new VersionManager(null, null).GetPurchaseVersionURL());
			Assert.StartsWith("Could not excute method on web service.\n\nURL:\thttp://127.0.0.1:8643/", e.Message);
			Assert.Equal(WebExceptionStatus.ConnectFailure, Assert.IsType<WebException>(e.InnerException).Status);
		}

		[Fact]
		public void AdsShownAndSwitched()
		{
			string data = Path.Combine(Path.GetTempPath(), "adj-ads.xml");
			File.WriteAllText(data, "<service><latest><version major='1' minor='0' revision='0' build='0'/></latest>" +
				"<ads><ad DisplayTime='1'>&lt;b&gt;First&lt;/b&gt; ad</ad><ad DisplayTime='1'>Second ad</ad></ads></service>");
			using (new Server(data))
			using (ProgramWindow w = new ProgramWindow())
			{
				AxWebBrowser browser = (AxWebBrowser)ProgramWindow.Get(w.Form, "webBrowser");
				Assert.True(w.WaitFor(() => (string)ProgramWindow.Get(browser, "text") == "First ad" && browser.Parent.Parent.Visible));
				Assert.True(w.WaitFor(() => (string)ProgramWindow.Get(browser, "text") == "Second ad"));
			}
			File.Delete(data);
		}

		[Fact]
		public void LicenseKeyRefused()
		{
			using (ProgramWindow w = new ProgramWindow())
			{
				w.ClickMenu("Enter license key");
				ChildPanel panel = w.VisiblePanel;
				w.Run(delegate
				{
					((TextBox)ProgramWindow.Get(panel, "txtCustomerName")).Text = "Jane Doe";
					ProgramWindow.Click(ProgramWindow.Get(panel, "btnVerifyCode"));
				});
				Assert.Empty(w.Dialogs);
				w.Run(delegate
				{
					((TextBox)ProgramWindow.Get(panel, "txtLicenseKey")).Text = "ABCD-1234";
					ProgramWindow.Click(ProgramWindow.Get(panel, "btnVerifyCode"));
				});
				Assert.StartsWith("Invalid License Information: The registration information is incorrect.", w.LastDialog);
				Assert.True(w.Run(() => ProgramWindow.Find(w.Form, "Unregistered").Visible));
			}
		}
	}

	// Mono's System.Web takes over the configuration system when the first web service proxy is made and then reads appSettings
	// only from the entry assembly's config; the test domain has none. So, before any test, a proxy is made once and the client
	// configuration system (reading App.config) is put back.
	static class WebServiceConfiguration
	{
		[System.Runtime.CompilerServices.ModuleInitializer]
		internal static void Restore()
		{
			try
			{
				new EvleTra.ActiveDirectoryJanitor.ActiveDirectoryJanitorWebService.MainService();
			}
			catch (ArgumentNullException)
			{
			}
			const string Configuration = ", System.Configuration, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a";
			Type.GetType("System.Configuration.ConfigurationManager" + Configuration).GetField("configSystem", BindingFlags.NonPublic | BindingFlags.Static)
				.SetValue(null, Activator.CreateInstance(Type.GetType("System.Configuration.ClientConfigurationSystem" + Configuration), true));
		}
	}
}

namespace System.Runtime.CompilerServices
{
	[AttributeUsage(AttributeTargets.Method)]
	internal sealed class ModuleInitializerAttribute : Attribute
	{
	}
}
