namespace Utils.GUI.Trending.AsyncWriter
{
    /// <summary>
    /// Log texts of the ContinuousMonitor.
    /// </summary>
    internal static class res
    {
        internal static string CMON__CAN_NOT_CONNECT_TO { get { return "Cannot connect to {0}."; } }

        internal static string CMON__DEVICE_NOT_INSERTED { get { return "The device could not be written."; } }

        internal static string CMON__PROCESS_THREAD_CLOSE_FAIL { get { return "The writer thread did not end in time and is aborted."; } }

        internal static string CMON__PROCESS_THREAD_CLOSE_FINISHED { get { return "The writer thread is closed."; } }

        internal static string CMON__PROCESS_THREAD_CLOSE_STARTED { get { return "Closing the writer thread."; } }

        internal static string CMON__QUEUE_DELETE_UPDATED { get { return "Delete queue swapped."; } }

        internal static string CMON__QUEUE_DEVICE_DELETED { get { return " devices to delete."; } }

        internal static string CMON__QUEUE_DEVICE_DELETED_FAIL { get { return "Deleting a device failed."; } }

        internal static string CMON__QUEUE_DEVICE_DELETED_FAIL2 { get { return "Deleting an item failed."; } }

        internal static string CMON__QUEUE_DEVICE_DELETE_STARTED { get { return "Deleting item "; } }

        internal static string CMON__QUEUE_DEVICE_TO_DATABASE { get { return " devices to the database."; } }

        internal static string CMON__QUEUE_DEVICE_UPDATED { get { return " general infos to update."; } }

        internal static string CMON__QUEUE_DEVICE_UPDATED_FAIL { get { return "Updating the general info failed."; } }

        internal static string CMON__QUEUE_HISTORY_TO_DATABASE { get { return " samples to the database."; } }

        internal static string CMON__QUEUE_HISTORY_UPDATED { get { return "Insert queue swapped."; } }

        internal static string CMON__QUEUE_OBJECT_TO_DATABASE { get { return "Writing "; } }

        internal static string CMON__QUEUE_OBJECT_UPDATED { get { return "Updating: "; } }

        internal static string CMON__QUEUE_SIGNAL_TO_DATABASE { get { return " signals to the database."; } }

        internal static string CMON__QUEUE_SIGNAL_UPDATED { get { return " signals to update."; } }

        internal static string CMON__QUEUE_SIGNAL_UPDATED_FAIL { get { return "Updating the signals failed."; } }

        internal static string CMON__QUEUE_TABLEREQUEST_TO_DATABASE { get { return " events to the database."; } }

        internal static string CMON__QUEUE_UPDATE_UPDATED { get { return "Update queue swapped."; } }

        internal static string CMON__SEMANTIC_NOT_INSTALLED { get { return "The recording could not be set up."; } }

        internal static string CMON__SESSION_IS_NULL { get { return "No session to write to."; } }

        internal static string CMON__SIGNAL_NOT_INSERTED { get { return "The signal could not be written: "; } }

        internal static string CMON__SKIP_PROCESS_OPERATIONS { get { return "Inserts are pending, updates and deletes wait for the next pass."; } }

        internal static string CMON__TEMPORARY_LOST { get { return "The session is not reachable."; } }

        internal static string CMON__THREAD_ABORT { get { return "The writer thread was aborted: "; } }

        internal static string CMON__THREAD_NAME { get { return "ContinuousMonitor writer"; } }

        internal static string CMON__TIMEOUT { get { return "Writing timed out."; } }
    }
}
