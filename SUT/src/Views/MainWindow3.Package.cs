namespace App
{
    /// <summary>
    /// The package step of the support export.
    /// </summary>
    public partial class MainWindow3
    {
        /// <summary>
        /// Packs the collected files into the support package; packagePath stays empty when that
        /// fails.
        /// </summary>
        private void CreatePackage()
        {
            try
            {
                packagePath = ExportFiles.CreatePackage(this.tempCreationPath, AppInfo.GetProductName());
            }
            catch (System.Exception ex)
            {
                packagePath = string.Empty;
                Dialogs.Report(new ErrorInfo(Text.Translate("Creating the support package failed: ") + Text.Sanitize(ex.Message), ErrorInfo.Level.Error));
            }
        }
    }
}
