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
