/*
 * Nested helpers for DataloggerView: closures that carry the view and state into callbacks, a
 * helper that sets a WPF DispatcherFrame's Continue flag, a result delegate and a polling-level
 * enum.
 */
using App.Drives;

namespace DCT
{
	public partial class DataloggerView : LiveUserControlBase
	{
		private sealed class PollingClosure
		{
			public bool IsPrinting;

			public DataloggerView Owner;

			/// <summary>
			/// Chooses one of two language-file captions by IsPrinting, appends a separator and the
			/// current time, and adds a splitter to the owner's monitor.
			/// </summary>
			public void UpdateStatus()
			{
				if (this.IsPrinting)
				{
					this.Owner.Monitor.AddAxisSplitter(this.Owner.pollIntervalSeconds, System.DateTime.Now, string.Concat(
						App.Language.GetValueFromLanguageFileByID(StringPool.ReadString(54906)),
						StringPool.ReadString(12027),
						System.DateTime.Now.ToLongTimeString()), (ConstantPool.ReadInt32(31287) != 0));
				}
				else
				{
					this.Owner.Monitor.AddAxisSplitter(this.Owner.pollIntervalSeconds, System.DateTime.Now, string.Concat(
						App.Language.GetValueFromLanguageFileByID(StringPool.ReadString(93139)),
						StringPool.ReadString(12027),
						System.DateTime.Now.ToLongTimeString()), (ConstantPool.ReadInt32(31291) != 0));
				}
				// Recorded after the splitter, so lastPollTime marks this poll.
				this.Owner.lastPollTime = System.DateTime.Now;
			}
		}

		/// <summary>
		/// Carries a settings update from the logger's thread to the UI thread, where the view
		/// reloads its signals from it.
		/// </summary>
		private sealed class DispatchClosure
		{
			public global::DataLogger.DLSettings Signal;

			public DataloggerView View;

			public void Apply()
			{
				this.View.ReloadSettings(this.Signal);
			}
		}

		private sealed class DispatcherPump
		{
			public System.Windows.Threading.DispatcherFrame Frame;

			public DispatcherPump()
			{
			}

			/// <summary>
			/// Its signature fits a DispatcherOperationCallback; Frame must be assigned before it
			/// runs.
			/// </summary>
			public object ExitFrame(object state)
			{
				this.Frame.Continue = (ConstantPool.ReadInt32(31295) != 0);
				return null;
			}
		}

		public delegate void ResultHandler(global::DataLogger.DLObjectInterface.StatusAndSignalValues ret);

		public enum PollingState
		{
			Low = 0,
			Normal = 1,
			High = 2
		}
	}
}
