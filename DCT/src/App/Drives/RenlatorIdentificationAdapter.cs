/*
 * Presents a RENLATORIdentification through the IVCGIdentification interface by forwarding every
 * property read and write to the wrapped instance. The adapter holds no values of its own, so a
 * change made through it is seen by anyone else holding the same RENLATORIdentification, and the
 * reverse holds too. The object passed to the constructor must not be null, because each property
 * dereferences it on every access.
 */
using DCT.UpdateService;
using FileHandler;
using System;

namespace App.Drives
{
    class RenlatorIdentificationAdapter : IVCGIdentification
    {
        /// <summary>
        /// The wrapped object, kept internal so code in the same assembly can reach the underlying
        /// identification directly. Every property below reads and writes through this one
        /// reference.
        /// </summary>
        internal RENLATORIdentification Identification;
        /// <summary>
        /// Stores the reference exactly as given, without a null check or any copy, so all later
        /// reads and writes act on the caller's object.
        /// </summary>
        public RenlatorIdentificationAdapter(RENLATORIdentification ident)
        {
            Identification = ident;
        }

        public string MCode
        {
            get
            {
                return Identification.MCode;
            }
            set
            {
                Identification.MCode = value;
            }
        }
        /// <summary>
        /// A null on either side passes straight through, so a missing device type stays missing
        /// rather than becoming zero.
        /// </summary>
        public ushort? DeviceType
        {
            get
            {
                return Identification.DeviceType;
            }
            set
            {
                Identification.DeviceType = value;
            }
        }
        /// <summary>
        /// The adapter does no copying of its own, so whatever array the wrapped getter yields is
        /// handed on unchanged, and an array assigned here is stored as is.
        /// </summary>
        public Byte[] MicroAppId
        {
            get
            {
                return Identification.MicroAppId;
            }
            set
            {
                Identification.MicroAppId = value;
            }
        }
        public string ApplicationID
        {
            get
            {
                return Identification.ApplicationID;
            }
            set
            {
                Identification.ApplicationID = value;
            }
        }
        public string ApplicationRevision
        {
            get
            {
                return Identification.ApplicationRevision;
            }
            set
            {
                Identification.ApplicationRevision = value;
            }
        }
        public Boolean ContainsTexts
        {
            get
            {
                return Identification.ContainsTexts;
            }
            set
            {
                Identification.ContainsTexts = value;
            }
        }
        public string APISWID
        {
            get
            {
                return Identification.APISWID;
            }
            set
            {
                Identification.APISWID = value;
            }
        }
        public string APISWVersion
        {
            get
            {
                return Identification.APISWVersion;
            }
            set
            {
                Identification.APISWVersion = value;
            }
        }
        /// <summary>
        /// FB1 to FB5 are five separate string slots that follow the same forwarding pattern, each
        /// mapping one to one to the field of the same name.
        /// </summary>
        public string FB1
        {
            get
            {
                return Identification.FB1;
            }
            set
            {
                Identification.FB1 = value;
            }
        }
        public string FB2
        {
            get
            {
                return Identification.FB2;
            }
            set
            {
                Identification.FB2 = value;
            }
        }
        public string FB3
        {
            get
            {
                return Identification.FB3;
            }
            set
            {
                Identification.FB3 = value;
            }
        }
        public string FB4
        {
            get
            {
                return Identification.FB4;
            }
            set
            {
                Identification.FB4 = value;
            }
        }
        public string FB5
        {
            get
            {
                return Identification.FB5;
            }
            set
            {
                Identification.FB5 = value;
            }
        }
        public string SWPackageID
        {
            get
            {
                return Identification.SWPackageID;
            }
            set
            {
                Identification.SWPackageID = value;
            }
        }
        public string SWPackageVersion
        {
            get
            {
                return Identification.SWPackageVersion;
            }
            set
            {
                Identification.SWPackageVersion = value;
            }
        }
        /// <summary>
        /// Like MicroAppId, this byte array passes through the adapter untouched in both
        /// directions.
        /// </summary>
        public Byte[] DefineVDB
        {
            get
            {
                return Identification.DefineVDB;
            }
            set
            {
                Identification.DefineVDB = value;
            }
        }
        public string UUID
        {
            get
            {
                return Identification.UUID;
            }
            set
            {
                Identification.UUID = value;
            }
        }
    }
}
