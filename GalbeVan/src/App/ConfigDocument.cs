/*
 * Splits a command text into a description and a list of RecordParser entries, each built with the
 * shared CodeRegistry, and then finds entries by their FixedLength value. The constructor does all
 * the parsing once. FindById and the two id-list methods only read the resulting list, so they
 * also see any changes callers make through Entries. When these three methods fail, they throw a
 * new exception whose message has a prefix added in front of the inner message.
 */
using System;
using System.Collections.Generic;

namespace App
{
    /// <summary>
    /// A command info defines command set information for running single command
    /// it relates to sub sequence, although it is called command.
    /// </summary>
    public class ConfigDocument
    {
        /// <summary>
        /// Command string, which consists of command line
        /// </summary>
        private string m_strCommand;

        /// <summary>
        /// comment string
        /// </summary>
        private string m_strDescription;

        /// <summary>
        /// list of subsequences, 
        /// Sub Sequence definition is correspoinding to command definition.
        /// </summary>
        private List<RecordParser> m_listSubSequence;

        /// <summary>
        /// test manager
        /// </summary>
        private CodeRegistry m_testManager;

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="testManager"></param>
        /// <param name="strText"></param>
        public ConfigDocument(CodeRegistry testManager, string strText)
        {
            m_strCommand = string.Empty;
            m_strDescription = string.Empty;
            List<string> tmpStrList = new List<string>();

            m_testManager = testManager;
            
            /// copy command string
            m_strCommand = string.Copy(strText);
            
            /// split sub sequence
            m_listSubSequence = new List<RecordParser>();
            // The scan walks strText and splits at each delimiter character that has a following
            // character. tmpStart marks where the pending piece begins, and a split sets it to the
            // delimiter's own index, so every piece after a split still starts with that
            // delimiter.
            int tmpStart = ResourceReader.ReadInt32(7985);
            for (int i = ResourceReader.ReadInt32(7989); i < strText.Length; i += ResourceReader.ReadInt32(8013))
            {
                char cChar = strText[i];

                if (cChar.Equals((char)ResourceReader.ReadInt32(7993)))
                {
                    // A delimiter in the last position never causes a split, because this check
                    // needs a character after it.
                    if (strText.Length > (i + ResourceReader.ReadInt32(7997)))
                    {
                        // When the character after the delimiter matches the second resource-read
                        // character, the pair is stepped over and no new piece starts there.
                        if (strText[i + ResourceReader.ReadInt32(8001)].Equals((char)ResourceReader.ReadInt32(8005)))
                        {
                            // skip
                            i += ResourceReader.ReadInt32(8009);
                        }
                        else
                        {
                            tmpStrList.Add(strText.Substring(tmpStart, i - tmpStart));
                            tmpStart = i;
                        }
                    }
                }
            }
            // The text left after the last split is always added, so the final piece is kept even
            // when no delimiter follows it.
            tmpStrList.Add(strText.Substring(tmpStart, strText.Length - tmpStart));

            // A piece is taken out as the description only when the count passes this threshold.
            // Otherwise Name stays empty and every piece becomes an entry.
            if (tmpStrList.Count > ResourceReader.ReadInt32(8017))
            {
                m_strDescription = tmpStrList[ResourceReader.ReadInt32(8021)];
                tmpStrList.RemoveAt(ResourceReader.ReadInt32(8025));

                m_strDescription = m_strDescription.Replace(StringResources.ReadString(10116), StringResources.ReadString(10121));
            }

            for (int i = ResourceReader.ReadInt32(8029); i < tmpStrList.Count; i += ResourceReader.ReadInt32(8041))
            {
                // Each remaining piece has a fixed-position span removed. It then gets the same
                // replacement as the description before it is turned into a RecordParser.
                tmpStrList[i] = tmpStrList[i].Remove(ResourceReader.ReadInt32(8033), ResourceReader.ReadInt32(8037));
                tmpStrList[i] = tmpStrList[i].Replace(StringResources.ReadString(10116), StringResources.ReadString(10121));
                m_listSubSequence.Add(new RecordParser(m_testManager, tmpStrList[i]));
            }
        }
        /// <summary>
        /// Sub Sequence get by seq step
        /// </summary>
        /// <param name="nSeqStep"></param>
        /// <returns></returns>
        public RecordParser FindById(int nSeqStep)
        {
            try
            {
                // Returns the first entry whose FixedLength equals nSeqStep, so when values
                // repeat, later entries can't be reached through this method.
                foreach (RecordParser tmpInfo in this.m_listSubSequence)
                {
                    if (tmpInfo.FixedLength == nSeqStep)
                    {
                        return tmpInfo;
                    }
                }
                throw new Exception(StringResources.ReadString(9905) + nSeqStep.ToString() + StringResources.ReadString(9504));
            }
            catch (Exception exc)
            {
                // The not-found exception thrown above is caught here as well, so a miss reaches
                // the caller with both message prefixes.
                throw new Exception(StringResources.ReadString(9982) + exc.Message);
            }
        }
        /// <summary>
        /// return selected sequence
        /// </summary>
        /// <returns></returns>
        public List<int> GetEnabledIds()
        {
            try
            {
                // Collects FixedLength only from entries whose HasFixed is set, in list order and
                // with duplicates kept. A document with no entries gives an empty list.
                List<int> m_StepList = new List<int>();

                foreach (RecordParser tmpInfo in this.m_listSubSequence)
                {
                    if (tmpInfo.HasFixed)
                    {
                        m_StepList.Add(tmpInfo.FixedLength);
                    }
                }
                return m_StepList;
            }
            catch (Exception exc)
            {
                throw new Exception(StringResources.ReadString(10037) + exc.Message);
            }
        }
        /// <summary>
        /// return total sequence.
        /// </summary>
        /// <returns></returns>
        public List<int> GetAllIds()
        {
            try
            {
                // Collects FixedLength from every entry, unfiltered, so its result covers the same
                // entries as GetEnabledIds and more.
                List<int> m_StepList = new List<int>();

                foreach (RecordParser tmpInfo in this.m_listSubSequence)
                {
                    m_StepList.Add(tmpInfo.FixedLength);
                }
                return m_StepList;
            }
            catch (Exception exc)
            {
                throw new Exception(StringResources.ReadString(10037) + exc.Message);
            }
        }

        #region Properties
        /// <summary>
        /// Command text
        /// </summary>
        /// <value>The command text.</value>
        public string RawText
        {
            get
            {
                // Returns the unsplit text as it was given to the constructor, before any pieces
                // were removed or replaced.
                return m_strCommand;
            }
        }

        /// <summary>
        /// Description
        /// </summary>
        /// <value>The description.</value>
        public string Name
        {
            get
            {
                return m_strDescription;
            }
        }
        /// <summary>
        /// sub sequence
        /// </summary>
        /// <value>The m_list sub sequence.</value>
        public List<RecordParser> Entries
        {
            get
            {
                // Returns the internal list itself, not a copy, so adding or removing through it
                // changes what FindById and the id methods see.
                return m_listSubSequence;
            }
        }
        #endregion

    }
}
