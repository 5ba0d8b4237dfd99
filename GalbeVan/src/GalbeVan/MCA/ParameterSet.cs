/*
 * Holds a list of ParameterData records and converts it to and from the packed 8-byte-per-record
 * layout. Parsing cuts the byte array into consecutive 8-byte slices, keeps every record even when
 * its checksum fails, and logs each failed one. Serialising concatenates each record's
 * AsByteArray. SystemData and ApplicationData only name the two groups that ParameterSetStructure
 * keeps apart.
 */
using System;
using System.Collections.Generic;
using CommUtils;

namespace GalbeVan.MCA
{
    public abstract class ParameterSet
    {
        protected List<ParameterData> _parameters = new List<ParameterData>();

        public ParameterSet(List<ParameterData> parameters)
        {
            // The caller's list becomes the internal list itself, so later changes through either
            // reference affect both.
            _parameters = parameters;
        }

        public ParameterSet(byte[] data)
        {
            // Integer division: trailing bytes beyond the last full 8-byte record are ignored, so
            // 20 bytes give 2 records.
            int amountOfParameters = data.Length/ParameterData.ParameterDataLength;
            for (UInt16 i = 0; i < amountOfParameters; i++)
            {
                byte[] currentParameter = new byte[ParameterData.ParameterDataLength];
                Array.Copy(data, i * ParameterData.ParameterDataLength, currentParameter, 0, ParameterData.ParameterDataLength);
                _parameters.Add(new ParameterData(currentParameter, this));
                if (_parameters[_parameters.Count - 1].IsDataInvalid)
                {
                    // The logged number is the record index in hex, not a memory address.
                    Console.WriteLine("Parameter at " + i.ToString("X4") + " corrupted.");
                }
            }
        }

        public List<ParameterData> Parameters
        {
            get
            {
                return _parameters;
            }
        }

        public byte[] AsByteArray
        {
            get
            {
                byte[] retvalue = new byte[_parameters.Count * ParameterData.ParameterDataLength];
                // The buffer size is taken from the count before the lock, so the list must not
                // grow or shrink while this runs.
                lock (_parameters)
                {
                    for (int i = 0; i < _parameters.Count; i++)
                    {
                        Array.Copy(_parameters[i].AsByteArray, 0, retvalue, ParameterData.ParameterDataLength * i, ParameterData.ParameterDataLength);
                    }
                }
                return retvalue;
            }
        }
    }

    public class SystemData : ParameterSet
    {
        public SystemData(List<ParameterData> parameters) : base(parameters)
        { }

        public SystemData(byte[] data) : base(data)
        { }
    }

    public class ApplicationData : ParameterSet
    {
        public ApplicationData(List<ParameterData> parameters) : base(parameters)
        { }

        public ApplicationData(byte[] data) : base(data)
        { }
    }
}
