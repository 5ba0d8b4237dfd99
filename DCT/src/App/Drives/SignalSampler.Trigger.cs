namespace App.Drives
{
    partial class SignalSampler
    {
        /// <summary>
        /// Checks a channel's new sample against its trigger. At the first hit the sampler counts
        /// as triggered (no further checks) and a break point marks the sample's time.
        /// </summary>
        private void CheckTrigger(ChannelSettings channel, double value, double? previousValue)
        {
            bool hit = false;
            switch (channel.TriggerType)
            {
                case TriggerKind.RisingEdge:
                    hit = previousValue.Value < channel.TriggerLimit && value >= channel.TriggerLimit;
                    break;
                case TriggerKind.FallingEdge:
                    hit = previousValue.Value > channel.TriggerLimit && value <= channel.TriggerLimit;
                    break;
                case TriggerKind.Derivative:
                    // The slope is taken from the reference sample once TriggerDerivateTimeSec has
                    // passed; the reference then moves on to this sample. Sample times are in ms.
                    double elapsed = (sampleTimeSec - channel.DerivateTimeSec.Value) / 1000.0;
                    if (elapsed >= channel.TriggerDerivateTimeSec && elapsed > 0)
                    {
                        double slope = (value - channel.TriggerDerivateValue) / elapsed;
                        hit = System.Math.Abs(slope) >= channel.TriggerLimit;
                        channel.DerivateTimeSec = sampleTimeSec;
                        channel.TriggerDerivateValue = value;
                    }
                    break;
            }

            if (hit)
            {
                MonitorTriggered = true;
                dataSource.AddTriggerBreakPoint(channel, sampleTimeSec);
            }
        }
    }
}
