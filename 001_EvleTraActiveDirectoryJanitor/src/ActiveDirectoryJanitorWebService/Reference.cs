using System.CodeDom.Compiler;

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
}
