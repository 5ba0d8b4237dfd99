namespace RENBERA.Utils.Core
{
    /// <summary>
    /// Makes the workspace objects of one kind.
    /// </summary>
    public interface IWorkspaceObjectFactory
    {
        string Name { get; }

        IWorkspaceObject GetNewWorkspaceObjectInstance();
    }
}
