using System;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace RendaNia
{
    /// <summary>
    /// Slider that tells apart moving the thumb from settling on a value: SliderMovingEvent
    /// comes while the thumb is dragged, SliderStoppedEvent when the drag ends or the value is
    /// changed by a click or a key.
    /// </summary>
    public class FrequencySlider : Slider
    {
        public delegate void FreqSliderEvent(object sender, EventArgs e);

        public event FreqSliderEvent SliderMovingEvent;
        public event FreqSliderEvent SliderStoppedEvent;

        protected override void OnThumbDragDelta(DragDeltaEventArgs e)
        {
            base.OnThumbDragDelta(e);
            Raise(SliderMovingEvent);
        }

        protected override void OnThumbDragCompleted(DragCompletedEventArgs e)
        {
            base.OnThumbDragCompleted(e);
            Raise(SliderStoppedEvent);
        }

        protected override void OnIncreaseLarge()
        {
            base.OnIncreaseLarge();
            Raise(SliderStoppedEvent);
        }

        protected override void OnDecreaseLarge()
        {
            base.OnDecreaseLarge();
            Raise(SliderStoppedEvent);
        }

        protected override void OnIncreaseSmall()
        {
            base.OnIncreaseSmall();
            Raise(SliderStoppedEvent);
        }

        protected override void OnDecreaseSmall()
        {
            base.OnDecreaseSmall();
            Raise(SliderStoppedEvent);
        }

        protected override void OnMaximizeValue()
        {
            base.OnMaximizeValue();
            Raise(SliderStoppedEvent);
        }

        protected override void OnMinimizeValue()
        {
            base.OnMinimizeValue();
            Raise(SliderStoppedEvent);
        }

        private void Raise(FreqSliderEvent handler)
        {
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}
