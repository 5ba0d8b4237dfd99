/*
 * Groups one MCA header with its system and application parameter groups and moves the whole set
 * between bytes and objects. The internal constructor splits one contiguous data buffer by the
 * header's two counts, taking the system records first and the application records after them.
 * AsByteArray joins them back in that same order. The header is serialised separately, which
 * matches the separate header and data addresses MemoryParser writes. Copy produces an independent
 * duplicate by round-tripping through bytes.
 */
using System;
using System.Collections.Generic;

namespace GalbeVan.MCA
{
    public class ParameterSetStructure
    {
        private MemoryHeader _header;
        public MemoryHeader Header
        {
            get { return _header; }
        }
        private SystemData _systemParameters;
        public SystemData SystemParameters
        {
            get { return _systemParameters; }
        }
        private ApplicationData _applicationParameters;
        public ApplicationData ApplicationParameters
        {
            get { return _applicationParameters; }
        }

        public ParameterSetStructure(MemoryHeader header, SystemData systemParameters, ApplicationData applicationParameters)
        {
            _header = header;
            _systemParameters = systemParameters;
            _applicationParameters = applicationParameters;
        }

        /// <summary>
        /// Example: counts 2 and 3 take 16 system bytes from offset 0 and 24 application bytes from
        /// offset 16. A buffer shorter than the total makes Array.Copy throw. An invalid header or
        /// null data leaves both groups null.
        /// </summary>
        internal ParameterSetStructure(MemoryHeader header, byte[] parameterData)
        {            
            _header = header;
            if (!_header.IsDataInvalid && parameterData != null)
            {
                byte[] sd = new byte[_header.SystemParameterCount * ParameterData.ParameterDataLength];
                Array.Copy(parameterData, 0, sd, 0, sd.Length);
                _systemParameters = new SystemData(sd);

                byte[] ad = new byte[_header.ApplicationParameterCount * ParameterData.ParameterDataLength];
                Array.Copy(parameterData, sd.Length, ad, 0, ad.Length);
                _applicationParameters = new ApplicationData(ad);
            }
        }

        /// <summary>
        /// Reflects only the header checksum; individual parameter records carry their own
        /// IsDataInvalid flags.
        /// </summary>
        public bool IsDataInvalid
        {
            get
            {
                return _header.IsDataInvalid;
            }
        }

        /// <summary>
        /// Returns null unless both groups exist. Each group is re-serialised on every call to its
        /// AsByteArray, so the system group is serialised three times here.
        /// </summary>
        public byte[] AsByteArray
        {
            get
            {
                byte[] retvalue = null;
                if (_systemParameters != null && _applicationParameters != null)
                {
                    retvalue = new byte[_systemParameters.AsByteArray.Length + _applicationParameters.AsByteArray.Length];
                    Array.Copy(_systemParameters.AsByteArray, 0, retvalue, 0, _systemParameters.AsByteArray.Length);
                    Array.Copy(_applicationParameters.AsByteArray, 0, retvalue, _systemParameters.AsByteArray.Length, _applicationParameters.AsByteArray.Length);
                }
                return retvalue;
            }
        }

        /// <summary>
        /// Returns system records followed by application records in stored order. Records whose
        /// checksum failed are included as well; the filtering is left to the caller.
        /// </summary>
        public System.Collections.Generic.List<ParameterData> GetAllValidParameters()
        {
            System.Collections.Generic.List<ParameterData> parameterlist = new System.Collections.Generic.List<ParameterData>();


            if (SystemParameters!=null)
            {
                foreach (var item in SystemParameters.Parameters)
                {
                    parameterlist.Add(item);
                } 
            }

            if (ApplicationParameters!=null)
            {
                foreach (var item in ApplicationParameters.Parameters)
                {
                    parameterlist.Add(item);
                }
            }
            return parameterlist;
        }

        /// <summary>
        /// Header.AsByteArray always allocates a new array, so only a null AsByteArray, meaning a
        /// missing group, yields null. The copy's records are new objects parented to the new
        /// groups, and the new header's checksum is recomputed.
        /// </summary>
        public ParameterSetStructure Copy
        {
            get
            {
                if (Header.AsByteArray != null && AsByteArray != null)
                {
                    return new ParameterSetStructure(new MemoryHeader(Header.AsByteArray), AsByteArray);
                }
                else
                {
                    return null;
                }
            }
        }
    }
}
