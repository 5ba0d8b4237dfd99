/*
 * Builds a hardware fingerprint for the local machine by reading properties of several WMI
 * classes, joining them with pooled separator strings, and hashing the result with MD5 into a
 * hyphen-grouped hex string. GetMachineId is the only public entry. It calls the per-component
 * Get...WMI helpers, each of which goes through one of the two GetValueFromWMI overloads, and then
 * passes the joined text to CreateMD5Hash and HexStringFromBytes. The hash is kept in a static
 * field, so the WMI queries run only on a call that finds that field empty.
 */
using System.Linq;
using System.Printing;
using System.Text;

namespace App.Drives
{
    public class MachineIdentity
    {
        /// <summary>
        /// Cached ID shared by all callers, where empty means not yet computed. An MD5 hex string
        /// is never empty, so once this is assigned it stays set for the life of the process.
        /// </summary>
        private static string machineId = string.Empty;

       
        public static string GetMachineId()
        {           
            if (string.IsNullOrEmpty(machineId))
            {
               
                // Pooled strings alternate with component values. A component that yields an empty
                // string adds nothing, so the concatenation still succeeds, but the hash then
                // rests only on the remaining parts. Reordering this array or changing any query
                // changes the ID.
                string[] ids =
                {
                    StringPool.ReadString(90787),
                    GetRomWMI(),
                    StringPool.ReadString(90802),
                    GetBoardWMI(),
                    StringPool.ReadString(90821),
                    GetRamWMI(),
                    StringPool.ReadString(90840),
                    GetCpuWMI(),
                    StringPool.ReadString(90859),
                    GetSoundCardWMI(),
                    StringPool.ReadString(90880),
                    GetMacWMI()
                };

                machineId = CreateMD5Hash(string.Concat(ids));
            }
            
            return machineId;
        }

        private static string CreateMD5Hash(string input)
        {
            System.Security.Cryptography.MD5 md5 = new System.Security.Cryptography.MD5CryptoServiceProvider();
       
            // ASCII encoding turns every non-ASCII character into '?', so values that differ only
            // in such characters hash to the same ID.
            System.Text.ASCIIEncoding encoding = new System.Text.ASCIIEncoding();
            byte[] tmpBuffer = encoding.GetBytes(input);
            return HexStringFromBytes(md5.ComputeHash(tmpBuffer));
        }

        /// <summary>
        /// Renders each byte as two uppercase hex digits, high nibble first, and inserts a hyphen
        /// after every second byte except the last. For example, bytes 0x3A, 0xF0, 0x07 give
        /// "3AF0-07". A 16-byte MD5 digest becomes eight groups of four digits, 39 characters in
        /// all.
        /// </summary>
        private static string HexStringFromBytes(byte[] bytes)
        {
            var sb = string.Empty;
            for (var i = 0; i < bytes.Length; i += 1)
            {
                byte b = bytes[i];
                int n = (b);
                int n1 = n & 0x0F;
                // A byte shifted right by four is already in 0..15; for 0x3A this is 3, while the
                // low nibble above is 10 and prints as 'A'.
                int n2 = (n >> 4) & 0xFF;
                if (n2 > 9)
                    sb += ((char)(n2 - 10 + (int)'A')).ToString();
                else
                    sb += n2.ToString();
                if (n1 > 9)
                    sb += ((char)(n1 - 10 + (int)'A')).ToString();
                else
                    sb += n1.ToString();
                
                if ((i + 1) != bytes.Length && ((i + 1) % 2) == 0)
                    sb +=  "-";
            }
            return sb;
        }

        /// <summary>
        /// Returns the named property from the first instance of the WMI class whose filter
        /// property, as text, equals the pooled comparison string. Instances that do not match are
        /// skipped. If reading the property throws, the exception is swallowed and the search moves
        /// to the next match. An empty string comes back when nothing matches or every read fails.
        /// </summary>
        private static string GetValueFromWMI(string Class, string Propertie, string filter)
        {
            //filter by Property 
            string result = "";
            var searcher = new System.Management.ManagementClass(Class);
            var instances = searcher.GetInstances();
            foreach (System.Management.ManagementObject obj in instances)
            {
                if (obj[filter].ToString() == StringPool.ReadString(90897))
                {
                    if (result == "")
                    {
                        try
                        {
                            result = obj[Propertie].ToString();
                            // Stops at the first successful read even when that value's text is
                            // empty, so later instances are then never consulted.
                            break;
                        }
                        catch { }
                    }
                }
            }

            return result;
        }


