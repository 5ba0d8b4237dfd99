/*
 * Pairs a FileHandler.VFile with a session Guid. Both are set once in the constructor and then
 * exposed read-only, because their setters are private.
 */
using System;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using FileHandler;

namespace App
{
    public class FileSession
    {
        private FileHandler.VFile _file;
        private Guid _sessionID;

        public FileSession(FileHandler.VFile file, Guid sessionID)
        {
            this.File = file;
            this.SessionID = sessionID;
        }

        public FileHandler.VFile File
        {
            get { return this._file; }
            private set { this._file = value; }
        }

        public Guid SessionID
        {
            get { return this._sessionID; }
            private set { this._sessionID = value; }
        }
    }
}
