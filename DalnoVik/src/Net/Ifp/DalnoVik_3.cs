/*
 * Several pieces live here: a routing layer, a wizard panel base, and group policy targeting
 * criteria. The routing layer finds service connection points for the "IFP" service and builds a
 * server-to-site table. It looks up the local host's DNS name and Active Directory site. Its
 * server subclass stores packages in a recoverable message queue, and a background thread forwards
 * them through a transport client. The wizard panel base handles theming and a help-panel
 * visibility setting saved per panel name. Target criteria are saved to and read from XML, and are
 * evaluated against a Windows identity; the item base class gives them helpers for wildcard
 * matching, WMI queries and impersonation.
 */
using Microsoft.Win32;
using DalnoVik;
using DalnoVik.Diagnostics;
using DalnoVik.Gui;
using DalnoVik.GroupPolicy;
using DalnoVik.GroupPolicy.Targets;
using DalnoVik.Net;
using DalnoVik.Net.ActiveDirectory;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.OleDb;
using System.DirectoryServices;
using System.Drawing;
using System.IO;
using System.Messaging;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Soap;
using System.Security;
using System.Security.Principal;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using System.Xml;

namespace DalnoVik.Net.Ifp
{
	abstract class RoutingLayer
	{
		/// <summary>
		/// Service name passed to ServiceConnectionPoint.Find when the routing table is built.
		/// </summary>
		protected const string scpName = "IFP";
		/// <summary>
		/// The site-name buffer is allocated by the API and must be released with NetApiBufferFree
		/// after it has been copied.
		/// </summary>
		[DllImport("NETAPI32.DLL", SetLastError=true, CharSet=CharSet.Unicode)]
		static extern int DsGetSiteName(string computer, out IntPtr buffer);
		[DllImport("NETAPI32.DLL")]
		private static extern int NetApiBufferFree(IntPtr buffer);
		/// <summary>
		/// Upper-cased so it can be compared with the upper-cased routing table entries, which
		/// RoutingTable matches case-sensitively with ==.
		/// </summary>
		protected string dnsName;
		protected string siteName;
		/// <summary>
		/// Stays null when no service connection points are found, so derived classes must check
		/// for null before using it.
		/// </summary>
		protected RoutingTable routingTable;
		/// <summary>
		/// Initializes new instance
		/// </summary>
		protected RoutingLayer()
		{
			Tracer.LogEntrance();
			// Resolves the short host name through DNS to get the fully qualified name.
			dnsName= System.Net.Dns.GetHostEntry(System.Net.Dns.GetHostName()).HostName.ToUpper();
			siteName = GetSiteName();
			routingTable = null;
			if(Tracer.Enabled)
			{
				Tracer.Log("DnsName = " + dnsName + ", SiteName = " + siteName);
			}
			// The number of entries found sets the fixed size of the routing table built below.
			ServiceConnectionPoint[] entries = ServiceConnectionPoint.Find(scpName, null, null);
			if(Tracer.Enabled)
			{
				Tracer.Log("Found " + entries.Length + " service connection point entries for " + scpName + " service");
			}
			if(entries.Length > 0)
			{
				if(Tracer.Enabled)
				{
					Tracer.Log("Creating routing table");
				}
				// Sized to exactly the number of entries, so each entry fills one row and Add is
				// called no more than that many times.
				routingTable = new RoutingTable(entries.Length);
				foreach(ServiceConnectionPoint entry in entries)
				{
					// Both columns are upper-cased so that lookups with dnsName and siteName,
					// which are upper-cased too, can match.
					routingTable.Add(entry.DnsName.ToUpper(), entry.GetSiteName().ToUpper());
				}
			}
			else
			{
				if(Tracer.Enabled)
				{
					Tracer.Log("No routing table created");
				}
				routingTable = null;
			}
			Tracer.LogExit();
		}
		/// <summary>
		/// Local time in the culture's short date and short time formats, joined by a space.
		/// </summary>
		protected string GetLongDateTime()
		{
			System.DateTime now = System.DateTime.Now;
			return now.ToShortDateString() + " " + now.ToShortTimeString();
		}
		/// <summary>
		/// Reterives the curren site name from the Active Directory
		/// </summary>
		private string GetSiteName()
		{
			Tracer.LogEntrance();
			IntPtr buffer;
			string result = "";
			// A return code of 0 means success; any other code leaves the result empty.
			int rtnCode = DsGetSiteName(Environment.MachineName, out buffer);
			if (rtnCode == 0)
			{
				// The string is copied out before the buffer is freed, because the buffer belongs
				// to the network API.
				result = Marshal.PtrToStringUni(buffer);
				NetApiBufferFree(buffer);
				buffer = IntPtr.Zero;
				if(Tracer.Enabled)
				{
					Tracer.Log("Site name is '{0}'.", result);
				}
			}
			else
			{
				if(Tracer.Enabled)
				{
					Tracer.Log("Error code from DsGetSiteName is '{0}'.", rtnCode.ToString());
				}
			}

			Tracer.LogExit();
			// On failure this returns an empty string, which matches no real site in the routing
			// table.
			return result.ToUpper();
		}

