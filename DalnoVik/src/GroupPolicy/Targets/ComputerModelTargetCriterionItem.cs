using System;
using System.Xml;
using System.Security.Principal;
using System.Management;
using DalnoVik.Diagnostics;


namespace DalnoVik.GroupPolicy.Targets
{
	/// <summary>
	/// This class handles all the data and methods for a 'ComputerModel' target criterion item.
	/// </summary>
	public class ComputerModelTargetCriterionItem : TargetCriterionItemBase
	{
		/// <summary>
		/// Overriding the base IsSatisfied to fit this type of target criterion.
		/// </summary>
		/// <returns>True if the criterion satisfies and false if it don't</returns>
		public override bool IsSatisfied( WindowsIdentity user )
		{
			Tracer.LogEntrance();

			// Flag incdicates if we satisfy
			bool Satisfied = false;
			bool ManufacturerSatisfied = false;
			bool ModelSatisfied = false;
			
			#region Check
			if (ComputerManufacturer != null && ComputerManufacturer.Trim().Length > 0) 
			{
				foreach(String value in CheckWmiQueryForResults("Win32_ComputerSystem", "Manufacturer", null)) 
				{
					if (Tracer.Enabled) 
						Tracer.Log("Computer Manifacturer value found is '{0}', pattern to search for is '{1}', operator is '{2}'.", value, ComputerManufacturer, ComputerManufacturerOperator);
					
					if (CheckIfValueMatch(ComputerManufacturerOperator, value, ComputerManufacturer, true)) 
					{
						if (Tracer.Enabled) 
							Tracer.Log("The Computer Manifacturer value matches");
						ManufacturerSatisfied = true;
						break;
					}
				}
			}
			else
			{
				if (Tracer.Enabled)
					Tracer.Log("No Computer manufacturer is set, this will result in success.");

				ManufacturerSatisfied = true;
			}
		
			if (ComputerModel != null && ComputerModel.Trim().Length > 0) 
			{
				foreach(String value in CheckWmiQueryForResults("Win32_ComputerSystem", "Model", null))
				{
					if (Tracer.Enabled) 
						Tracer.Log("Computer Model value found is '{0}', pattern to search for is '{1}', operator is '{2}'.", value, ComputerModel, ComputerModelOperator);
					
					if (CheckIfValueMatch(ComputerModelOperator, value, ComputerModel, true)) 
					{
						if (Tracer.Enabled) 
							Tracer.Log("The Computer Model value matches");

						ModelSatisfied = true;
						break;
					}
				}
			}
			else
			{
				if (Tracer.Enabled)
					Tracer.Log("No Computer model is set, this will result in success.");

				ModelSatisfied = true;
			}

			Satisfied = ManufacturerSatisfied && ModelSatisfied;

			if (Tracer.Enabled)
				Tracer.Log("Status of the criterion item is '{0}'", Satisfied);
			
			#endregion

            Tracer.LogExit();

			return Satisfied;
		}

		/// <summary>
		/// This routine will read and set our values from a xml element that stems from our root element
		/// for all item objects that stems from this criterion.
		/// </summary>
		/// <param name="xmlTargetCriterionItem">The xml element representing this target criterion item</param>
		public override void LoadFromXml(XmlElement xmlTargetCriterionItem)
		{
			Tracer.LogEntrance();

			#region ComputerManufacturer operator and values
			if (xmlTargetCriterionItem.Attributes["ComputerManufacturer"] != null)
			{
				ComputerManufacturer = xmlTargetCriterionItem.GetAttribute("ComputerManufacturer");
				ComputerManufacturerOperator = xmlTargetCriterionItem.GetAttribute("ComputerManufacturerOperator");
				if (Tracer.Enabled)
					Tracer.Log("ComputerManufacturer is '{0}' and ComputerManufacturerOperator is '{1}'.", ComputerManufacturer, ComputerManufacturerOperator);
			}
			else
			{
				if (Tracer.Enabled)
					Tracer.Log("No value was found in the ComputerManufacturer name part of the criterion Item, values will be Null");

				ComputerManufacturer = null;
				ComputerManufacturerOperator = null;
			}

			if (xmlTargetCriterionItem.Attributes["ComputerModel"] != null)
			{
				ComputerModel = xmlTargetCriterionItem.GetAttribute("ComputerModel");
				ComputerModelOperator = xmlTargetCriterionItem.GetAttribute("ComputerModelOperator");
				if (Tracer.Enabled)
					Tracer.Log("ComputerModel is '{0}' and ComputerModelOperator is '{1}'.", ComputerModel, ComputerModelOperator);
			}
			else
			{
				if (Tracer.Enabled)
					Tracer.Log("No value was found in the ComputerModel name part of the criterion Item, values will be Null");

				ComputerModel = null;
				ComputerModelOperator = null;
			}
			#endregion

            Tracer.LogExit();
		}


		/// <summary>
		/// This routine will save our object attributes into a xml element that is a part of our root element.
		/// </summary>
		/// <param name="xmlDocument">The instance of the xml document that contains the root element.</param>
		/// <param name="xmlTargetCriterionItem">The node that represent us in the xml document.</param>
		public override void SaveToXml(XmlDocument xmlDocument, XmlElement xmlTargetCriterionItem)
		{
			Tracer.LogEntrance();

			#region ComputerManufacturer operator and values
			if (ComputerManufacturerOperator != null)
				xmlTargetCriterionItem.SetAttribute("ComputerManufacturerOperator", ComputerManufacturerOperator);
			if (ComputerManufacturer != null)
				xmlTargetCriterionItem.SetAttribute("ComputerManufacturer", ComputerManufacturer);

			if (ComputerModelOperator != null)
				xmlTargetCriterionItem.SetAttribute("ComputerModelOperator", ComputerModelOperator);
			if (ComputerModel != null)
				xmlTargetCriterionItem.SetAttribute("ComputerModel", ComputerModel);
			#endregion

			Tracer.LogExit();
		}


		/// <summary>
		/// Overriding the base ToString to fit this type of target criterion.
		/// </summary>
		/// <returns>A string with the operators and values of the manufacturer and the model.</returns>
		public override string ToString()
		{
			if (ComputerManufacturer == null)
                return ComputerModelOperator + " " + ComputerModel;
            else if (ComputerModel == null)
                return ComputerManufacturerOperator + " " + ComputerManufacturer;
            else
                return ComputerManufacturerOperator + " " + ComputerManufacturer + ", " + ComputerModelOperator + " " + ComputerModel;
		}

        /// <summary>
        /// The name of the Manufacturer.
        /// </summary>
        public String ComputerManufacturer;
        /// <summary>
        /// Comparison operator, for example "Equals".
        /// </summary>
        public String ComputerManufacturerOperator;
        /// <summary>
        /// The name of the Model.
        /// </summary>
        public String ComputerModel;
        /// <summary>
        /// Comparison operator, for example "Equals".
        /// </summary>
        public String ComputerModelOperator;
	}
}
