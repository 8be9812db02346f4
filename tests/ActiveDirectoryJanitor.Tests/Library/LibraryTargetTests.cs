// Tests for DalnoVik's targeting engine (GroupPolicy/Targets): a target read from its XML and written back, and its criterion checked.
using System;
using System.Security.Principal;
using System.Xml;
using DalnoVik.GroupPolicy.Targets;
using Xunit;

namespace ActiveDirectoryJanitor.Tests
{
	/// <summary>
	/// The target is parsed from XML, written to a new document and parsed again. Both written
	/// forms must equal the input string exactly, so attribute order and formatting have to survive
	/// the round trip.
	/// </summary>
	public class LibraryTargetTests
	{
		const string Variable = "DALNOVIK_TARGET_TEST";
		const string TargetXml =
			"<Target MetaDataVersion=\"1\" DisplayName=\"Sales computers\" Id=\"{5f0c3a5e-8f0e-4f4b-9d52-0d3f1b6a2c11}\" Description=\"Computers of the sales team\" TargetType=\"Computer\">" +
			"<TargetCriteria><EnvironmentVariableTargetCriterion MetaDataVersion=\"1\" Id=\"{0b7d3c2a-1e44-4c1f-a7a0-6c5e8d9f4b22}\" Type=\"Environment variable\" Negated=\"False\" ClassName=\"DalnoVik.GroupPolicy.Targets.EnvironmentVariableTargetCriterion\">" +
			"<TargetCriterionItems><TargetCriterionItem VariableName=\"" + Variable + "\" VariableValueOperator=\"LIKE\" VariableValue=\"sales*\" /></TargetCriterionItems>" +
			"</EnvironmentVariableTargetCriterion></TargetCriteria>" +
			"<ModifyHistory><ModifyHistoryEntry User=\"EXAMPLE\\jdoe\" Time=\"638700000000000000\" /></ModifyHistory></Target>";

		static XmlElement Load(string xml)
		{
			XmlDocument document = new XmlDocument();
			document.LoadXml(xml);
			return document.DocumentElement;
		}

		[Fact]
		public void TargetComesBackFromItsXmlAndItsCriterionChecksTheVariable()
		{
			Target target = new Target(Load(TargetXml));
			XmlElement saved = target.GetXmlRepresentation(new XmlDocument());
			Target reloaded = new Target(saved);

			Assert.Equal(TargetXml, saved.OuterXml);
			Assert.Equal(TargetXml, reloaded.GetXmlRepresentation(new XmlDocument()).OuterXml);
			// ToString gives the display name followed by the target type in parentheses.
			Assert.Equal("Sales computers (Computer)", reloaded.ToString());

			// The LIKE pattern "sales*" matches "Sales-42" despite the capital S, and "Finance-7"
			// does not match.
			TargetCriterionBase criterion = (TargetCriterionBase)reloaded.TargetCriteria[0];
			try
			{
				Environment.SetEnvironmentVariable(Variable, "Sales-42");
				Assert.True(criterion.IsSatisfied(WindowsIdentity.GetCurrent()));
				Environment.SetEnvironmentVariable(Variable, "Finance-7");
				Assert.False(criterion.IsSatisfied(WindowsIdentity.GetCurrent()));
			}
			finally
			{
				// Setting the variable to null removes it from the process environment.
				Environment.SetEnvironmentVariable(Variable, null);
			}
		}

		[Fact]
		public void CriterionOfAClassThatIsNoCriterionIsRefused()
		{
			// Naming a class that is not a criterion makes the Target constructor throw
			// ArgumentException.
			string xml = TargetXml.Replace("DalnoVik.GroupPolicy.Targets.EnvironmentVariableTargetCriterion", "System.String");

			Assert.Throws<ArgumentException>(() => new Target(Load(xml)));
		}
	}
}
