using System;
using System.Runtime.InteropServices;

namespace RendaNia
{
    /// <summary>
    /// Opens a new mail in the user's mail program through Simple MAPI, with a file attached.
    /// </summary>
    public static class MailTo
    {
        private const int MAPI_LOGON_UI = 0x00000001;
        private const int MAPI_DIALOG = 0x00000008;
        private const int MAPI_TO = 1;

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        private class MapiMessage
        {
            public int Reserved;
            public string Subject;
            public string NoteText;
            public string MessageType;
            public string DateReceived;
            public string ConversationID;
            public int Flags;
            public IntPtr Originator;
            public int RecipCount;
            public IntPtr Recips;
            public int FileCount;
            public IntPtr Files;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        private class MapiFileDesc
        {
            public int Reserved;
            public int Flags;
            public int Position;
            public string Path;
            public string Name;
            public IntPtr Type;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        private class MapiRecipDesc
        {
            public int Reserved;
            public int RecipClass;
            public string Name;
            public string Address;
            public int EIDSize;
            public IntPtr EntryID;
        }

        [DllImport("MAPI32.DLL", CharSet = CharSet.Ansi)]
        private static extern int MAPISendMail(IntPtr session, IntPtr hwnd, MapiMessage message, int flags, int reserved);

        /// <summary>
        /// Shows the new mail for the user to complete and send. An empty address leaves the
        /// recipient to the user. Throws when the mail program reports an error; a mail the user
        /// cancels is not an error.
        /// </summary>
        public static void SendMail(string to, string subject, string body, string attachmentPath)
        {
            MapiMessage message = new MapiMessage();
            message.Subject = subject;
            message.NoteText = body;

            IntPtr recipient = IntPtr.Zero;
            IntPtr file = IntPtr.Zero;
            try
            {
                if (!string.IsNullOrEmpty(to))
                {
                    MapiRecipDesc recipDesc = new MapiRecipDesc();
                    recipDesc.RecipClass = MAPI_TO;
                    recipDesc.Name = to;
                    recipDesc.Address = "SMTP:" + to;
                    recipient = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(MapiRecipDesc)));
                    Marshal.StructureToPtr(recipDesc, recipient, false);
                    message.RecipCount = 1;
                    message.Recips = recipient;
                }

                if (!string.IsNullOrEmpty(attachmentPath))
                {
                    MapiFileDesc fileDesc = new MapiFileDesc();
                    fileDesc.Position = -1;
                    fileDesc.Path = attachmentPath;
                    fileDesc.Name = System.IO.Path.GetFileName(attachmentPath);
                    file = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(MapiFileDesc)));
                    Marshal.StructureToPtr(fileDesc, file, false);
                    message.FileCount = 1;
                    message.Files = file;
                }

                int result = MAPISendMail(IntPtr.Zero, IntPtr.Zero, message, MAPI_LOGON_UI | MAPI_DIALOG, 0);
                if (result != (int)MAPIERRORS.SUCCESS_SUCCESS && result != (int)MAPIERRORS.MAPI_E_USER_ABORT)
                {
                    throw new Exception("Failed to open the mail program: " + ((MAPIERRORS)result).ToString() + ".");
                }
            }
            finally
            {
                if (recipient != IntPtr.Zero)
                {
                    Marshal.DestroyStructure(recipient, typeof(MapiRecipDesc));
                    Marshal.FreeHGlobal(recipient);
                }
                if (file != IntPtr.Zero)
                {
                    Marshal.DestroyStructure(file, typeof(MapiFileDesc));
                    Marshal.FreeHGlobal(file);
                }
            }
        }
    }
}
