using System.Collections.Generic;
using Callbacks;

namespace Recording.Models
{
    /// <summary>
    /// Where a ContinuousMonitor writes a recording.
    /// </summary>
    public interface ISession
    {
        bool IsInstalled { get; }
        string ConnectionString { get; }
        bool Connect();
        /// <summary>
        /// Stores the facts of the recording; afterwards the session takes devices, signals and samples.
        /// </summary>
        bool Install(GeneralInfo general);
        bool Insert(IDevice device);
        bool Insert(SignalContext signal);
        bool Insert(IList<SignalContext> signals);
        bool Insert(IList<SamplePoint> points);
        bool Insert(IList<DataItem> items);
        bool Update(GeneralInfo general);
        bool Update(IList<SignalContext> signals);
        bool Delete(IDevice device);
        bool Delete(DataItem item);
        void Close();
    }
}
