//Stand-in for Windows' master-volume mixer: the level (0 - 65535) is kept
//as a decimal number in mixer.txt in the working folder; a missing file reads as 0
using System;
using System.IO;

namespace VolumeTouch
{
	public class AudioMixerHelper
	{
		private const string FILENAME = "mixer.txt";

		public static int GetVolume()
		{
			if (!File.Exists(FILENAME))
				return 0;
			return Convert.ToInt32(File.ReadAllText(FILENAME).Trim());
		}

		public static void SetVolume(int volume)
		{
			File.WriteAllText(FILENAME, Convert.ToString(volume));
		}
	}
}
