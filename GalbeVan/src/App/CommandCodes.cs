/*
 * Declares a private enumeration of command codes. None is zero, and the other members run without
 * gaps from 0x064 to 0x07D, each named after the decimal form of its value (0x064 is Code100,
 * 0x07D is Code125).
 */
namespace App
{
    internal class CommandCodes
    {
        private enum CommandCode
        {
            /// <summary>
            /// A default CommandCode value is zero, so it reads as None.
            /// </summary>
            None = 0x000,

            Code100 = 0x064,
            Code101 = 0x065,
            Code102 = 0x066,
            Code103 = 0x067,
            Code104 = 0x068,
            Code105 = 0x069,

            Code106 = 0x06A,
            Code107 = 0x06B,
            Code108 = 0x06C,
            Code109 = 0x06D,
            Code110 = 0x06E,
            Code111 = 0x06F,

            Code112 = 0x070,
            Code113 = 0x071,
            Code114 = 0x072,
            Code115 = 0x073,
            Code116 = 0x074,

            Code117 = 0x075,
            Code118 = 0x076,
            Code119 = 0x077,
            Code120 = 0x078,
            Code121 = 0x079,
            Code122 = 0x07A,

            Code123 = 0x07B,
            Code124 = 0x07C,
            Code125 = 0x07D,
        };
    }
}
