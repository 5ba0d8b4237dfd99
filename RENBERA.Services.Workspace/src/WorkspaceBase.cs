/*
 * A workspace keeps a list of workspace objects and a list of child workspaces, and converts this
 * tree to a WorkspaceContainer for binary save and back. Saving walks CreateWorkSpaceContainer
 * down the tree, recording each object's factory name and its properties marked with
 * WorkspacePropertyAttribute. Opening reverses this, rebuilding each object from the manager's
 * factory of that name and getting child workspaces from the manager. WSManager must be set before
 * creating objects, opening or listing factories, because each of these goes through it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RENBERA.Utils.Core;
using RENBERA.Utils.Services.Logging;
using RENBERA.Utils.Services.Reflection;
using RENBERA.Utils.Services.Serialization;
namespace RENBERA.Services.Workspace
{
    public abstract class WorkspaceBase
    {
        /// <summary>
        /// Only code in the same assembly can assign the manager, and only this class reads it
        /// back.
        /// </summary>
        internal WorkspaceManager WSManager { private get; set; }

        private ILogger _logger = LogManager.GetLogger();

        //Workspace objects
        private List<IWorkspaceObject> _workspaceObjects = new List<IWorkspaceObject>();

        /// <summary>
        /// Each read builds a new snapshot list, so changing the returned list does not touch the
        /// objects. Assigning does not clear existing objects; it appends one new object per
        /// container.
        /// </summary>
        private IList<WorkspaceObjectContainer> _workspaceObjectContainers
        {
            get
            {
                var wsObjContainers = new List<WorkspaceObjectContainer>();
                foreach (var wsObj in _workspaceObjects)
                {
                    wsObjContainers.Add(new WorkspaceObjectContainer(wsObj.Factory.Name, wsObj.GetPropertyValuesWithAttribute<WorkspacePropertyAttribute>()));
                }
                return wsObjContainers;
            }
            set
            {
                foreach (var container in value)
                {
                    CreateWorkspaceObject(container);
                }
            }
        }

        private IWorkspaceObject CreateWorkspaceObject(WorkspaceObjectContainer container)
        {
            _logger.DebugWithFormat("Created workspace object {0}.", container.Name);
            // Single throws unless exactly one factory has this name, so saved names must match
            // one registered factory each.
            var wsObjFactory = WSManager.WorkspaceObjectFactories.Single(f => f.Name == container.Name);
            var wsObj = wsObjFactory.GetNewWorkspaceObjectInstance();
            // Saved property values are applied to the new instance before it joins the list.
            wsObj.SetPropertyValues(container.Properties);
            _workspaceObjects.Add(wsObj);
            return wsObj;
        }
        public IWorkspaceObject CreateWorkspaceObject(string workspaceObjectName)
        {
            _logger.DebugWithFormat("Created workspace object {0}.", workspaceObjectName);
            var wsObjFactory = WSManager.WorkspaceObjectFactories.Single(f => f.Name == workspaceObjectName);
            var wsObj = wsObjFactory.GetNewWorkspaceObjectInstance();
            _workspaceObjects.Add(wsObj);
            return wsObj;
        }

        /// <summary>
        /// Returns false when the object is not in this workspace's list.
        /// </summary>
        public bool RemoveWorkspaceObject(IWorkspaceObject wsObj)
        {
            if (_workspaceObjects.Contains(wsObj))
                return _workspaceObjects.Remove(wsObj);
            return false;
        }

        //Workspaces
        private List<WorkspaceBase> _workspaces = new List<WorkspaceBase>();
        public List<WorkspaceBase> Workspaces
        {
            get
            {
                return _workspaces;
            }
            set
            {
                _workspaces = value;
            }
        }

        public List<IWorkspaceObject> WorkspaceObjects
        {
            get
            {
                return _workspaceObjects;
            }
        }
        public IList<IWorkspaceObjectFactory> WorkspaceObjectFactories
        {
            get
            {
                // ToList copies the factories into a new list, so adding to or removing from the
                // result leaves the manager's collection unchanged.
                return WSManager.WorkspaceObjectFactories.ToList<IWorkspaceObjectFactory>();
            }
        }
        internal void Save(string filePath)
        {
            var container = CreateWorkSpaceContainer();
            BinarySerializationHelper.Save(filePath, container);
        }

        internal void Open(string filePath)
        {
            var container = BinarySerializationHelper.Open<WorkspaceContainer>(filePath);
            OpenWorkspaceContainer(container);
        }

        internal void OpenWorkspaceContainer(WorkspaceContainer container)
        {
            //Workspace objects
            _workspaceObjectContainers = container.WorkspaceObjects;

            //Workspace properties
            this.SetPropertyValues(container.Properties);
            // A container without children is allowed; then no child workspaces are created.
            if (container.Children != null)
            {
                foreach (var child in container.Children)
                {
                    // Each child container gets a new workspace from the manager, with this
                    // workspace passed in, which is then filled recursively from that child.
                    var workspace = WSManager.CreateWorkspace(this);

                    //Serialization
                    workspace.OpenWorkspaceContainer(child);
                }
            }
        }

        /// <summary>
        /// Recursion follows the child workspace tree, so a tree of depth three produces containers
        /// nested three levels deep.
        /// </summary>
        internal WorkspaceContainer CreateWorkSpaceContainer()
        {
            //Workspace properties
            var wsProperties = this.GetPropertyValuesWithAttribute<WorkspacePropertyAttribute>();

            var wsContainer = new WorkspaceContainer(_workspaceObjectContainers, wsProperties);
            // Workspaces can be set to null, and in that case Children is left unset.
            if (_workspaces != null)
            {
                wsContainer.Children = new List<WorkspaceContainer>();
                foreach (var ws in _workspaces)
                {
                    wsContainer.Children.Add(ws.CreateWorkSpaceContainer());
                }
            }
            return wsContainer;
        }
    }
    /// <summary>
    /// Only properties carrying this marker are written into containers and restored from them.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class WorkspacePropertyAttribute : Attribute
    {
    }
}