		/// <summary>
		/// Fixed-size table with one row per server: column 0 holds the server name and column 1
		/// its site name. ind is the next free row.
		/// </summary>
		protected class RoutingTable
		{
			private int ind;
			private string[,] routingTable;
			public RoutingTable(int serverCount)
			{
				routingTable = new string[serverCount, 2];
			}
			public void Add(string server, string site)
			{
				routingTable[ind,0] = server;
				routingTable[ind,1] = site;
				ind++;
			}
			public string FindServerInSite(string server, string site)
			{
				// Length counts every cell and Rank is 2, so this gives the row count; for 3
				// servers, Length is 6, and 6 / 2 = 3 rows.
				for(int i = 0; i < routingTable.Length/routingTable.Rank; i++)
				{
					if(routingTable[i,0] == server && routingTable[i,1] == site)
					{
						return routingTable[i,0];
					}
				}
				// An empty string means no row has both this server and this site.
				return "";
			}
			/// <summary>
			/// Returns the first server in insertion order registered for the site, or an empty
			/// string if there is none.
			/// </summary>
			public string FindSiteServer(string site)
			{
				for(int i = 0; i < routingTable.Length/routingTable.Rank; i++)
				{
					if(routingTable[i,1] == site)
					{
						return routingTable[i,0];
					}
				}
				return "";
			}
			/// <summary>
			/// Works as a presence check: it returns the name that was passed in when that name is
			/// in the table, and an empty string otherwise.
			/// </summary>
			public string FindServer(string server)
			{
				for(int i = 0; i < routingTable.Length/routingTable.Rank; i++)
				{
					if(routingTable[i,0] == server)
					{
						return routingTable[i,0];
					}
				}
				return "";
			}
		}
	}

}
namespace DalnoVik.Net.Ifp
{
	/// <summary>
	/// The base constructor runs first, so DNS, site and service connection point lookups happen
	/// before the queue is opened.
	/// </summary>
	class RoutingLayerServer : RoutingLayer
	{
		private MessageQueue queueRouting;
		private ManualResetEvent eventStop;
		private Thread threadRouting;
		/// <summary>
		/// Leaves the queue and stop event null, so Start and Stop do nothing, and RoutePacket
		/// needs the queue constructor.
		/// </summary>
		public RoutingLayerServer()
		{
		}
		public RoutingLayerServer(string queueName)
		{
			Tracer.LogEntrance("Queue=" + queueName);
			queueRouting = MqHelper.OpenQueue(queueName, true);
			// Created unsignaled; Stop signals it to end the parser thread.
			eventStop = new ManualResetEvent(false);
			Tracer.LogExit();
		}
		/// <summary>
		/// Sets the target to the final receiver, then places the serialized package in the local
		/// queue; the parser thread later forwards it.
		/// </summary>
		public void RoutePacket(IfpPackage ifpPackage)
		{
			Tracer.LogEntrance();
			if(Tracer.Enabled)
			{
				Tracer.Log("Message from {0} created at {1} going to {2} is beeing processed", ifpPackage.Sender, ifpPackage.CreatedTime, ifpPackage.Receiver);
			}
			ifpPackage.TargetComputer = ifpPackage.Receiver;
			System.Messaging.Message message = new System.Messaging.Message();
			message.Formatter = new BinaryMessageFormatter();
			message.Priority = (MessagePriority)ifpPackage.Priority;
			message.Label = ifpPackage.TargetComputer;
			// Recoverable messages are stored on disk by MSMQ, so queued packages survive a
			// service or machine restart.
			message.Recoverable = true;
			message.Body = ifpPackage.Serialize();
			queueRouting.Send(message);
			// Close only frees the queue's handles; the MessageQueue object reopens itself on its
			// next use.
			queueRouting.Close();
			
			Tracer.LogExit();
		}
		/// <summary>
		/// The event is reset first, so a signal left over from an earlier Stop does not end the
		/// new thread at once.
		/// </summary>
		public void Start()
		{
			Tracer.LogEntrance();
			if(queueRouting != null)
			{
				if(Tracer.Enabled)
				{
					Tracer.Log("Start queue parser thread");
				}
				eventStop.Reset();
				threadRouting = new Thread(new ThreadStart(ThreadQueueParser));
				threadRouting.Start();
			}
			Tracer.LogExit();
		}
		/// <summary>
		/// The thread sees the event only between drain passes, so Stop waits up to 30 seconds for
		/// the current pass to finish before aborting.
		/// </summary>
		public void Stop()
		{
			Tracer.LogEntrance();
			if(queueRouting != null)
			{
				if(Tracer.Enabled)
				{
					Tracer.Log("Stop queue parser thread");
				}
				eventStop.Set();
				bool done = threadRouting.Join(30000);
				if(!done)
				{
					threadRouting.Abort();
				}
			}
			Tracer.LogExit();
		}
		/// <summary>
		/// Works in passes: each pass forwards messages until the queue is empty, then waits up to
		/// 5 seconds on the stop event. The thread exits once the event is signaled.
		/// </summary>
		private void ThreadQueueParser()
		{
			Tracer.LogEntrance();
			// One transport client is reused for every message this thread forwards.
			TransportLayerClient transport = new TransportLayerClient();
			System.Messaging.Message message;

			bool eoq;
			do
			{
				eoq = false;
				while(!eoq)
				{
					try
					{
						// A zero timeout makes Peek throw IOTimeout at once when the queue is
						// empty, which ends the drain pass.
						message = queueRouting.Peek(new TimeSpan(0));
						if(Tracer.Enabled)
						{
							Tracer.Log("Found message in queue, time to do some routing");
						}
						message.Formatter = new BinaryMessageFormatter();
						// The body is cast to a byte array, so whatever RoutePacket stored through
						// Serialize must be a byte array.
						transport.SendPackage(new IfpPackage((byte[])message.Body));
						// The message is removed only after SendPackage returns, so if sending
						// throws, the message stays in the queue.
						queueRouting.ReceiveById(message.Id);
						queueRouting.Close();
						if(Tracer.Enabled)
						{
							Tracer.Log("Message routed to next server");
						}
					}
					catch(MessageQueueException ex)
					{
						if(ex.MessageQueueErrorCode == MessageQueueErrorCode.IOTimeout)
						{
							eoq = true;
						}
						else
						{
							// Any queue error other than an empty-queue timeout leaves the thread.
							throw;
						}
					}
				}
			}
			while(!eventStop.WaitOne(5000, false));

			if(Tracer.Enabled)
			{
				Tracer.Log("Stop event signaled");
			}
			Tracer.LogExit();
		}
	}
}
namespace DalnoVik.Gui
{
	/// <summary>
	/// Base control for wizard pages; derived pages override the virtual Next, Previous, Finish,
	/// Cancel, Apply and SetHelpTexts members.
	/// </summary>
	public class WizardPanelBase : System.Windows.Forms.UserControl
	{
		protected System.Windows.Forms.Label lblSubHeader;
		private Theme theme;
		private Wizard wizard;
		private System.ComponentModel.IContainer components = null;

