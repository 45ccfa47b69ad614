using System.Collections.Generic;
using System.Threading;
using NLog;

namespace Talrotro.Util.Threading
{
	public interface ICommand
	{
		void Execute();
	}

	/// <summary>
	/// Runs commands one after another on a thread of its own.
	/// </summary>
	public interface ICommandQueue
	{
		void Start();

		void Stop();

		void Enqueue(ICommand command);
	}

	/// <summary>
	/// A delegate as a command.
	/// </summary>
	public class CommandAdapter : ICommand
	{
		public delegate void ExecuteDelegate();

		private readonly ExecuteDelegate _execute;

		public CommandAdapter(ExecuteDelegate execute)
		{
			_execute = execute;
		}

		public void Execute()
		{
			_execute();
		}
	}

	/// <summary>
	/// Commands enqueued before Start wait for it; Stop lets the running command end and drops the
	/// others. A command that throws is logged, and the queue goes on.
	/// </summary>
	public class CommandQueue : ICommandQueue
	{
		private static readonly Logger LOGGER = LogManager.GetCurrentClassLogger();

		private readonly Queue<ICommand> _commands = new Queue<ICommand>();
		private Thread _thread;
		private bool _running;

		public void Start()
		{
			lock (_commands)
			{
				if (_running)
					return;
				_running = true;
				_thread = new Thread(Run) { IsBackground = true, Name = "CommandQueue" };
				_thread.Start();
			}
		}

		public void Stop()
		{
			Thread thread;
			lock (_commands)
			{
				_running = false;
				_commands.Clear();
				Monitor.PulseAll(_commands);
				thread = _thread;
				_thread = null;
			}
			if (thread != null && thread != Thread.CurrentThread)
				thread.Join();
		}

		public void Enqueue(ICommand command)
		{
			lock (_commands)
			{
				_commands.Enqueue(command);
				Monitor.Pulse(_commands);
			}
		}

		private void Run()
		{
			while (true)
			{
				ICommand command;
				lock (_commands)
				{
					while (_running && _commands.Count == 0)
						Monitor.Wait(_commands);
					if (!_running)
						return;
					command = _commands.Dequeue();
				}
				try
				{
					command.Execute();
				}
				catch (System.Exception ex)
				{
					LOGGER.ErrorException("command failed", ex);
				}
			}
		}
	}
}
