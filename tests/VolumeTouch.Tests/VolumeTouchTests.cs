using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VolumeTouch.Tests
{
	//Drives the VolumeTouch form as its Main does, in an empty working folder of its own
	public class VolumeTouchTests : IDisposable
	{
		private const int	STEP = 0x1111;
		private string		home = Environment.CurrentDirectory;
		private string		folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
		private VolumeTouch	form;

		public VolumeTouchTests()
		{
			Directory.CreateDirectory(this.folder);
			Environment.CurrentDirectory = this.folder;
		}

		public void Dispose()
		{
			this.form.Dispose();
			Environment.CurrentDirectory = this.home;
			Directory.Delete(this.folder, true);
		}

		[Fact]
		public void StartWritesDefaultSettings()
		{
			this.Start(7);
			Assert.Equal("0", this.Setting("mouseMode"));
			Assert.Equal("0", this.Setting("keyMode"));
			Assert.Equal("2", this.Setting("skin"));
			Assert.Equal("Mute (Shift + Ctrl + 0)", this.Menu("menuMute").Text);
			Assert.NotNull(((NotifyIcon) this.Field("trayIcon")).Icon);
		}

		[Theory]
		[InlineData("<settings><mouseMode>2</mouseMode><keyMode>1</keyMode><skin>4</skin></settings>", "menuMouseRightLeft", "menuShiftAlt", "menuSkin4")]
		[InlineData("<settings>", "menuMouseWheel", "menuShiftCtrl", "menuSkin2")]
		public void StartTakesSettingsOrFallsBackToDefaults(string settings, string mouseItem, string keyItem, string skinItem)
		{
			File.WriteAllText("settings.xml", settings);
			this.Start(7);
			Assert.True(this.Menu(mouseItem).Checked);
			Assert.True(this.Menu(keyItem).Checked);
			Assert.True(this.Menu(skinItem).Checked);
		}

		[Fact]
		public void KeysStepWithinTheCombinationAndTheRange()
		{
			this.Start(15);
			this.Press(Keys.LShiftKey, Keys.Up);
			Assert.Equal(15 * STEP, AudioMixerHelper.GetVolume());
			this.Press(Keys.LControlKey, Keys.Up);
			this.Release(Keys.Up);
			Assert.Equal(15 * STEP, AudioMixerHelper.GetVolume());
			this.Press(Keys.Down);
			this.Release(Keys.Down);
			Assert.Equal(14 * STEP, AudioMixerHelper.GetVolume());
			this.Press(Keys.Up);
			this.Release(Keys.Up, Keys.LShiftKey);
			Assert.Equal(15 * STEP, AudioMixerHelper.GetVolume());
			this.Press(Keys.Down);
			Assert.Equal(15 * STEP, AudioMixerHelper.GetVolume());

			AudioMixerHelper.SetVolume(0);
			this.Press(Keys.LShiftKey, Keys.Down);
			this.Release(Keys.Down);
			Assert.Equal(0, AudioMixerHelper.GetVolume());
		}

		[Fact]
		public void HoldingUpKeepsStepping()
		{
			this.Start(0);
			this.Press(Keys.LShiftKey, Keys.LControlKey, Keys.Up);
			this.WaitFor(() => AudioMixerHelper.GetVolume() > STEP);
			this.Release(Keys.Up);
			int held = AudioMixerHelper.GetVolume();
			Thread.Sleep(600);
			Application.DoEvents();
			Assert.True(held > STEP);
			Assert.Equal(held, AudioMixerHelper.GetVolume());
		}

		[Fact]
		public void MuteTogglesByKeysAndMenu()
		{
			this.Start(7);
			this.Press(Keys.LShiftKey, Keys.LControlKey, Keys.D0);
			Assert.Equal(0, AudioMixerHelper.GetVolume());
			Assert.True(this.Menu("menuMute").Checked);
			this.Press(Keys.D0);
			Assert.Equal(7 * STEP, AudioMixerHelper.GetVolume());
			Assert.False(this.Menu("menuMute").Checked);

			this.Menu("menuMute").PerformClick();
			Assert.Equal(0, AudioMixerHelper.GetVolume());
			this.Press(Keys.Up);
			this.Release(Keys.Up);
			Assert.Equal(8 * STEP, AudioMixerHelper.GetVolume());
			Assert.False(this.Menu("menuMute").Checked);
		}

		[Fact]
		public void WheelStepsByNotches()
		{
			this.Start(7);
			this.Press(Keys.LShiftKey, Keys.LControlKey);
			this.Mouse(0, 0, 120 << 16);
			Assert.Equal(8 * STEP, AudioMixerHelper.GetVolume());
			this.Mouse(0, 0, -120 << 16);
			this.Mouse(0, 0, -120 << 16);
			Assert.Equal(6 * STEP, AudioMixerHelper.GetVolume());
			this.Mouse(0, 0, 9000);
			Assert.Equal(6 * STEP, AudioMixerHelper.GetVolume());
		}

		[Fact]
		public void MousePositionSetsLevel()
		{
			System.Drawing.Size screen = SystemInformation.PrimaryMonitorSize;
			this.Start(7);
			this.Press(Keys.LShiftKey, Keys.LControlKey);
			this.Menu("menuMouseUpDown").PerformClick();
			Assert.Equal("1", this.Setting("mouseMode"));
			Assert.False(this.Menu("menuMouseWheel").Checked);
			this.Mouse(0, 0, 0);
			Assert.Equal(15 * STEP, AudioMixerHelper.GetVolume());
			this.Mouse(0, screen.Height, 0);
			Assert.Equal(0, AudioMixerHelper.GetVolume());

			this.Menu("menuMouseRightLeft").PerformClick();
			Assert.Equal("2", this.Setting("mouseMode"));
			Assert.True(this.Menu("menuMouseRightLeft").Checked);
			Assert.False(this.Menu("menuMouseUpDown").Checked);
			this.Mouse(screen.Width, 0, 0);
			Assert.Equal(15 * STEP, AudioMixerHelper.GetVolume());
			this.Mouse(0, 0, 0);
			Assert.Equal(0, AudioMixerHelper.GetVolume());
		}

		[Fact]
		public void KeyCombinationMenuChangesTheKeys()
		{
			this.Start(7);
			this.Menu("menuCtrlAlt").PerformClick();
			Assert.Equal("2", this.Setting("keyMode"));
			Assert.True(this.Menu("menuCtrlAlt").Checked);
			Assert.False(this.Menu("menuShiftCtrl").Checked);
			Assert.Equal("Mute (Ctrl + Alt + 0)", this.Menu("menuMute").Text);
			this.Press(Keys.LShiftKey, Keys.LControlKey, Keys.Up);
			this.Release(Keys.Up);
			Assert.Equal(7 * STEP, AudioMixerHelper.GetVolume());
			this.Press(Keys.LMenu, Keys.Up);
			this.Release(Keys.Up);
			Assert.Equal(8 * STEP, AudioMixerHelper.GetVolume());
		}

		[Fact]
		public void SkinMenuKeepsSkinAndIcons()
		{
			NotifyIcon trayIcon;
			this.Start(7);
			trayIcon = (NotifyIcon) this.Field("trayIcon");
			for (int skin = 1; skin <= 5; skin++)
			{
				this.Menu("menuSkin" + skin).PerformClick();
				Assert.Equal(skin.ToString(), this.Setting("skin"));
				Assert.True(this.Menu("menuSkin" + skin).Checked);
				trayIcon.Icon = null;
				this.Menu("menuMute").PerformClick();
				Assert.NotNull(trayIcon.Icon);
				trayIcon.Icon = null;
				this.Menu("menuMute").PerformClick();
				Assert.NotNull(trayIcon.Icon);
			}
			Assert.False(this.Menu("menuSkin2").Checked);
		}

		[Fact]
		public void EnableMenuItemTurnsControlOnAndOff()
		{
			this.Start(7);
			this.Menu("menuEnable").PerformClick();
			Assert.False(this.Menu("menuEnable").Checked);
			this.Press(Keys.LShiftKey, Keys.LControlKey, Keys.Up);
			this.Release(Keys.Up);
			this.Mouse(0, 0, 120 << 16);
			Assert.Equal(7 * STEP, AudioMixerHelper.GetVolume());

			this.Menu("menuEnable").PerformClick();
			this.Press(Keys.LShiftKey, Keys.LControlKey, Keys.Up);
			this.Release(Keys.Up);
			this.Mouse(0, 0, 120 << 16);
			Assert.Equal(9 * STEP, AudioMixerHelper.GetVolume());
		}

		[Fact]
		public void MenuStartsSoundPrograms()
		{
			string path = Environment.GetEnvironmentVariable("PATH");
			foreach (string program in new string[] { "sndvol32.exe", "sndrec32.exe", "mmsys.cpl" })
				File.WriteAllText(program, "#!/bin/sh\necho $# >> " + program + ".started\n");
			System.Diagnostics.Process.Start("chmod", "+x sndvol32.exe sndrec32.exe mmsys.cpl").WaitForExit();
			Environment.SetEnvironmentVariable("PATH", this.folder + ":" + path);
			try
			{
				this.Start(7);
				this.Menu("menuVolumeControl").PerformClick();
				this.Menu("menuSoundRecorder").PerformClick();
				this.Menu("menuAudioProperties").PerformClick();
				typeof(NotifyIcon).GetMethod("OnDoubleClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(this.Field("trayIcon"), new object[] { EventArgs.Empty });
				this.WaitFor(() => File.Exists("sndrec32.exe.started") && File.Exists("mmsys.cpl.started") && File.ReadAllLines("sndvol32.exe.started").Length == 2);
			}
			finally
			{
				Environment.SetEnvironmentVariable("PATH", path);
			}
			Assert.True(File.Exists("sndrec32.exe.started"));
			Assert.True(File.Exists("mmsys.cpl.started"));
			Assert.Equal(2, File.ReadAllLines("sndvol32.exe.started").Length);
		}

		[Fact]
		public void ExitHidesTrayIconAndClosesForm()
		{
			this.Start(7);
			this.Menu("menuExit").PerformClick();
			Assert.False(((NotifyIcon) this.Field("trayIcon")).Visible);
			Assert.True(this.form.IsDisposed);
		}

		private void Start(int level)
		{
			AudioMixerHelper.SetVolume(level * STEP);
			this.form = new VolumeTouch();
			this.form.Show();
		}

		private object Field(string name)
		{
			return typeof(VolumeTouch).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(this.form);
		}

		private MenuItem Menu(string name)
		{
			return (MenuItem) this.Field(name);
		}

		private string Setting(string name)
		{
			XmlDocument doc = new XmlDocument();
			doc.Load("settings.xml");
			return doc.GetElementsByTagName(name)[0].InnerText;
		}

		private void Press(params Keys[] keys)
		{
			foreach (Keys key in keys)
				this.form.MyKeyDown(this.Field("actHook"), new KeyEventArgs(key));
		}

		private void Release(params Keys[] keys)
		{
			foreach (Keys key in keys)
				this.form.MyKeyUp(this.Field("actHook"), new KeyEventArgs(key));
		}

		private void Mouse(int x, int y, int delta)
		{
			this.form.MouseMoved(this.Field("actHook"), new MouseEventArgs(MouseButtons.None, 0, x, y, delta));
		}

		//Pumps the form's messages until done, five seconds at most
		private void WaitFor(Func<bool> done)
		{
			for (int i = 0; i < 100 && !done(); i++)
			{
				Application.DoEvents();
				Thread.Sleep(50);
			}
		}
	}
}