		private IHelpProvider helpProvider;

		public WizardPanelBase()
		{
			InitializeComponent();
			// Subscribes to a static event; Dispose removes the handler, otherwise the static
			// event would keep the panel alive.
			ThemeManager.ThemeChanged +=new ThemeChangedDelegate(ThemeManager_ThemeChanged);
		}

		/// <summary>
		/// Passes through to the owning wizard's PanelIsValid; with no owner, it reads false and
		/// writes are ignored.
		/// </summary>
		public bool IsValid
		{
			get
			{
				return wizard != null ? wizard.PanelIsValid : false;
			}
			set
			{
				if (wizard != null)
					wizard.PanelIsValid = value;
			}
		}

		/// <summary>
		/// Applies the current theme before showing the panel. The Theme setter reads value.Dark,
		/// so a null current theme would throw.
		/// </summary>
		public virtual void ShowPanel()
		{
			Theme = ThemeManager.CurrentTheme;

			BringToFront();
			if (HelpProvider != null)
			{
				if (HelpVisible)
					helpProvider.ShowHelpPanel();
				else
					helpProvider.HideHelpPanel();
			}
			Visible = true;
		}

		/// <summary>
		/// Saved under "HelpPanels", keyed by the control's Name, as 1 or 0. Any load or save error
		/// is swallowed, and the getter then returns HelpDefaultVisible.
		/// </summary>
		public bool HelpVisible
		{
			get
			{
				bool ret = HelpDefaultVisible;
				try
				{
					int defaultHelpPanelVisible = HelpDefaultVisible ? 1 : 0;
					// If the stored value is not a boxed int, the cast throws and the catch keeps
					// the default.
					int stateValue = (int)GuiPersistance.LoadValue("HelpPanels", Name, defaultHelpPanelVisible);
					ret = (stateValue == 1);
				}
				catch {}
				return ret;
			}
			set
			{
				try
				{
					int stateValue = value ? 1 : 0;
					GuiPersistance.SaveValue("HelpPanels", Name, stateValue);
				}
				catch {} 
			}
		}

