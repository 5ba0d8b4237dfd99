using System.IO;
using System.Xml.Serialization;
using DCT.Monitoring;
using GalbeVan;
using Xunit;

namespace DCT.Tests.Monitoring
{
    public class MonitorSignalGroupTests
    {
        [Fact]
        public void SignalGroup_SerialisedAndReadBack_KeepsSignalSettings()
        {
            TargetInfo target = new TargetInfo();
            target.MCode = "M100";
            target.DeviceType = 7;
            MonitorSignalGroup group = new MonitorSignalGroup(target);
            group.SamplingInterval = 250;

            MonitorSignal signal = new MonitorSignal();
            signal.Module = 2;
            signal.Table = 5;
            signal.Row = 11;
            signal.ID = 1201;
            signal.Name = "Motor speed";
            signal.Symbol = "A";
            signal.ColorArgb = 0xFF112233;
            signal.Min = -100;
            signal.Max = 1500;
            signal.AuxiliaryLine = true;
            signal.Auxiliary1st = 12.5;
            signal.TriggerEnabled = true;
            signal.TriggerType = MonitorSignal.TriggerTypes.Derivate;
            signal.TriggerLimit = 40;
            signal.TriggerDerivateTime = 500;
            signal.ShowValue = MonitorSignal.ShowValueType.Hexadecimal;
            signal.SetCurrentValue(3.5);
            group.MonitorSignals.Add(signal);

            XmlSerializer formatter = new XmlSerializer(typeof(MonitorSignalGroup));
            StringWriter writer = new StringWriter();
            formatter.Serialize(writer, group);
            MonitorSignalGroup read = (MonitorSignalGroup)formatter.Deserialize(new StringReader(writer.ToString()));

            Assert.Equal(250, read.SamplingInterval);
            Assert.Equal("M100", read.TargetInfo.MCode);
            Assert.Equal((ushort)7, read.TargetInfo.DeviceType);
            MonitorSignal back = Assert.Single(read.MonitorSignals);
            Assert.Equal(new[] { 2, 5, 11, 1201 }, new[] { back.Module, back.Table, back.Row, back.ID });
            Assert.Equal("Motor speed", back.Name);
            Assert.Equal(0xFF112233u, back.ColorArgb);
            Assert.Equal(-100, back.Min);
            Assert.Equal(1500, back.Max);
            Assert.True(back.AuxiliaryLine);
            Assert.Equal(12.5, back.Auxiliary1st);
            Assert.Equal(MonitorSignal.TriggerTypes.Derivate, back.TriggerType);
            Assert.Equal(500, back.TriggerDerivateTime);
            Assert.Equal(MonitorSignal.ShowValueType.Hexadecimal, back.ShowValue);
            Assert.Null(back.ValueWithoutFormating);
        }
    }
}
