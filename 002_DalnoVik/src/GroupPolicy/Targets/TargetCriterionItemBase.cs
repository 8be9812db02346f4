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
	public abstract class TargetCriterionItemBase
	{
		public abstract bool IsSatisfied(WindowsIdentity user);
		public abstract void SaveToXml(XmlDocument xmlDocument, XmlElement xmlTargetCriterionItem);
		public abstract void LoadFromXml(XmlElement xmlTargetCriterionItem);

		#region Protected helper methods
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
		private string[] CheckWmiQueryForResults(string wmiClassName, string wmiProperty)
		{
			return this.CheckWmiQueryForResults(wmiClassName, wmiProperty, null);
		}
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
			System.Management.ManagementObjectSearcher qSearch = new System.Management.ManagementObjectSearcher(query);
			System.Management.ManagementObjectCollection qCollection = qSearch.Get();
			System.Collections.ArrayList queryReturn = new System.Collections.ArrayList();
			foreach (System.Management.ManagementBaseObject queryElement in qCollection)
			{
				queryReturn.Add(queryElement[wmiProperty].ToString().Trim());
			}
			Tracer.LogExit();
			return (string[])queryReturn.ToArray(typeof(string));
		}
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
		protected WindowsImpersonationContext ImpersonateUser(WindowsIdentity user)
		{
			Tracer.LogEntrance();
			WindowsImpersonationContext impersonatedUserContext = null;
			if (!user.IsSystem)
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
