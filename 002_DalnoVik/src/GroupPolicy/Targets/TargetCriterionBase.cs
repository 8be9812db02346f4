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

namespace DalnoVik.GroupPolicy.Targets
{
	public abstract class TargetCriterionBase : ISysVolSerializable
	{
		private Guid id;
		private string targetCriterionTypeName = "";
		private TargetCriterionItemCollection targetCriterionItems = new TargetCriterionItemCollection();
		private bool negated = false;

		#region Public members

		public TargetCriterionBase(string type)
		{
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
				TargetCriterionTypeName = criteriaType.Value;
			}
			if(Tracer.Enabled)
			{
				Tracer.Log("Criterion negated: '{0}'", xmlTargetCriterionRoot.GetAttribute("Negated"));
			}
			this.negated = bool.Parse(xmlTargetCriterionRoot.GetAttribute("Negated"));

			XmlElement xmlIpTargetCriterionRootItems = (XmlElement)xmlTargetCriterionRoot.FirstChild;
			if (xmlIpTargetCriterionRootItems != null)
				foreach (XmlElement xmlTargetCriterionItem in xmlIpTargetCriterionRootItems.ChildNodes)
				{
					TargetCriterionItemBase newTargetCriterionItem = GetNewTargetCriterionItem();
					newTargetCriterionItem.LoadFromXml(xmlTargetCriterionItem);
					TargetCriterionItems.Add(newTargetCriterionItem);
				}
			Tracer.LogExit();
		}

		public XmlElement GetXmlRepresentation(XmlDocument xmlDocument)
		{
			Tracer.LogEntrance();
			XmlElement xmlTcElement = xmlDocument.CreateElement(this.GetType().Name);
			if(Tracer.Enabled)
			{
				Tracer.Log("Meta version of '{0}': '{1}'", TargetCriterionTypeName, Target.MetaDataVersion.ToString());
			}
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
