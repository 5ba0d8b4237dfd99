/*
 * Gives drive-state listeners read access to a tab manager and a drive collection.
 */
namespace App.Drives {
    public interface IDriveStateListener {
        TabManager WindowManager { get; }
        DriveCollection DriveManager { get; }
    }
}
