//Stand-in for Windows' global low-level keyboard and mouse hooks: it listens to every key
//and mouse event of the X11 display through the X server's RECORD extension (libXtst)
//and raises them as Windows would, on the thread that created it
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

namespace VolumeTouch
{
	public class UserActivityHook
	{
		//X11 constants
		private const int		RECORD_ALL_CLIENTS	= 3;
		private const byte		KEY_PRESS			= 2;
		private const byte		KEY_RELEASE			= 3;
		private const byte		BUTTON_PRESS		= 4;
		private const byte		MOTION_NOTIFY		= 6;
		private const int		WHEEL_DELTA			= 120 << 16;

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate void RecordCallback(IntPtr closure, IntPtr data);

		[DllImport("libX11.so.6")]
		private static extern IntPtr XOpenDisplay(IntPtr name);
		[DllImport("libX11.so.6")]
		private static extern int XSync(IntPtr display, bool discard);
		[DllImport("libX11.so.6")]
		private static extern IntPtr XKeycodeToKeysym(IntPtr display, byte keycode, int index);
		[DllImport("libXtst.so.6")]
		private static extern IntPtr XRecordAllocRange();
		[DllImport("libXtst.so.6")]
		private static extern IntPtr XRecordCreateContext(IntPtr display, int flags, ref IntPtr clients, int clientCount, ref IntPtr ranges, int rangeCount);
		[DllImport("libXtst.so.6")]
		private static extern int XRecordEnableContext(IntPtr display, IntPtr context, RecordCallback callback, IntPtr closure);
		[DllImport("libXtst.so.6")]
		private static extern void XRecordFreeData(IntPtr data);

		//Events
		public event MouseEventHandler	OnMouseActivity;
		public event KeyEventHandler	KeyDown;
		public event KeyEventHandler	KeyUp;

		//Instance Vars
		private SynchronizationContext	context;
		private IntPtr					controlDisplay;
		private IntPtr					dataDisplay;
		private IntPtr					recordContext;
		private RecordCallback			callback;

		public UserActivityHook()
		{
			this.context = SynchronizationContext.Current ?? new SynchronizationContext();
			this.controlDisplay = XOpenDisplay(IntPtr.Zero);
			this.dataDisplay = XOpenDisplay(IntPtr.Zero);
			if (this.controlDisplay == IntPtr.Zero || this.dataDisplay == IntPtr.Zero)
				throw new InvalidOperationException("Could not open the X display");

			//Record the device events KeyPress to MotionNotify of all clients
			IntPtr range = XRecordAllocRange();
			Marshal.WriteByte(range, 18, KEY_PRESS);
			Marshal.WriteByte(range, 19, MOTION_NOTIFY);
			IntPtr clients = new IntPtr(RECORD_ALL_CLIENTS);
			this.recordContext = XRecordCreateContext(this.controlDisplay, 0, ref clients, 1, ref range, 1);
			if (this.recordContext == IntPtr.Zero)
				throw new InvalidOperationException("Could not create the X record context");
			XSync(this.controlDisplay, false);

			//Listen on a background thread
			this.callback = new RecordCallback(this.Recorded);
			Thread thread = new Thread(this.Listen);
			thread.IsBackground = true;
			thread.Start();
		}

		//RECORD only observes: there is no event to swallow
		public void CancelEvent()
		{
		}

		private void Listen()
		{
			XRecordEnableContext(this.dataDisplay, this.recordContext, this.callback, IntPtr.Zero);
		}

		private void Recorded(IntPtr closure, IntPtr recorded)
		{
			//Only events from the server carry data
			if (Marshal.ReadInt32(recorded, 3 * IntPtr.Size) == 0)
			{
				IntPtr data = Marshal.ReadIntPtr(recorded, 4 * IntPtr.Size);
				byte type = Marshal.ReadByte(data, 0);
				byte detail = Marshal.ReadByte(data, 1);
				int x = Marshal.ReadInt16(data, 20);
				int y = Marshal.ReadInt16(data, 22);

				if (type == KEY_PRESS || type == KEY_RELEASE)
					this.RaiseKey(type == KEY_PRESS, ToKeys(XKeycodeToKeysym(this.controlDisplay, detail, 0).ToInt64()));
				else if (type == MOTION_NOTIFY)
					this.RaiseMouse(new MouseEventArgs(MouseButtons.None, 0, x, y, 0));
				else if (type == BUTTON_PRESS && (detail == 4 || detail == 5))
					this.RaiseMouse(new MouseEventArgs(MouseButtons.None, 0, x, y, detail == 4 ? WHEEL_DELTA : -WHEEL_DELTA));
			}
			XRecordFreeData(recorded);
		}

		private void RaiseKey(bool down, Keys key)
		{
			this.context.Post(delegate(object state)
			{
				KeyEventHandler handler = down ? this.KeyDown : this.KeyUp;
				if (handler != null)
					handler(this, new KeyEventArgs(key));
			}, null);
		}

		private void RaiseMouse(MouseEventArgs e)
		{
			this.context.Post(delegate(object state)
			{
				if (this.OnMouseActivity != null)
					this.OnMouseActivity(this, e);
			}, null);
		}

		//Windows key code for an X keysym
		private static Keys ToKeys(long keysym)
		{
			if (keysym >= 0x30 && keysym <= 0x39)
				return Keys.D0 + (int) (keysym - 0x30);
			switch (keysym)
			{
				case 0xffe1: return Keys.LShiftKey;
				case 0xffe3: return Keys.LControlKey;
				case 0xffe9: return Keys.LMenu;
				case 0xff52: return Keys.Up;
				case 0xff54: return Keys.Down;
			}
			return Keys.None;
		}
	}
}
