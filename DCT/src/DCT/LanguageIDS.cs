namespace DCT
{
    /// <summary>
    /// IDs of the language file texts, for the views that name them as constants.
    /// </summary>
    public static class LanguageIDS
    {
        public const string lang_text_dct_0115 = "lang_text_dct_0115";
        public const string lang_text_dct_0116 = "lang_text_dct_0116";
        public const string lang_text_dct_0117 = "lang_text_dct_0117";
        public const string lang_text_dct_0118 = "lang_text_dct_0118";
        public const string lang_text_dct_0119 = "lang_text_dct_0119";
        public const string lang_text_dct_0120 = "lang_text_dct_0120";
        public const string lang_text_dct_0122 = "lang_text_dct_0122";
        public const string lang_text_dct_0123 = "lang_text_dct_0123";
        public const string lang_text_dct_0124 = "lang_text_dct_0124";
        public const string lang_text_dct_0125 = "lang_text_dct_0125";
        public const string lang_text_dct_0126 = "lang_text_dct_0126";
        public const string lang_text_dct_0127 = "lang_text_dct_0127";
        public const string lang_text_dct_0128 = "lang_text_dct_0128";
        public const string lang_text_dct_0129 = "lang_text_dct_0129";
        public const string lang_text_dct_0130 = "lang_text_dct_0130";
        public const string lang_text_dct_0131 = "lang_text_dct_0131";
        public const string lang_text_dct_0132 = "lang_text_dct_0132";
        public const string lang_text_dct_0133 = "lang_text_dct_0133";
        public const string lang_text_dct_0134 = "lang_text_dct_0134";
        public const string lang_text_dct_0135 = "lang_text_dct_0135";
        public const string lang_text_dct_0139 = "lang_text_dct_0139";
        public const string lang_text_dct_0140 = "lang_text_dct_0140";
        public const string lang_text_dct_0141 = "lang_text_dct_0141";
        public const string lang_text_dct_0142 = "lang_text_dct_0142";
        public const string lang_text_dct_0143 = "lang_text_dct_0143";
        public const string lang_text_dct_0195 = "lang_text_dct_0195";
        public const string lang_text_dct_0196 = "lang_text_dct_0196";
        public const string lang_text_dct_0338 = "lang_text_dct_0338";
        public const string lang_text_dct_0339 = "lang_text_dct_0339";
        public const string lang_text_dct_0340 = "lang_text_dct_0340";
        public const string lang_text_dct_0341 = "lang_text_dct_0341";
        public const string lang_text_dct_0343 = "lang_text_dct_0343";
        public const string lang_text_dct_0344 = "lang_text_dct_0344";
        public const string lang_text_dct_0345 = "lang_text_dct_0345";
        public const string lang_text_dct_0346 = "lang_text_dct_0346";
        public const string lang_text_dct_0355 = "lang_text_dct_0355";
        public const string lang_text_dct_0356 = "lang_text_dct_0356";
        public const string lang_text_dct_0357 = "lang_text_dct_0357";
        public const string lang_text_dct_0358 = "lang_text_dct_0358";
        public const string lang_text_dct_0359 = "lang_text_dct_0359";
        public const string lang_text_dct_0360 = "lang_text_dct_0360";
        public const string lang_text_dct_0361 = "lang_text_dct_0361";
        public const string lang_text_dct_0362 = "lang_text_dct_0362";
        public const string lang_text_dct_0363 = "lang_text_dct_0363";
        public const string lang_text_dct_0364 = "lang_text_dct_0364";
        public const string lang_text_dct_0365 = "lang_text_dct_0365";
    }
}
