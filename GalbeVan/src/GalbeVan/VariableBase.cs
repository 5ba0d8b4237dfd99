using System;

namespace GalbeVan
{
    /// <summary>
    /// AbstractClass For VariableDescriptions. Container for variable data.
    /// </summary>
    public abstract class VariableDescription : Variable
    {
        /// <summary>
        /// Name of variable.
        /// </summary>
        public string Name 
        {
            get;
            set;
        }

        /// <summary>
        /// IEC type of variable.
        /// </summary>
        public short Type
        {
            get;
            set;
        }

        /// <summary>
        /// Address in micro.
        /// </summary>
        public uint Address
        {
            get;
            set;
        }

        /// <summary>
        /// Module.
        /// </summary>
        public int Module
        {
            get;
            set;
        }

        /// <summary>
        /// Table.
        /// </summary>
        public int Table
        {
            get;
            set;
        }

        /// <summary>
        /// Row.
        /// </summary>
        public int Row
        {
            get;
            set;
        }

        /// <summary>
        /// Read-only alias for Name.
        /// </summary>
        public string VariableName
        {
            get { return this.Name; }
        }

        /// <summary>
        /// Returns Type widened to int, so the two properties always agree.
        /// </summary>
        public int IECType
        {
            get { return this.Type; }
        }
    }

    public class FWVariableDescription : VariableDescription
    {
        public FWVariableDescription()
        {

        }
    }

    public class AppVariableDescription : VariableDescription
    {
        public AppVariableDescription()
        {

        }
    }
}
