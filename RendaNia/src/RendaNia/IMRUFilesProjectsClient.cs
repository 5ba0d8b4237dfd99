/*
 * Combines the OpenMRUFile and OpenMRUProject callbacks, each taking a file name.
 */
namespace RendaNia
{
    public interface IMRUFilesProjectsClient
    {
        void OpenMRUFile(string filename);
        void OpenMRUProject(string filename);
    }
}
