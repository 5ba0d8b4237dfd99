using System;
using System.Collections.Generic;
using RENBERA.Utils.Core;

namespace RENBERA.Services.Workspace
{
    /// <summary>
    /// Creates the workspaces, knows the factories of their objects, and saves and opens a tree
    /// of workspaces.
    /// </summary>
    public class WorkspaceManager
    {
        private readonly List<IWorkspaceObjectFactory> factories;
        private readonly Func<WorkspaceBase> newWorkspace;

        public WorkspaceManager(IEnumerable<IWorkspaceObjectFactory> factories, Func<WorkspaceBase> newWorkspace)
        {
            this.factories = new List<IWorkspaceObjectFactory>(factories);
            this.newWorkspace = newWorkspace;
        }

        public IEnumerable<IWorkspaceObjectFactory> WorkspaceObjectFactories
        {
            get { return factories; }
        }

        /// <summary>
        /// A new workspace, added to the parent's workspaces when there is a parent.
        /// </summary>
        public WorkspaceBase CreateWorkspace(WorkspaceBase parent)
        {
            WorkspaceBase workspace = newWorkspace();
            workspace.WSManager = this;
            if (parent != null)
                parent.Workspaces.Add(workspace);
            return workspace;
        }

        public void Save(WorkspaceBase workspace, string filePath)
        {
            workspace.Save(filePath);
        }

        /// <summary>
        /// A new workspace filled from the file.
        /// </summary>
        public WorkspaceBase Open(string filePath)
        {
            WorkspaceBase workspace = CreateWorkspace(null);
            workspace.Open(filePath);
            return workspace;
        }
    }
}
