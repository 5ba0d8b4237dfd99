using System;
using System.Collections.Generic;

namespace RENBERA.Services.Workspace
{
    /// <summary>
    /// A workspace as saved: its objects, its property values and its child workspaces.
    /// </summary>
    [Serializable]
    public class WorkspaceContainer
    {
        public WorkspaceContainer(IList<WorkspaceObjectContainer> workspaceObjects, Dictionary<string, object> properties)
        {
            WorkspaceObjects = workspaceObjects;
            Properties = properties;
        }

        public IList<WorkspaceObjectContainer> WorkspaceObjects { get; private set; }

        public Dictionary<string, object> Properties { get; private set; }

        public List<WorkspaceContainer> Children { get; set; }
    }
}
