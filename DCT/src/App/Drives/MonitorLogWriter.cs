/*
 * Stores monitored signal samples as raw binary pairs of doubles, one file per signal in a given
 * folder, and reads such files back as points sorted by X. OpenWriter must come before WritePoint
 * for a signal, since WritePoint drops samples for signals with no open writer. CloseWriter closes
 * a signal's stream and removes its entry, so later writes for it are ignored until it is opened
 * again.
 */
namespace App.Drives {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.IO;
    using System.Windows;
    using DCT.Monitoring;

internal class MonitorLogWriter {
    private System.String folder;
    private System.Collections.Generic.Dictionary<DCT.Monitoring.MonitorSignal, System.IO.BinaryWriter> writers;

    public MonitorLogWriter(System.String folder) {
        this.folder = folder;

        this.writers = new System.Collections.Generic.Dictionary<DCT.Monitoring.MonitorSignal, System.IO.BinaryWriter>();

        // CreateDirectory also succeeds when the folder already exists.
        System.IO.DirectoryInfo directory = System.IO.Directory.CreateDirectory(folder);

        System.String maxSizeMb = AppSettings.AppConfig.MonitorOptions.FileMaxSizeMb.ToString();
    }

    public bool IsEnabled() {
        return (ConstantPool.ReadInt32(0x4784) != 0);
    }

    public void OpenWriter(DCT.Monitoring.MonitorSignal signal) {
        // The file name comes from the signal's hash code plus a pooled suffix, and
        // FileMode.Create empties any existing file of that name. Opening the same signal again
        // replaces its dictionary entry.
        System.IO.FileStream stream = new System.IO.FileStream(System.IO.Path.Combine(folder, signal.GetHashCode().ToString() + StringPool.ReadString(0x10D89)), System.IO.FileMode.Create);
        System.IO.BinaryWriter writer = new System.IO.BinaryWriter(stream);
        this.writers[signal] = writer;

    }

    public void CloseWriter(DCT.Monitoring.MonitorSignal signal) {
        if (this.writers.ContainsKey(signal)) {
            System.IO.BinaryWriter writer = this.writers[signal];

            writer.Close();

            System.Boolean removed = this.writers.Remove(signal);
        }
    }
    public void WritePoint(DCT.Monitoring.MonitorSignal signal, System.Double x, System.Double y) {
        if (this.writers.ContainsKey(signal)) {
            System.IO.BinaryWriter writer = this.writers[signal];
            // Each sample takes 16 bytes, with X first, which is the order LoadPoints reads back.
            writer.Write(x);
            writer.Write(y);
        }
    }

    public static System.Collections.Generic.List<System.Windows.Point> LoadPoints(System.String path) {
        System.Collections.Generic.List<System.Windows.Point> points = new System.Collections.Generic.List<System.Windows.Point>();

        // A missing file gives an empty list instead of an error.
        if (System.IO.File.Exists(path)) {
            using (System.IO.FileStream stream = new System.IO.FileStream(path, System.IO.FileMode.Open, System.IO.FileAccess.Read)) {
                using (System.IO.BinaryReader reader = new System.IO.BinaryReader(stream)) {
                    // Pairs are read until the end of the stream. A trailing chunk shorter than 8
                    // bytes makes ReadDouble throw EndOfStreamException.
                    while (reader.BaseStream.Position < reader.BaseStream.Length) {
                        System.Double x = reader.ReadDouble();

                        System.Double y = reader.ReadDouble();

                        points.Add(new System.Windows.Point(x, y));
                    }
                }
            }
        }

        // Samples are ordered by X regardless of write order: (3,1) then (1,2) comes back as
        // (1,2), (3,1).
        return points.OrderBy<System.Windows.Point, System.Double>(point => point.X).ToList<Point>();
    }
}
}
