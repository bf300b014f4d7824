/*
 * Contract for controls that expose a title and a settable source pattern, with change
 * notification.
 */
using System.ComponentModel;

using ClientPlatform;

namespace CalClient
{
	public interface IPatternControl: INotifyPropertyChanged
	{
		string PatternTitle
		{
			get;
		}

		ISourcePattern CurrentPattern
		{
			get;
			set;
		}
	}
}
