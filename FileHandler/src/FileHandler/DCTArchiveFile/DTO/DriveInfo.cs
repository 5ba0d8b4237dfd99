/*
 * Describes a list of value-and-type pairs for XML serialization, where each pair's enum type is
 * written and read as its member name through a string property.
 */
using System.Collections.Generic;

namespace FileHandler.DCTArchiveFile.DTO
{
   public class DriveInfo
   {
      public List<DriveInfoObject> Infos { get; set; }
   }

   public class DriveInfoObject
   {
      public string Value { get; set; }

      [System.Xml.Serialization.XmlIgnore]
      public DriveInfoType Type { get; set; }

      [System.Xml.Serialization.XmlElement("Type")]
      public string TypeAsString
      {
         get
         {
            return Type.ToString();
         }
         set
         {
            // Parsing is case-sensitive and throws on a name that is not a DriveInfoType member.
            Type = (DriveInfoType)System.Enum.Parse(typeof(DriveInfoType), value);
         }
      }
   }
}
