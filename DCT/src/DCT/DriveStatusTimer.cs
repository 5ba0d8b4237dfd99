/*
 * Polls motor status on a background thread. Each pass copies the drive manager's list and calls
 * GetMotorStatus on every drive that is online and in Online mode, sleeping between drives so that
 * one pass takes about 1654 ms. Start creates and starts a new thread, and Stop aborts the thread
 * created by the most recent Start.
 */
using System;
using System.Threading;
using GalbeVan;
using System.Collections.Generic;

namespace DCT
{
    /// <summary>
    /// Periodically requests the motor status from the online drives
    /// </summary>
    public class DriveStatusTimer
    {
        private Thread m_timerThread = null;

        private DriveManager m_driveManager = null;
        private int m_timerSleepTimeMs = 1654;

        //-------------------------------------------------------
        //           Constructors
        //-------------------------------------------------------

        public DriveStatusTimer(DriveManager driveManager)
        {
            m_driveManager = driveManager;
        }

        protected void UpdateDriveStatusThread(object main)
        {
            while (true)
            {
                List<Drive> drives = new List<Drive>();

                // The list is copied under a lock on the collection, so the status calls run
                // outside the lock while other threads may change the list.
                lock (m_driveManager.Drives)
                {
                    drives = new List<Drive>(m_driveManager.Drives);
                }

                foreach (Drive drv in drives)
                {
                    if (drv != null)
                    {
                        if (drv.IsOnline && drv.Mode == (int)DriveMode.Online)
                        {   // Request motor status from the drive
                            drv.GetMotorStatus();
                        }
                    }

                    // The period is split evenly across the drives with integer division: with 3
                    // drives each sleep is 1654 / 3 = 551 ms. This sleep runs once per entry, null
                    // entries included.
                    Thread.Sleep(m_timerSleepTimeMs / drives.Count);
                }

                // Without this sleep, an empty list would make the loop spin without ever pausing.
                if (drives.Count == 0) Thread.Sleep(m_timerSleepTimeMs); // if no drives found, sleep periodically
            }
        }

        public void Start(MainWindow main)
        {
            m_timerThread = new Thread(new ParameterizedThreadStart(UpdateDriveStatusThread));
            m_timerThread.Start(main);
        }

        public void Stop()
        {
            m_timerThread.Abort();
        }
    }
}
