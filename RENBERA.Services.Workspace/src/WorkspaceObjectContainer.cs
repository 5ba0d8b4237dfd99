using System;
using System.Collections.Generic;

namespace RENBERA.Services.Workspace
{
    /// <summary>
    /// A workspace object as saved: its factory's name and its property values.
    /// </summary>
    [Serializable]
    public class WorkspaceObjectContainer
    {
        public WorkspaceObjectContainer(string name, Dictionary<string, object> properties)
        {
            Name = name;
            Properties = properties;
        }

        public string Name { get; private set; }

        public Dictionary<string, object> Properties { get; private set; }
    }
}
