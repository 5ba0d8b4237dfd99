/*
 * Assigns numeric codes to display languages. Unknown is 0 and each named language takes a code
 * from 100 upward, with variants such as English2 and US_English getting their own separate codes.
 */
namespace GalbeVan
{
    class LanguageList
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public LanguageList()
        {
        }

        /// <summary>
        /// Language list.
        /// </summary>
        enum Languages
        {
            /// <summary>
            /// Zero is the default value of the enum, so an uninitialised field or a failed cast
            /// from an out-of-range number lands here.
            /// </summary>
            Unknown = 0,
            English = 100,
            Deutsch = 101,
            Suomi = 102,
            Svenska = 103,
            Italiano = 104,
            Francais = 105,
            Espanol = 106,
            Polski = 107,
            Chinese = 108,
            US_English = 109,
            Dansk = 110,
            Portuques = 111,
            Nederlands = 112,
            Estonia = 113,
            Russia = 114,
            Greece = 115,
            Czech = 116,
            English2 = 117,
            Francais2 = 118,
            Espanol2 =119,
            Portuques2 = 120,
            Latvian = 121,
            Magyar = 122,
            Romania = 123,
            Slovak = 124,
            Turkish = 125
        }
    }
}
