/*
 * Wraps a FaultDescription so entries can be shown as text and sorted. ToString builds a label
 * from the description's code, and when the ID is nonzero it adds the name, a translated text and
 * the ID; CompareTo orders entries by code, then by ID.
 */
using System;

namespace App.Drives {
  public class FaultEntry: IComparable {
    private FaultDescription description;

    public FaultEntry(FaultDescription faultDescription) { Description = faultDescription; }

    public FaultDescription Description {
      get { return description; }
      private set { description = value; }
    }

    public override string ToString() {
      string d = Description.Code.ToString();

      if(Description.ID != 0) {
        string o = d;
        // Both the array size and each slot index come from ConstantPool. string.Concat joins the
        // pieces in slot order, so those indexes decide the order of the text, not the order of
        // these assignments.
        string[] x = new string[ConstantPool.ReadInt32(13980)];
        x[ConstantPool.ReadInt32(13984)] = o;
        x[ConstantPool.ReadInt32(13988)] = StringPool.ReadString(2270);
        x[ConstantPool.ReadInt32(13992)] = Description.Name;
        x[ConstantPool.ReadInt32(13996)] = StringPool.ReadString(2270);
        x[ConstantPool.ReadInt32(14000)] = AppSettings.MessageCatalog.Translate(StringPool.ReadString(54788));
        x[ConstantPool.ReadInt32(14004)] = StringPool.ReadString(5255);
        x[ConstantPool.ReadInt32(14008)] = Description.ID.ToString();
        d = string.Concat(x);
      } else {
        // With a zero ID, the label is only the code plus one translated text.
        d += StringPool.ReadString(2270) + AppSettings.MessageCatalog.Translate(StringPool.ReadString(54847));
      }
      return d;
    }

    public int CompareTo(object obj) {
      if(obj != null) {
        if(obj is FaultEntry) {
          FaultEntry d = obj as FaultEntry;

          // Version compares its major part first and then its minor part, so code 3 with ID 1
          // sorts before code 3 with ID 2, and both sort before code 4 with ID 0. A negative code
          // or ID makes the Version constructor throw.
          return new Version((int)Description.Code, Description.ID).CompareTo(new Version((int)d.Description.Code, d.Description.ID));
        }
      }
      // A null or non-FaultEntry argument does not throw; it gets a fixed result read from
      // ConstantPool.
      return ConstantPool.ReadInt32(14012);
    }
  }
}
