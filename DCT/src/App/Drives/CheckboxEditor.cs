/*
 * Groups flag-editing canvases and defines small value types used alongside them. ItemGroup2 owns
 * a list of NetworkCanvas objects, each built with a back-reference to the group, and forwards
 * connection changes to every canvas before asking each one to redraw. The colour classes hold a
 * red, green and blue triple fixed at construction. FlagCheckBox ties a check box to one integer
 * flag value that the editors use as a bit mask.
 */
namespace App.Drives
{
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;

    internal class ItemGroup2
    {
        private bool state;
        /// <summary>
        /// Canvases are kept in insertion order and none is ever removed here. Items hands out this
        /// same list, so callers that add to it change the group too.
        /// </summary>
        private List<NetworkCanvas> blocks = new List<NetworkCanvas>();
        public ItemGroup2()
        {
        }

        internal bool IsLocked
        {
            get
            {
                return this.state;
            }

            set
            {
                this.state = value;
            }
        }

        /// <summary>
        /// The count is narrowed to a byte, so it wraps past 255: 256 canvases read as 0.
        /// </summary>
        public byte ItemCount
        {
            get
            {

                return (byte)blocks.Count;
            }
        }

        public List<NetworkCanvas> Items
        {
            get
            {
                return blocks;
            }
        }

        /// <summary>
        /// Builds a new list on each read by concatenating every canvas's Blocks in canvas order,
        /// so adding to or removing from the result leaves the canvases unchanged.
        /// </summary>
        public List<GroupBlock> Parts
        {
            get
            {
                List<GroupBlock> retVal = new List<GroupBlock>();
                foreach(NetworkCanvas subbox in blocks)
                {
                    retVal.AddRange(subbox.Blocks);
                }
                return retVal;
            }
        }


        internal void AddItem(ItemDefinition choice)
        {
            blocks.Add(new NetworkCanvas(this, choice));
        }

        /// <summary>
        /// First clears matching connections on every canvas through ApplyRange, then offers the
        /// new connection to each canvas in turn. The result starts as one pooled flag and is
        /// replaced by a second whenever any canvas accepts.
        /// </summary>
        internal bool Validate(byte subblockIndex, byte bit, byte newValue)
        {
            ApplyRange(bit, newValue);
            bool retVal = ConstantPool.ReadInt32(9724) != 0;
            foreach (NetworkCanvas subbox in blocks)
            {
                if (subbox.TryAddConnection(subblockIndex, bit, newValue))
                {
                    retVal = ConstantPool.ReadInt32(9728) != 0;
                }
            }
            Invalidate();
            return retVal;
        }

        internal void ApplyRange(byte bit, byte newValue)
        {
            foreach (NetworkCanvas subbox in blocks)
            {
                subbox.RemoveConnections(bit, newValue);
            }
            Invalidate();
        }

        private void Invalidate()
        {
            foreach (NetworkCanvas subbox in blocks)
            {
                subbox.InvalidateVisual();
            }
        }
    }

    /// <summary>
    /// Channels have no setters, so a colour cannot change after construction; the subclasses only
    /// give the triple a distinct type.
    /// </summary>
    internal abstract class ColorBase
    {
        private byte red;
        private byte green;
        private byte blue;
        public ColorBase(byte red, byte green, byte blue)
        {
            this.red = red;
            this.green = green;
            this.blue = blue;
        }

        public byte Red
        {
            get
            {
                return this.red;
            }
        }

        public byte Green
        {
            get
            {
                return this.green;
            }
        }

        public byte Blue
        {
            get
            {
                return this.blue;
            }
        }
    }

    internal class FillColor : ColorBase
    {
        public FillColor(byte red, byte green, byte blue) : base(red, green, blue)
        {

        }       
    }

    internal class StrokeColor : ColorBase
    {
        public StrokeColor(byte red, byte green, byte blue) : base(red, green, blue)
        {

        }
    }

    internal class HighlightColor : ColorBase
    {
        public HighlightColor(byte red, byte green, byte blue) : base(red, green, blue)
        {
        }
    }

    public class FlagCheckBox : CheckBox
    {
        /// <summary>
        /// Set only through the constructor, so a box's mask cannot change after it is placed in a
        /// panel.
        /// </summary>
        private int flagValue;

        public FlagCheckBox(int value)
        {
            Value = value;
        }

        public int Value
        {
            get
            {
                return this.flagValue;
            }

            private set
            {
                this.flagValue = value;
            }
        }
    }
}
