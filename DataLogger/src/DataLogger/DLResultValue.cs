using System;

namespace DataLogger
{
    /// <summary>
    /// This class contains the return values of the facade built for this wrapper.
    /// </summary>
    public abstract class DLFacadeReturnStatus
    {
        /// <summary>
        /// If an exception has been thrown at any point during the method call,
        /// then this variable should be set to the exceptions that has been thrown.
        /// </summary>
        public Exception Exception { get; set; }

        /// <summary>
        /// The communication status code returned by the message interface.
        /// </summary>
        public byte EMIStatus { get; set; }

        /// <summary>
        /// This boolean should be set to false if the method calls in any way failed.
        /// </summary>
        public bool OperationSuccessful { get; set; }

        /// <summary>
        /// An optional message describing the result.
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// Maps message interface status codes to text for ToString; unknown codes are shown by
        /// number.
        /// </summary>
        private string CheckCommunicatioError(byte number)
        {
            string error = string.Empty;
            //The result returned from the call
            switch (number)
            {
                case 0: error = "No Error.";
                    break;
                case 2: error = "No data logger (invalid handle / connection not open).";
                    break;
                case 3: error = "Invalid control.";
                    break;
                case 24: error = "Too many open data loggers.";
                    break;
                default: error = "Error number: " + number.ToString();
                    break;
            }
            return error;
        }

        /// <summary>
        /// Used for find out what method called us
        /// </summary>
        protected string m_callingMethod = string.Empty;

        /// <summary>
        /// Records the first stack frame that is neither a constructor nor this method, so a result
        /// built through chained constructors names the method that created it; any failure leaves
        /// the name empty.
        /// </summary>
        protected void SaveCaller()
        {
            try
            {
                System.Diagnostics.StackTrace catcher = new System.Diagnostics.StackTrace();
                foreach (System.Diagnostics.StackFrame item in catcher.GetFrames())
                {
                    // Only the method name is kept, so overloads and the declaring type are not
                    // distinguished.
                    if ((item.GetMethod().Name == ".ctor") == false &&
                        (item.GetMethod().Name == "SaveCaller") == false)
                    {
                        this.m_callingMethod = item.GetMethod().Name;
                        break;
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Copies every status field but not m_callingMethod, so the caller stays the method that
        /// made this object.
        /// </summary>
        public void CopyStatus(DLFacadeReturnStatus newStatus)
        {
            this.Exception = newStatus.Exception;
            this.EMIStatus = newStatus.EMIStatus;
            this.OperationSuccessful = newStatus.OperationSuccessful;
            this.Message = newStatus.Message;
        }

        public override string ToString()
        {
            string ret = string.Empty;

            if (this.m_callingMethod != string.Empty)
            {
                ret += "Method: " + this.m_callingMethod + Environment.NewLine;
            }
            
            ret += "Operation successful = " + this.OperationSuccessful.ToString() + Environment.NewLine;
            ret += "Communication error: " + CheckCommunicatioError(EMIStatus) + Environment.NewLine;
            if (this.Exception != null)
            {
                // Exception and Message are appended without a line break between them.
                ret += "Exception Message: " + this.Exception.Message.ToString();
            }
            if (this.Message != null)
            {
                ret += "Message: " + this.Message.ToString();
            }
            return ret;
        }
    }

    /// <summary>
    /// Every constructor chains to the default one so the calling method is always saved.
    /// </summary>
    public class DLFacadeReturn : DLFacadeReturnStatus
    {
        public DLFacadeReturn()
        {
            this.SaveCaller();
        }

        /// <summary>
        /// Used for the OpenConnection, CloseConnection method in the DataLogger wrapper.
        /// </summary>
        /// <param name="operationSuccessful"></param>
        public DLFacadeReturn(bool operationSuccessful)
            : this()
        {
            this.OperationSuccessful = operationSuccessful;
        }

        public DLFacadeReturn(bool operationSuccessful, byte EMIStatus)
            : this(operationSuccessful)
        {
            this.EMIStatus = EMIStatus;
        }

        public DLFacadeReturn(bool operationSuccessful, System.Exception exc)
            : this(operationSuccessful)
        {
            this.Exception = exc;
        }
    }

    public class DLFacadeReturn<T> : DLFacadeReturn
    {
        public T ReturnValue { get; set; }
   }
}
