using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace DalnoVik.Scheduling {

	/// <summary>
	/// Represents a set of recurring times in a week
	/// </summary>
	public class WeeklyRecurrence {

		#region Private members
		/// <summary>
		/// Each entry is a day offset (0 = Sunday, since it is the DayOfWeek value) plus hour and
		/// minute. For example, Tuesday 14:30 is 2.14:30:00.
		/// </summary>
		private List<TimeSpan> weekSchedule = null;
		#endregion

		#region public members
		public WeeklyRecurrence() {
			this.weekSchedule = new List<TimeSpan>();
		}
		
		public WeeklyRecurrence(string xml) : this() {
			XmlDocument xmlDoc = new XmlDocument();
			// A null resolver stops DTD and external entity resolution while loading.
			xmlDoc.XmlResolver = null;
			xmlDoc.LoadXml(xml);
			this.LoadXmlDocument(xmlDoc);
		}

		public WeeklyRecurrence(FileInfo fileInfo) : this() {
			XmlDocument xmlDoc = new XmlDocument();
			xmlDoc.XmlResolver = null;
			xmlDoc.Load(fileInfo.FullName);
			this.LoadXmlDocument(xmlDoc);
		}
		#endregion

		#region public properties
		
		public List<TimeSpan> WeekSchedule {
			// This returns the live list, so a caller can add unsorted or duplicate entries that
			// skip the Add checks.
			get { return this.weekSchedule; }
		}
		
		#endregion

		#region operations
		public void Clear() {
			this.weekSchedule.Clear();
		}

		public void Add(DateTime dtStart) {
			Add(dtStart.DayOfWeek, dtStart.Hour, dtStart.Minute);
		}

		/// <summary>
		/// Adds a point in time to the schedule
		/// </summary>
		/// <param name="dow">The day of the week</param>
		/// <param name="hours">The hour (0-23) on that day</param>
		/// <param name="minutes">The minute (0-59) of that hour</param>
		public void Add(DayOfWeek dow, int hours, int minutes) {

			if (hours < 0 || hours > 23) {
				throw new ArgumentOutOfRangeException("hours");
			}

			if (minutes < 0 || minutes > 59) {
				throw new ArgumentOutOfRangeException("minutes");
			}

			// duplicates are not allowed

			TimeSpan ts = new TimeSpan((int) dow, hours, minutes, 0);
			bool exists = this.weekSchedule.Contains(ts);
            if (!exists) {
				this.weekSchedule.Add(ts);
			}
		}

		/// <summary>
		/// Removes all entries for the specified day
		/// </summary>
		public void Remove(DayOfWeek dow) {
			int startIndex = -1;
			int itemCount = 0;

			// this algorithm assumes the TimeSpans will be sorted
			// in ascending order
			weekSchedule.Sort();

			for (int i = 0; i < weekSchedule.Count; i++) {
				if (weekSchedule[i].Days == (int)dow) {
					if (startIndex == -1) {
						startIndex = i;
					}

					itemCount++;
					continue;
				}
			}

			if (itemCount > 0) {
				weekSchedule.RemoveRange(startIndex, itemCount);
			}
		}

		/// <summary>
		/// Removes the specific point in time from the schedule
		/// </summary>
		/// <returns>false if point does not exist</returns>
		public bool Remove(DayOfWeek dow, int hour, int minute) {

			if (hour < 0 || hour > 23) {
				throw new ArgumentOutOfRangeException("hour");
			}

			if (minute < 0 || minute > 59) {
				throw new ArgumentOutOfRangeException("minute");
			}

			TimeSpan ts = new TimeSpan((int)dow, hour, minute, 0);
			return this.weekSchedule.Remove(ts);
		}

		
		/// <summary>
		/// Gets a TimeSpan until next point in schedule
		/// </summary>
		public TimeSpan GetNextSchedule() {

			if (weekSchedule == null || weekSchedule.Count == 0)
				return new TimeSpan(0, 0, 0, 0);

			DateTime now = DateTime.Now;
			TimeSpan tsNow = new TimeSpan((int)now.DayOfWeek,
											now.Hour, // 0-23
											now.Minute, // 0-59
											now.Second, // 0-59
											now.Millisecond // 0-999
										);
            
			// The scan assumes ascending order. If nothing is at or after now, the first entry is
			// used and wraps to next week.
			weekSchedule.Sort();
			TimeSpan next = weekSchedule[0];
			for (int i = 0; i < weekSchedule.Count; i++) {
				if (weekSchedule[i] >= tsNow) {
					next = weekSchedule[i];
					break;
				}
			}

			TimeSpan ts = next - tsNow;

			if (ts.Ticks < 0) {
				// This wraps across the week. Now = Sat 23:00 (6.23:00) and next = Sun 01:00
				// (0.01:00) gives 7d - 6.23:00 + 0.01:00 = 2h.
				ts = new TimeSpan(7, 0, 0, 0) - tsNow + next;
			}

			return ts;
		}
				
		#endregion

		#region XML

		#region Output
		
		public override string ToString() {

			XmlDocument xmlDoc = new XmlDocument();
			XmlElement root = xmlDoc.CreateElement("WeeklyRecurrence");
			xmlDoc.AppendChild(root);

			// Every weekday element is written, even when it is empty, so the XML always has seven
			// children.
			foreach (string downame in Enum.GetNames(typeof(DayOfWeek))) {
				XmlElement day = xmlDoc.CreateElement(downame);
				root.AppendChild(day);
			}

			foreach (TimeSpan ts in weekSchedule) {
				DayOfWeek dow = (DayOfWeek)ts.Days;
				XmlElement daynode = (XmlElement)root.SelectSingleNode(dow.ToString());

				XmlElement schedule = xmlDoc.CreateElement("Schedule");
				schedule.SetAttribute("Start", string.Format("{0:D2}:{1:D2}", ts.Hours, ts.Minutes));
				daynode.AppendChild(schedule);
			}

			return xmlDoc.InnerXml;
		}

		#endregion

		#region Input
		
		/// <summary>
		/// Populates the object from the schedule fragment found in the XmlDocument
		/// </summary>
		private void LoadXmlDocument(XmlDocument xmlDoc) {

			// This reads the children of the root element, so an XML declaration before the root
			// is skipped. Element names must match DayOfWeek names exactly.
			foreach (XmlNode daynode in xmlDoc.DocumentElement.ChildNodes) {
				DayOfWeek dow = (DayOfWeek)Enum.Parse(typeof(DayOfWeek), daynode.Name);

				foreach (XmlNode snode in daynode.ChildNodes) {
					XmlElement schedule = (XmlElement)snode;
					string[] start = schedule.GetAttribute("Start").Split(new char[]{ ':', });
					// Minutes parse with NumberStyles.None, so a sign or spaces there throw.
					// Out-of-range values throw in Add.
					Add(dow, int.Parse(start[0]), int.Parse(start[1], System.Globalization.NumberStyles.None));
				}
			}
		}

		#endregion

		#endregion
	
		#region Equality
		public override int GetHashCode() {
			// This returns a hash built from the schedule entries, independent of their order.
			int hash = 0;
			foreach (TimeSpan ts in weekSchedule) {
				hash ^= ts.GetHashCode();
			}
			return hash;
		}

		public override bool Equals(object obj) {
			if (obj == null || (this.GetType() != obj.GetType()))
				return false;
			List<TimeSpan> mine = new List<TimeSpan>(this.weekSchedule);
			List<TimeSpan> theirs = new List<TimeSpan>(((WeeklyRecurrence)obj).weekSchedule);
			if (mine.Count != theirs.Count)
				return false;
			mine.Sort();
			theirs.Sort();
			for (int i = 0; i < mine.Count; i++) {
				if (mine[i] != theirs[i])
					return false;
			}
			return true;
		}

		public int Count {
			get {
				return weekSchedule.Count;
			}
		}
		#endregion
	}
}
