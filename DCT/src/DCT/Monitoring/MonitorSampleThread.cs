using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Threading;
using System.Runtime.InteropServices;
using CommUtils;
using GalbeVan;
using System.Diagnostics;


namespace DCT.Monitoring
{
	/// <summary>
	/// Hands a sampled value (signal, monitor time, value) to the view's dispatcher thread.
	/// </summary>
	public delegate void SampleTimerNewValueDelegate(MonitorSignal signal, double x, double y);

	/// <summary>
	/// Tells the view that the sampling thread stopped monitoring.
	/// </summary>
	public delegate void SampleTimerStopDelegate();

	/// <summary>
	/// Tells the view which signal fired its trigger.
	/// </summary>
	public delegate void SampleTimerTriggerDelegate(MonitorSignal signal);

	/// <summary>
	/// This class does the actual monitor sample collecting. ThreadProc
	/// periodically checks whether it's time to do sampling and does it.
	/// </summary>
	/// <remarks>
	/// The two event classes are used to sychronize the starting and stopping
	/// the sampling (done by UI thread)	
	/// </remarks>
	/// 	
	class MonitorSampleThread
	{

		[DllImport("Kernel32.dll")]
		private static extern bool QueryPerformanceCounter(out long lpPerformanceCount);

		[DllImport("Kernel32.dll")]
		private static extern bool QueryPerformanceFrequency(out long lpFrequency);


		List<MonitorSignal> UpdatedSignals;
		Drive TheDrive { get; set; }
		MonitorView View { get; set; }

		Thread TheTimerThread { get; set; }
		Thread TheThread { get; set; }
		ManualResetEvent StopEvent { get; set; }
		AutoResetEvent ReadValuesEvent { get; set; }
		AutoResetEvent SignalsChangedEvent { get; set; }

		long LastCounterValue { get; set; }
		long SamplesCollectedSinceLastStop { get; set; }
		long SampleRateSum { get; set; }
		bool MonitorTriggered { get; set; }
		Stopwatch sampleRateSW = new Stopwatch();

		public MonitorSampleThread(MonitorView view)
		{
			// Only the view is set here; the drive and signal list are taken on the collector
			// thread when sampling starts.
			View = view;

			StopEvent = new ManualResetEvent(false);
			SignalsChangedEvent = new AutoResetEvent(false);
			ReadValuesEvent = new AutoResetEvent(false);
		}

		/// <summary>
		/// Starts sampling.
		/// </summary>
		/// <returns>
		/// false if it is already running
		/// </returns>
		public bool Start(int sampleInterval)
		{
			// Stop() clears TheThread, so a new start is allowed right after a stop even if the
			// old threads have not yet exited.
			if (TheThread != null) // Already running
				return false;

			MonitorTriggered = false;
			SamplesCollectedSinceLastStop = 0;
			SampleRateSum = 0;

			// A ManualResetEvent stays set after Stop(), so it must be reset here or both new
			// threads would exit on their first check.
			StopEvent.Reset();
			ReadValuesEvent.Reset();

			TheThread = new Thread(CollectSamples);
			TheThread.Name = "Monitor Sample Collector";
			TheThread.Start();

			TheTimerThread = new Thread(CollectSamplesTimer);
			TheTimerThread.Name = "Monitor Sample Timer";
			TheTimerThread.Start();

			return true;
		}

		public void Stop()
		{
			if (TheThread != null)
			{
				StopEvent.Set();
				// Wakes the collector at once instead of letting it wait out the 20 second
				// timeout.
				ReadValuesEvent.Set();
				TheThread = null;
				TheTimerThread = null;
			}
		}

		public void SignalsChanged()
		{
			SignalsChangedEvent.Set();
		}

		public void SampleIntervalChanged()
		{
			// Neither thread reads these counters here, so the reset only affects
			// SampleRateAverage.
			SamplesCollectedSinceLastStop = 0;
			SampleRateSum = 0;
		}

		private void UpdateSignals()
		{
			// A new list is built rather than cleared, so the collector never enumerates a list
			// that is being filled.
			UpdatedSignals = new List<MonitorSignal>();

			foreach (MonitorSignal ms in View.MonitorSignalGroup.MonitorSignals)
				UpdatedSignals.Add(ms);
				
			// All signals are assumed to belong to the first signal's drive; with no signals the
			// drive is null and ContinueMonitoring stops before it is used.
			if (UpdatedSignals.Count > 0)
				TheDrive = UpdatedSignals[0].ParentDrive;
			else 
				TheDrive = null;
		}

		private long QueryCounter()
		{
			long ticks = 0;
			QueryPerformanceCounter(out ticks);
			return ticks;
		}

