using System;
using System.Text;
using System.Diagnostics;
using System.IO;
using System.Threading;


namespace Talrotro.PriroRa.Util
{
	/// <summary>
	/// Writes trace text into daily log files named after the weekday, so at most seven files
	/// rotate. Each file begins with a fixed-size header holding the next write offset, and writing
	/// wraps back to just past the header once the offset would exceed MaxSize.
	/// </summary>
	public sealed class FileWriterTraceListener : TraceListener
	{
		#region private data

		private string CurrentDayOfWeek;

		private string CurrentLogFile;
		private DateTime CurrentLogFileDt;

		private string LogFile = Path.Combine(Path.GetTempPath(),
			@"Talrotro\Log\TalrotroApi");

		/// <summary>
		/// Byte cap for one log file; the init string can replace it.
		/// </summary>
		private long MaxSize = 10000000;

		/// <summary>
		/// Width of the ASCII offset field at the start of each file, not counting the newline
		/// after it.
		/// </summary>
		private static int SeekPositionSize = 10;

		private Mutex _fileWriterMtx;
		/// <summary>
		/// Named mutex, so every process using this name serializes writes to the shared log files.
		/// </summary>
		private const string _fileWriterMtxName = "FF414950-5991-4ae1-B258-97F008735D25";

		private string _splashMessage;

		/// <summary>
		/// Start offset used until a file header has been read.
		/// </summary>
		private int SeekPosition = SeekPositionSize+1;

		#endregion
		
		#region constructors

		/// <summary>
		///  Constructs the file trace listener from an init string of the form 
		/// supportdir:maxsize= 
		/// </summary>
		[System.Security.Permissions.FileIOPermission(System.Security.Permissions.SecurityAction.Assert, Unrestricted = true)]
		public FileWriterTraceListener(string initData)
		{
			SplashMessage = null;
			
			try
			{
				//Create the file writer mutex
				_fileWriterMtx = new Mutex(false, _fileWriterMtxName);
			}
			catch (Exception)
			{
				//assert from is being denied 
				_fileWriterMtx = null;
			}

			// With a null or empty init string the default temp path and size stay, and no file is
			// selected yet. SwitchIfNeeded selects one on the first write.
			if (initData == null || initData.CompareTo("") == 0)
			{
				try
				{
					CreateDirsIfNeeded();
				}
				catch (Exception)
				{
					// ignore should be good
				}
				return;
			}

			// Use last index of the colon, for cases such as talrotro.path:c:\bplprofile\prirora\log:999999
			int pos = initData.LastIndexOf(":");

			try
			{
				MaxSize = int.Parse(initData.Substring(pos + 1));
			}
			catch (Exception)
			{
				// With no numeric size the whole string is the path, and MaxSize keeps its
				// default.
				pos = initData.Length;
			}

			LogFile = initData.Substring(0, pos);

			try
			{
				CreateDirsIfNeeded();

				SwitchIfNeeded();

				SeekPosition = SeekPositionSize + 1;
			}
			catch (Exception)
			{
				// ignore should be good
			}
		}

		#endregion

		#region properties

		/// <summary>
		/// Gets or sets the splash message.
		/// </summary>
		/// <value>The splash message.</value>
		public string SplashMessage
		{
			get { return _splashMessage; }
			set { _splashMessage = value; }
		}

		#endregion

		#region methods

