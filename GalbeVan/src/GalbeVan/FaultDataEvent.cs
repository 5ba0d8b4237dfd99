/*
 * Decodes one fault-event record from a byte list into typed readings. Fields are read in a fixed
 * order with a running index, and multi-byte fields are little-endian, low byte first. The layout
 * is 18 bytes: eight two-byte values and two single format bytes.
 */
using System.Collections.Generic;

namespace GalbeVan
{
    //class for the information saved after each fault event
    public class FaultDataEvent
    {
        public FaultDataEvent(List<byte> data)
        {
            // A list with fewer than 18 bytes makes the indexer throw ArgumentOutOfRangeException.
            // Bytes after the 18th are ignored.
            int i = 0;

            FreqOut = data[i++];
            // Casting the shifted high byte to short makes the signed fields two's complement. For
            // example, bytes 0xFE, 0xFF give 254 + (-256) = -2.
            FreqOut = (short)(FreqOut + ((short)(data[i++] << 8)));
            
            FreqFormat = data[i++];
            
            MotorCurrent = data[i++];
            MotorCurrent = (ushort)(MotorCurrent + ((ushort)(data[i++] << 8)));

            CurrentFormat = data[i++];

            MotorVoltage = data[i++];
            MotorVoltage = (ushort)(MotorVoltage + ((ushort)(data[i++] << 8))); 

            MotorPower = data[i++];
            MotorPower = (short)(MotorPower + ((short)(data[i++] << 8)));

            MotorTorque = data[i++];
            MotorTorque = (short)(MotorTorque + ((short)(data[i++] << 8)));

            MCStatus = data[i++];
            MCStatus = (ushort)(MCStatus + ((ushort)(data[i++] << 8))); 

            DCVoltage = data[i++];
            DCVoltage = (ushort)(DCVoltage + ((ushort)(data[i++] << 8))); 

            UnitTemperature = data[i++];
            UnitTemperature = (short)(UnitTemperature + ((short)(data[i++] << 8)));
        }

        public short FreqOut { get; set; }

        public byte FreqFormat { get; set; }

        public ushort MotorCurrent { get; set; }

        public byte CurrentFormat { get; set; }

        public ushort MotorVoltage { get; set; }

        public short MotorPower { get; set; }
        
        public short MotorTorque { get; set; }
        
        public ushort MCStatus { get; set; }

        public ushort DCVoltage { get; set; }

        public short UnitTemperature { get; set; }
    }
}
