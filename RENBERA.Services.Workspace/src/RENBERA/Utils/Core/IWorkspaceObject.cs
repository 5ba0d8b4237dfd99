namespace RENBERA.Utils.Core
{
    /// <summary>
    /// An object kept in a workspace; its properties marked WorkspaceProperty are saved with it.
    /// </summary>
    public interface IWorkspaceObject
    {
        /// <summary>
        /// The factory that made the object, by whose name it is made again when a workspace opens.
        /// </summary>
        IWorkspaceObjectFactory Factory { get; }
    }
}