		public virtual void SetHelpTexts(IHelpProvider provider)
		{
		}

		public Wizard Owner
		{
			get
			{
				return wizard;
			}
			set
			{
				wizard = value;
			}
		}

		public IHelpProvider HelpProvider
		{
			get
			{
				return helpProvider;
			}
			set
			{
				helpProvider = value;
			}
		}

		/// <summary>
		/// Not virtual, so every panel defaults to showing help.
		/// </summary>
		protected bool HelpDefaultVisible
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// Write-only: it stores the theme and colors the sub header with the theme's dark color.
		/// </summary>
		public virtual Theme Theme
		{
			set
			{
				theme = value;
				lblSubHeader.ForeColor = value.Dark;
			}
		}

		public virtual void Apply()
		{
		}

		public string SubHeader
		{
			get { return lblSubHeader.Text; }
			set
			{
				lblSubHeader.Text = value;
			}
		}
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				// Removing a new delegate instance works because delegates compare equal by target
				// and method.
				ThemeManager.ThemeChanged -= new ThemeChangedDelegate(ThemeManager_ThemeChanged);
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#region Component Designer generated code
		private void InitializeComponent()
		{
			this.lblSubHeader = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// lblSubHeader
			// 
			this.lblSubHeader.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right);
			this.lblSubHeader.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lblSubHeader.Location = new System.Drawing.Point(32, 32);
			this.lblSubHeader.Name = "lblSubHeader";
			this.lblSubHeader.Size = new System.Drawing.Size(696, 56);
			this.lblSubHeader.TabIndex = 44;
			this.lblSubHeader.Text = "Subheader";
			// 
			// WizardPanelBase
			// 
			this.Controls.Add(this.lblSubHeader);
			this.Name = "WizardPanelBase";
			this.Size = new System.Drawing.Size(752, 536);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Paints a gradient from the current theme's header colors, then draws the label text at
		/// offset 15,15 over it.
		/// </summary>
		private void headerLabel_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			if (sender is Control && ThemeManager.CurrentTheme != null)
			{
				Gradient.DrawOnControl((Control)sender, ThemeManager.CurrentTheme.HeaderLight, ThemeManager.CurrentTheme.Header, 0, e.Graphics);
			}
			if (sender is Label)
			{
				Label l = (Label) sender;
				e.Graphics.DrawString(l.Text, l.Font, new SolidBrush(l.ForeColor), 15, 15);
			}
		}

		protected virtual void Next()
		{
		}

		protected virtual void Previous()
		{
		}

		protected virtual void Finish()
		{
		}

		protected virtual void Cancel()
		{
		}

		private void nextButton_Click(object sender, System.EventArgs e)
		{
			Next();
		}

		private void previousButton_Click(object sender, System.EventArgs e)
		{
			Previous();
		}

