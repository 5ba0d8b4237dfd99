namespace App.Utilities
{
    /// <summary>
    /// Settings sent to the other end during the HMI communication handshake.
    /// </summary>
    public interface CommSettings
    {
        /// <summary>
        /// Description that identifies the task.
        /// </summary>
        string Description { get; }

        /// <summary>
        /// Comparer function that decides whether this object is the same as the other object.
        /// </summary>
        bool HasSameDescription(CommSettings other);
    }
}
