/*
 * Parses and rebuilds parameter messages whose payload is a run of fixed 21-byte records. A
 * message pairs a header with two record sets, system first and application second. The internal
 * constructor takes the record counts from the header, slices the payload into the two sections,
 * and each set cuts its slice into 21-byte records. Bytes joins the sets back together in the same
 * order. GetValidParameters filters the records, and Clone round-trips the message through the
 * header's raw bytes and the payload.
 */
using System;
using System.Collections.Generic;
using Utils.Core.IO.Monitoring;
using VFC.CommUtils;
using VFC.CommInterfaces;
using VFC.Serial;
using VFC.TcpIp;
using VFC.EMI;
using VFC.HMI;

namespace App
{	//Parameter response structured according to design docs
	/// <summary>
	/// Holds the ordered record list for one section; Bytes and the byte[] constructor both rely on
	/// every record being exactly 21 bytes.
	/// </summary>
	public abstract class ParameterSetBase{
		//local data
		protected List<IecValueRecord> Entries = new List<IecValueRecord>();

		//C'Tor
		public ParameterSetBase(List<IecValueRecord> entries){
			Entries = entries;
		}
		
		public ParameterSetBase(byte[] data){
			// Integer division drops any trailing partial record, e.g. 50 bytes gives count 2 and
			// the last 8 bytes are ignored; empty data gives an empty list.
			int count = data.Length / 21;

			for(ushort index = 0; index < count; index += 1)
			{
				byte[] recordData = new byte[21];

				Array.Copy(data, index*21, recordData, 0, 21); 
				// Each record receives this set as its owner; a record flagged invalid is still
				// kept in the list and is only logged.
				Entries.Add(new IecValueRecord(recordData, this));
				
				if (Entries[Entries.Count - 1].IsDataInvalid)
				{
					Console.WriteLine(StringResources.ReadString(16672) + index.ToString(StringResources.ReadString(16699)) + StringResources.ReadString(16704));
				}
			}
		}

		public List<IecValueRecord> EntryList{
			get{
				return Entries;
			}
		}

		public byte[] Bytes {
			get
			{
				// Output is laid out in list order, with record i at offset 21*i, matching the
				// layout the byte[] constructor reads.
				byte[] result = new byte[Entries.Count * 21];
				lock (Entries)
				{
                    for (int index = 0;  index < Entries.Count;  index += 1)
                    {
                        Array.Copy(Entries[index].RawBytes, 0, result, 21 * index, 21);                      
                    }
				}
				
				return result;
			}	
		}
	}

	public class SystemParameters: ParameterSetBase{
		//C'Tor
		public SystemParameters(List<IecValueRecord> entries): base(entries){
			
		}

		public SystemParameters(byte[] data ): base(data){
			
		}
	}

	public class ApplicationParameters: ParameterSetBase{
		//C'Tor
		public ApplicationParameters(List<IecValueRecord> entries): base(entries){
			
		}
		
		public ApplicationParameters(byte[] data): base(data){
		
		}
	}

	public class ParameterMessage{
		//local data
		private ParameterHeader header;
		private SystemParameters systemParameters;
		private ApplicationParameters applicationParameters;
		//C'Tor

		public ParameterMessage(ParameterHeader header, SystemParameters systemParameters, ApplicationParameters applicationParameters){
			this.header = header;
			this.systemParameters = systemParameters;
			this.applicationParameters = applicationParameters;
		}
		/// <summary>
		/// Builds the sets only when the header is valid and the payload holds both sections;
		/// otherwise both set fields stay null, which Bytes, GetValidParameters and Clone check
		/// for.
		/// </summary>
		internal ParameterMessage(ParameterHeader header, byte[] parameterData){
			this.header = header;
			if (!this.header.IsDataInvalid)
			{
				//fixed structure
				long systemLength = (long)this.header.SystemParameterCount * 21;
				long applicationLength = (long)this.header.ApplicationParameterCount * 21;
				// Counts are widened to long before multiplying by 21; e.g. 3 system and 2
				// application records need 63 + 42 = 105 bytes, and any bytes past that are
				// ignored.
				if (parameterData != null && systemLength >= 0 && applicationLength >= 0 && systemLength + applicationLength <= parameterData.Length){
				//divide parameters
					//system parameters
					byte[] systemData = new byte[systemLength]; //only fixed length parameters
					Array.Copy(parameterData, 0, systemData, 0, systemData.Length);
					systemParameters = new SystemParameters(systemData);

						//application parameters
						byte[] applicationData = new byte[applicationLength]; //only fixed length parameters
						// The application section starts right after the system section, at offset
						// systemData.Length.
						Array.Copy(parameterData, systemData.Length, applicationData, 0, applicationData.Length);
						applicationParameters = new ApplicationParameters(applicationData);
				}
			}
		}
		public ParameterHeader Frame{
			get{
				return header;
			}
		}

		public SystemParameters SystemParameters {
			get{
				return systemParameters;
			}
		}

		public ApplicationParameters ApplicationParameters {
			get{
				return applicationParameters;
			}
		}

		public bool IsInvalid {
			get{
				return header.IsDataInvalid;
			}
		}
		public byte[] Bytes{
			get{
				// Stays null unless both sets exist; otherwise it holds the system bytes followed
				// by the application bytes.
				byte[] result = null;
				if (systemParameters != null)
				if (applicationParameters != null)
				{
					result = new byte[systemParameters.Bytes.Length + applicationParameters.Bytes.Length];
					Array.Copy(systemParameters.Bytes, 0, result, 0, systemParameters.Bytes.Length); 
					Array.Copy(applicationParameters.Bytes, 0, result, systemParameters.Bytes.Length, applicationParameters.Bytes.Length); 
				}
				return result;
			}
		}

		/// <summary>
		/// Keeps system records first, then application records, skipping any whose ValueID is zero
		/// or that are flagged invalid.
		/// </summary>
		public List < IecValueRecord > GetValidParameters ()
		{
			List < IecValueRecord > result = new List<IecValueRecord>();
			if (SystemParameters != null)
			{
				foreach (IecValueRecord systemEntry in SystemParameters.EntryList)
				if (systemEntry.ValueID != 0)
				if (!systemEntry.IsDataInvalid)
					result.Add(systemEntry);
			}
			if (ApplicationParameters != null)
			{
				foreach (IecValueRecord applicationEntry in ApplicationParameters.EntryList)
				if (applicationEntry.ValueID != 0)
				if (!applicationEntry.IsDataInvalid)
					result.Add(applicationEntry);
			}
			return result;
		}

        public ParameterMessage Clone {
            get {
                // Re-parses the serialized header and payload so the copy gets newly built
                // records; it returns null if the header raw bytes or the joined bytes are
                // missing.
                if (Frame.RawBytes != null)
                    if (Bytes != null)
                        return new ParameterMessage(new ParameterHeader(Frame.RawBytes), Bytes);
                return null;
            }
        }
	}
}