		/// <summary>
		/// Routes theme changes through the virtual Theme setter, so derived overrides run as well.
		/// </summary>
		private void ThemeManager_ThemeChanged(Theme newTheme)
		{
			Theme = newTheme;
		}
	}
}
namespace DalnoVik.GroupPolicy.Targets
{
	/// <summary>
	/// A criterion is satisfied when any of its items is satisfied; Negated flips the result. Every
	/// derived class needs a public constructor taking an XmlElement, because Clone and XML loading
	/// rely on it.
	/// </summary>
	public abstract class TargetCriterionBase : ISysVolSerializable
	{
		private Guid id;
		private string targetCriterionTypeName = "";
		private TargetCriterionItemCollection targetCriterionItems = new TargetCriterionItemCollection();
		private bool negated = false;

		#region Public members

		public TargetCriterionBase(string type)
		{
			// Each criterion built from a type name gets a new unique Id.
			id = Guid.NewGuid();
			TargetCriterionTypeName = type;
		}

		public Guid Id
		{
			get
			{
				return id;
			}
		}

		public bool Negated
		{
			get
			{
				return negated;
			}
			set
			{
				negated = value;
			}
		}

		public string TargetCriterionTypeName
		{
			get 
			{ 
				return targetCriterionTypeName; 
			}
			set
			{
				targetCriterionTypeName = value;
			}
		}


		public TargetCriterionItemCollection TargetCriterionItems
		{
			get
			{
				return targetCriterionItems;
			} 
		}

		/// <summary>
		/// Returns the meta version of the curretn object. The meta version specifies how the 
		/// XML data should be formatted.
		/// </summary>
		public abstract int MetaDataVersion 
		{
			get; 
		}

		/// <summary>
		/// Returns the name of the XML tag which will be used when the object is being represented 
		/// as XML. 
		/// <remarks>
		/// Default name is TargetCriterionItems, but may be need to adjust when the target criterion 
		/// have special needs.
		/// </remarks>
		/// </summary>
		protected virtual string XmlNodeName
		{
			get
			{
				return "TargetCriterionItems";
			}
		}

		/// <summary>
		/// Returns a new TargetCriterionItem compatible with the current criterion.
		/// </summary>
		/// <returns>A TargetCriterionItem derived object</returns>
		protected abstract TargetCriterionItemBase GetNewTargetCriterionItem();

		#endregion
		#region ISysVolSerializable Members

		/// <summary>
		/// Copies the criterion by writing it to XML and building a new object of the runtime type
		/// from that XML. The copy keeps the same Id because the Id attribute is written and read
		/// back.
		/// </summary>
		public TargetCriterionBase Clone()
		{
			// Convert object to XML element representation 
			XmlElement xmlElement = this.GetXmlRepresentation(new XmlDocument());

			// Create an array of the createdbject
			Object[] createParams = new object[] {xmlElement};

			// Create a new object with the XML representation of the calling object
			TargetCriterionBase retObj = (TargetCriterionBase)Activator.CreateInstance(this.GetType(), createParams);

			return retObj;
		}

		/// <summary>
		/// Stops at the first satisfied item. An empty item list gives false, or true when negated.
		/// </summary>
		public bool IsSatisfied(WindowsIdentity user)
		{
			bool isSatisfied = false;

			// Evaluate all items, OR'ed together
			foreach (TargetCriterionItemBase targetCriterionItem in TargetCriterionItems)
				if (targetCriterionItem.IsSatisfied(user))
				{
					isSatisfied = true;
					break;
				}

			// Check for negation
			if (negated)
				isSatisfied = !isSatisfied;

			return isSatisfied;

		}

		/// <summary>
		/// Lists at most two items; for items a, b and c the result is "a, b, ...". With no items
		/// it is an empty string.
		/// </summary>
		public override string ToString()
		{
			string description = "";
			if (TargetCriterionItems.Count > 0)
			{
				TargetCriterionItemBase oneItem = (TargetCriterionItemBase)TargetCriterionItems[0];
				description = oneItem.ToString();

				if (TargetCriterionItems.Count > 1)
				{
					oneItem = (TargetCriterionItemBase)TargetCriterionItems[1];
					description += ", " + oneItem.ToString();

					if (TargetCriterionItems.Count > 2)
					{
						description += ", ...";
					}
				}
			}
			return description;
		}

		#endregion