        /// <summary>
        /// Same search without a filter: the first instance whose property can be read supplies the
        /// value, read failures are ignored, and a class with no instances yields an empty string.
        /// </summary>
        private static string GetValueFromWMI(string Class, string Propertie)
        {
         
            string result = "";
            var searcher = new System.Management.ManagementClass(Class);
            var instances = searcher.GetInstances();
            foreach (System.Management.ManagementObject obj in instances)
            {
                if (result == "")
                {
                    try
                    {
                        result = obj[Propertie].ToString();
                        break;
                    }
                    catch { }
                }
            }

            return result;
        }

        #region normal id
        /// <summary>
        /// Falls back through properties of one WMI class until one is non-empty, trying the first,
        /// then the second, then the third, then the fourth. Only on the path past the second
        /// property is a fifth property appended, so the result can join two values.
        /// </summary>
        private static string GetRomWMI()
        {
            string id = GetValueFromWMI(StringPool.ReadString(90906), StringPool.ReadString(90937));

            if (id == "")
            {
                id = GetValueFromWMI(StringPool.ReadString(90906), StringPool.ReadString(90954));

                if (id == "")
                {
                    id = GetValueFromWMI(StringPool.ReadString(90906), StringPool.ReadString(2409));

                    if (id == "")
                    {
                        id = GetValueFromWMI(StringPool.ReadString(90906), StringPool.ReadString(90977));
                    }

                    // Appended whether or not the third or fourth lookup found anything. If every
                    // lookup is empty, the result stays empty.
                    id += GetValueFromWMI(StringPool.ReadString(90906), StringPool.ReadString(91002));
                }
            }

            return id;
        }

        /// <summary>
        /// Concatenates six properties of one class in fixed order; any that are missing contribute
        /// empty strings.
        /// </summary>
        private static string GetBoardWMI()
        {
            string[] ids =
            {
                GetValueFromWMI(StringPool.ReadString(91029), StringPool.ReadString(90977)),
                GetValueFromWMI(StringPool.ReadString(91029), StringPool.ReadString(91050)),
                GetValueFromWMI(StringPool.ReadString(91029), StringPool.ReadString(91085)),
                GetValueFromWMI(StringPool.ReadString(91029), StringPool.ReadString(91122)),
                GetValueFromWMI(StringPool.ReadString(91029), StringPool.ReadString(91147)),
                GetValueFromWMI(StringPool.ReadString(91029), StringPool.ReadString(69042))
            };
            return string.Concat(ids);
        }

        private static string GetRamWMI()
        {
            return GetValueFromWMI(StringPool.ReadString(91252), StringPool.ReadString(91201))
                + GetValueFromWMI(StringPool.ReadString(91252), StringPool.ReadString(90977))
                + GetValueFromWMI(StringPool.ReadString(91252), StringPool.ReadString(2409))
                + GetValueFromWMI(StringPool.ReadString(91252), StringPool.ReadString(91122));
        }

        private static string GetCpuWMI()
        {
            return GetValueFromWMI(StringPool.ReadString(91170), StringPool.ReadString(91201))
                + GetValueFromWMI(StringPool.ReadString(91170), StringPool.ReadString(90977))
                + GetValueFromWMI(StringPool.ReadString(91170), StringPool.ReadString(91212))
                + GetValueFromWMI(StringPool.ReadString(91170), StringPool.ReadString(91231));
        }


        private static string GetSoundCardWMI()
        {
            return GetValueFromWMI(StringPool.ReadString(91283), StringPool.ReadString(91326))
                + GetValueFromWMI(StringPool.ReadString(91283), StringPool.ReadString(2409));
        }

        /// <summary>
        /// Uses the filtered overload, so only instances whose filter property matches the pooled
        /// value are considered.
        /// </summary>
        private static string GetMacWMI()
        {
            return GetValueFromWMI(StringPool.ReadString(91353), StringPool.ReadString(91420), StringPool.ReadString(91441));
        }

        #endregion
    }


}
