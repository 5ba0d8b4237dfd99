using System.Collections.Generic;

namespace Core
{


  /// <summary>
  /// Generic base class for the configuration separation handling
  /// </summary>
  public abstract class ConfigNode {

    /// <summary>
    /// Parent is only stored here; nothing in this class adds the node to the parent's Children
    /// list.
    /// </summary>
    private ConfigNode parentConfigfile_;
    protected string nodeName = string.Empty;
    /// <summary>
    /// Children returns this list itself, so callers add and remove children directly on it.
    /// </summary>
    protected List<ConfigNode> childNodes = new List<ConfigNode>();
    
    
    #region Abstract methods

    /// <summary>
    /// Attaches this node to another node
    /// </summary>
    /// <param name="node">The node to attach to</param>
    public abstract void AttachTo(ConfigNode node);
    
    #endregion


    /// <summary>
    /// Constructor
    /// </summary>
    public ConfigNode() {
    }
    

    /// <summary>
    /// Parent node
    /// </summary>
    public ConfigNode Parent {
      get { return parentConfigfile_; }
      set { parentConfigfile_ = value; }
    }

          
    /// <summary>
    /// Name of the node
    /// </summary>
    public string Name {
      get { return nodeName; }
      set { nodeName = value; }
    }
    
    
    /// <summary>
    /// List of children of the node
    /// </summary>
    public List<ConfigNode> Children {
      get { return childNodes; }
    }
    
  }
  
}