		#region Private members
		/// <summary>
		/// Id is read with the Guid constructor, which accepts the braced form written by
		/// GetXmlRepresentation. A missing Id or Negated attribute reads as an empty string, which
		/// makes the parse throw FormatException.
		/// </summary>
		public TargetCriterionBase(XmlElement xmlTargetCriterionRoot)
		{
			Tracer.LogEntrance();
			if(Tracer.Enabled)
			{
				Tracer.Log("Meta version: '{0}'", xmlTargetCriterionRoot.GetAttribute("MetaDataVersion"));
			}
			if(Tracer.Enabled)
			{
				Tracer.Log("Criterion id:'{0}'", xmlTargetCriterionRoot.GetAttribute("Id"));
			}
			id = new Guid(xmlTargetCriterionRoot.GetAttribute("Id"));

			XmlAttribute criteriaType = xmlTargetCriterionRoot.Attributes["Type"];
			if (criteriaType == null)
			{
				if(Tracer.Enabled)
				{
					Tracer.Log("Type attribute missing");
				}
			}
			else
			{
				if(Tracer.Enabled)
				{
					Tracer.Log("Criterion type: '{0}'", criteriaType.Value);
				}
				// If the Type attribute is missing, the type name keeps its empty default.
				TargetCriterionTypeName = criteriaType.Value;
			}
			if(Tracer.Enabled)
			{
				Tracer.Log("Criterion negated: '{0}'", xmlTargetCriterionRoot.GetAttribute("Negated"));
			}
			this.negated = bool.Parse(xmlTargetCriterionRoot.GetAttribute("Negated"));

			// The first child must be the items element, whatever its name; the cast throws if
			// that node is not an element.
			XmlElement xmlIpTargetCriterionRootItems = (XmlElement)xmlTargetCriterionRoot.FirstChild;
			if (xmlIpTargetCriterionRootItems != null)
				foreach (XmlElement xmlTargetCriterionItem in xmlIpTargetCriterionRootItems.ChildNodes)
				{
					// This virtual call runs from the base constructor, before the derived
					// constructor body runs, so overrides must not rely on fields that body sets.
					TargetCriterionItemBase newTargetCriterionItem = GetNewTargetCriterionItem();
					newTargetCriterionItem.LoadFromXml(xmlTargetCriterionItem);
					TargetCriterionItems.Add(newTargetCriterionItem);
				}
			Tracer.LogExit();
		}

		/// <summary>
		/// Returns an element that has not been appended to the document; the caller must append
		/// it.
		/// </summary>
		public XmlElement GetXmlRepresentation(XmlDocument xmlDocument)
		{
			Tracer.LogEntrance();
			// The element name is the runtime class name, for example OuTargetCriterion.
			XmlElement xmlTcElement = xmlDocument.CreateElement(this.GetType().Name);
			if(Tracer.Enabled)
			{
				Tracer.Log("Meta version of '{0}': '{1}'", TargetCriterionTypeName, Target.MetaDataVersion.ToString());
			}
			// The version written is Target.MetaDataVersion, not this criterion's own
			// MetaDataVersion property.
			xmlTcElement.SetAttribute("MetaDataVersion", Target.MetaDataVersion.ToString());
			if(Tracer.Enabled)
			{
				Tracer.Log("Criterion Id: '{0}'", id);
			}
			xmlTcElement.SetAttribute("Id", "{" + id.ToString() + "}");
			if(Tracer.Enabled)
			{
				Tracer.Log("Criterion type: '{0}'", TargetCriterionTypeName);
			}
			xmlTcElement.SetAttribute("Type", TargetCriterionTypeName.ToString());
			if(Tracer.Enabled)
			{
				Tracer.Log("Criterion negated: '{0}'", this.negated);
			}
			xmlTcElement.SetAttribute("Negated", this.negated.ToString());

			// Each item goes into its own TargetCriterionItem element inside the element named by
			// XmlNodeName.
			XmlElement xmlTcItemsElement = xmlDocument.CreateElement(this.XmlNodeName);

			foreach (TargetCriterionItemBase targetCriterionItem in TargetCriterionItems)
			{
				XmlElement xmlTcItem = xmlDocument.CreateElement("TargetCriterionItem");
				targetCriterionItem.SaveToXml(xmlDocument, xmlTcItem);
				xmlTcItemsElement.AppendChild(xmlTcItem);
			}
			xmlTcElement.AppendChild(xmlTcItemsElement);
			Tracer.LogExit();
			return xmlTcElement;
		}
		#endregion
	}
}
namespace DalnoVik.GroupPolicy.Targets
{
	/// <summary>
	/// Criterion whose items are OuTargetCriterionItem objects, saved under an "OU" items element.
	/// Loading does not check that name, because it uses the first child.
	/// </summary>
	public class OuTargetCriterion : TargetCriterionBase
	{
		public OuTargetCriterion(XmlElement xmlTargetCriterionRoot) : base(xmlTargetCriterionRoot){}
		public OuTargetCriterion(string type) : base(type){}
		public override int MetaDataVersion
		{
			get
			{
				return 1;
			}
		}
		protected override string XmlNodeName
		{
			get
			{
				return "OU";
			}
		}
		protected override TargetCriterionItemBase GetNewTargetCriterionItem()
		{
			return new OuTargetCriterionItem();
		}
	}
}
namespace DalnoVik.GroupPolicy.Targets
{
	public abstract class TargetCriterionItemBase
	{
		public abstract bool IsSatisfied(WindowsIdentity user);
		public abstract void SaveToXml(XmlDocument xmlDocument, XmlElement xmlTargetCriterionItem);
		public abstract void LoadFromXml(XmlElement xmlTargetCriterionItem);

