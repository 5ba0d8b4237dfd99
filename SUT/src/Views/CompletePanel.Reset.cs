namespace App
{
    public partial class CompletePanel
    {
        /// <summary>
        /// Back to the texts shown before a run.
        /// </summary>
        public void Reset()
        {
            if (this.statusUpdateTimer != null)
            {
                this.statusUpdateTimer.Stop();
            }
            SetStatusMessage();
        }
    }
}
