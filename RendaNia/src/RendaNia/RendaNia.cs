/*
 * Declares two enumerations: ColumnName, whose members double as integer column positions for a
 * module directory table, and MAPIERRORS, which gives names to integer result codes. Nothing in
 * the file links the two.
 */
using System.IO;
using System.Windows;
using System.Net.Mail;
using Microsoft.Win32;
using System.Xml.XPath;

namespace RendaNia
{
    #region enums

    #region Module Directory

    /// <summary>
    /// The first values run zero-based from 0 to 8, so a member can serve directly as a column index.
    /// </summary>
    public enum ColumnName
    {
        Index = 0,
        VariableText = 1,
        Value = 2,
        Default = 3,
        Unit = 4,
        Min = 5,
        Max = 6,
        ID = 7,
        Help = 8,
        /// <summary>
        /// From here the values count up implicitly from Help, so Comment is 9 and InitialValue
        /// ends at 25.
        /// </summary>
        Comment,
        AccessLevel,
        Unique,
        NonVolatile,
        Dangerous,
        ControlActive,
        ASSIGNED_VALUE,
        Date,
        Hour,
        Number,
        Reset,
        Factor,
        DeWeiIndex,
        StarPoint,
        FactoryDefault,
        PreInitialValue,
        InitialValue
    };

    #endregion Module Directory

    #endregion
    #region outlook
    #region MAPI Errors
    /// <summary>
    /// Backed by int, so an integer result code can be cast straight to a member.
    /// </summary>
    internal enum MAPIERRORS : int
    {
        /// <summary>
        /// Zero stands for success, and every nonzero member names a failure.
        /// </summary>
        SUCCESS_SUCCESS = 0,
        MAPI_E_USER_ABORT = 1,
        MAPI_E_FAILURE,
        MAPI_E_LOGIN_FAILURE,
        MAPI_E_DISK_FULL,
        MAPI_E_INSUFFICIENT_MEMORY,
        MAPI_E_BLK_TOO_SMALL,
        /// <summary>
        /// Member 6 is the last implicit one, and this line jumps to 8, so no member has the value
        /// 7. Casting 7 yields an unnamed value.
        /// </summary>
        MAPI_E_TOO_MANY_SESSIONS = 8,
        /// <summary>
        /// Counting resumes from 8, which puts MAPI_E_NOT_SUPPORTED at 26.
        /// </summary>
        MAPI_E_TOO_MANY_FILES,
        MAPI_E_TOO_MANY_RECIPIENTS,
        MAPI_E_ATTACHMENT_NOT_FOUND,
        MAPI_E_ATTACHMENT_OPEN_FAILURE,
        MAPI_E_ATTACHMENT_WRITE_FAILURE,
        MAPI_E_UNKNOWN_RECIPIENT,
        MAPI_E_BAD_RECIPTYPE,
        MAPI_E_NO_MESSAGES,
        MAPI_E_INVALID_MESSAGE,
        MAPI_E_TEXT_TOO_LARGE,
        MAPI_E_INVALID_SESSION,
        MAPI_E_TYPE_NOT_SUPPORTED,
        MAPI_E_AMBIGUOUS_RECIPIENT,
        MAPI_E_MESSAGE_IN_USE,
        MAPI_E_NETWORK_FAILURE,
        MAPI_E_INVALID_EDITFIELDS,
        MAPI_E_INVALID_RECIPS,
        MAPI_E_NOT_SUPPORTED
    }
    #endregion MAPI Errors
    #endregion outlook
}
