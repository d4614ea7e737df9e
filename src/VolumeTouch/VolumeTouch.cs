using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Timers;
using System.Resources;
using System.Media;
using System.Xml;

namespace VolumeTouch
{
	public class VolumeTouch : System.Windows.Forms.Form
	{
		//Constants
		private const int MOUSE_WHEEL					= 0;
		/// <summary>
		/// The MOUSE_* values are stored in settings.xml, so renumbering them changes the meaning
		/// of saved files.
		/// </summary>
		private const int MOUSE_V						= 1;
		private const int MOUSE_H						= 2;
		/// <summary>
		/// The KEYS_* values are stored in settings.xml as keyMode and must stay in step with it.
		/// </summary>
		private const int KEYS_SHIFT_CTRL				= 0;
		private const int KEYS_SHIFT_ALT				= 1;
		private const int KEYS_CTRL_ALT					= 2;
		/// <summary>
		/// Fifteen steps of 0x1111 make 15 * 4369 = 65535 (0xFFFF). So step n maps to raw volume n
		/// * 0x1111, and the top step reaches the full 16-bit range.
		/// </summary>
		private const int	VOLUME_LEVEL				= 0x1111;

		//Instance Vars
		private System.Resources.ResourceManager	resourceManager;
		private UserActivityHook					actHook;
		private System.Windows.Forms.HelpProvider	helpProvider;
		private bool								ctrlDown = false;
        private bool								shiftDown = false;
		private bool								altDown = false;
		private bool								pressingUp = false;
		private bool								pressingDown = false;
		private bool								isEnabled = true;
		/// <summary>
		/// -1 means not muted; any other value is the raw volume saved when muting.
		/// </summary>
		private int									mute = -1;
		private int									mouseMode = MOUSE_WHEEL;
		private int									keyMode = KEYS_SHIFT_CTRL;
		/// <summary>
		/// Skin numbers 1..5 are saved in settings.xml and form part of the icon resource names.
		/// </summary>
		private int									skin = 2;

		private System.Timers.Timer						keyTimer;
		private System.Windows.Forms.ContextMenu		contextMenu;
		private System.ComponentModel.IContainer		components;
		private System.Windows.Forms.NotifyIcon			trayIcon;
		private System.Windows.Forms.MenuItem			menuSeparatorPrograms;
		private System.Windows.Forms.MenuItem			menuSeparatorExit;
		private System.Windows.Forms.MenuItem			menuVolumeControl;
		private System.Windows.Forms.MenuItem			menuSoundRecorder;
		private System.Windows.Forms.MenuItem			menuEnable;
		private System.Windows.Forms.MenuItem			menuExit;
		private System.Windows.Forms.MenuItem			menuAudioProperties;
		private System.Windows.Forms.MenuItem			menuKeyCombination;
		private System.Windows.Forms.MenuItem			menuMouseMode;
		private System.Windows.Forms.MenuItem			menuShiftCtrl;
		private System.Windows.Forms.MenuItem			menuShiftAlt;
		private System.Windows.Forms.MenuItem			menuCtrlAlt;
		private System.Windows.Forms.MenuItem			menuMouseWheel;
		private System.Windows.Forms.MenuItem			menuMouseRightLeft;
		private System.Windows.Forms.MenuItem			menuMouseUpDown;
		private System.Windows.Forms.MenuItem			menuSkin;
		private System.Windows.Forms.MenuItem			menuSkin2;
		private System.Windows.Forms.MenuItem			menuSkin5;
		private System.Windows.Forms.MenuItem			menuSkin3;
		private System.Windows.Forms.MenuItem			menuSkin4;
		private System.Windows.Forms.MenuItem			menuSkin1;
		private System.Windows.Forms.MenuItem			menuMute;
	
		#region Constructor / Destructor
		public VolumeTouch()
		{
			InitializeComponent();
		}
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					// The tray icon was created in this container, so disposing the container
					// removes the icon too.
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#endregion

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			//Setup resources
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(VolumeTouch));

			//Components
			this.components = new System.ComponentModel.Container();
			
