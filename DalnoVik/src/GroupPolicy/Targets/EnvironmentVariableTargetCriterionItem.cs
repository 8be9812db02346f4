/*
 * One environment-variable rule: a variable name, an expected value and an operator name. These
 * are loaded from and saved to XML attributes. The rule is checked by reading the variable while
 * impersonating the given user and handing the actual and expected values to the base class's
 * CheckIfValueMatch.
 */
using System;
using System.Security.Principal;
using System.Xml;
using DalnoVik.Diagnostics;

namespace DalnoVik.GroupPolicy.Targets
{
	public class EnvironmentVariableTargetCriterionItem : TargetCriterionItemBase
	{
		public string VariableName;
		public string VariableValue;
		public string VariableValueOperator;

		public override bool IsSatisfied(WindowsIdentity user)
		{
			Tracer.LogEntrance();

			bool isSatisfied;
            WindowsImpersonationContext wic = ImpersonateUser(user);

            try {
                // GetEnvironmentVariable returns null when the variable is not defined, and that
                // null goes on to CheckIfValueMatch.
                string environmentValue = System.Environment.GetEnvironmentVariable(VariableName);

                if (Tracer.Enabled) {
                    Tracer.Log("The environment variable '{0}' has the value '{1}'", VariableName, environmentValue);
                }

                isSatisfied = CheckIfValueMatch(VariableValueOperator, environmentValue, VariableValue, true);

                if (Tracer.Enabled) {
                    Tracer.Log("The result of the target criterion item is '{0}'", isSatisfied);
                }
            }
            finally {
                // In finally, so impersonation ends even when the lookup or the match throws;
                // isSatisfied is only returned when the try block completed.
                RevokeImpersonification(wic);
            }
			
			Tracer.LogExit();

			return isSatisfied;
		}

		public override void LoadFromXml(XmlElement xmlTargetCriterionItem)
		{
			// GetAttribute returns an empty string for a missing attribute, so absent attributes
			// load as empty strings rather than null.
			VariableName = xmlTargetCriterionItem.GetAttribute("VariableName");
			VariableValue = xmlTargetCriterionItem.GetAttribute("VariableValue");
			VariableValueOperator = xmlTargetCriterionItem.GetAttribute("VariableValueOperator");
		}

		public override void SaveToXml(XmlDocument xmlDocument, XmlElement xmlTargetCriterionItem)
		{
			xmlTargetCriterionItem.SetAttribute("VariableName", VariableName);
			xmlTargetCriterionItem.SetAttribute("VariableValueOperator", VariableValueOperator);
			xmlTargetCriterionItem.SetAttribute("VariableValue", VariableValue);
		}

		public override string ToString()
		{
			return VariableName + " " + VariableValueOperator + " " + VariableValue;
		}
	}
}
