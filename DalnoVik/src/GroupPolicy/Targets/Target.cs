/*
 * Holds one named target: its id, type, description, an ordered list of criterion objects, and a
 * history of who changed it and when. The XmlElement constructor and GetXmlRepresentation are
 * inverses over a Target element with TargetCriteria and ModifyHistory children. Each criterion is
 * saved with its runtime type name in a ClassName attribute. On load that name is resolved back to
 * a type and instantiated through the type's XmlElement constructor. Targets sort
 * case-insensitively by display name, and the description doubles as the help text.
 */
using System.Xml;
using System.Collections;
using DalnoVik.Diagnostics;
using DalnoVik.Gui;
using System;

namespace DalnoVik.GroupPolicy.Targets
{
	[Serializable ]
	public class Target: ISysVolSerializable, IHelpMessage,IComparable 
	{
		/// <summary>
		/// Written to the MetaDataVersion attribute on save; on load the stored value is only
		/// traced, never checked.
		/// </summary>
		public static int MetaDataVersion=1;
		private Guid id;
		private string displayName;
		private TargetTypes targetType;
		private string description;
		/// <summary>
		/// Holds TargetCriterionBase instances; GetXmlRepresentation casts every entry to that
		/// type.
		/// </summary>
		private ArrayList targetCriteria = new ArrayList();
		/// <summary>
		/// Holds ModifyHistoryEntry objects, each a user name and a time.
		/// </summary>
		private ArrayList modifyHistory = new ArrayList();

		/// <summary>
		/// A new target gets a fresh Guid and empty strings, while targetType keeps the enum's zero
		/// value.
		/// </summary>
		public Target()
		{
			this.id = Guid.NewGuid();
			this.displayName="";
			this.description="";
		}

		/// <summary>
		/// The name that will be shown in the browse box.
		/// </summary>
		public string DisplayName
		{
			get		{ return displayName;}
			set		{ displayName=value;}
		}

		/// <summary>
		/// The unique identifier for the target.
		/// </summary>
		public Guid Id
		{
			get		{ return id;}
			set		{ id = value;}
		}

		/// <summary>
		/// The type of the target.
		/// </summary>
		public TargetTypes TargetType
		{
			get		{ return targetType;}
			set		{ targetType=value;}
		}

		/// <summary>
		/// The longer description of the target, shown as help text.
		/// </summary>
		public string Description
		{
			get		{ return description;}
			set		{ description=value;}
		}

		/// <summary>
		/// A collection of the actual target criteria items.
		/// </summary>
		public ArrayList TargetCriteria
		{
			get		{ return targetCriteria;}
		}

		/// <summary>
		/// A collection of the different records of who did what last.
		/// </summary>
		public ArrayList ModifyHistory
		{
			get		{ return modifyHistory;}
		}
		/// <summary>
		/// Overrides ToString to show DisplayName and TargetType in an easy to read string.
		/// Looks like DisplayName (TargetType).
		/// </summary>
		/// <returns>the DisplayName followed by the TargetType.</returns>
		public override string ToString()
		{
			return this.displayName
				+" ("+this.targetType.ToString()+")";
		}