			//Trayicon
			this.trayIcon = new System.Windows.Forms.NotifyIcon(this.components);
			this.contextMenu = new System.Windows.Forms.ContextMenu() ;
			this.trayIcon.ContextMenu = this.contextMenu;
			this.trayIcon.Icon = ((System.Drawing.Icon)(resources.GetObject("trayIcon.Icon")));
			this.trayIcon.Text = "VolumeTouch";
			this.trayIcon.Visible = true;
			this.trayIcon.DoubleClick += new System.EventHandler(this.trayIcon_DoubleClick);

			//Tray icon menu items
			this.menuVolumeControl = new System.Windows.Forms.MenuItem();
			this.menuSoundRecorder = new System.Windows.Forms.MenuItem();
			this.menuAudioProperties = new System.Windows.Forms.MenuItem();
			this.menuSeparatorPrograms = new System.Windows.Forms.MenuItem();
			this.menuKeyCombination = new System.Windows.Forms.MenuItem();
			this.menuShiftCtrl = new System.Windows.Forms.MenuItem();
			this.menuShiftAlt = new System.Windows.Forms.MenuItem();
			this.menuCtrlAlt = new System.Windows.Forms.MenuItem();
			this.menuMouseMode = new System.Windows.Forms.MenuItem();
			this.menuMouseWheel = new System.Windows.Forms.MenuItem();
			this.menuMouseUpDown = new System.Windows.Forms.MenuItem();
			this.menuMouseRightLeft = new System.Windows.Forms.MenuItem();
			this.menuEnable = new System.Windows.Forms.MenuItem();
			this.menuSeparatorExit = new System.Windows.Forms.MenuItem();
			this.menuExit = new System.Windows.Forms.MenuItem();
			this.helpProvider = new System.Windows.Forms.HelpProvider();
			this.keyTimer = new System.Timers.Timer();
			this.menuSkin = new System.Windows.Forms.MenuItem();
			this.menuSkin2 = new System.Windows.Forms.MenuItem();
			this.menuSkin5 = new System.Windows.Forms.MenuItem();
			this.menuSkin3 = new System.Windows.Forms.MenuItem();
			this.menuSkin4 = new System.Windows.Forms.MenuItem();
			this.menuSkin1 = new System.Windows.Forms.MenuItem();
			this.menuMute = new System.Windows.Forms.MenuItem();
			((System.ComponentModel.ISupportInitialize)(this.keyTimer)).BeginInit();
			
