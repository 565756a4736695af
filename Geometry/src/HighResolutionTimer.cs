using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Threading;

namespace Geometry {
	/// <summary>
	/// WindowsのKernel32.dll(QueryPerformanceCounter/QueryPerformanceFrequency)を使って高精度(1micro秒)の時間(CPU tick time)を取得するクラス
	/// </summary>
	public class HighResolutionTimer {
		#region Window API Call

		/// <summary>
		/// System Timer Call
		/// </summary>
		/// <param name="count"></param>
		/// <returns></returns>
		[DllImport("Kernel32.dll")]
		private static extern bool QueryPerformanceCounter(out long count);

		/// <summary>
		/// System Resolution Call
		/// </summary>
		/// <param name="count"></param>
		/// <returns></returns>
		[DllImport("Kernel32.dll")]
		private static extern bool QueryPerformanceFrequency(out long count);
		#endregion

		private long startTime = 0, stopTime = 0;
		private long tickStartTime;
		private long timerInterval;
		private double ticksPerMicroSecond;
		private double clockTime;
		private bool running;
		private Thread _thread;//For timer callback.
		private long timerCount;
		private double currentMicroTime;

		/// <summary>
		/// Timer callback.
		/// </summary>
		public TimerCallback OnTick;

		public HighResolutionTimer() {
			startTime = 0;
			stopTime = 0;
			timerCount = 0;

			if(QueryPerformanceFrequency(out timerInterval) == false) {
				throw new Win32Exception();
			}
			// Ticks per microsecond from the counter frequency; for example a frequency of
			// 10,000,000 gives 10.0.
			ticksPerMicroSecond = timerInterval / 1000000.0;
		}

		/// <summary>
		/// パフォーマンスタイマの計測開始
		/// </summary>
		public void Start() {
			running = true;
			// The start counter is read after the thread starts; PollLoop measures ticks from
			// tickStartTime, which is read before the thread starts.
			Thread.Sleep(0);
			QueryPerformanceCounter(out tickStartTime);
			_thread = new Thread(PollLoop);
			_thread.Start();
			QueryPerformanceCounter(out startTime);
		}

		/// <summary>
		/// パフォーマンスタイマの計測終了
		/// </summary>
		public void Stop() {
			QueryPerformanceCounter(out stopTime);
			running = false;
		}

		/// <summary>
		/// 計測終了からスタートの時間を返す(micro秒)
		/// </summary>
		public double Elapsed {
			// Result is in microseconds; with 10 ticks per microsecond, a difference of 5,000
			// ticks gives 500.
			get { return (stopTime - startTime) / ticksPerMicroSecond; }
		}

		/// <summary>
		/// 設定したmicro秒に達したらtimerに設定した割り込み関数を実行する
		/// </summary>
		public void PollLoop() {
			// A busy loop with no sleep, so it keeps one core busy until Stop clears running.
			while(running) {
				long now;
				QueryPerformanceCounter(out now);
				currentMicroTime = (now - tickStartTime) / ticksPerMicroSecond;
				// clockTime is never assigned in this class, so it stays 0 and OnTick fires on
				// each pass once any time has elapsed.
				if(currentMicroTime > clockTime && OnTick != null) {
					timerCount++;
					OnTick(this);
					// The interval restarts after the callback returns, so time spent in OnTick is
					// not counted toward the next tick.
					QueryPerformanceCounter(out tickStartTime);
				}
			}
		}

		/// <summary>
		/// 指定したmicro秒が経過するまで待機する
		/// </summary>
		/// <param name="microSecond"></param>
		public void SpinWait(double microSecond) {
			// This shares startTime and stopTime with Start and Stop, so calling it
			// while the timer runs changes their values.
			QueryPerformanceCounter(out startTime);
			QueryPerformanceCounter(out stopTime);
			currentMicroTime = Elapsed;
			while(microSecond > currentMicroTime) {
				QueryPerformanceCounter(out stopTime);
				currentMicroTime = Elapsed;
				// DoEvents keeps the Windows Forms message loop running while spinning; called on
				// the UI thread, event handlers may run inside this wait.
				System.Windows.Forms.Application.DoEvents();
			}
		}
	}
}
