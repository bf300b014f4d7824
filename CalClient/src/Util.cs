using System;
using System.Windows.Threading;

namespace CalClient
{
	public static class Util
	{
		/// <summary>
		/// Runs everything queued on the dispatcher above idle priority, drawing included, before
		/// returning.
		/// </summary>
		public static void DoAllDrawEvents(Dispatcher dispatcher)
		{
			dispatcher.Invoke(DispatcherPriority.ApplicationIdle, new Action(() => { }));
		}
	}
}
