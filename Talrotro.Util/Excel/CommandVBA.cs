using System.Runtime.InteropServices;
using System.Threading;

namespace Talrotro.Util.Excel
{
	/// <summary>
	/// A call to the spreadsheet that it may refuse while it is busy (a COM error): the call is
	/// made again after a pause, up to a number of tries, and the last refusal is thrown.
	/// </summary>
	public class CommandVBA
	{
		public delegate void Action();

		private readonly Action _action;

		public CommandVBA(Action action)
		{
			_action = action;
		}

		public void ExecuteCommandRepeat(int tries, int pauseMilliseconds = 500)
		{
			for (int attempt = 1; ; attempt++)
			{
				try
				{
					_action();
					return;
				}
				catch (COMException)
				{
					if (attempt >= tries)
						throw;
					Thread.Sleep(pauseMilliseconds);
				}
			}
		}
	}
}
