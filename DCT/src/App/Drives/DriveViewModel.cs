/*
 * Wraps a Drive for data binding, exposing its name, a ready flag, a status text and whether
 * comparing is allowed. Status does the main work: while the drive is not ready it queries the
 * drive's state, updating Ready and the stored status as it goes. Once ready, it returns either
 * the ready text or a progress text with counts from the DownloadBuffer. The drive's ReadyEvent
 * re-raises PropertyChanged so bound views read these values again.
 */
namespace App.Drives {
    using System;
    using System.ComponentModel;
    using System.Windows;
    using GalbeVan;

    internal class DriveViewModel : INotifyPropertyChanged {
        private bool ready;
        private Drive drive;
        private DownloadBuffer download;
        /// <summary>
        /// Both translated texts are read once here; Status reuses them on every read.
        /// </summary>
        public DriveViewModel(Drive drive, DownloadBuffer download) {
            this.download = download;
            this.progressText = AppSettings.MessageCatalog.Translate(StringPool.ReadString(0x10D3F));
            this.readyText = AppSettings.MessageCatalog.Translate(StringPool.ReadString(0x10D64));
            this.drive = drive;
            // Subscribing keeps the view model informed when the drive reports readiness, without
            // polling.
            this.drive.ReadyEvent += this.OnDriveReady;
        }
        private void OnDriveReady() {
            if (PropertyChanged != null) {
                // The property name comes from the string pool, so the view refreshes whichever
                // binding matches it.
                PropertyChanged(this, new PropertyChangedEventArgs(StringPool.ReadString(0x10D21)));
            }
        }
        public System.String Name {
            get { return this.drive.DriveName; }
        }
        public bool Ready {
            get { return this.ready; }
            set { this.ready = value; }
        }
        public System.String Status {
            set { this.status = value; }
            get {
                if (Ready) {
                    this.Status = this.readyText;

                    // Progress is shown only while the download holds more items than the pooled
                    // threshold.
                    if ((download.TotalItems > ConstantPool.ReadInt32(0x4764))) {
                        // The placeholder is replaced by done count, separator, total: TotalItems
                        // 10 and RemainingItems 4 give "6", the separator, then "10".
                        return this.progressText.Replace(StringPool.ReadString(0x10D2E), download.TotalItems - download.RemainingItems + StringPool.ReadString(0x6D1F) + download.TotalItems);
                    }
                    else {
                        return this.readyText;
                    }
                }
                else {
                    System.String state = String.Empty;

                    // The drive is cast to DriveKey to find its window, and the presence of a
                    // trend overwriting view selects which command queries the state.
                    if (((MainWindow3)Application.Current.MainWindow).WindowManager.Windows[(DriveKey)this.drive].TrendOverwritingView == null) {
                        // The success flag becomes 1 or 0 and is compared with a pooled value, so
                        // Ready is set only when they match.
                        Ready = ((this.drive.GetState((Drive.DriveCommand)ConstantPool.ReadInt32(0x4768), ref state) ? 1 : 0) == ConstantPool.ReadInt32(0x476C));

                        this.Status = state;
                    }
                    else {
                        Ready = ((this.drive.GetState((Drive.DriveCommand)ConstantPool.ReadInt32(0x4770), ref state) ? 1 : 0) == ConstantPool.ReadInt32(0x4774));

                        this.Status = state;
                    }

                    return this.status;
                }
            }
        }
        public System.String CompareText {
            get { return AppSettings.MessageCatalog.Translate(StringPool.ReadString(0x1907)); }
        }
        public bool CompareEnabled {
            get {
                // Requires a connection type other than the pooled one and a root group loaded
                // from the drive; each branch's result is itself a pooled constant.
                return ((int)this.drive.CommunicationSettings.ConnectionType != ConstantPool.ReadInt32(0x4778) && this.drive.RootGroup.GroupLoadedFromDrive) ? ((System.Boolean)(ConstantPool.ReadInt32(0x477C) != 0)) : ((System.Boolean)(ConstantPool.ReadInt32(0x4780) != 0));
            }
        }

        public Drive DriveObject {
            get { return this.drive; }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private System.String status = String.Empty;
        private System.String readyText = String.Empty;
        private System.String progressText = String.Empty;
    }
}
