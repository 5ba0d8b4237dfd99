using Recording.Models;

namespace App.Drives
{
    /// <summary>
    /// Where a data snapshot of the chart is written: the snapshot file and the writer of its
    /// trend data.
    /// </summary>
    public interface ITargetSource
    {
        /// <summary>
        /// Prepares the snapshot file; false when it cannot be made.
        /// </summary>
        bool SnapToFile(string file, string description, out SnapshotSource snapshot, bool overwrite);

        /// <summary>
        /// The writer that puts the chart's data into the snapshot.
        /// </summary>
        ISession ConvertOverlayOptionsDataBack(SnapshotSource snapshot, bool overwrite);
    }

    /// <summary>
    /// A snapshot file made by an ITargetSource.
    /// </summary>
    public class SnapshotSource
    {
        public SnapshotSource(string path, string description)
        {
            Path = path;
            Description = description;
        }

        public string Path { get; private set; }

        public string Description { get; private set; }
    }
}