		/// <summary>
		/// Creates a Target based on an XmlNode representation.
		/// </summary>
		/// <param name="xmlTargetRoot">An XmlNode representation of the target.</param>
		public Target(XmlElement xmlTargetRoot)
		{
			Tracer.LogEntrance();

			if (Tracer.Enabled)
				Tracer.Log("The Meta version for the Target class is '"+ xmlTargetRoot.GetAttribute("MetaDataVersion")+ "'.");
			if (Tracer.Enabled)
				Tracer.Log("DisplayName is '"+ xmlTargetRoot.GetAttribute("DisplayName") +"'.");
			this.displayName = xmlTargetRoot.GetAttribute("DisplayName");

			if (Tracer.Enabled)
				Tracer.Log("Id is '"+ xmlTargetRoot.GetAttribute("Id") +"'.");
			// The Guid constructor accepts the braced form that GetXmlRepresentation writes, so
			// ids round-trip.
			this.id = new Guid(xmlTargetRoot.GetAttribute("Id"));

			if (Tracer.Enabled)
				Tracer.Log("TargetType is '"+ xmlTargetRoot.GetAttribute("TargetType") +"'.");
			// Parsing ignores case; a name that is not in TargetTypes makes Enum.Parse throw
			// ArgumentException.
			this.targetType = (TargetTypes) Enum.Parse(typeof(TargetTypes), xmlTargetRoot.GetAttribute("TargetType"), true );

			if (Tracer.Enabled)
				Tracer.Log("Description is '"+ xmlTargetRoot.GetAttribute("Description") +"'.");
			this.description = xmlTargetRoot.GetAttribute("Description");

			//  Targets
			if (Tracer.Enabled)
				Tracer.Log("Start adding TargetCriteria");
			// The TargetCriteria child must be present and hold only elements. SelectSingleNode
			// returns null for a missing node, and the foreach cast throws on any child that is
			// not an element.
			XmlElement xmlCriteria = (XmlElement) xmlTargetRoot.SelectSingleNode("TargetCriteria");
			this.targetCriteria = new ArrayList();

			string assemblyString = "";
			object[] criterionArguments;
			TargetCriterionBase targetCriterion;
			Type criterionType;
			foreach ( XmlElement xmlCriteriaElement in xmlCriteria.ChildNodes )
			{
				assemblyString = xmlCriteriaElement.GetAttribute("ClassName");
				// ClassName holds a namespace-qualified name without an assembly, as written by
				// GetType().ToString(). Type.GetType therefore finds only types in the calling
				// assembly or mscorlib and otherwise returns null, which the check below turns
				// into an exception.
				criterionType = Type.GetType(assemblyString);
				// Only concrete TargetCriterionBase subclasses get past this check.
				if (criterionType == null || criterionType.IsAbstract || !typeof(TargetCriterionBase).IsAssignableFrom(criterionType))
				{
					if (Tracer.Enabled)
						Tracer.Log("The Class name '" + assemblyString + "' is not a target criterion type.");
					throw new ArgumentException("The Class name '" + assemblyString + "' is not a target criterion type.", "xmlTargetRoot");
				}
				criterionArguments = new object[] { xmlCriteriaElement };
				// The type needs a public constructor taking one XmlElement, and that constructor
				// receives the criterion's own element.
				targetCriterion = (TargetCriterionBase) Activator.CreateInstance(criterionType, criterionArguments);
				this.targetCriteria.Add(targetCriterion);
			}
			if (Tracer.Enabled)
				Tracer.Log("Finished adding TargetCriteria");

			if (Tracer.Enabled)
				Tracer.Log("Start adding ModifyHistory");
			{
				// Like TargetCriteria, ModifyHistory must exist and hold only elements, or the
				// loop throws.
				XmlElement mod = (XmlElement) xmlTargetRoot.SelectSingleNode("ModifyHistory");
				this.modifyHistory = new ArrayList();

				foreach ( XmlElement xmlModificatioEntry in mod.ChildNodes )
				{
					if (Tracer.Enabled)
						Tracer.Log("User is '"+ xmlModificatioEntry.GetAttribute("User") +"'.");
			
					if (Tracer.Enabled)
						Tracer.Log("Time is '"+ xmlModificatioEntry.GetAttribute("Time") +"'.");

					ModifyHistoryEntry modifyHistoryEntry = new ModifyHistoryEntry();
					modifyHistoryEntry.userName = xmlModificatioEntry.GetAttribute("User");
					// Time is a decimal tick count, the same Ticks value GetXmlRepresentation
					// writes, so the instant round-trips without a text date format; long.Parse
					// throws on non-numeric text.
					modifyHistoryEntry.time = new DateTime(long.Parse(xmlModificatioEntry.GetAttribute("Time")));

					modifyHistory.Add(modifyHistoryEntry);
				}
				if (Tracer.Enabled)
					Tracer.Log("Finished adding ModifyHistory");
				Tracer.LogExit();
			}
		}

