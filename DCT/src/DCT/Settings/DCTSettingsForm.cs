namespace DCT.Settings
{
    /// <summary>
    /// Default widths of the parameter table columns, used when the column layout is built anew.
    /// </summary>
    public static class DCTSettingsForm
    {
        public const double ParamIndex = 60;
        public const double ParamInfo = 250;
        public const double ParamMin = 80;
        public const double ParamMax = 80;
        public const double ParamDefault = 80;
        public const double ParamScale = 60;
        public const double ParamUnit = 60;
        public const double ParamOfflineValue = 100;
        public const double ParamOnlineValue = 100;
        public const double ParamComment = 150;
        public const double ParamAccessLevel = 80;
        public const double ParamUnique = 60;
        public const double ParamNonVolatile = 80;
        public const double ParamDangerous = 80;
        public const double ParamControlActive = 80;
    }
}
