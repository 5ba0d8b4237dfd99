using RENBERA.Services.Workspace;
using RENBERA.Utils.Core;
using Xunit;

namespace DCT.Tests.Trending
{
    public class WorkspaceTests
    {
        private class TrendWorkspace : WorkspaceBase
        {
        }

        private class TrendObject : IWorkspaceObject
        {
            public IWorkspaceObjectFactory Factory { get; set; }
        }

        private class TrendObjectFactory : IWorkspaceObjectFactory
        {
            public string Name { get { return "Trend"; } }

            public IWorkspaceObject GetNewWorkspaceObjectInstance()
            {
                return new TrendObject { Factory = this };
            }
        }

        [Fact]
        public void CreatesAndRemovesWorkspaceObjects()
        {
            var manager = new WorkspaceManager(new[] { new TrendObjectFactory() }, () => new TrendWorkspace());
            WorkspaceBase workspace = manager.CreateWorkspace(null);

            IWorkspaceObject trend = workspace.CreateWorkspaceObject("Trend");
            Assert.Same(trend, Assert.Single(workspace.WorkspaceObjects));
            Assert.True(workspace.RemoveWorkspaceObject(trend));
            Assert.Empty(workspace.WorkspaceObjects);
            Assert.False(workspace.RemoveWorkspaceObject(trend));
        }
    }
}
