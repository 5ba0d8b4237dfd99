using App;
using System;
using CommInterfaces;
using HMI;
using Welvovia.RemoteHMI;
using RendaNia;
using RendaNia.EventReporting;

namespace GalbeVan
{
    /**
     * @class   CommunicationManager
     * 
     * @brief   Information about the connection. Here the communik ation object is stored and
     *          handled.
     * 
     * 
     */

    [Serializable]
    public class CommunicationManager
    {
        /// <summary>
        /// Settings start as a non-null placeholder until OpenCommunication stores the real ones.
        /// </summary>
        public CommunicationManager()
        {
            CommunicatioSettings = new Object();
        }

        public bool CommunicationCreatedByScanView
        {
            get;
            set;
        }

        /*
         * This function is used to assign a established connection.
         */
        public void SetConnection(DeviceScan.Connection connection)
        {
            // Reuses an open HMI connection rather than opening a new one; the flag records where
            // it came from.
            this.CommunicationObject = connection.HMIConnection;
            this.CommunicationCreatedByScanView = ResourceReader.ReadInt32(420) != 0;
        }

        /**
        * @brief Create a new communication object.
        *
        * @param [in] communicationSettings  Object that hold the communication settings like comport etc
        * @param [in] useHmi  True for a connection through the HMI server, false for a direct connection
        */
        public int OpenCommunication(
            object communicationSettings,
            bool useHmi)
        {
            // Settings are stored even when opening fails below.
            CommunicatioSettings = communicationSettings;

            try
            {
                if (useHmi)
                {
                    this.CommunicationObject = new WrapperHMI(new RemoteSettingConverter(communicationSettings), StringResources.ReadString(340));
                }
                else
                {
                    // The cast requires CreateCommunicationObject to return a link; a null or
                    // other result ends in the catch below.
                    this.CommunicationObject = new HMIMain((ICommLink)CreateCommunicationObject(communicationSettings));
                }
            }
            catch (Exception ex)
            {
                EventStorage.AddEvent(new DCTEvent(StringResources.ReadString(347) + EventDefinitionManager.FormatException(ex.Message), (DCTEvent.EventType)ResourceReader.ReadInt32(424)));
                // After a failure the object is null, so the result code below reports the
                // failure.
                this.CommunicationObject = null;
            }

            if (this.CommunicationObject != null)
            {
                return ResourceReader.ReadInt32(428);
            }
            return ResourceReader.ReadInt32(432);
        }

        /**
        * @brief Desroy the communictian object.
        */
        public void CloseCommunication()
        {
            // Close errors are logged as warnings and swallowed, so closing never throws.
            try
            {
                if (this.CommunicationObject != null)
                {
                    this.CommunicationObject.Close();
                    // Cleared only after Close succeeds; if Close throws, the object stays set.
                    this.CommunicationObject = null;
                }
            }
            catch (Exception ex)
            {
                EventStorage.AddEvent(new DCTEvent(StringResources.ReadString(358) + EventDefinitionManager.FormatException(ex.Message), (DCTEvent.EventType)ResourceReader.ReadInt32(436)));
            }
        }

        /**
        * @brief Create a communictaion object.
        *
        * Create a communication object with the provide settings.
        * @param [in] communicationSettings  Object that hold the communication settings like comport etc
        */
        private object CreateCommunicationObject(object communicationSettings)
        {
            object result = null;

            // Both checks run; a settings object of both kinds ends up as a TCP link.
            // Other types give null.
            if (communicationSettings is Serial.SerialPortSettings)
            {
                result = new Serial.SerialComm((Serial.SerialPortSettings)communicationSettings);
               
            }

            if (communicationSettings is TcpIp.TCPCommSettings)
            {
                result = new TcpIp.TCPComm((TcpIp.TCPCommSettings)communicationSettings);
            }

            return result;
        }

        /**
        * @brief Query if the current connection uses the given port.
        *
        * @param [in] portName  name to compare with the port of the connection.
        *
        * @return  Result code of the check.
        */
        public int CheckPortName(string portName)
        {
            // Only direct drive sources have a port; any other channel, or none, gives the
            // mismatch code.
            if (this.CommunicationObject is HMIMain)
            {
                if (((HMIMain)this.CommunicationObject).CommLinkObject.GetPortName() == portName)
                {
                    return Convert.ToInt16(ResourceReader.ReadInt32(440));
                }
            }
            return Convert.ToInt16(ResourceReader.ReadInt32(444));
        }

        public int ReadStatus()
        {
            if (this.CommunicationObject != null)
            {
                return CommunicationObject.GetMode();
            }
            // Status code returned when no channel is open.
            return ResourceReader.ReadInt32(448);
        }

        /**
        * @brief Gets the communication object.
        */
        public ICommunication CommunicationObject
        {
            get { return this.m_CommunicationObject; }
            set { this.m_CommunicationObject = value; }
        }

        // Communication object
        public ICommunication m_CommunicationObject;
        private object CommunicatioSettings;
    }
}
