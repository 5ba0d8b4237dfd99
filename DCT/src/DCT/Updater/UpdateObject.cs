/*
 * Groups a named set of update packages with a selection flag, starting unchecked, and exposes
 * their count, total byte size and a formatted size text. A null package list reads as zero count
 * and zero size.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using App.Drives;

namespace DCT.Updater
{
    [System.Serializable]
    public class UpdateObject
    {
        public UpdateObject(string _name, IList<UpdatePackage> _packages)
        {
            Name = _name;
            Packages = _packages;
            Checked = false;
        }
        public Boolean Checked { get; set; }
        public string Name { get; set; }
        public IList<UpdatePackage> Packages { get; set; }
        public int Count
        {
            get
            {
                if (Packages != null)
                    return Packages.Count;
                return 0;
            }
        }
        public long SizeInbytes
        {
            get
            {
                if (Packages != null)
                    return Packages.Sum<UpdatePackage>(o => o.SizeInBytes);
                return 0;
            }
        }
        public string Size
        {
            get
            {
                // Integer division truncates before the conversion to double. For example,
                // 1,536,000 bytes gives 1500 KB, shown as "1.46 MB", and 1,500 bytes gives 1,
                // shown as "1.00 KB". F2 uses the current culture's decimal separator.
                double size = SizeInbytes / 1024;
                if (size > 1024)
                {
                    double MBsize = size / 1024;
                    return MBsize.ToString("F2") + " MB";

                }
                return size.ToString("F2") + " KB";
            }
        }

    }
}
