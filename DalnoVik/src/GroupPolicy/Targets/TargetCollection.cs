using System;
using System.Collections;

namespace DalnoVik.GroupPolicy.Targets 
{
	/// <summary>
	/// Strong typed collection of targets.
	/// <para>
	/// get/set by the Target GUID is not case sensitive (Item is the keyword to use the indexer).
	/// </para>
	/// </summary>
	/// <example>
	/// <code>
	/// TargetCollection tc = new TargetCollection();
	///	tc.Add(new ComputerNameTargetItem("ONE", "testnamn"));
	///	tc.Add(new ComputerNameTargetItem("TWO"));
	///	tc.Add(new ComputerNameTargetItem());
	///	// get by index.
	///	((ComputerNameTargetItem)tc[0]).ComputerNames = "testoneutan";
	///	((ComputerNameTargetItem)tc[2]).DisplayName = "nothing";
	///	// get by Guid.
	///	((ComputerNameTargetItem)tc[tc[0].Id]).ComputerNames = "newValue";
	///	((ComputerNameTargetItem)tc[tc[2].Id]).DisplayName = "somthing";
	/// </code>
	/// </example>
	/// <remarks>To get a item by Guid you can use Item[Id] (see example)</remarks>
	[Serializable]
	public class TargetCollection : CollectionBase 
	{		
		#region Public constructors
		/// <summary>
		/// Empty constructor.
		/// </summary>
		public TargetCollection()
		{}
		#endregion

		#region TargetsChanged event
		/// <summary>
		/// TargetsChanged event, raised when the collection has been modified.
		/// </summary>
		[Serializable]
		public delegate void TargetsChangedEventHandler(object sender, TargetChangedEventArgs e);
		public event TargetsChangedEventHandler OnTargetsChanged;
		#endregion

		#region GetById
		/// <summary>
		/// Get a Target by Guid.
		/// </summary>
		/// <param name="Id">Guid representing the target.</param>
		/// <returns>A Target.</returns>
		public Target this[Guid Id] 
		{
			get 
			{
				Target item = null;
				foreach (Target target in this.InnerList) 
				{
					if (target.Id == Id) 
					{
						item = target;
						break;
					}
				}
				if (item == null)
				{
					throw new ArgumentOutOfRangeException("Id", Id, "The Guid does not represent a Target.");
				}
				else
					return item;
			}
			set 
			{
				bool found = false;
				Target item;
				for (int i=0; i<this.InnerList.Count; i++) 
				{
					item = (Target)this.InnerList[i];
					if (item.Id == Id) 
					{
						found = true;
						this.InnerList[i] = value;
						if (this.OnTargetsChanged != null)
							this.OnTargetsChanged(this,new TargetChangedEventArgs(value));
						break;
					}
				}
				if (!found)
				{
					throw new ArgumentOutOfRangeException("Id", Id, "The Guid does not represent a Target.");
				}
			}
		}

		#endregion

		#region Add
		/// <summary>
		/// Add an item to the collection.
		/// </summary>
		/// <param name="item">An item to be added.</param>
		/// <returns>The new index of the item.</returns>
		public int Add(Target item) 
		{
			int index = this.InnerList.Add(item);
			if (this.OnTargetsChanged != null)
				this.OnTargetsChanged(this,new TargetChangedEventArgs(item));
			return index;
		}
		#endregion

		#region IndexOf
		/// <summary>
		/// Get the index of the item.
		/// </summary>
		/// <param name="item">An item to find in the collection</param>
		/// <returns>The index of the item.</returns>
		public int IndexOf(Target item) 
		{
			return this.InnerList.IndexOf(item);
		}
		#endregion

		#region Insert
		/// <summary>
		/// Insert an item in the collection.
		/// </summary>
		/// <param name="index">Position where the item should be inserted.</param>
		/// <param name="item">The item to insert.</param>
		public void Insert(int index, Target item) 
		{
			this.InnerList.Insert(index, item);
			if (this.OnTargetsChanged != null)
				this.OnTargetsChanged(this,new TargetChangedEventArgs(item));
		}
		#endregion

		#region Remove
		/// <summary>
		/// Remove an item from the collection.
		/// </summary>
		/// <param name="item">The item to remove.</param>
		public void Remove(Target item) 
		{
			this.InnerList.Remove(item);
			if (this.OnTargetsChanged != null)
				this.OnTargetsChanged(this,new TargetChangedEventArgs(item));
		}
		#endregion

		#region Contains
		/// <summary>
		///  Returns <see langword="true"/> if the collection contains the item.
		/// </summary>
		/// <param name="item">The item to find.</param>
		/// <returns><see langword="true"/> if the item is found.</returns>
		public bool Contains(Target item) 
		{
			return this.InnerList.Contains(item);
		}
		#endregion

		#region Sort
		/// <summary>
		/// Will sort the collection by its Name.
		/// </summary>
		public void Sort()
		{
			this.InnerList.Sort();
		}
		#endregion
	}
}