		/// <summary>
		/// Creates an xml document representing the content of the targets into a xml root element.
		/// </summary>
		/// <param name="xmlDocument">The document to create the xml node in.</param>
		/// <returns>A node with the content of the targets.</returns>
		public XmlElement GetXmlRepresentation(XmlDocument xmlDocument)
		{
			Tracer.LogEntrance();

			XmlElement xmlTargetNode = xmlDocument.CreateElement("Target");
			if (Tracer.Enabled)
				Tracer.Log("The Meta version for the Target class is '" + MetaDataVersion + "'.");
			xmlTargetNode.SetAttribute("MetaDataVersion", MetaDataVersion.ToString());
			if (Tracer.Enabled)
				Tracer.Log("DisplayName is '" + this.displayName + "'.");
			xmlTargetNode.SetAttribute("DisplayName", this.displayName);
			if (Tracer.Enabled)
				Tracer.Log("Id is '{" + this.id.ToString() + "}'.");
			xmlTargetNode.SetAttribute("Id", "{" + this.id.ToString() + "}");
			if (Tracer.Enabled)
				Tracer.Log("Description is '" + this.description + "'.");
			xmlTargetNode.SetAttribute("Description", this.description);
			if (Tracer.Enabled)
				Tracer.Log("TargetType is '" + this.targetType.ToString() + "'.");
			xmlTargetNode.SetAttribute("TargetType", this.targetType.ToString());

			//  Targets
			if (Tracer.Enabled)
				Tracer.Log("Start adding TargetCriteria");
			XmlElement xmlCriteriaRoot = xmlDocument.CreateElement("TargetCriteria");
			XmlElement xmlCriteriaEntry;
			foreach ( TargetCriterionBase criterionItem in this.targetCriteria )
			{
				// Each criterion builds its own element; ClassName is added afterwards so the
				// reading constructor can pick the type again.
				xmlCriteriaEntry = criterionItem.GetXmlRepresentation(xmlDocument);
				if (Tracer.Enabled)
					Tracer.Log("The Class name string is'" + criterionItem.GetType().ToString() + "'.");
				xmlCriteriaEntry.SetAttribute("ClassName", criterionItem.GetType().ToString() );
				xmlCriteriaRoot.AppendChild(xmlCriteriaEntry);
			}
			xmlTargetNode.AppendChild(xmlCriteriaRoot);
			if (Tracer.Enabled)
				Tracer.Log("Finished adding TargetCriteria");

			//  Modify history
			if (Tracer.Enabled)
				Tracer.Log("Start adding Modify History");
			{			
				XmlElement xmlModificationRoot = xmlDocument.CreateElement("ModifyHistory");
				XmlElement xmlModificationEntry;
				foreach (ModifyHistoryEntry modifyHistoryEntry in this.ModifyHistory)
				{
					xmlModificationEntry		= xmlDocument.CreateElement("ModifyHistoryEntry");

					if (Tracer.Enabled)
						Tracer.Log("modifyHistoryEntry user is '" + modifyHistoryEntry.userName + "'.");
					if (Tracer.Enabled)
						Tracer.Log("modifyHistoryEntry time is '" + modifyHistoryEntry.time.ToShortDateString() + " " + modifyHistoryEntry.time.ToLongTimeString() + "'.");
					xmlModificationEntry.SetAttribute("User", modifyHistoryEntry.userName);
					// Ticks keep the full precision of the time, unlike the short date and long
					// time text used only for tracing.
					xmlModificationEntry.SetAttribute("Time", modifyHistoryEntry.time.Ticks.ToString());


					xmlModificationRoot.AppendChild(xmlModificationEntry);
				}
				xmlTargetNode.AppendChild(xmlModificationRoot);
				if (Tracer.Enabled)
					Tracer.Log("Finished adding Modify History");
				Tracer.LogExit();
				return xmlTargetNode;
			}
		}

		#region IHelpMessage Members
		public string HelpMessage
		{
			get
			{
				return description;
			}
		}

		#endregion

		#region IComparable Members

		public int CompareTo(object obj)
		{
			if (obj is Target)
			{
				// The comparison ignores case, so "alpha" and "Alpha" compare equal (0).
				return string.Compare(this.DisplayName, ((Target)obj).DisplayName, true);
			}
			// Any non-Target, null included, returns 1, so this target sorts after it.
			return 1;
		}


		#endregion
	}
}