		private long QueryFreq()
		{
			long freq = 0;
			QueryPerformanceFrequency(out freq);
			return freq;
		}

		private long SampleRateAverage()
		{
			// Integer division; with no samples collected this returns 0 rather than dividing by
			// zero.
			if (SamplesCollectedSinceLastStop > 0)
				return SampleRateSum / SamplesCollectedSinceLastStop;
			else
				return 0;
		}
		

		/// <summary>
		/// Timer thread to collect samples. Waits for SampleInterval and then
		/// calls read values
		/// </summary>
		private void CollectSamplesTimer()
		{
			long startTicks = this.QueryCounter();
			while (StopEvent.WaitOne(0, false) == false)
			{
				double elapsed = 0;
				do
				{
					// Sleeps 1 ms between checks so the wait does not spin a core; the interval is
					// reread each pass, so changes apply to the current wait.
					Thread.Sleep(1);
					// Ticks divided by ticks per second gives seconds; e.g. 3,000,000 ticks at
					// 10,000,000 per second is 0.3 s, which is 300 ms.
					elapsed = (double)(QueryCounter() - startTicks) / (double)QueryFreq();
				} while (View.SampleInterval > elapsed * 1000);

				// A timer thread replaced by a newer Start ends here without ticking.
				if (TheTimerThread != Thread.CurrentThread)
					return;

				// Restarted right after the wait ends, so time spent reading values is counted in
				// the next interval.
				startTicks = QueryCounter();
				ReadValuesEvent.Set();
			}
		}

		private void CollectSamples()
		{
			UpdateSignals();

			LastCounterValue = QueryCounter();
			// Main loop
			while (StopEvent.WaitOne(0, false) == false) // Stop not requested
			{
				// Wait, while checking stop event. Waits until "signal" by timer event or 20 second timeout
				if (ReadValuesEvent.WaitOne(20000, false) == false)
				{  // Timeout -> stop monitoring
					if (TheThread != Thread.CurrentThread) // Replaced by a newer Start
						return;
					View.Dispatcher.Invoke(DispatcherPriority.Normal, new SampleTimerStopDelegate(View.ThreadStopMonitoring));
					return;
				}
				else
				{ // Try if some signals have changed
					if (TheThread != Thread.CurrentThread) // Replaced by a newer Start
						return;
					// Checked only after a tick, so a signal change takes effect on the next
					// sample.
					if (SignalsChangedEvent.WaitOne(0, false) == true)
						UpdateSignals();

					if (ContinueMonitoring())
						ReadValues();
					else
					{ // Connection lost or no drive available
						View.Dispatcher.Invoke(DispatcherPriority.Normal, new SampleTimerStopDelegate(View.ThreadStopMonitoring));
						return;
					}
				}
			}
		} // CollectSamples()

		/// <summary>
		/// Checks if monitoring process should continue
		/// </summary>
		private bool ContinueMonitoring()
		{
			if (UpdatedSignals.Count == 0)
				return false;

			// TheDrive is not null here because the list is non-empty.
			if (TheDrive.Mode != (int)DriveMode.Online)
				return false;

			return true;
		}

		/// <summary>
		/// Read values and notifies UI thread (View)
		/// </summary>
		void ReadValues()
		{
			if (sampleRateSW.IsRunning) {
				sampleRateSW.Stop();
				// Time between the starts of two reads in ms, i.e. the real sample period, not a
				// rate.
				View.RealSampleRate = sampleRateSW.ElapsedMilliseconds;
				sampleRateSW.Reset();
			}			
			sampleRateSW.Start();

			if (TheDrive.CommunicationSettings.Model == DriveModel.New_Mode)
			{
				ReadAllAtOnce();
				return;
			}

			long now;
			double elapsed;
			double? origVal;
			string val;
			double valD;

			foreach (MonitorSignal ms in UpdatedSignals)
			{
				now = QueryCounter();
				// Elapsed time is measured per signal, so each signal gets its own timestamp on
				// the shared MonitorTime axis.
				elapsed = ((double)(now - LastCounterValue) / (double)QueryFreq()) * 1000;
				LastCounterValue = now;
				View.MonitorTime += elapsed / 1000;

				origVal = null;
				if (ms.ValueWithoutFormating != null)
					origVal = ms.ValueWithoutFormating.Value;

				val = String.Empty;
				valD = 0;
				TheDrive.ReadValueToMonitor(ms.ID, ref val);
				// A failed parse leaves valD at 0. The raw integer is scaled by the decimals, e.g.
				// "1234" with 2 decimals gives 12.34.
				double.TryParse(val, out valD);   // MDI and MF are both strings but no decimal points and numeric
				valD = valD / Math.Pow(10, ms.EditableDesimals);
				ms.SetCurrentValue(valD);

				// Plots the previous value at the new time first, giving a flat step before the
				// jump.
				if (ms.IsStepNeeded(View.LineDrawStyle) && origVal != null)
					View.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new SampleTimerNewValueDelegate(View.NewValue), ms, new object[] { View.MonitorTime, (double)origVal });

				View.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new SampleTimerNewValueDelegate(View.NewValue), ms, new object[] { View.MonitorTime, valD });

