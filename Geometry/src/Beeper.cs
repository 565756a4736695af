using System;
using System.Media;

namespace Geometry
{
	internal static class Beeper
	{
		/// <summary>
		/// Sounds a beep. A frequency or duration of zero, which every caller passes, asks for the
		/// system's default beep.
		/// </summary>
		internal static void Beep(double frequency, double duration)
		{
			if (frequency <= 0.0 || duration <= 0.0)
			{
				SystemSounds.Beep.Play();
				return;
			}
			Console.Beep((int)frequency, (int)duration);
		}
	}
}
