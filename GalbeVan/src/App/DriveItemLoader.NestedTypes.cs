/*
 * Nested helper types for DriveItemLoader: a settable read-position record, a matcher that tests
 * items against an expected three-part key, stage and status enumerations, and a callback type
 * that takes an item group. These types keep no state in common; each holds only its own fields.
 */
using System;

using FileHandler;
using DataLogger;

namespace App
{
    public partial class DriveItemLoader
    {
        public partial class ReadState
        {
            /// <summary>
            /// The start value goes into readCount, which the Start property reads and writes, so
            /// Start and readCount are one value.
            /// </summary>
            public ReadState(uint start, uint length, byte flags)
            {
                readCount = start;
                this.length = length;
                this.flags = flags;
            }

            public uint Start
            {
                get { return readCount; }
                set { readCount = value; }
            }

            public uint Length
            {
                get { return length; }
                set { length = value; }
            }

            public byte Flags
            {
                get { return flags; }
                set { flags = value; }
            }
        }

        #region InnerClasses

        /// <summary>
        /// ExpectedKey has to be assigned before MatchesKey is called, because the empty
        /// constructor leaves it at its default.
        /// </summary>
        private sealed class KeyMatcher
        {
            public DriveVariable ExpectedKey;

            public KeyMatcher() { }

            #region Métodos Públicos

            /// <summary>
            /// An item matches only when its serial number, lot code and LabID all equal those of
            /// ExpectedKey. For example, the same serial and lot with a different LabID gives
            /// false.
            /// </summary>
            public bool MatchesKey(DriveVariable item)
            {
                return item.TubCassetteSerialNumber == ExpectedKey.TubCassetteSerialNumber && item.TubCassetteLotCode == ExpectedKey.TubCassetteLotCode && item.LabID == ExpectedKey.LabID;
            }
            #endregion Métodos Públicos
        }
        #endregion InnerClasses

        /// <summary>
        /// The values run from 0 to 11 in step with the member suffix, so casting 0x0a gives
        /// Stage10.
        /// </summary>
        public enum StageKind
        {
            Stage0 = 0x00,
            Stage1 = 0x01,
            Stage2 = 0x02,
            Stage3 = 0x03,
            Stage4 = 0x04,
            Stage5 = 0x05,
            Stage6 = 0x06,
            Stage7 = 0x07,
            Stage8 = 0x08,
            Stage9 = 0x09,
            Stage10 = 0x0a,
            Stage11 = 0x0b
        };

        public delegate void ItemGroupHandler(GalbeVan.ItemGroup group);

        public enum StatusCode
        {
            None                      = 0x00,
            Code13                    = 0x0D,
            Code75                    = 0x4B,
            Code255                   = 0xFF
        };
    }
}
