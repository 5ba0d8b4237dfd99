/*
 * Implementers open the project whose file name OpenMRUProject passes them.
 */
namespace RendaNia
{
    public interface IMRUProjectsClient
    {
        void OpenMRUProject(string filename);
    }
}