				// First sample sets the base for the derivative trigger.
				if (ms.DerivateTime == null)
				{
					ms.DerivateTime = View.MonitorTime;
					ms.DerivateValue = valD;
				}

				// Only one trigger fires per Start; later crossings are ignored until monitoring
				// restarts.
				if (ms.TriggerEnabled && origVal != null && MonitorTriggered == false)
					HandleTrigger(ms, valD, origVal);
			}
		}

		void ReadAllAtOnce()
		{
			List<clsMtr> ml = new List<clsMtr>();
			List<string> dl = new List<string>();

			foreach (MonitorSignal ms in UpdatedSignals)
				ml.Add(new clsMtr(ms.Module, ms.Table, ms.Row));

			long now = QueryCounter();
			double elapsed = ((double)(now - LastCounterValue) / (double)QueryFreq()) * 1000;
			LastCounterValue = now;
			View.MonitorTime += elapsed / 1000;
			
			// Values are matched to signals by index, so dl must follow the order of ml.
			if (TheDrive.ReadValuesToMonitor(ml, ref dl))
			{
				for (int i = 0; i < UpdatedSignals.Count; i++)
				{
					MonitorSignal ms = UpdatedSignals[i];

					double? origVal = null;
					if (ms.ValueWithoutFormating != null)
						origVal = ms.ValueWithoutFormating.Value;

					double valD = 0;
					double.TryParse(dl[i], out valD);   // MDI and MF are both strings but no decimal points and numeric
					valD = valD / Math.Pow(10, ms.EditableDesimals);
					ms.SetCurrentValue(valD);

					if (ms.IsStepNeeded(View.LineDrawStyle) && origVal != null)
						View.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new SampleTimerNewValueDelegate(View.NewValue), ms, new object[] { View.MonitorTime, (double)origVal });

					View.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new SampleTimerNewValueDelegate(View.NewValue), ms, new object[] { View.MonitorTime, (double)valD });

					if (ms.DerivateTime == null)
					{
						ms.DerivateTime = View.MonitorTime;
						ms.DerivateValue = valD;
					}

					if (ms.TriggerEnabled && origVal != null && MonitorTriggered == false)
						HandleTrigger(ms, valD, origVal);

				} // loop UpdatedSignals
			} // if (TheDrive.ReadValuesToMonitor())
		}

		void HandleTrigger(MonitorSignal signal, double newval, double? previousValue)
		{
			bool doTrigger = false;
			switch (signal.TriggerType)
			{
				case MonitorSignal.TriggerTypes.Rising:
					// A lifted comparison with null previousValue is false, so the null check only
					// repeats that.
					if (newval >= signal.TriggerLimit && previousValue < signal.TriggerLimit && previousValue != null)
						doTrigger = true;
					break;

				case MonitorSignal.TriggerTypes.Falling:
					if (newval <= signal.TriggerLimit && previousValue > signal.TriggerLimit && previousValue != null)
						doTrigger = true;
					break;

				case MonitorSignal.TriggerTypes.Derivate:
					double? elaps = View.MonitorTime - signal.DerivateTime;
					// TriggerDerivateTime is in ms and MonitorTime in s. Values are compared over
					// a window at least this long.
					if ((elaps >= signal.TriggerDerivateTime / 1000) && (elaps != null))
					{
						double measureval = Math.Abs(signal.DerivateValue - newval);
						if (measureval >= signal.TriggerLimit)
							doTrigger = true;
						else
						{
							// The window moves forward only when the change stays under the limit.
							signal.DerivateTime = View.MonitorTime;
							signal.DerivateValue = newval;
						}
					}
					break;
			}

			if (doTrigger)
			{
				MonitorTriggered = true;
				// Invoke blocks the collector until the UI has handled the trigger.
				View.Dispatcher.Invoke(DispatcherPriority.Normal, new SampleTimerTriggerDelegate(View.TriggerSignal), signal);
			}
		} // HandleTrigger

	} // class def MonitorSampleThread
}
