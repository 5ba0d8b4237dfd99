/*
 * Plain serializable holders for datalogger view settings: the X-axis range, start time, ruler
 * positions, and each signal's colour, value range and scale flag; both lists stay null until they
 * are assigned.
 */
using System;
using System.Collections.Generic;

namespace DCT.Datalogger
{

    [Serializable]
    public class DataloggerGUISettings
    {
        public DataloggerGUISettings()
        {
            ;
        }

        public double XAxisMin { get; set; }

        public double XAxisMax { get; set; }

        public DateTime StartTime { get; set; }

        public List<double> RulerPositions { get; set; }

        public List<SignalSettings> SignalSettings { get; set; }
    }

    [Serializable]
    public class SignalSettings
    {
        public SignalSettings()
        {
            ;
        }

        public string Color { get; set; }

        public double Min { get; set; }

        public double Max { get; set; }

        public bool Scale { get; set; }

    }
}
