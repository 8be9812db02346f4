/*
 * Targets computers by installed RAM. The criterion supplies MemorySizeTargetCriterionItem as its
 * item type and reports metadata version 1. Each item holds a megabyte range in which a negative
 * bound means no limit. IsSatisfied queries WMI for Win32_ComputerSystem.TotalPhysicalMemory,
 * converts bytes to whole megabytes and tests the result against the inclusive range. Both bounds
 * round-trip through XML attributes of the same names.
 */
using System;
using System.Xml;
using System.Management;
using System.Security.Principal;

namespace DalnoVik.GroupPolicy.Targets
{
	/// <summary>
	/// Summary description for MemorySizeTargetCriteria.
	/// </summary>
	public class MemorySizeTargetCriterion : TargetCriterionBase
	{
		public MemorySizeTargetCriterion(XmlElement xmlTargetCriterionRoot)
			: base(xmlTargetCriterionRoot)
		{
		}

		public MemorySizeTargetCriterion(string type)
			: base(type)
		{
		}

		protected override TargetCriterionItemBase GetNewTargetCriterionItem()
		{
			return new MemorySizeTargetCriterionItem();
		}

		public override int MetaDataVersion
		{
			get {return 1;}
		}
	}

	/// <summary>
	/// Holds one target criterion item about the amount of RAM installed on the computer that we apply the settings on.
	/// </summary>
	public class MemorySizeTargetCriterionItem : TargetCriterionItemBase
	{

		/// <summary>
		/// Megabytes; -1, or any negative value, means this side of the range is unbounded.
		/// </summary>
		public int MinimumAmountRam = -1;
		public int MaximumAmountRam = -1;

		public MemorySizeTargetCriterionItem()
		{
		}

        public override bool IsSatisfied(WindowsIdentity user)
		{
			Diagnostics.Tracer.LogEntrance();
			bool retVal = EnoughMemoryInstalled();
			Diagnostics.Tracer.LogExit();
			return retVal;
		}

		public override void LoadFromXml(XmlElement xmlTargetCriterionItem)
		{
			// Both attributes must be present and hold integers, or int.Parse throws.
			MinimumAmountRam = int.Parse( xmlTargetCriterionItem.GetAttribute("MinimumAmountRam") );
			MaximumAmountRam = int.Parse( xmlTargetCriterionItem.GetAttribute("MaximumAmountRam") );
		}

		public override void SaveToXml(XmlDocument xmlDocument, XmlElement xmlTargetCriterionItem)
		{
			xmlTargetCriterionItem.SetAttribute("MinimumAmountRam", MinimumAmountRam.ToString());
			xmlTargetCriterionItem.SetAttribute("MaximumAmountRam", MaximumAmountRam.ToString());
		}

		public override string ToString()
		{
			// Min 512 and max 2048 gives "512 Mb - 2048 Mb"; min 512 and max -1 gives "> 512 Mb";
			// min -1 and max 1024 gives "< 1024 Mb"; min 0 and max -1 gives "".
			if (MinimumAmountRam>=0 && MaximumAmountRam>=0 && MaximumAmountRam<int.MaxValue)
				return MinimumAmountRam.ToString() + " Mb - " + MaximumAmountRam + " Mb";
			if (MinimumAmountRam>0)
				return "> " + MinimumAmountRam.ToString() + " Mb";
			if (MaximumAmountRam>=0 && MaximumAmountRam<int.MaxValue)
				return "< " + MaximumAmountRam + " Mb";
			return "";
		}

		/// <summary>
		/// Uses WMI to check if the right amount of memory is installed.
		/// </summary>
		private bool EnoughMemoryInstalled()
		{
			Diagnostics.Tracer.LogEntrance();
			bool retVal = false;
			// Stays 0 if the query yields no results, so any positive minimum then fails.
			int memoryValue = 0;

			if (Diagnostics.Tracer.Enabled)
				Diagnostics.Tracer.Log("Minimum amount of memory to check for is '{0}', maximum amount of memory to check for is '{1}'",
					MinimumAmountRam, MaximumAmountRam);

			// If several results are returned, the last one decides.
			foreach (string memory in CheckWmiQueryForResults("Win32_ComputerSystem", "TotalPhysicalMemory", null))
			{
				// Integer division by 1048576 (1024*1024) truncates: 4294434816 bytes becomes 4095
				// MB.
				memoryValue = (int)(long.Parse(memory) / 1048576);

				if (Diagnostics.Tracer.Enabled)
					Diagnostics.Tracer.Log("Amount of memory found is {0} MB", memoryValue.ToString());
			}
				int minimumAmountRAM = MinimumAmountRam;
				int maximumAmountRAM = MaximumAmountRam;

				// Negative bounds are widened to the full int range so they never exclude a value.
				if (minimumAmountRAM < 0)
					minimumAmountRAM = Int32.MinValue;
				if (maximumAmountRAM < 0)
					maximumAmountRAM = Int32.MaxValue;

				// Inclusive at both ends: a range of 1024 to 2048 accepts exactly 1024 and exactly
				// 2048.
				if (minimumAmountRAM <= memoryValue && maximumAmountRAM >= memoryValue)
				{
					if (Diagnostics.Tracer.Enabled)
						Diagnostics.Tracer.Log("The computer has enough memory");
					retVal = true;
				}
				else
				{
					if (Diagnostics.Tracer.Enabled)
						Diagnostics.Tracer.Log("The computer has NOT enough memory");
					retVal = false;
				}
			Diagnostics.Tracer.LogExit();
			return retVal;
		}
	}
}
