/*
 * Typed list of targeting criterion items on CollectionBase. The typed members pass straight to
 * the inner list, and OnValidate rejects anything that is not a TargetCriterionItemBase.
 */
using System;
using System.Collections;

namespace DalnoVik.GroupPolicy.Targets
{
	public class TargetCriterionItemCollection: CollectionBase
	{
		public TargetCriterionItemBase this[int index]
		{
			get
			{
				return (TargetCriterionItemBase)List[index];
			}
			set
			{
				List[index] = value;
			}
		}

		public int Add(TargetCriterionItemBase value)
		{
			return List.Add(value);
		}

		public int IndexOf(TargetCriterionItemBase value)
		{
			return List.IndexOf(value);
		}

		public void Insert(int index, TargetCriterionItemBase value)
		{
			List.Insert(index, value);
		}

		public void Remove(TargetCriterionItemBase value)
		{
			List.Remove(value);
		}

		public bool Contains(TargetCriterionItemBase value)
		{
			return List.Contains(value);
		}

		protected override void OnValidate(Object value)
		{
			// CollectionBase calls this before inserts, sets and removes; null fails the is test
			// too, so null items raise ArgumentException.
			if(!(value is TargetCriterionItemBase)) {
				throw new ArgumentException( "value must be of type TargetCriterionItemBase.", "value" );
			}
		}
	}
}
