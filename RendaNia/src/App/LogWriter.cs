/*
 * Writes plain-text log reports, in Unicode, either appended to a file or written to a stream the
 * caller supplies. Each WriteLog call builds a header and a count summary from EventDispatcher's
 * counters, writes those lines, then writes one line per LogEvent and flushes. The filtered
 * overload shows only the chosen error, warning and message counts and the matching
 * ApplicationEvents. The unfiltered overload shows the application and core counts and every event
 * in AllEvents. When no path is given, FixUpFolder makes a dated file name under a Logs folder
 * beside the executing assembly and stores that path in EventDispatcher.LogFilePath.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Collections;
using System.Diagnostics;
using System.Reflection;

namespace App
{
	class LogWriter
	{
		/// <summary>
		/// The one writer that all output goes through; FixUpFile replaces it with a writer on a
		/// newly created file.
		/// </summary>
		TextWriter m_TextWriter;

		public LogWriter(string sPath)
		{
			// The path goes through FixUpFolder first so its folder exists; append is true, so
			// repeated logs to the same path add to the end of the file.
			m_TextWriter = new StreamWriter(FixUpFolder(sPath),true,System.Text.Encoding.Unicode);
		}

		public LogWriter(Stream sStream)
		{
			// No path handling here, so EventDispatcher.LogFilePath is not set by this
			// constructor.
			m_TextWriter = new StreamWriter(sStream,System.Text.Encoding.Unicode);
		}

		/// <summary>
		/// Uses the same three flags to choose both the summary counts and which ApplicationEvents
		/// are written; the application and core counts are always off here.
		/// </summary>
		public void WriteLog(bool bDisplayErrors,bool bDisplayWarnings,bool bDisplayMessages,
			string sError,string sTitle)
		{
			string sTime = DateTime.Now.ToString("G");
			ArrayList alErrors = GetErrorOutputData(
				bDisplayErrors,bDisplayWarnings,bDisplayMessages,
				false,false,false,false,
				sTime,sTitle);
			WriteErrors(alErrors);
			SaveErrors(bDisplayErrors,bDisplayWarnings,bDisplayMessages,EventDispatcher.ApplicationEvents);
			// The writer stays open between calls, so flushing is what pushes each report out to
			// the file or stream.
			m_TextWriter.Flush();
		}

		/// <summary>
		/// All three general flags are false here, so the summary lists only the application and
		/// core counts, and every event in AllEvents follows without filtering.
		/// </summary>
		public void WriteLog(string sTitle)
		{
			string sTime = DateTime.Now.ToString("G");
			ArrayList alErrors = GetErrorOutputData(
				false,false,false,
				true,true,true,true,
				sTime,sTitle);
			WriteErrors(alErrors);
			SaveErrorsAll(EventDispatcher.AllEvents);
			m_TextWriter.Flush();
		}

		void WriteErrors(ArrayList alErrors)
		{
			foreach(string sLine in alErrors)
			{
				m_TextWriter.WriteLine(sLine);
			}
		}

		/// <summary>
		/// File.CreateText overwrites any existing file, unlike the appending constructor.
		/// </summary>
		void FixUpFile(string sFilePath)
		{
			m_TextWriter=File.CreateText(FixUpFolder(sFilePath));
		}

		/// <summary>
		/// Returns the header lines, the chosen counts and a note on hidden sections, ending with a
		/// blank line; the caller writes the events after this.
		/// </summary>
		ArrayList GetErrorOutputData(
			bool bDisplayErrors,bool bDisplayWarnings,bool bDisplayMessages,
			bool bDisplayShowAppErrors,bool bDisplayShowAppWarnings,bool bDisplayShowAppMessages,
			bool bDisplayShowCoreErrors,
			string sTime,string sAppMessage)
		{
			ArrayList alOutput = new ArrayList();
			alOutput.Add("Application Reason For Log: " + sAppMessage);
			alOutput.Add("");
			alOutput.Add("Log Time: " + sTime);
			alOutput.Add("");
			alOutput.Add("Application Name: " + Process.GetCurrentProcess().ProcessName);
			alOutput.Add("");
			alOutput.Add("");
			alOutput.Add("--------------------Log Summary--------------------");
			alOutput.Add("");
			alOutput.Add("Log Counts");
			alOutput.Add("");

			string sSection;
			int nOutputtedInfo;
			string sTemp;
			if(bDisplayErrors)
			{
				alOutput.Add("Errors: " + EventDispatcher.ErrorCount.ToString());
			}
			if(bDisplayWarnings)
			{
				alOutput.Add("Warnings: " + EventDispatcher.WarningCount.ToString());
			}
			if(bDisplayMessages)
			{
				alOutput.Add("Messages: " + EventDispatcher.MessageCount.ToString());
			}
			if(bDisplayShowAppErrors)
			{
				alOutput.Add("Application Errors: " + EventDispatcher.AppErrorCount.ToString());
			}
			if(bDisplayShowAppWarnings)
			{
				alOutput.Add("Application Warnings: " + EventDispatcher.AppWarningCount.ToString());
			}
			if(bDisplayShowAppMessages)
			{
				alOutput.Add("Application Messages: " + EventDispatcher.AppMessageCount.ToString());
			}
			if(bDisplayShowCoreErrors)
			{
				alOutput.Add("Core Application Errors: " + EventDispatcher.CoreErrorCount.ToString());
			}
			alOutput.Add("");

			// The note appears only when at least one of the three general kinds is off.
			if( !(bDisplayErrors && bDisplayWarnings && bDisplayMessages) )
			{
				sSection = string.Empty;
				// Starts at 2 and adds 1, 2 or 3 for errors, warnings and messages, so the total
				// never repeats across the single-kind cases. For example errors only gives 3 and
				// warnings only gives 4, both "Application Sections Removed", while messages only
				// (5) or errors with warnings (5) give "Some Application Sections Removed".
				nOutputtedInfo=2;
				if(bDisplayErrors)
				{
					nOutputtedInfo=nOutputtedInfo+1;
				}
				if(bDisplayWarnings)
				{
					nOutputtedInfo=nOutputtedInfo+2;
				}
				if(bDisplayMessages)
				{
					nOutputtedInfo=nOutputtedInfo+3;
				}

				if(nOutputtedInfo>4)
				{
					sSection="Some Application Sections Removed ";
				}
				else
				{
					sSection="Application Sections Removed ";
				}
				
				// Builds a braced list of the kinds that are turned on; with none on, as in the
				// unfiltered overload, the note ends after "Removed ".
				sTemp=string.Empty;
				if(bDisplayErrors)
				{
					sTemp=sTemp +"{All Errors}";
				}
				if(bDisplayWarnings)
				{
					if(sTemp==string.Empty)
					{
						sTemp=sTemp + "{All Warnings}";
					}
					else
					{
						sTemp=sTemp+"{And All Warnings}";
					}
				}
				if(bDisplayMessages)
				{
					if(sTemp==string.Empty)
					{
						sTemp=sTemp+"{All Messages}";
					}
					else
					{
						sTemp=sTemp+"{And All Messages}";
					}
				}
				alOutput.Add(sSection + sTemp);
			}
			else
			{
				// With all three kinds shown there is nothing to note, so a blank line takes its
				// place.
				alOutput.Add("");
			}


			alOutput.Add("");
			return alOutput;
		}

		/// <summary>
		/// Builds the same header as GetErrorOutputData but marks it as header only and adds no
		/// counts.
		/// </summary>
		ArrayList GetHeaderOutputData(string sTime,string sAppMessage)
		{
			ArrayList alOutput = new ArrayList();
			alOutput.Add("Application Reason For Log: " + sAppMessage);
			alOutput.Add("");
			alOutput.Add("Log Time: " + sTime);
			alOutput.Add("");
			alOutput.Add("Application Name: " + Process.GetCurrentProcess().ProcessName);
			alOutput.Add("");
			alOutput.Add("");
			alOutput.Add("--------------------Log Summary--------------------");
			alOutput.Add("");
			alOutput.Add("Header Only Log");
			alOutput.Add("");
			alOutput.Add("");
			return alOutput;
		}

		private void SaveErrors(bool bDisplayErrors,bool bDisplayWarnings,bool bDisplayMessages,List<LogEvent> alEvents)
		{
			string sMessage = string.Empty;
			bool bSave = false;
			int i=0;
			while(i<alEvents.Count)
			{
				LogEvent leEvent = alEvents[i];
				bSave = false;
				// Event types other than these three cases leave bSave false and are not written.
				switch(leEvent.GetEventType())
				{
				case LogEvent.EventType.Error:
					if(bDisplayErrors)
					{
						bSave = true;
					}
					break;
				case LogEvent.EventType.Warning:
					if(bDisplayWarnings)
					{
						bSave = true;
					}
					break;
				case LogEvent.EventType.Message:
					if(bDisplayMessages)
					{
						bSave = true;
					}
					break;
				}
				if(bSave)
				{
					// Each event becomes one line of braced fields; the description is appended
					// last.
					sMessage = "{Error:"+leEvent.GetError()+"}{Source:";
					sMessage = sMessage +leEvent.GetErrorSource()+"}{Type:";
					sMessage = sMessage +leEvent.GetEventType().ToString()+"}{Description:";
					sMessage = sMessage + leEvent.GetDescription();
					m_TextWriter.WriteLine(sMessage);
				}
				i=i+1;
			}
		}

		private void SaveErrorsAll(List<LogEvent> alEvents)
		{
			string sMessage = string.Empty;
			int i=0;

			while(i<alEvents.Count)
			{
				LogEvent leEvent = alEvents[i];
				sMessage = "{Error:"+leEvent.GetError()+"}{Source:";
				sMessage = sMessage +leEvent.GetErrorSource()+"}{Type:";
				sMessage = sMessage +leEvent.GetEventType().ToString()+"}{Description:";
				sMessage = sMessage + leEvent.GetDescription();
				m_TextWriter.WriteLine(sMessage);
				i=i+1;
			}
		}

		/// <summary>
		/// Writes one event on a shorter line than SaveErrors, with no GetErrorSource value in it.
		/// </summary>
		private void SaveError(LogEvent leEvent)
		{
				string sMessage = string.Empty;
				sMessage = "{Error:"+leEvent.GetError()+"}{Source:";
				sMessage = sMessage +leEvent.GetEventType().ToString()+"}{Description:";
				sMessage = sMessage + leEvent.GetDescription();
				m_TextWriter.WriteLine(sMessage);
		}

		private string FixUpFolder(string sPath)
		{
			// A null or empty path selects the default file, one per day, named from the
			// yyyy-MM-dd date.
			if ( string.IsNullOrEmpty(sPath) )
			{
				DateTime dtNow = DateTime.Now;
				string sDate=dtNow.ToString("yyyy-MM-dd");
				sPath=Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName);
				sPath=sPath + @"\Logs";
				if(!Directory.Exists(sPath))
				{
					DirectoryInfo diNewDir = Directory.CreateDirectory(sPath);
				}
				string sFile="LogFile_" + sDate + ".log";
				sPath=sPath + @"\" + sFile;
				EventDispatcher.LogFilePath = sPath;
			}
			else
			{
				// A bare file name gets the current-directory prefix so the folder search below
				// finds a separator; for example "app.log" becomes ".\app.log" with folder ".".
				if(!sPath.Contains(@"\") && !sPath.Contains("/"))
				{
					sPath=@".\" + sPath;
				}
				// Takes the last separator of either kind, so paths mixing backslashes and forward
				// slashes still split at the file name.
				int nIndex=sPath.LastIndexOfAny(new char[] { '\\', '/' });
				string sFolder=sPath.Substring(0,nIndex);
				if(!Directory.Exists(sFolder))
				{
					DirectoryInfo diNewDir = Directory.CreateDirectory(sFolder);
				}
			}
			return sPath;
		}
	}
}
