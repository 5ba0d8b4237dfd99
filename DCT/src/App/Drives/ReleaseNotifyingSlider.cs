/*
 * Defines a slider that raises Released whenever a left or right mouse button or a key is released
 * over it. A subclass also copies a Progress value onto a ProgressBar found in its template. The
 * event delegates live in private fields so the overrides can invoke them directly.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace App.Drives {
	/// <summary>
	/// Slider that raises Released when a mouse button or a key is released on it.
	/// </summary>
	public class ReleaseNotifyingSlider : Slider {

		public delegate void ReleaseHandler(object sender, EventArgs e);
		private ReleaseHandler _mouseReleased;
		public event ReleaseHandler Released {
			add {
				this._mouseReleased += value;
			}
			remove {
				this._mouseReleased -= value;
			}
		}

		private ReleaseHandler _committed;
		public event ReleaseHandler Committed {
			add {
				this._committed += value;
			}
			remove {
				this._committed -= value;
			}
		}

		public ReleaseNotifyingSlider() {
			// handledEventsToo is true because the slider's parts can mark left-button-up as
			// handled, and a normal handler would then miss it.
			this.AddHandler(Slider.MouseLeftButtonUpEvent, new MouseButtonEventHandler(slider_MouseLeftButtonUp), true);
		}

		protected override void OnMouseRightButtonUp(MouseButtonEventArgs e) {
			if (_mouseReleased != null) {
				// Handlers receive null EventArgs, so they must not read e.
				_mouseReleased(this, null);
			}
			base.OnMouseRightButtonUp(e);
		}

		private void slider_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
			if (_mouseReleased != null) {
				_mouseReleased(this, null);
			}
		}

		protected override void OnKeyUp(KeyEventArgs e) {
			if (this._mouseReleased != null) {
				_mouseReleased(this, null);
			}

			base.OnKeyUp(e);
		}
	}
}

namespace App.Drives {
	/// <summary>
	/// Slider that shows a progress bar in its track.
	/// </summary>
	public class ProgressSlider : ReleaseNotifyingSlider {
		ProgressBar progressBar;

		public ProgressSlider()
			: base() {
		}

		public override void OnApplyTemplate() {
			base.OnApplyTemplate();

			// Looks up the template part named PART_TrackBar. If it is absent, the previous
			// reference is kept, and Progress does nothing while that reference is null.
			ProgressBar progressBar = this.GetTemplateChild("PART_TrackBar") as ProgressBar;
			if (progressBar != null) {
				this.progressBar = progressBar;
			}
		}

		/// <summary>
		/// Sets the progress bar's position
		/// </summary>
		public double Progress {
			// Write-only: a value set before the template is applied is dropped, not stored.
			set {
				if (this.progressBar != null) {
					this.progressBar.Value = value;
				}
			}
		}
	}
}