		private void CreateDirsIfNeeded()
		{
			// Assumes the path holds a backslash; with none, Substring gets -1 and throws, and the
			// constructor's catch swallows that.
			int pos = LogFile.LastIndexOf(@"\");
			string path = LogFile.Substring(0, pos);
			if (!Directory.Exists(path))
			{
				Directory.CreateDirectory(path);
			}
		}

		private void SwitchIfNeeded()
		{
			bool got_mutex = false;
			try
			{
				if (_fileWriterMtx != null)
				{
					// The wait is capped at 3 seconds. On timeout the body still runs without the
					// lock, and the finally releases only when the wait succeeded.
					got_mutex = _fileWriterMtx.WaitOne(3000, false);
				}
				
				DateTime dt = DateTime.Now;

				// A new file name is chosen only once the calendar day moves past the one
				// recorded. Within one day the same weekday file is reused.
				if (CurrentLogFile == null || DateTime.Compare(CurrentLogFileDt.Date, dt.Date) < 0)
				{
					CurrentDayOfWeek = dt.DayOfWeek.ToString();

					CurrentLogFile = string.
						Format("{0}.{1}.log", LogFile, CurrentDayOfWeek);

					CurrentLogFileDt = dt;

					Logger.LogFile = Path.GetFullPath(CurrentLogFile);
				}

				if (File.Exists(CurrentLogFile))
				{
					// A weekday file last written on an earlier date belongs to last week, so it
					// is deleted and started fresh.
					if (DateTime.Compare(File.GetLastWriteTime(CurrentLogFile).Date, dt.Date) < 0)
					{
						File.Delete(CurrentLogFile);
					}
				}
			}
			catch (Exception)
			{
				//ignore should be ok
			}
			finally
			{
				if (got_mutex)
				{
					_fileWriterMtx.ReleaseMutex();
				}
			}
		}

		private void WriteMsg(string message)
		{
			bool got_mutex = false;

			try
			{
				if (_fileWriterMtx != null)
				{
					got_mutex = _fileWriterMtx.WaitOne(3000, false);
				}
				using (FileStream fs = new FileStream(
					CurrentLogFile, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite))
				{
					long len = fs.Length;

					GetSeekPosition(fs);

					// Wraps to the start of the body when this message would pass the cap. Older
					// content is overwritten in place, not truncated.
					if (SeekPosition + (message.Length) > MaxSize)
					{
						// Header size plus two, the length of the header's newline; with the
						// default width that is 12.
						SeekPosition = SeekPositionSize + 2;
					}

					Encoding ascii = Encoding.ASCII;

					fs.Seek(SeekPosition, SeekOrigin.Begin);

					// The splash line is written only to a file that was empty when opened.
					if (_splashMessage != null && len == 0)
					{
						DateTime dt = DateTime.Now;
						StringBuilder sb = new StringBuilder();


						sb.Append(
							String.Format(@"<{0,2:00}/{1,2:00}-{2,2:00}:{3,2:00}:{4,2:00}.{5,3:000}> ", dt.Month, 
							dt.Day, dt.Hour, dt.Minute, dt.Second, dt.Millisecond));
						

						string prefixMessage = sb.ToString() + _splashMessage + "\r\n";

						// Byte count equals character count only because ASCII encodes one byte
						// per character. Non-ASCII characters become '?'.
						fs.Write(ascii.GetBytes(prefixMessage), 0, prefixMessage.Length);

						SeekPosition += prefixMessage.Length;
					}

					fs.Write(ascii.GetBytes(message), 0, message.Length);

					SeekPosition += message.Length;

					// Writes the new offset back into the header, so other processes sharing the
					// file continue from it.
					SaveSeekPosition(fs);

					fs.Close();
				}
			}
			catch (Exception)
			{
				//ignore should be ok
			}
			finally
			{
				if (got_mutex)
				{
					_fileWriterMtx.ReleaseMutex();
				}
			}
		}


		/// <summary>
		/// When overridden in a derived class, writes a message to the listener you create in the derived class, without a carriage return.
		/// </summary>
		/// <param name="message">A message to write. </param><filterpriority>2</filterpriority>
		[System.Security.Permissions.FileIOPermission(System.Security.Permissions.SecurityAction.Assert, Unrestricted = true)]
		public override void Write(string message)
		{
			try
			{
				SwitchIfNeeded();
				WriteMsg(message);
			}
			catch (Exception)
			{
				// ignore
			}
		}

		/// <summary>
		/// When overridden in a derived class, writes a message to the listener you create in the derived class, followed by a carriage return.
		/// </summary>
		/// <param name="message">A message to write. </param><filterpriority>2</filterpriority>
		[System.Security.Permissions.FileIOPermission(System.Security.Permissions.SecurityAction.Assert, Unrestricted = true)]
		public override void WriteLine(string message)
		{
			try
			{
				SwitchIfNeeded();
				WriteMsg(message + Environment.NewLine);
			}
			catch (Exception)
			{
				// ignore
			}
		}


		/// <summary>
		/// When overridden in a derived class, emits or displays a message for an assertion that always fails.
		/// </summary>
		/// <param name="message">A message to emit or display. </param><filterpriority>2</filterpriority>
		public override void Fail(string message)
		{
			base.Fail(message);
		}


		/// <summary>
		/// When overridden in a derived class, emits or displays a message and a detailed message for an assertion that always fails.
		/// </summary>
		/// <param name="message">A message to emit or display. </param><param name="detailMessage">A detailed message to emit or display. </param><filterpriority>2</filterpriority>
		public override void Fail(string message, string detailMessage)
		{
			base.Fail(message, detailMessage);
		}

		/// <summary>
		/// Closes the output stream so it no longer receives tracing or debugging output.
		/// </summary>
		/// <filterpriority>2</filterpriority>
		public override void Close()
		{
			base.Close();

		}

		/// <summary>
		/// Flushes the output buffer.
		/// </summary>
		/// <filterpriority>2</filterpriority>
		public override void Flush()
		{
			//because we write without buffering, there is no need
			base.Flush();
		}

		private void GetSeekPosition(FileStream fs)
		{
			// An empty file has no header yet, so the offset starts right after where the header
			// will go.
			if (fs.Length <= 0)
			{
				SeekPosition = SeekPositionSize + 2;
				return;
			}
			fs.Seek(0, SeekOrigin.Begin);
			byte[] bSeek = new byte[SeekPositionSize];
			fs.Read(bSeek, 0, SeekPositionSize);
			Encoding ascii = Encoding.ASCII;

			try
			{
				// Parses the header as written by SaveSeekPosition. A header that does not parse
				// resets writing to the body start.
				SeekPosition = int.Parse(ascii.GetString(bSeek));
			}
			catch (Exception)
			{
				SeekPosition = SeekPositionSize + 2;
			}
		}

		private void SaveSeekPosition(FileStream fs)
		{
			fs.Seek(0, SeekOrigin.Begin);
			string posStr = SeekPosition.ToString();
			// The buffer is the header width plus two newline characters, e.g. "4711" followed by
			// NULs, then CRLF at index 10, for 12 bytes in all. An offset longer than 10 digits
			// would overflow it.
			char[] cSeek = new char[SeekPositionSize + 2];
			cSeek.Initialize();
			posStr.CopyTo(0, cSeek, 0, posStr.Length);
			Environment.NewLine.CopyTo(0, cSeek, SeekPositionSize, Environment.NewLine.Length);
			Encoding ascii = Encoding.ASCII;
			fs.Write(ascii.GetBytes(cSeek), 0, cSeek.Length);
		}

		/// <summary>
		/// Hides rather than overrides the base Dispose, so it runs only when called through this
		/// type.
		/// </summary>
		public new void Dispose() 
		{
			if(_fileWriterMtx != null)
			{
				_fileWriterMtx.Close();
			}
			
			base.Dispose();
		}
		#endregion
	}
}
