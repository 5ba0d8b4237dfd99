/*
 * Implementers open the file whose name OpenMRUFile passes them.
 */
namespace RendaNia
{
    public interface IMRUFilesClient
    {
        void OpenMRUFile(string filename);

    }
}
