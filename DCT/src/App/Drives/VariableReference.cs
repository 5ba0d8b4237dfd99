/*
 * Holds one of four kinds of variable source: a drive item, an ItemSignal, an ItemLocation or a
 * SignalInfo. Callers can get a name and a data type without knowing which kind it is. Each
 * constructor sets exactly one source, and the private setters keep it fixed after construction.
 * Both getters check the sources in the same order: Item, GLBVariable, VariableDesc, Signal.
 */
using CommUtils;

namespace App.Drives {
  public class VariableReference {
    private SignalInfo signal;
    private ItemLocation variableDescriptor;
    private ItemSignal globalVariable;
    private GalbeVan.Item item;

    public VariableReference(SignalInfo signalInfo) {
      Signal = signalInfo;
    }

    public VariableReference(GalbeVan.Item driveItem) {
      Item = driveItem;
    }

    public VariableReference(ItemSignal variable) {
      GLBVariable = variable;
    }

    public VariableReference(ItemLocation variable) {
      VariableDesc = variable;
    }

    public SignalInfo Signal {
      get { return signal; }
      private set { signal = value; }
    }

    public ItemLocation VariableDesc {
      get { return variableDescriptor; }
      private set { variableDescriptor = value; }
    }

    public ItemSignal GLBVariable {
      get { return globalVariable; }
      private set { globalVariable = value; }
    }

    public GalbeVan.Item Item {
      get { return item; }
      private set { item = value; }
    }

    /// <summary>
    /// Casts the first non-null source's type to IECDataTypes. If the constructor was given null,
    /// no source is set, and the result falls back to a value read from ConstantPool.
    /// </summary>
    public IECDataTypes GetDataType() {
      if(Item != null) {
        return (IECDataTypes)Item.ItemIECType;
      }
      if(GLBVariable != null) {
        return (IECDataTypes)GLBVariable.DataType;
      }
      if(VariableDesc != null) {
        return (IECDataTypes)VariableDesc.DataType;
      }
      if(Signal != null) {
        return (IECDataTypes)Signal.SignalType;
      }
      return (IECDataTypes)ConstantPool.ReadInt32(14016);
    }

    /// <summary>
    /// Returns the name of the same source that GetDataType would use.
    /// </summary>
    public override string ToString() {
      if(Item != null) {
        return Item.ItemName;
      }
      if(GLBVariable != null) {
        return GLBVariable.Name;
      }
      if(VariableDesc != null) {
        return VariableDesc.Name;
      }
      if(Signal != null) {
        return Signal.Name;
      }
      // If no source is set, the result falls back to object.ToString, which gives the type name.
      return base.ToString();
    }
  }
}
