/*
 * Declares three independent types with no logic: an int-backed ErrorCode set of named numeric
 * codes, an internal Priority scale of levels 1 through 7, and a public ILabelSource contract that
 * maps an integer index to a label and an alternate label.
 */
using System;
using Microsoft.CSharp;
using VFC.CommInterfaces;
using Core;
using System.Security.Cryptography;

namespace Core {
    // Type: Core.ErrorCode
    public enum ErrorCode : int {
        // Fields
        Code0 = 0,
        Code1 = 1,
        Code2 = 2,
        Code4 = 4,
        Code5 = 5,
        Code6 = 6,
        Code7 = 7,
        Code12 = 12,
        Code13 = 13,
        Code14 = 14,
        /// <summary>
        /// Every member has an explicit value, so source order does not matter: Code3 still equals
        /// 3, and Enum.GetValues lists members by value, not by declaration order.
        /// </summary>
        Code3 = 3,
        Code8 = 8,
        Code9 = 9,
        Code10 = 10,
        Code11 = 11,
        Code39 = 39,
        Code40 = 40,
        Code15 = 15,
        Code16 = 16,
        Code17 = 17,
        Code18 = 18,
        Code19 = 19,
        Code20 = 20,
        Code21 = 21,
        Code22 = 22,
        Code23 = 23,
        Code24 = 24,
        Code25 = 25,
        Code26 = 26,
        Code27 = 27,
        Code28 = 28,
        Code29 = 29,
        Code30 = 30,
        Code31 = 31,
        Code32 = 32,
        Code33 = 33,
        Code34 = 34,
        Code35 = 35,
        Code36 = 36,
        Code37 = 37,
        Code38 = 38,
        Code41 = 41,
        Code42 = 42,
        Code43 = 43,
        Code44 = 44,
        Code45 = 45,
        Code46 = 46,
        Code47 = 47,
        Code48 = 48,
        Code49 = 49,
        Code50 = 50,
        Code51 = 51,
        Code52 = 52,
        Code53 = 53,
        Code54 = 54,
        Code55 = 55,
        Code56 = 56,
        Code57 = 57,
        Code58 = 58,
        Code59 = 59,
        Code60 = 60,
        Code61 = 61,
        Code62 = 62,
        Code63 = 63,
        Code64 = 64,
        Code65 = 65,
        Code66 = 66,
        Code67 = 67,
        Code68 = 68,
        Code69 = 69,
        Code70 = 70,
        Code71 = 71,
        /// <summary>
        /// No member has 72, 77, 82, 87 or 92, so casting such an int to ErrorCode gives a value
        /// that Enum.IsDefined reports as undefined.
        /// </summary>
        Code73 = 73,
        Code74 = 74,
        Code75 = 75,
        Code76 = 76,
        Code78 = 78,
        Code79 = 79,
        Code80 = 80,
        Code81 = 81,
        Code83 = 83,
        Code84 = 84,
        Code85 = 85,
        Code86 = 86,
        Code88 = 88,
        Code89 = 89,
        Code90 = 90,
        Code91 = 91,
        Code93 = 93,
    }

    // Type: Core.Priority
    internal enum Priority : int {
        // Fields
        Level1 = 1,
        /// <summary>
        /// Levels run from 1 to 7 with no zero member, so default(Priority) is 0, which is outside
        /// the named levels.
        /// </summary>
        Level2 = 2,
        Level3 = 3,
        Level4 = 4,
        Level5 = 5,
        Level6 = 6,
        Level7 = 7,
    }

    // Type: Core.ILabelSource
    public interface ILabelSource {
        // Methods
        string GetLabel(int index);
        /// <summary>
        /// Takes the same int index as GetLabel; neither signature fixes a valid range or null
        /// behaviour, so each implementer decides those.
        /// </summary>
        string GetAlternateLabel(int index);
    }
}
