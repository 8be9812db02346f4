/*
 * Decides whether the local machine's processor matches a targeting criterion by name and by clock
 * speed, read through WMI's Win32_Processor Caption and CurrentClockSpeed. The criterion is filled
 * from XML attributes by LoadFromXml, written back by SaveToXml, and shown as text by ToString.
 */
using System.Xml;

using DalnoVik.Diagnostics;
using DalnoVik.GroupPolicy;

namespace DalnoVik.GroupPolicy.Targets
{
	public class ProcessorTargetCriterionItem : TargetCriterionItemBase
	{
		#region Fields
		public string ProcessorName;
		public string ProcessorNameOperator;
		/// <summary>
		/// A value of -1 or lower leaves that speed bound unset.
		/// </summary>
		public int MinimumSpeed;
		public int MaximumSpeed;
		#endregion

		#region Method Overrides
		public override bool IsSatisfied(System.Security.Principal.WindowsIdentity user)
		{
			Tracer.LogEntrance();
			bool result = false;
			bool isProcessorNameTrue = false;
			bool isProcessorSpeedTrue = false;
			// Only null skips the name test; an empty name is still matched.
			if (ProcessorName != null)
			{
				// The first processor whose Caption matches sets the flag and ends the loop.
				foreach (string processorName in this.CheckWmiQueryForResults("Win32_Processor", "Caption", null))
				{
					Tracer.Log("Processor name value found is '{0}', pattern to search for is '{1}', operator is '{2}'.", processorName, ProcessorName, ProcessorNameOperator);
					if (this.CheckIfValueMatch(ProcessorNameOperator, processorName, ProcessorName, true))
					{
						Tracer.Log("The Processor name value matches");
						isProcessorNameTrue = true;
						break;
					}
				}
			}
			else
			{
				Tracer.Log("No settings for Processor name, value will be true");
				isProcessorNameTrue = true;
			}

			// Every processor's speed is checked and any one in range sets the flag. int.Parse
			// throws if WMI returns a non-numeric speed.
			if ((MinimumSpeed > -1) || (MaximumSpeed > -1))
			{
				int minVal = int.MinValue;
				int maxVal = int.MaxValue;
				foreach (string processorSpeed in this.CheckWmiQueryForResults("Win32_Processor", "CurrentClockSpeed", null))
				{
					Tracer.Log("Processor speed value found is '{0}'.", processorSpeed);
					int value = int.Parse(processorSpeed);
					// An unset bound keeps its int extreme. For example, Minimum 2000 and Maximum
					// -1 give the range 2000 to int.MaxValue, so 2400 MHz passes.
					if (MinimumSpeed > -1) minVal = MinimumSpeed;
					if (MaximumSpeed > -1) maxVal = MaximumSpeed;
					if (minVal <= value && maxVal >= value)
					{
						Tracer.Log("Processor speed criterion are fulfilled.");
						isProcessorSpeedTrue = true;
					}
				}
			}
			else
			{
				Tracer.Log("No settings for Processor speed, value will be true");
				isProcessorSpeedTrue = true;
			}
			// Both the name test and the speed test must hold.
			result = isProcessorSpeedTrue && isProcessorNameTrue;
			Tracer.Log("The result of IsSatisfied is {0}.", result);
			Tracer.LogExit();
			return result;
		}

		public override void LoadFromXml(System.Xml.XmlElement xmlTargetCriterionItem)
		{
			if (xmlTargetCriterionItem.Attributes["ProcessorName"] != null)
			{
				ProcessorName = xmlTargetCriterionItem.GetAttribute("ProcessorName");
				ProcessorNameOperator = xmlTargetCriterionItem.GetAttribute("ProcessorNameOperator");
				Tracer.Log("ProcessorName is '{0}' and ProcessorNameOperator is '{1}'.", ProcessorName, ProcessorNameOperator);
			}
			else
			{
				Tracer.Log("No value was found in the ProcessorName name part of the criterion Item, values will be Null");
				ProcessorName = null;
				ProcessorNameOperator = null;
			}
			// GetAttribute returns an empty string for a missing attribute, so int.Parse throws
			// unless both speed attributes are present.
			MinimumSpeed = int.Parse(xmlTargetCriterionItem.GetAttribute("MinimumSpeed"));
			MaximumSpeed = int.Parse(xmlTargetCriterionItem.GetAttribute("MaximumSpeed"));
		}

		public override void SaveToXml(System.Xml.XmlDocument xmlDocument, System.Xml.XmlElement xmlTargetCriterionItem)
		{
			if (ProcessorName != null)
			{
				xmlTargetCriterionItem.SetAttribute("ProcessorName", ProcessorName);
			}
			if (ProcessorNameOperator != null)
			{
				xmlTargetCriterionItem.SetAttribute("ProcessorNameOperator", ProcessorNameOperator);
			}
			xmlTargetCriterionItem.SetAttribute("MinimumSpeed", MinimumSpeed.ToString());
			xmlTargetCriterionItem.SetAttribute("MaximumSpeed", MaximumSpeed.ToString());
		}

		public override string ToString()
		{
			string txt = "";
			string strSpeed = this.SpeedToString();

			// The operator and name come before the speed text. With no name, only the speed text
			// is returned, which may be empty.
			if (ProcessorName != null && ProcessorName != "")
			{
				txt = ProcessorNameOperator + " " + ProcessorName;
				if (strSpeed != "")
					txt += " " + strSpeed;
			}
			else
			{
				txt = strSpeed;
			}

			return txt;
		}

		private string SpeedToString()
		{
			// A lower bound is shown only when above 0, and an upper bound only when it is 0 or
			// more and below int.MaxValue. For example, 1000 and 3000 give "1000 MHz - 3000 MHz".
			if (MinimumSpeed > 0 && MaximumSpeed > -1 && MaximumSpeed < int.MaxValue)
			{
				return MinimumSpeed.ToString() + " MHz - " + MaximumSpeed + " MHz";
			}
			else if (MinimumSpeed > 0)
			{
				return "> " + MinimumSpeed.ToString() + " MHz";
			}
			else if (MaximumSpeed > -1 && MaximumSpeed < int.MaxValue)
			{
				return "< " + MaximumSpeed + " MHz";
			}
			return "";
		}

		#endregion
	}
}