		#region Protected helper methods
		/// <summary>
		/// Turns a wildcard pattern into an anchored regex. Regex.Escape turns * into \* and ? into
		/// \?, and these become .* and . here; for example, "web*" becomes "^web.*$", which matches
		/// "webserver" but not "myweb".
		/// </summary>
		protected bool StringLike(string compareValue, string comparePattern, bool ignoreCase)
		{
			Tracer.LogEntrance();
			string compareValue2 = compareValue;
			string comparePattern2 = comparePattern;
			if (ignoreCase)
			{
				compareValue2 = compareValue2.ToLower();
				comparePattern2 = comparePattern2.ToLower();
			}
			
			if(Tracer.Enabled)
			{
				Tracer.Log("Compare value is '{0}', pattern is '{1}'", compareValue2, comparePattern2);
			}
			StringBuilder sb = new StringBuilder(Regex.Escape(comparePattern2));
			sb = sb.Replace("\\*", ".*");
			sb = sb.Replace("\\?", ".");
			sb = sb.Insert(0, "^");
			sb = sb.Append("$");
			if(Tracer.Enabled)
			{
				// This trace prints the input value and the original pattern, not the built regex.
				Tracer.Log("RegEx pattern is after modification is '{0}', pattern is '{1}'", compareValue2, comparePattern2);
			}

			bool result = Regex.Match(compareValue2, sb.ToString()).Success;
			if(Tracer.Enabled)
			{
				Tracer.Log("The result of the expression is {0}", result.ToString());
			}
			Tracer.LogExit();
			return result;
		}
		/// <summary>
		/// Ordinal comparison after optional lower-casing; a null argument throws when ignoreCase
		/// is set.
		/// </summary>
		protected bool StringEquals(string compareValue1, string compareValue2, bool ignoreCase)
		{
			Tracer.LogEntrance();
			string compareValue1Local = compareValue1;
			string compareValue2Local = compareValue2;
			bool result = false;
			if (ignoreCase)
			{
				compareValue1Local = compareValue1Local.ToLower();
				compareValue2Local = compareValue2Local.ToLower();
			}
			if(Tracer.Enabled)
			{
				Tracer.Log("Compare value 1 is '{0}', compare value 2 is '{1}'", compareValue1Local, compareValue2Local);
			}
			if (compareValue1Local == compareValue2Local)
			{
				result = true;
			}
			else
			{
				result = false;
			}
			if(Tracer.Enabled)
			{
				Tracer.Log("The result of the expression is {0}", result.ToString());
			}
			Tracer.LogExit();

			return result;
		}
		/// <summary>
		/// Same as the public overload with no condition, so every instance of the class is
		/// returned.
		/// </summary>
		private string[] CheckWmiQueryForResults(string wmiClassName, string wmiProperty)
		{
			return this.CheckWmiQueryForResults(wmiClassName, wmiProperty, null);
		}
		/// <summary>
		/// Selects a single trimmed property. Non-null values are returned as trimmed strings, and
		/// the result is an empty array when nothing matches.
		/// </summary>
		protected string[] CheckWmiQueryForResults(string wmiClassName, string wmiProperty, string wmiCondition)
		{
			Tracer.LogEntrance();
			if(Tracer.Enabled)
			{
				Tracer.Log("WMI Class name to query '{0}', WMI Property to query '{1}', WMI Condition to use is '{2}'", wmiClassName, wmiProperty, wmiCondition);
			}
			string[] properties = new string[1];
			properties[0] = wmiProperty.Trim();
			if(Tracer.Enabled)
			{
				Tracer.Log("WMI Property after trimming is '{0}'", properties[0]);
			}
			System.Management.SelectQuery query = new System.Management.SelectQuery(wmiClassName, wmiCondition, properties);
			System.Collections.ArrayList queryReturn = new System.Collections.ArrayList();
			// The searcher and result collection are disposed when enumeration ends.
			using (System.Management.ManagementObjectSearcher qSearch = new System.Management.ManagementObjectSearcher(query))
			using (System.Management.ManagementObjectCollection qCollection = qSearch.Get())
			{
				foreach (System.Management.ManagementBaseObject queryElement in qCollection)
				{
					object value = queryElement[properties[0]];
					if (value != null)
						queryReturn.Add(value.ToString().Trim());
				}
			}
			Tracer.LogExit();
			return (string[])queryReturn.ToArray(typeof(string));
		}
		/// <summary>
		/// value1 is the value being tested and value2 is the expected value or wildcard pattern.
		/// The operator must be exactly "=" or "LIKE"; any other operator throws ArgumentException.
		/// </summary>
		protected bool CheckIfValueMatch(string comparisonOperator, string value1, string value2, bool ignoreCase)
		{
			Tracer.LogEntrance();
			bool valueMatch = false;
			string value1Local = value1;
			string value2Local = value2;
			if (ignoreCase)
			{
				value1Local = value1Local.ToLower();
				value2Local = value2Local.ToLower();
			}
			switch (comparisonOperator)
			{
				case "=":
					if (StringEquals(value1, value2, ignoreCase))
					{
						valueMatch = true;
					}
					else
					{
						valueMatch = false;
					}
					break;
				case "LIKE":
					if (StringLike(value1Local,value2Local, ignoreCase))
					{
						valueMatch = true;
					}
					else
					{
						valueMatch = false;
					}
					break;
				default:
					throw new ArgumentException(string.Format("An unsupported operator was supplied, the supplied operator is '{0}'", comparisonOperator), "comparisonOperator");
			}
			if(Tracer.Enabled)
			{
				Tracer.Log("Return value from comparison is {0}", valueMatch);
			}
			Tracer.LogExit();
			return valueMatch;
		}
		/// <summary>
		/// Returns null for a null or SYSTEM identity, without impersonating. Otherwise the thread
		/// runs as the user until the returned context is passed to RevokeImpersonification.
		/// </summary>
		protected WindowsImpersonationContext ImpersonateUser(WindowsIdentity user)
		{
			Tracer.LogEntrance();
			WindowsImpersonationContext impersonatedUserContext = null;
			if (user != null && !user.IsSystem)
			{
				if(Tracer.Enabled)
				{
					Tracer.Log("Username before impersonification is '{0}'.", WindowsIdentity.GetCurrent().Name);
				}
				if(Tracer.Enabled)
				{
					Tracer.Log("User name sent from CSE is '{0}' and authentication type is '{1}'.", user.Name, user.AuthenticationType);
				}
				if(Tracer.Enabled)
				{
					Tracer.Log("Value of user token is {0}", user.Token);
				}
				impersonatedUserContext = user.Impersonate();
				if(Tracer.Enabled)
				{
					Tracer.Log("Username after impersonation is '{0}'.", WindowsIdentity.GetCurrent().Name);
				}
			}
			else
			{
				if(Tracer.Enabled)
				{
					Tracer.Log("User is System");
				}
			}
			Tracer.LogExit();
			return impersonatedUserContext;
		}
		/// <summary>
		/// Accepts the null returned for SYSTEM, so it can always be paired with ImpersonateUser.
		/// </summary>
		protected void RevokeImpersonification(WindowsImpersonationContext impersonatedUserContex)
		{
			Tracer.LogEntrance();
			if (impersonatedUserContex != null)
			{
				if(Tracer.Enabled)
				{
					Tracer.Log("Revert impersonification");
				}
				impersonatedUserContex.Undo();
			}
			else
			{
				if(Tracer.Enabled)
				{
					Tracer.Log("No impersonification has been done and nothing need to reverted.");
				}
			}
			Tracer.LogExit();
		}
		#endregion
	}
}
