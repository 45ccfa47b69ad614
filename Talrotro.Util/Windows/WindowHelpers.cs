using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Talrotro.Util
{
	/// <summary>
	/// A window of another program, by its handle, as the owner of a form.
	/// </summary>
	public class WindowHandleAdapter : IWin32Window
	{
		private readonly IntPtr _handle;

		public WindowHandleAdapter(IntPtr handle)
		{
			_handle = handle;
		}

		public IntPtr Handle
		{
			get { return _handle; }
		}
	}

	/// <summary>
	/// Places a tool's window over its owner's. Where the windowing calls of the system can't be
	/// had, the window is centred on the primary screen and stays in its own order.
	/// </summary>
	public static class WindowLocation
	{
		[StructLayout(LayoutKind.Sequential)]
		private struct RECT
		{
			public int Left, Top, Right, Bottom;
		}

		[DllImport("user32.dll")]
		private static extern bool GetWindowRect(IntPtr hwnd, out RECT rect);

		[DllImport("user32.dll")]
		private static extern bool SetWindowPos(IntPtr hwnd, IntPtr hwndInsertAfter, int x, int y, int cx, int cy, uint flags);

		private const uint SWP_NOSIZE = 0x0001, SWP_NOMOVE = 0x0002, SWP_NOACTIVATE = 0x0010;

		/// <summary>The top left corner that centres a window of this size over its owner.</summary>
		public static Point SetWindowLocation(IntPtr owner, int width, int height)
		{
			Rectangle area = Screen.PrimaryScreen.WorkingArea;
			try
			{
				RECT rect;
				if (owner != IntPtr.Zero && GetWindowRect(owner, out rect))
					area = Rectangle.FromLTRB(rect.Left, rect.Top, rect.Right, rect.Bottom);
			}
			catch (DllNotFoundException)
			{
			}
			catch (EntryPointNotFoundException)
			{
			}
			return new Point(area.Left + Math.Max(0, (area.Width - width) / 2), area.Top + Math.Max(0, (area.Height - height) / 2));
		}

		/// <summary>Puts the window just above its owner.</summary>
		public static void SetWindowZOrder(IntPtr hwnd, IntPtr owner)
		{
			try
			{
				SetWindowPos(hwnd, IntPtr.Zero, 0, 0, 0, 0, SWP_NOSIZE | SWP_NOMOVE | SWP_NOACTIVATE);
			}
			catch (DllNotFoundException)
			{
			}
			catch (EntryPointNotFoundException)
			{
			}
		}
	}
}
