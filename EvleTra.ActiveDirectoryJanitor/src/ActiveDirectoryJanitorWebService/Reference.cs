using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Configuration;
using System.Diagnostics;
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;

namespace EvleTra.ActiveDirectoryJanitor.ActiveDirectoryJanitorWebService
{
	[GeneratedCode("System.Web.Services", "2.0.50727.42")]
	public delegate void GetAdListCompletedEventHandler(object sender, GetAdListCompletedEventArgs e);

	[GeneratedCode("System.Web.Services", "2.0.50727.42")]
	public delegate void GetCurrentVersionNumberCompletedEventHandler(object sender, GetCurrentVersionNumberCompletedEventArgs e);

	[GeneratedCode("System.Web.Services", "2.0.50727.42")]
	public delegate void GetLatestUpgradeVersionInfoCompletedEventHandler(object sender, GetLatestUpgradeVersionInfoCompletedEventArgs e);

	[GeneratedCode("System.Web.Services", "2.0.50727.42")]
	public delegate void GetLatestVersionInfoCompletedEventHandler(object sender, GetLatestVersionInfoCompletedEventArgs e);

	[GeneratedCode("System.Web.Services", "2.0.50727.42")]
	public delegate void GetURLCompletedEventHandler(object sender, GetURLCompletedEventArgs e);

	[GeneratedCode("System.Web.Services", "2.0.50727.42")]
	public delegate void HelloWorldCompletedEventHandler(object sender, HelloWorldCompletedEventArgs e);

	[GeneratedCode("System.Web.Services", "2.0.50727.42")]
	[DebuggerStepThrough]
	[DesignerCategory("code")]
	[WebServiceBinding(Name = "MainServiceSoap", Namespace = "http://tempuri.org/")]
	public partial class MainService : SoapHttpClientProtocol
	{
		public MainService()
		{
			Url = ConfigurationManager.AppSettings["MainServiceUrl"];
		}

		[SoapDocumentMethod("http://tempuri.org/GetAdList", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
		public string GetAdList()
		{
			object[] results = Invoke("GetAdList", new object[0]);
			return (string)results[0];
		}

		[SoapDocumentMethod("http://tempuri.org/GetLatestUpgradeVersionInfo", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
		public string GetLatestUpgradeVersionInfo(string localVersionXml)
		{
			object[] results = Invoke("GetLatestUpgradeVersionInfo", new object[] { localVersionXml });
			return (string)results[0];
		}

		[SoapDocumentMethod("http://tempuri.org/GetLatestVersionInfo", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
		public string GetLatestVersionInfo()
		{
			object[] results = Invoke("GetLatestVersionInfo", new object[0]);
			return (string)results[0];
		}

		[SoapDocumentMethod("http://tempuri.org/GetURL", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
		public string GetURL(string name)
		{
			object[] results = Invoke("GetURL", new object[] { name });
			return (string)results[0];
		}
	}

	public class GetAdListCompletedEventArgs : EventArgs
	{
	}

	public class GetCurrentVersionNumberCompletedEventArgs : EventArgs
	{
	}

	public class GetLatestUpgradeVersionInfoCompletedEventArgs : EventArgs
	{
	}

	public class GetLatestVersionInfoCompletedEventArgs : EventArgs
	{
	}

	public class GetURLCompletedEventArgs : EventArgs
	{
	}

	public class HelloWorldCompletedEventArgs : EventArgs
	{
	}
}
