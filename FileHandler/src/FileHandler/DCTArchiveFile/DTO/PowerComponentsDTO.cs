/*
 * Defines XML-serializable data objects for power components: PowerComponentsDto wraps a list of
 * PowerComponentInfo entries, each holding a component number and four text labels for board,
 * module, product and spare part.
 */
using System.Xml.Serialization;
using System.Collections.Generic;

namespace FileHandler.DCTArchiveFile.DTO
{
    [System.Serializable]
    public class PowerComponentsDto
    {
        private List<PowerComponentInfo> _powerComponents;
        public PowerComponentsDto()
        {
            // Starting with an empty list means a new or deserialized object exposes a non-null
            // list unless null is assigned through the setter.
            _powerComponents = new List<PowerComponentInfo>();
            
        }
        /// <summary>
        /// XmlArray wraps the entries in an element named after the property, so renaming the
        /// property also renames that XML element.
        /// </summary>
        [XmlArray(nameof(PowerComponents))]
        public List<PowerComponentInfo> PowerComponents { get => _powerComponents; set => _powerComponents = value; }

    }

    [System.Serializable]
    public class PowerComponentInfo
    {
        public PowerComponentInfo(int powerComponentNumber, string powerComponentBoardLabel, string powerComponentModuleLabel,string powerComponentProductLabel,string powerComponentSparePartLabel)
        {
            PowerComponentNumber = powerComponentNumber;                
            PowerComponentBoardLabel = powerComponentBoardLabel;  
            PowerComponentModuleLabel = powerComponentModuleLabel;      
            PowerComponentProductLabel = powerComponentProductLabel;
            PowerComponentSparePartLabel = powerComponentSparePartLabel;
        }
        public PowerComponentInfo()
        {
        }
        public int PowerComponentNumber { get; set; }
        public string PowerComponentBoardLabel { get; set; }
        public string PowerComponentModuleLabel { get; set; }
        public string PowerComponentProductLabel { get; set; }
        public string PowerComponentSparePartLabel { get; set; }
    }
}
