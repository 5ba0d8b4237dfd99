/*
 * Holds the list of Drive objects. Drives returns the live list, so callers add and remove drives
 * through it.
 */
using System.Collections.Generic;
using CommInterfaces;
using DeviceScan;
using CommUtils;
using FileHandler;
using RendaNia;

namespace GalbeVan
{
    public class DriveManager
    {
		private List<Drive> _drives;
		
        public DriveManager()
        {
            _drives = new List<Drive>();
        }

		public List<Drive> Drives 
		{ 
			get
			{
				return _drives;
			}
		}
	}

}
