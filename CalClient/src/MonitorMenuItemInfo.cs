/*
 * Wraps either one monitor or one fixed entry (About, Preferences, separator, Exit) as a tray
 * context-menu item. It has value equality over the monitor and the separator and Exit flags.
 */
using ClientPlatform;

namespace CalClient
{
	/// <summary>
	/// A stupid wrapper class so that we have something to put in the tray-icon's context-menu
	/// </summary>
	public class MonitorMenuItemInfo
	{
		private string _Name;

		public IMonitor Info { get; set; }
		public bool IsAbout { get; set; }
		public bool IsPreferences { get; set; }
		public bool IsSeparator { get; set; }
		public bool IsExit { get; set; }
		/// <summary>
		/// When a monitor is attached, its UniqueName overrides any assigned name, so an assigned
		/// Name only shows for non-monitor items.
		/// </summary>
		public string Name
		{
			get
			{
				if (Info != null)
					return Info.UniqueName;

				return _Name;
			}
			set { _Name = value; }
		}

		#region Override Methods
		/// <summary>
		/// Nulls are tested through object casts so the check does not recurse into this operator.
		/// IsAbout, IsPreferences and Name take no part, so an About item and a Preferences item
		/// compare equal.
		/// </summary>
		public static bool operator ==(MonitorMenuItemInfo lhObj, MonitorMenuItemInfo rhObj)
		{
			if ((object)lhObj == null || (object)rhObj == null)
			{
				return (object)lhObj == (object)rhObj;
			}
			return lhObj.Info == rhObj.Info && lhObj.IsSeparator == rhObj.IsSeparator && lhObj.IsExit == rhObj.IsExit;
		}
		public static bool operator !=(MonitorMenuItemInfo lhObj, MonitorMenuItemInfo rhObj)
		{
			return !(lhObj == rhObj);
		}
		public override bool Equals(object obj)
		{
			return this == obj as MonitorMenuItemInfo;
		}
		/// <summary>
		/// Hashes the same three fields the equality uses, so equal items give equal hashes.
		/// </summary>
		public override int GetHashCode()
		{
			int hashCode = 0;
			if (Info != null)
			{
				hashCode = Info.GetHashCode();
			}
			return hashCode ^ IsSeparator.GetHashCode() ^ IsExit.GetHashCode();
		}
		public override string ToString()
		{
			if (Info != null)
			{
				return Name;
			}
			else if (IsSeparator)
			{
				return "Seperator";
			}
			else if (IsExit)
			{
				return "Exit";
			}
			return base.ToString();
		}
		#endregion
	}
}
