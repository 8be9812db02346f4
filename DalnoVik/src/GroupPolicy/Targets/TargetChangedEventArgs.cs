/*
 * Wraps the changed Target in EventArgs so change-event handlers can read it.
 */
using System;
using System.Runtime.Serialization.Formatters.Soap;
using System.DirectoryServices;
using System.Security;
using System.Management;
using System.Windows.Forms;

namespace DalnoVik.GroupPolicy.Targets 
{
	public class TargetChangedEventArgs : EventArgs 
	{
		public Target changedTarget;
		/// <summary>
		/// Stores the reference unchecked, so null passes through.
		/// </summary>
		public TargetChangedEventArgs(Target changedTarget) {
			this.changedTarget = changedTarget; 
		}
	}
}
