/*
 * Pairs a VFile with a session Guid; both are assigned only in the constructor and are read-only
 * afterward.
 */
using System;
using FileHandler;
using CommUtils;
using DataLogger;

namespace GalbeVan
{
    public class SessionFile
    {
        public VFile File { get; private set; }
        public Guid SessionID { get; private set; }
        public SessionFile(VFile file, Guid sessionID)
        {
            File = file;
            SessionID = sessionID;
        }
    }
}