			//-------------
			//Context menu
			//-------------
            this.contextMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																						 this.menuVolumeControl,
																						 this.menuSoundRecorder,
																						 this.menuAudioProperties,
																						 this.menuSeparatorPrograms,
																						 this.menuKeyCombination,
																						 this.menuMouseMode,
																						 this.menuSkin,
																						 this.menuMute,
																						 this.menuEnable,
																						 this.menuSeparatorExit,
																						 this.menuExit});
			
			//---------------------------------
			//Volume control
			//---------------------------------
			this.menuVolumeControl.DefaultItem = true;
			this.menuVolumeControl.Index = 0;
			this.menuVolumeControl.Text = "Open Volume Control";
			this.menuVolumeControl.Click += new System.EventHandler(this.menuVolumeControl_Click);

			//---------------------------------
			//Sound recorder
			//---------------------------------
			this.menuSoundRecorder.Index = 1;
			this.menuSoundRecorder.Text = "Open Sound Recorder";
			this.menuSoundRecorder.Click += new System.EventHandler(this.menuSoundRecorder_Click);
			
			//---------------------------------
			//Audio Properties
			//---------------------------------
			this.menuAudioProperties.Index = 2;
			this.menuAudioProperties.Text = "Adjust Audio Properties";
			this.menuAudioProperties.Click += new System.EventHandler(this.menuAudioProperties_Click);
			
			//---------------------------------
			//Separator
			//---------------------------------
			this.menuSeparatorPrograms.Index = 3;
			this.menuSeparatorPrograms.Text = "-";

			//---------------------------------
			//Key mode
			//---------------------------------
			this.menuKeyCombination.Index = 4;
			this.menuKeyCombination.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					  this.menuShiftCtrl,
																					  this.menuShiftAlt,
																					  this.menuCtrlAlt});
			this.menuKeyCombination.Text = "Choose Key Combination";

			//sub item 1
			this.menuShiftCtrl.Checked = true;
			this.menuShiftCtrl.Index = 0;
			this.menuShiftCtrl.RadioCheck = true;
			this.menuShiftCtrl.Text = "Shift + Ctrl";
			this.menuShiftCtrl.Click += new System.EventHandler(this.menuShiftCtrl_Click);

			//sub item 2
			this.menuShiftAlt.Index = 1;
			this.menuShiftAlt.RadioCheck = true;
			this.menuShiftAlt.Text = "Shift + Alt";
			this.menuShiftAlt.Click += new System.EventHandler(this.menuShiftAlt_Click);

			//sub item 3
			this.menuCtrlAlt.Index = 2;
			this.menuCtrlAlt.RadioCheck = true;
			this.menuCtrlAlt.Text = "Ctrl + Alt";
			this.menuCtrlAlt.Click += new System.EventHandler(this.menuCtrlAlt_Click);

			//---------------------------------
			//Mouse mode
			//---------------------------------
			this.menuMouseMode.Index = 5;
			this.menuMouseMode.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					  this.menuMouseWheel,
																					  this.menuMouseUpDown,
																					  this.menuMouseRightLeft});
			this.menuMouseMode.Text = "Choose Mouse Mode" ;
			
			//sub item 1
			this.menuMouseWheel.Checked = true;
			this.menuMouseWheel.Index = 0;
			this.menuMouseWheel.RadioCheck = true;
			this.menuMouseWheel.Text = "Scroll Mouse Wheel";
			this.menuMouseWheel.Click += new System.EventHandler(this.menuMouseWheel_Click);

			//sub item 2
			this.menuMouseUpDown.Index = 1;
			this.menuMouseUpDown.RadioCheck = true;
			this.menuMouseUpDown.Text = "Vertical Mouse Position";
			this.menuMouseUpDown.Click += new System.EventHandler(this.menuMouseUpDown_Click);

			//sub item 3
			this.menuMouseRightLeft.Index = 2;
			this.menuMouseRightLeft.RadioCheck = true;
			this.menuMouseRightLeft.Text = "Horizontal Mouse Position";
			this.menuMouseRightLeft.Click += new System.EventHandler(this.menuMouseRightLeft_Click);

			//---------------------------------
			//Enable / Disable menu item
			//---------------------------------
			this.menuEnable.Checked = true;
			this.menuEnable.Index = 8;
			this.menuEnable.Text = "Enable VolumeTouch";
			this.menuEnable.Click += new System.EventHandler(this.menuEnable_Click);

			//---------------------------------
			//Separator
			//---------------------------------
			this.menuSeparatorExit.Index = 9;
			this.menuSeparatorExit.Text = "-";
			
			//---------------------------------
			//Exit menu item
			//---------------------------------
			this.menuExit.Index = 10;
			this.menuExit.Text = "Exit VolumeTouch";
			this.menuExit.Click += new System.EventHandler(this.menuExit_Click);

			//---------------------------------
			//Key timer
			//---------------------------------
			this.keyTimer.Enabled = true;
			this.keyTimer.Interval = 200;
			this.keyTimer.SynchronizingObject = this;
			this.keyTimer.Elapsed += new System.Timers.ElapsedEventHandler(this.keyTimer_Elapsed);

			//---------------------------------
			//Skins
			//---------------------------------
			this.menuSkin.Index = 6;
			this.menuSkin.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					  this.menuSkin2,
																					  this.menuSkin5,
																					  this.menuSkin3,
																					  this.menuSkin4,
																					  this.menuSkin1});
			this.menuSkin.Text = "Choose Skin";

			//sub item 2
			this.menuSkin2.Index = 0;
			this.menuSkin2.RadioCheck = true;
			this.menuSkin2.Text = "Bar 1";
			this.menuSkin2.Checked = true;
			this.menuSkin2.Click += new System.EventHandler(this.menuSkin2_Click);

			//sub item 5
			this.menuSkin5.Index = 1;
			this.menuSkin5.RadioCheck = true;
			this.menuSkin5.Text = "Bar 2";
			this.menuSkin5.Click += new System.EventHandler(this.menuSkin5_Click);

			//sub item 3
			this.menuSkin3.Index = 2;
			this.menuSkin3.RadioCheck = true;
			this.menuSkin3.Text = "Guitar";
			this.menuSkin3.Click += new System.EventHandler(this.menuSkin3_Click);

			//sub item 4
			this.menuSkin4.Index = 3;
			this.menuSkin4.RadioCheck = true;
			this.menuSkin4.Text = "Percent";
			this.menuSkin4.Click += new System.EventHandler(this.menuSkin4_Click);

			//sub item 1
			this.menuSkin1.Index = 4;
			this.menuSkin1.RadioCheck = true;
			this.menuSkin1.Text = "Classic";
			this.menuSkin1.Click += new System.EventHandler(this.menuSkin1_Click);
			
			//---------------------------------
			//Mute
			//---------------------------------
			this.menuMute.Index = 7;
			this.menuMute.Text = "Mute";
			this.menuMute.Click += new System.EventHandler(this.menuMute_Click);

			//---------------------------------
			//VolumeTouch
			//---------------------------------
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(352, 277);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "VolumeTouch";
			this.ShowInTaskbar = false;
			this.Text = "VolumeTouch";
			this.WindowState = System.Windows.Forms.FormWindowState.Minimized;
			this.Load += new System.EventHandler(this.VolumeTouch_Load);
			((System.ComponentModel.ISupportInitialize)(this.keyTimer)).EndInit();

		}
		#endregion

		/// <summary>
		/// Windows Forms needs a single-threaded apartment.
		/// </summary>
		[STAThread]
		static void Main() 
		{
			Application.Run(new VolumeTouch());
		}

		private void VolumeTouch_Load(object sender, System.EventArgs e)
		{
			// The form only hosts the tray icon and its menu, so it is kept hidden.
			this.Visible=false;
			SetupEvents();
			// The resource manager must exist before LoadSettings, because SetSkin refreshes the
			// tray icon through it.
			LoadTrayIcon();
			LoadSettings();
		}
		
		private void SetupEvents()
		{
			//Grab global keys / volume adjust
			try
			{
				actHook = new UserActivityHook();
				actHook.OnMouseActivity+=new MouseEventHandler(this.MouseMoved);
				actHook.KeyDown+=new KeyEventHandler(this.MyKeyDown);
				actHook.KeyUp+=new KeyEventHandler(this.MyKeyUp);
			}
			catch (Exception ex)
			{
				MessageBox.Show("Error 1001: VolumeTouch will now close.", "Error");
				Console.Write(ex.ToString());
				CloseApplication();
			}
		}

		private void LoadTrayIcon()
		{
			try
			{
				//Create a new resourcemanager to retrieve skin icon
				this.resourceManager = new ResourceManager("VolumeTouch.VolumeTouchIcons",this.GetType().Assembly);
			}
			catch(Exception ex)
			{
				MessageBox.Show("Error 1002: VolumeTouch will now close.","Error");
				Console.Write(ex.ToString());
				CloseApplication();
			}

			UpdateTrayIcon();
		}

		private void UpdateTrayIcon()
		{
			int currentVolume = FixVolume(AudioMixerHelper.GetVolume());
			
			//Set tray icon
			try
			{
				trayIcon.Icon = GetIcon(currentVolume);
			}
			catch(Exception ex)
			{
				MessageBox.Show("Error 1003: VolumeTouch will now close.","Error");
				Console.Write(ex.ToString());
				CloseApplication();
			}

		}

		private string KeyModeString()
		{
			if (keyMode == KEYS_SHIFT_CTRL)
				return "Shift + Ctrl";
			else if (keyMode == KEYS_SHIFT_ALT)
				return "Shift + Alt";
			else if (keyMode == KEYS_CTRL_ALT)
				return "Ctrl + Alt";
			return "";
		}
		
		//CancelEvent is used to prevent the mouse wheel acceleration / deceleration
		public void CancelEvent(object sender)
		{
			((UserActivityHook) sender).CancelEvent();
		}

		/// <summary>
		/// Acts only while the chosen key combination is held and the program is enabled. In wheel
		/// mode, only a delta beyond 9000 either way changes the volume and is cancelled; smaller
		/// deltas pass through.
		/// </summary>
		public void MouseMoved(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			//Adjust volume using mouse
			if (KeysDown() && isEnabled)
			{
				//mouse wheel
				if (mouseMode == MOUSE_WHEEL)
				{
					//check to see if the mouse wheel has really moved - fine level
					if (e.Delta > 9000)
					{
						VolumeUp();
						CancelEvent(sender);
					}
					else if (e.Delta  < -9000)
					{
						VolumeDown();
						CancelEvent(sender);
					}
					return;
				}
				
				//vertical mouse pos - ratio / primary screen
				if (mouseMode == MOUSE_V)
				{
					// Clamping keeps percent within 0..1 when the pointer lies beyond the primary
					// screen, so newVol stays within 0..65535.
					int		yPos = Math.Min(Math.Max(e.Y, 0), SystemInformation.PrimaryMonitorSize.Height);	//Get mouse Y and round it to boundaries
					double	percent = (double) yPos / SystemInformation.PrimaryMonitorSize.Height;//Get percentage height
					// The top of the screen gives full volume and the bottom gives zero. With a
					// height of 1000 and y = 250, percent is 0.25 and newVol = 65535 - 16383 =
					// 49152, shown as step 11.
					int		newVol = GetMaxVolume() - ((int) (GetMaxVolume() * percent));			//Set new volume
					
					AudioMixerHelper.SetVolume(newVol);
					int		currentVolume = FixVolume(newVol);
					trayIcon.Icon = GetIcon(currentVolume);
					return;
				}
				
				//horizontal mouse pos - ratio / primary screen
				if (mouseMode == MOUSE_H)
				{
					int		xPos = Math.Min(Math.Max(e.X, 0), SystemInformation.PrimaryMonitorSize.Width);//Get mouse X and round it to boundaries
					double	percent = (double) xPos / SystemInformation.PrimaryMonitorSize.Width;	//Get percentage width
					// The left edge gives zero and the right edge gives full volume. With a width
					// of 1280 and x = 640, newVol = 32767, shown as step 7.
					int		newVol = ((int) (GetMaxVolume() * percent));						//Set new volume
					
					AudioMixerHelper.SetVolume(newVol);
					int		currentVolume = FixVolume(newVol);
					trayIcon.Icon = GetIcon(currentVolume);
					return;
				}
			}
		}

		/// <summary>
		/// Only the left Shift, Ctrl and Alt (LMenu) keys are tracked, so right-hand modifiers
		/// never satisfy KeysDown. Up, Down and 0 act only while the combination is held.
		/// </summary>
		public void MyKeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			if (isEnabled)
			{
				//Toggle key flip
				if (e.KeyCode.ToString() == "LShiftKey")
					shiftDown = true;
				if (e.KeyCode.ToString() == "LControlKey")
					ctrlDown = true;
				if (e.KeyCode.ToString() == "LMenu")
					altDown = true;

				//Volume controls
				if (e.KeyCode.ToString() == "Up" && KeysDown())
				{
					StartMovingUp();
					CancelEvent(sender);	//cancel the event so no page scrolling
				}
				if (e.KeyCode.ToString() == "Down" && KeysDown())
				{
					StartMovingDown();
					CancelEvent(sender);
				}
				if (e.KeyCode.ToString() == "D0" && KeysDown())
				{
					Mute();
					CancelEvent(sender);
				}
			}
		}

		/// <summary>
		/// Releasing either arrow stops both directions of repeat, whether or not the modifiers are
		/// still held.
		/// </summary>
		public void MyKeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			if (isEnabled)
			{
				//Toggle key flip
				if (e.KeyCode.ToString() == "LShiftKey")
					shiftDown = false;
				if (e.KeyCode.ToString() == "LControlKey")
					ctrlDown = false;
				if (e.KeyCode.ToString() == "LMenu")
					altDown = false;
				
				//Volume control
				if (e.KeyCode.ToString() == "Up")
					StopMoving();
				if (e.KeyCode.ToString() == "Down")
					StopMoving();
			}
		}


		private bool KeysDown()
		{
			if (keyMode == KEYS_SHIFT_CTRL)
				return (shiftDown && ctrlDown);
			else if (keyMode == KEYS_SHIFT_ALT)
				return (shiftDown && altDown);
			else if (keyMode == KEYS_CTRL_ALT)
				return (ctrlDown && altDown);
			return false;
		}

		/// <summary>
		/// The first step happens at once; the timer repeats it until StopMoving.
		/// </summary>
		private void StartMovingUp()
		{
			//quick move
			VolumeUp();
			//schedule moving
			pressingUp = true;
		}

		private void StartMovingDown()
		{
			//quick move
			VolumeDown();
			//schedule moving
			pressingDown = true;
		}

		private void StopMoving()
		{
			pressingUp = false;
			pressingDown = false;
		}

		/// <summary>
		/// Unmuting first makes the step start from the saved level, e.g. muted at step 7, Up gives
		/// step 8.
		/// </summary>
		private void VolumeUp()
		{
			//Unmute
			UnMute();

			//Get volume
			//Set to a 0 - 15 int value
			int currentVolume = FixVolume(AudioMixerHelper.GetVolume());
			
			//Up Volume
			//Check max vol
			if (currentVolume < 15)
			{
				currentVolume++;
				
				//Set volume
				try
				{
					// The new level is snapped to a step boundary. Raw 30000 reads as step 6,
					// becomes 7, and is written as 7 * 4369 = 30583.
					AudioMixerHelper.SetVolume(currentVolume * VOLUME_LEVEL);
				}
				catch (Exception ex)
				{
					MessageBox.Show("Error 1004: VolumeTouch will now close.","Error");
					Console.Write(ex.ToString());
					CloseApplication();
				}

				//Set icon
				trayIcon.Icon = GetIcon(currentVolume);
			}
		}

		private void VolumeDown()
		{
			//Unmute
			UnMute();

			//Get volume
			//Set to a 0 - 15 int value
			int currentVolume = FixVolume(AudioMixerHelper.GetVolume());
			
			//Down volume
			if (currentVolume > 0)
			{
				currentVolume--;

				//Set volume
				try
				{
					// Snapping also applies downward. Raw 30000 reads as step 6 and is written as
					// 5 * 4369 = 21845.
					AudioMixerHelper.SetVolume(currentVolume * VOLUME_LEVEL);
				}
				catch
				{
					MessageBox.Show("Error 1004: VolumeTouch will now close.","Error");
					CloseApplication();
				}

				//Set icon
				trayIcon.Icon = GetIcon(currentVolume);
			}
		}

		//Returns the maximum volume
		private int GetMaxVolume()
		{
			return (15 * VOLUME_LEVEL);
		}

		//Returns the volume as 0 - 15; or what the tray icon will display
		private int FixVolume(int bigVolume)
		{
			try
			{
				// Integer division truncates down to the lower step, e.g. raw 30000 / 4369 = 6.
				return bigVolume / VOLUME_LEVEL;
			}
			catch
			{
				MessageBox.Show("Error 1005: VolumeTouch will now close.","Error");
				CloseApplication();
				return 0;
			}
		}

		//toggle mute
		private void Mute()
		{
			//get cur vol
			//store in mute
			//set volume to 0

			if (mute == -1)
			{
				// The raw value is saved rather than the step, so unmuting restores the exact
				// level.
				mute = AudioMixerHelper.GetVolume();
				AudioMixerHelper.SetVolume(0);
				trayIcon.Icon = MuteIcon();
				this.menuMute.Checked =true;
			}
			else
			{
				UnMute();
			}
		}

		private void UnMute()
		{
			if (mute > -1)
			{
				// The volume is restored before UpdateTrayIcon, which reads the mixer to choose
				// the icon.
				AudioMixerHelper.SetVolume(mute);
				mute = -1;
				UpdateTrayIcon();
				this.menuMute.Checked =false;
			}
		}

		private Icon MuteIcon()
		{
			try 
			{
				// Looks up "skin<skin>_mute.ico", e.g. "skin2_mute.ico".
				return (Icon) (this.resourceManager.GetObject("skin" + skin + "_mute.ico"));
			}
			catch
			{
				MessageBox.Show("Error 1006B: VolumeTouch will now close.","Error");
				CloseApplication();
				return null;
			}
		}

		private Icon GetIcon(int currentVolume)
		{
			try 
			{
				// Resource names follow "skin<skin>_<step>.ico", e.g. skin 2 at step 7 looks up
				// "skin2_7.ico"; steps run from 0 to 15.
				return (Icon) (this.resourceManager.GetObject("skin" + skin + "_" + currentVolume + ".ico"));
			}
			catch
			{
				MessageBox.Show("Error 1006: VolumeTouch will now close.","Error");
				CloseApplication();
				return null;
			}
		}

		private void CloseApplication()
		{
			// Hidden first so the icon leaves the notification area before the process exits.
			this.trayIcon.Visible = false;
			this.Close();
			Application.Exit();			
		}

		/// <summary>
		/// Runs every 200 ms on the form's thread, because SynchronizingObject is the form. While
		/// an arrow is held it steps one level per tick; Up takes precedence if both flags are set.
		/// </summary>
		private void keyTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
		{
			if (pressingUp)
				VolumeUp();
			else if (pressingDown)
				VolumeDown();
		}
		
		//menu
		private void menuExit_Click(object sender, System.EventArgs e)
		{
			CloseApplication();
		}

		/// <summary>
		/// The menu check holds the state. While it is cleared, the key and mouse hook handlers do
		/// nothing.
		/// </summary>
		private void menuEnable_Click(object sender, System.EventArgs e)
		{
			//Toggle enabled
			this.menuEnable.Checked = !this.menuEnable.Checked;
			//Set value
			this.isEnabled = this.menuEnable.Checked;
		}

		private void menuVolumeControl_Click(object sender, System.EventArgs e)
		{
			try
			{
				System.Diagnostics.Process.Start("sndvol32.exe");
			}
			catch
			{
				MessageBox.Show("Could not open sndvol32.exe","Error");
			}
		}

		private void menuSoundRecorder_Click(object sender, System.EventArgs e)
		{
			//start sound recorder
			try
			{
				System.Diagnostics.Process.Start("sndrec32.exe");
			}
			catch
			{
				MessageBox.Show("Could not open sndrec32.exe","Error");
			}
		}
		
		private void trayIcon_DoubleClick(object sender, System.EventArgs e)
		{
			try
			{
				System.Diagnostics.Process.Start("sndvol32.exe");
			}
			catch
			{
				MessageBox.Show("Could not open sndvol32.exe","Error");
			}
		}
		
		private void menuAudioProperties_Click(object sender, System.EventArgs e)
		{
			try
			{
				System.Diagnostics.Process.Start("mmsys.cpl");
			}
			catch
			{
				MessageBox.Show("Could not open Audio Properties","Error");
			}
		}

		private void menuHelp_Click(object sender, System.EventArgs e)
		{
			try
			{
				Help.ShowHelp(this,"volumetouch.hlp");
			}
			catch
			{
				MessageBox.Show("Could not open help file","Error");
			}
		}

		private void menuShiftCtrl_Click(object sender, System.EventArgs e)
		{
			SetKeyMode(KEYS_SHIFT_CTRL);
		}
		
		private void menuShiftAlt_Click(object sender, System.EventArgs e)
		{
			SetKeyMode(KEYS_SHIFT_ALT);
		}

		private void menuCtrlAlt_Click(object sender, System.EventArgs e)
		{
			SetKeyMode(KEYS_CTRL_ALT);
		}

		/// <summary>
		/// Also relabels the Mute item, e.g. "Mute (Shift + Ctrl + 0)". A mode outside 0..2 checks
		/// no item and makes KeysDown always false.
		/// </summary>
		private void SetKeyMode(int newMode)
		{
			//Update ints
			this.keyMode = newMode;

			//Radio Buttons
			this.menuShiftCtrl.Checked = (this.keyMode == KEYS_SHIFT_CTRL);
			this.menuShiftAlt.Checked = (this.keyMode == KEYS_SHIFT_ALT);
			this.menuCtrlAlt.Checked = (this.keyMode == KEYS_CTRL_ALT);

			//Text changing
			this.menuMute.Text = "Mute (" + KeyModeString() + " + 0)";
			
			//Save
			SaveSettings();
		}

		private void menuMouseWheel_Click(object sender, System.EventArgs e)
		{
			SetMouseMode(MOUSE_WHEEL);
		}
		
		private void menuMouseUpDown_Click(object sender, System.EventArgs e)
		{
			SetMouseMode(MOUSE_V);
		}
		
		private void menuMouseRightLeft_Click(object sender, System.EventArgs e)
		{
			SetMouseMode(MOUSE_H);
		}

		private void SetMouseMode(int newMode)
		{
			//Update ints
			this.mouseMode = newMode;

			//Radio Buttons
			this.menuMouseWheel.Checked = (this.mouseMode == MOUSE_WHEEL);
			this.menuMouseUpDown.Checked = (this.mouseMode == MOUSE_V);
			this.menuMouseRightLeft.Checked = (this.mouseMode == MOUSE_H);

			//Save
			SaveSettings();
		}

		private void LoadSettings()
		{
			CreateSettingsIfMissing();
			try
			{
				XmlDocument doc = new XmlDocument();
				// No external DTDs or entities are fetched while loading.
				doc.XmlResolver = null;
				doc.Load("settings.xml");
				
				// Values are read from this in-memory document. Each setter below saves the file
				// with fields not yet loaded at their current values, but later reads here are
				// unaffected.
				XmlNodeList mouseNodeList = doc.GetElementsByTagName("mouseMode");
				SetMouseMode(Convert.ToInt32(mouseNodeList[0].InnerText));
				
				XmlNodeList keyNodeList = doc.GetElementsByTagName("keyMode");
				SetKeyMode(Convert.ToInt32(keyNodeList[0].InnerText));

				XmlNodeList skinNodeList = doc.GetElementsByTagName("skin");
				SetSkin(Convert.ToInt32(skinNodeList[0].InnerText));
			}
			catch 
			{
				// Any read or parse failure, including a missing element, resets all three
				// settings, and each setter then saves.
				SetKeyMode(KEYS_SHIFT_CTRL);
				SetMouseMode(MOUSE_WHEEL);
				SetSkin(2);
			}
		}

		private void CreateSettingsIfMissing()
		{
			// A relative name, resolved against the current working directory.
			string filename = "settings.xml";

			if (!System.IO.File.Exists(filename))
			{
				try
				{
					using (System.IO.StreamWriter sw = System.IO.File.CreateText(filename))
					{
						// These defaults match the field initializers and the fallback in
						// LoadSettings.
						sw.WriteLine("<?xml version=\"1.0\" encoding=\"iso-8859-1\"?>");
						sw.WriteLine("<settings>");
						sw.WriteLine("  <mouseMode>0</mouseMode>");
						sw.WriteLine("  <keyMode>0</keyMode>");
						sw.WriteLine("  <skin>2</skin>");
						sw.WriteLine("</settings>");
					}      
				}
				catch
				{
					MessageBox.Show("Error 1007: VolumeTouch will now close.","Error");
					CloseApplication();
				}
			}
		}

		private void SaveSettings()
		{
			// Save failures are ignored; the in-memory settings still apply for this session.
			try
			{
				XmlDocument doc = new XmlDocument();
				doc.XmlResolver = null;
				doc.Load("settings.xml");
				
				XmlNodeList mouseNodeList = doc.GetElementsByTagName("mouseMode");
				mouseNodeList[0].InnerText = Convert.ToString(mouseMode);
				
				XmlNodeList keyNodeList = doc.GetElementsByTagName("keyMode");
				keyNodeList[0].InnerText = Convert.ToString(keyMode);

				XmlNodeList skinNodeList = doc.GetElementsByTagName("skin");
				skinNodeList[0].InnerText = Convert.ToString(skin);

				doc.Save("settings.xml");
			}
			catch {}
		}

		//skin
		private void SetSkin(int newSkin)
		{
			//Set new skin
			this.skin = newSkin;

			//Update menu checks
			this.menuSkin2.Checked = (this.skin == 2);
			this.menuSkin1.Checked = (this.skin == 1);
			this.menuSkin3.Checked = (this.skin == 3);
			this.menuSkin4.Checked = (this.skin == 4);
			this.menuSkin5.Checked = (this.skin == 5);

			//Set new tray icon icon
			UpdateTrayIcon();

			//Save settings
			SaveSettings();
		}

		private void menuSkin2_Click(object sender, System.EventArgs e)
		{
			SetSkin(2);
		}

		private void menuSkin5_Click(object sender, System.EventArgs e)
		{
			SetSkin(5);
		}

		private void menuSkin3_Click(object sender, System.EventArgs e)
		{
			SetSkin(3);
		}

		private void menuSkin4_Click(object sender, System.EventArgs e)
		{
			SetSkin(4);
		}

		private void menuSkin1_Click(object sender, System.EventArgs e)
		{
			SetSkin(1);
		}

		private void menuMute_Click(object sender, System.EventArgs e)
		{
			Mute();
		}
	}
}
