namespace App.Resources
{
    /// <summary>
    /// Keywords and messages of the filter list.
    /// </summary>
    internal static class Strings
    {
        internal static string SetControlBits { get { return "setcontrolbits"; } }
        internal static string FilterListExtension { get { return ".flt"; } }
        internal static string ConfigPathKey { get { return "configpath"; } }
        internal static string ControlBitsSection { get { return "controlbits"; } }
        internal static string CriteriaIgnoredText { get { return "(ignored)"; } }
        internal static string HeaderUnsignedKey { get { return "unsigned"; } }
        internal static string HeaderUnsignedInvalid { get { return "Unsigned value in the header is not a valid uint-32"; } }
        internal static string XsdVersionPrefix { get { return "v"; } }
        internal static string SegmentNameMacro { get { return "%segment%"; } }
        internal static string KeyWord { get { return "Criterion: "; } }
        internal static string UseParamsClause { get { return "Segment "; } }
        internal static string ItIsParameterized { get { return " is parameterized"; } }
        internal static string ItIsControlBits { get { return " is control bits"; } }
        internal static string ItIsSetGroupEnableDisable { get { return " is enabled/disabled as a group"; } }
        internal static string ScanSegmentResolveBitsMessage { get { return "Resolving group enable/disable criteria"; } }
        internal static string ControlBitsMessage { get { return "Resolving control bits criteria"; } }
        internal static string SetGroupEnableDisableMessage { get { return "Applying the scan order"; } }
        internal static string ControlBitsNotParameterized { get { return "Control bits of %segment% are not parameterized"; } }
        internal static string ControlBitsAreParameterized { get { return "Control bits of %segment% are parameterized but missing"; } }
        internal static string SegmentHasControlBitsCriteriaBut { get { return "Segment "; } }
        internal static string ControlBitsAreNotPresent { get { return " has control bits criteria but no control bits"; } }
        internal static string SegmentHasParametrizedControlBits { get { return "Segment "; } }
        internal static string ParamsNotPresent { get { return " is parameterized but its control bits are not present"; } }
    }
}
