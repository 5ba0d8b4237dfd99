using System.Collections.Generic;
using System.Threading;
using GalbeVan;

namespace App.Drives
{
  /// <summary>
  /// Polls the online drives on a background thread
  /// </summary>
  public class DriveMonitor
  {
    /// <summary>   
    /// Constructor
    /// </summary>
    public DriveMonitor(DriveCollection driveCollection)
    {
      drives = driveCollection;
    }

    /// <summary>
    /// Worker method
    /// </summary>
    /// <param name="window"></param>
    protected void PollDrives(object window)
    {
      // Loop
      while (true)
      {
        // Copy the list of drives for thread safety
        List<Drive> driveList = new List<Drive>();
        // Holding the lock only while copying keeps the slow polling below from blocking writers
        // of the collection.
        lock (drives.Drives)
        {
          driveList =
            new List<Drive>(drives.Drives);
        }

        // Poll the drives different to null
        foreach (Drive drive in driveList)
        {
          // Null entries are skipped but still take their share of the sleep.
          if (drive != null)
          {
            if (drive.IsOnline)
            {
              // Only online drives in this one mode are polled; the read result is not used.
              if (drive.Mode == ConstantPool.ReadInt32(15368))
              {
                bool flag = drive.ReadStatus();
              }
            }
          }

          // Sleep between each drive
          Thread.Sleep(interval / driveList.Count);
        }

        // Nothing to do, sleep a bit
        if (driveList.Count == 0)
        {
          // Prevents a busy loop while no drives are connected.
          Thread.Sleep(interval);
        }
      }
    }

    /// <summary>
    /// Start the thread
    /// </summary>
    public void Start(MainWindow3 window)
    {
      // Create thread
      thread = new Thread(new ParameterizedThreadStart(PollDrives));
      thread.Start(window);
    }

    /// <summary>
    /// Stop the thread
    /// </summary>
    public void Stop()
    {
      // Aborting throws inside the worker wherever it is, including mid-read; calling Stop before
      // Start throws because no thread exists yet.
      thread.Abort();
    }

    /// <summary>
    /// Thread instance
    /// </summary>
    private Thread thread;

    /// <summary>
    /// Drives to poll
    /// </summary>
    private DriveCollection drives;

    /// <summary>
    /// Interval time in milliseconds
    /// </summary>
    private int interval = ConstantPool.ReadInt32(15372);
  }
}
