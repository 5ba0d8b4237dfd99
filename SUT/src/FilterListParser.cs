/*
 * Loads a filter list from an XML-like text file into named sections of key/value pairs. It pushes
 * the header, device and control-bits values into the host's settings and configuration loading,
 * then parses the ptqm section into flags and two lists of dotted name criteria. TryLoadRules then
 * walks a RuleSource's rule tree: ApplyRuleTree classifies and validates item nodes, and the two
 * criteria lists are matched against node names and applied or marked, in the order their keys
 * appeared in the file. LoadFilterList has to run first, because it fills the criteria lists and
 * the flags that rule loading reads. Criteria that match no node are reported, and any exception
 * is reported and turned into a false result.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Collections;

namespace App
{
    /// <summary>
    /// One instance keeps its criteria and flags between LoadFilterList and TryLoadRules and across
    /// repeated calls, so loading a second file only replaces the criteria lists whose keys are
    /// non-empty.
    /// </summary>
    internal class FilterListParser
    {
        #region Private Members

        /// <summary>
        /// Passed to DebugMode, SettingsAccessor, PathSetter and FlagSetter; it decides the
        /// progress report level and where header and configuration values are stored.
        /// </summary>
        private IStepHost host;

        // Set when the control bits criteria are listed before the group enable/disable criteria
        private bool controlBitsFirst;

        //needed for backwards compatibility...
        private bool setGroupEnableDisableFix; //SetGroupEnableDisable

        /// <summary>
        /// When true, ApplyRuleTree uses RuleMatcher to classify each item node, applies rules
        /// itself and recurses into matching nodes; when false it only validates the flags already
        /// set on the direct children. Only ptqm usescanorder "yes" or "no" changes it.
        /// </summary>
        private bool useScanOrder; //use scan order for SetGroupEnableDisable

        /// <summary>
        /// Criteria for the SetControlBits and SetGroupEnableDisable commands.
        /// Each array holds the keywords of a single line of the config file.
        /// </summary>
        private List<string[]> controlBitsCriteria = new List<string[]>();
        /// <summary>
        /// Both lists are sorted by number of name parts, longest first, so more specific lines are
        /// resolved before shorter ones; an empty array comes from a line with no name parts and
        /// applies the rule from the root.
        /// </summary>
        private List<string[]> groupEnableDisableCriteria = new List<string[]>();
        #endregion

        #region Public Methods

        public FilterListParser(IStepHost stepHost)
        {
            this.host = stepHost;
        }

        /// <summary>
        /// Applies the loaded criteria to the rule tree of the source
        /// </summary>
        /// <param name="source">Source to apply the criteria to</param>
        /// <returns>Return value indicates whether all criteria were found</returns>
        public bool TryLoadRules(RuleSource source)
        {
            try
            {
                // The tree walk runs before either criteria list; an exception it throws for
                // missing control bits skips both resolve steps and lands in the catch below.
                ApplyRuleTree(source.RootNode);
                List<string> missingCriteria = new List<string>();

                // controlBitsFirst mirrors the order of the two keys in the ptqm section, so a
                // setcontrolbits element written before setgroupenabledisable is resolved first.
                if (controlBitsFirst)
                {
                    ResolveControlBits(source, ref missingCriteria);
                    ResolveGroupEnableDisable(source, ref missingCriteria);
                }
                else
                {
                    ResolveGroupEnableDisable(source, ref missingCriteria);
                    ResolveControlBits(source, ref missingCriteria);
                }
                // Every unmatched criterion is reported on its own before returning false, so one
                // run lists all misses; matched criteria have already been applied by then.
                if (missingCriteria.Count > 0)
                {
                    foreach (string notFoundCriterion in missingCriteria)
                        Dialogs.Report(new ErrorInfo(string.Concat(Text.Localize("SUT"), "There is empty criteria ", notFoundCriterion), ErrorInfo.Level.Error));
                    return false;
                }
            }
            catch (Exception exc)
            {
                // Exceptions from the tree walk, the resolve steps or the rule applier are
                // reported by message only and give false instead of propagating.
                Dialogs.Report(new ErrorInfo(string.Concat(Text.Localize("SUT"), Text.Detail(exc.Message)), ErrorInfo.Level.Error));
                return false;
            }
            return true;
        }

        #endregion Public Methods

        #region Private/Protected Methods

        /// <summary>
        /// For each group enable/disable criterion, finds the item nodes whose split names match
        /// and either applies the rule with true as the second argument or, for a line carrying the
        /// set-control-bits keyword, only marks the node as control bits.
        /// </summary>
        private void ResolveGroupEnableDisable(RuleSource source, ref List<string> missingCriteria)
        {
            ReportProgress(Resources.Strings.ScanSegmentResolveBitsMessage);
            foreach (string[] criterion in groupEnableDisableCriteria)
            {
                // Stripping drops the keyword and the part after it so only name parts are
                // matched; the result is empty only when the whole line had no name parts, and
                // then the rule is applied from the root.
                string[] criterionClear = StripControlBits(criterion);
                if (criterionClear.Length == 0)
                {
                    RuleApplier.Apply(source.RootNode, true, DebugMode.IsEnabled(host));
                    continue;
                }
                List<ItemNode> segments = FindSegments(source.RootNode, criterionClear);

                // The recorded entry is the keyword text followed by the name parts joined with
                // dots, e.g. ["seg","a"] gives KeyWord + "seg.a".
                if (segments.Count == 0)
                    missingCriteria.Add(Resources.Strings.KeyWord + JoinCriterion(criterionClear));
                else
                {
                    foreach (ItemNode foundSegment in segments)
                    {
                        // The unstripped criterion is tested here because the keyword has already
                        // been removed from criterionClear; a four-part line whose third part is
                        // the keyword marks the node instead of applying.
                        if (AllowsEnableDisable(criterion))
                            RuleApplier.Apply(foundSegment, true, DebugMode.IsEnabled(host));
                        else
                        {
                            ReportProgress(Resources.Strings.UseParamsClause + ((FilterElement)foundSegment).Name + Resources.Strings.ItIsParameterized);
                            foundSegment.IsControlBits = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same steps as ResolveGroupEnableDisable, run over controlBitsCriteria and differing only
        /// in the progress texts, so changes to matching or marking belong in both.
        /// </summary>
        private void ResolveControlBits(RuleSource source, ref List<string> missingCriteria)
        {
            ReportProgress(Resources.Strings.ControlBitsMessage);
            foreach (string[] criterion in controlBitsCriteria)
            {
                string[] criterionClear = StripControlBits(criterion);
                if (criterionClear.Length == 0)
                {
                    RuleApplier.Apply(source.RootNode, true, DebugMode.IsEnabled(host));
                    continue;
                }
                List<ItemNode> segments = FindSegments(source.RootNode, criterionClear);

                if (segments.Count == 0)
                    missingCriteria.Add(Resources.Strings.KeyWord + JoinCriterion(criterionClear));
                else
                {
                    foreach (ItemNode foundSegment in segments)
                    {
                        if (AllowsEnableDisable(criterion))
                            RuleApplier.Apply(foundSegment, true, DebugMode.IsEnabled(host));
                        else
                        {
                            ReportProgress(Resources.Strings.UseParamsClause + ((FilterElement)foundSegment).Name + Resources.Strings.ItIsControlBits);
                            foundSegment.IsControlBits = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Visits only the direct children of node that are ItemNodes. With scan order it decides
        /// IsControlBits for each child and applies rules; in every mode it then checks that each
        /// child's flags agree with its control bits and either reports the mismatch or throws.
        /// </summary>
        internal void ApplyRuleTree(ItemNode node)
        {
            if (useScanOrder)
                ReportProgress(Resources.Strings.SetGroupEnableDisableMessage);

            foreach (FilterElement e in ((FilterElement)node).Children)
            {
                if (!(e is ItemNode))
                    continue;
                ItemNode scanSegment = (ItemNode)e;

                if (useScanOrder)
                {
                    // A matching node is also descended into, so scan order reaches deeper levels
                    // only below nodes RuleMatcher accepts; the classification and checks below
                    // still run for the matching node itself.
                    if (RuleMatcher.Matches(scanSegment)) //if line
                    {
                        ReportProgress(Resources.Strings.UseParamsClause + ((FilterElement)scanSegment).Name + Resources.Strings.ItIsSetGroupEnableDisable);
                        ApplyRuleTree(scanSegment);
                    }

                    if (scanSegment.IsParamMultiScanSegMultiDisableBits) //must be set before a SetEnable/Disable bit command (which is parameterized), otherwise it must be control bit
                    {
                        // With multiple disable bits the node becomes control bits and its rule is
                        // applied only when RuleMatcher rejects it; otherwise it becomes control
                        // bits and is always applied.
                        if (scanSegment.HasMultipleDisableBits)
                        {
                            scanSegment.IsControlBits = true;
                            if (!RuleMatcher.Matches(scanSegment))
                            {
                                ReportProgress(Resources.Strings.UseParamsClause + ((FilterElement)scanSegment).Name + Resources.Strings.ItIsParameterized);
                                RuleApplier.Apply(scanSegment, true, DebugMode.IsEnabled(host));
                            }
                        }
                        else
                        {
                            scanSegment.IsControlBits = true;
                            ReportProgress(Resources.Strings.UseParamsClause + ((FilterElement)scanSegment).Name + Resources.Strings.ItIsControlBits);
                            RuleApplier.Apply(scanSegment, true, DebugMode.IsEnabled(host));
                        }
                    }
                    else
                    {
                        // Without multiple disable bits, a segment counts as control bits exactly
                        // when it is not parameterized.
                        scanSegment.IsControlBits = !scanSegment.IsParameterized;
                        if (scanSegment.IsParameterized)
                        {
                            // A parameterized node is applied with true only when RuleMatcher
                            // rejects it, while a non-parameterized node is always applied with
                            // false.
                            if (!RuleMatcher.Matches(scanSegment))
                            {
                                ReportProgress(Resources.Strings.UseParamsClause + ((FilterElement)scanSegment).Name + Resources.Strings.ItIsParameterized);
                                RuleApplier.Apply(scanSegment, scanSegment.IsParameterized, DebugMode.IsEnabled(host));
                            }
                        }
                        else
                        {
                            ReportProgress(Resources.Strings.UseParamsClause + ((FilterElement)scanSegment).Name + Resources.Strings.ItIsControlBits);
                            RuleApplier.Apply(scanSegment, scanSegment.IsParameterized, DebugMode.IsEnabled(host));
                        }
                    }
                }

                // These checks run for each ItemNode child whether or not scan order is on. A
                // control-bits node that is not parameterized must have non-empty control bits;
                // with setGroupEnableDisableFix the gap is only reported as information, otherwise
                // the exception aborts the whole walk.
                if (scanSegment.IsControlBits)
                {
                    if (!scanSegment.IsParameterized) //control bits
                    {
                        if (!scanSegment.HasControlBits || scanSegment.ControlBitsEmpty)
                        {
                            if (setGroupEnableDisableFix)
                                Dialogs.Report(new ErrorInfo(Text.Localize(Resources.Strings.ControlBitsNotParameterized).Replace(Resources.Strings.SegmentNameMacro, ((FilterElement)scanSegment).Name), ErrorInfo.Level.Information));
                            else
                                throw new Exception(Resources.Strings.SegmentHasControlBitsCriteriaBut + ((FilterElement)scanSegment).Name + Resources.Strings.ControlBitsAreNotPresent);
                        }
                    }
                }

                // The mirror case: a parameterized node not marked as control bits also needs
                // non-empty control bits, with the same report-or-throw choice.
                if (!scanSegment.IsControlBits)
                {
                    if (scanSegment.IsParameterized) //parameterized
                    {
                        if (!scanSegment.HasControlBits || scanSegment.ControlBitsEmpty)
                        {
                            if (setGroupEnableDisableFix)
                                Dialogs.Report(new ErrorInfo(Text.Localize(Resources.Strings.ControlBitsAreParameterized).Replace(Resources.Strings.SegmentNameMacro, ((FilterElement)scanSegment).Name), ErrorInfo.Level.Information));
                            else
                                throw new Exception(Resources.Strings.SegmentHasParametrizedControlBits + ((FilterElement)scanSegment).Name + Resources.Strings.ParamsNotPresent);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Depth-first search: a node whose lowercase name splits into parts matching the criterion
        /// is collected and its subtree is not searched further; otherwise each ItemNode child is
        /// searched. Results come back in tree order, and one criterion can match several nodes.
        /// </summary>
        private List<ItemNode> FindSegments(ItemNode segment, string[] criterion)
        {
            List<ItemNode> foundSegments = new List<ItemNode>();

            // The same delimiters as the criteria split in LoadFilterList, so "Seg.A_b" gives
            // ["seg","a","b"] on both sides.
            char[] delimS = { '.', '_' };

            //split segment name, which is in current level
            string[] currSegSplit = ((FilterElement)segment).Name.ToLower().Split(delimS, StringSplitOptions.RemoveEmptyEntries);
            //compare if expression is equivalent with segment name, which is in the current level
            if (NamesMatch(currSegSplit, criterion))
            {
                foundSegments.Add(segment);
            }
            else
            {
                //step down to the next Item node children
                foreach (FilterElement e in ((FilterElement)segment).Children)
                {
                    if (!(e is ItemNode))
                        continue;
                    List<ItemNode> nextSegment = FindSegments((ItemNode)e, criterion);
                    foundSegments.AddRange(nextSegment);
                }
            }
            return foundSegments;
        }

        /// <summary>
        /// The part counts must be equal, and then only the parts at even positions 0, 2, 4 and so
        /// on are compared. A comma in a criterion part limits the comparison to the text before
        /// it: "ab,9" against "abcd" compares "ab" with "ab" and matches, while against "a" it
        /// compares "ab" with "a" and fails.
        /// </summary>
        private bool NamesMatch(string[] segmentParts, string[] criterionParts)
        {
            if (criterionParts.Length != segmentParts.Length) return false;
            for (int i = 0; i < criterionParts.Length; i = i + 2)
            {
                int numSymbol = criterionParts[i].IndexOf(',');
                string exp = criterionParts[i];
                string segName = segmentParts[i];
                if (numSymbol >= 0)
                {
                    exp = criterionParts[i].Remove(numSymbol);
                    // A segment part no longer than the prefix is kept whole, so it matches only
                    // when it equals the prefix.
                    if (segmentParts[i].Length > numSymbol)
                        segName = segmentParts[i].Remove(numSymbol);
                }
                if (exp != segName) return false;
            }
            return true;
        }

        /// <summary>
        /// True unless the criterion has more than two parts and its next-to-last part equals the
        /// set-control-bits keyword; a two-part line always counts as enable/disable.
        /// </summary>
        private bool AllowsEnableDisable(string[] criterion)
        {
            if (criterion.Length > 2)
                if (criterion[criterion.Length - 2].Equals(Resources.Strings.SetControlBits)) //no enable/disable for control bits
                    return false;
            return true;
        }

        /// <summary>
        /// Under the same test as AllowsEnableDisable, returns a new array without the last two
        /// parts, so four parts become the first two; otherwise the same array is returned.
        /// </summary>
        private string[] StripControlBits(string[] criterion)
        {
            if (criterion.Length > 2)
            {
                if (criterion[criterion.Length - 2].Equals(Resources.Strings.SetControlBits)) //no enable/disable for control bits
                {
                    string[] retval = new string[criterion.Length - 2];
                    Array.Copy(criterion, retval, retval.Length);
                    return retval;
                }
            }
            return criterion;
        }

        /// <summary>
        /// Joins parts with dots, skipping any part that contains the set-control-bits keyword text
        /// (a substring test, unlike the exact test in StripControlBits); an empty input gives an
        /// empty string.
        /// </summary>
        private string JoinCriterion(string[] criterion)
        {
            string retVal = string.Empty;
            foreach (string i in criterion)
                if (!i.Contains(Resources.Strings.SetControlBits)) //no control bits
                {
                    if (retVal == string.Empty)
                        retVal += i;
                    else
                        retVal = retVal + "." + i;
                }
            return retVal;
        }

        /// <summary>
        /// Sets progress message.
        /// </summary>
        /// <param name="message">Message</param>
        private void ReportProgress(string message)
        {
            // In debug mode progress goes out at Level.Empty, otherwise at Information.
            if (DebugMode.IsEnabled(host))
                Dialogs.Report(new ErrorInfo(message, ErrorInfo.Level.Empty));
            else
                Dialogs.Report(new ErrorInfo(message, ErrorInfo.Level.Information));
        }

        #endregion Private/Protected Methods

        /// <summary>
        /// Works in two stages: the line scan builds a table of sections keyed by lowercase name,
        /// then the header, device, control-bits and ptqm sections are applied in that order.
        /// Section and element lines are recognised by substring anywhere on a line, and a line
        /// holding both counts as a section.
        /// </summary>
        public void LoadFilterList(string fileName)
        {
            Hashtable sections = new Hashtable();
            IniSection currentSection = null;
            StreamReader reader = new StreamReader(fileName);
            string line = string.Empty;
            bool groupEnableDisableFound = false;
            while ((line = reader.ReadLine()) != null)
            {
                if (line.Contains("<ProtocolQualification "))
                {
                    // A section line names its section in its Name attribute:
                    // <ProtocolQualification Name="ptqm" Version="1">.
                    string sectionName = IniSection.ReadAttribute(line, "Name");
                    IniSection section = new IniSection(sectionName);
                    // Hashtable.Add throws when two sections share a name after lowercasing.
                    sections.Add(sectionName.ToLower(), section);
                    currentSection = section;
                }
                else if (line.Contains("<Element "))
                {
                    // An element line holds one key and its value:
                    // <Element Name="setcontrolbits" Value="seg.a_b"/>.
                    string key = IniSection.ReadAttribute(line, "Name");
                    string value = IniSection.ReadAttribute(line, "Value");
                    // Keys and values are stored lowercased, so later lookups, the yes/no tests
                    // and the parsed criteria all see lowercase text.
                    currentSection.Add(key.ToLower(), value.ToLower());

                    // controlBitsFirst becomes true when a setcontrolbits element appears in ptqm
                    // before any setgroupenabledisable element; it is only ever set to true.
                    if (currentSection.Name.ToLower().Equals("ptqm"))
                    {
                        if (key.ToLower().Equals("setgroupenabledisable"))
                            groupEnableDisableFound = true;

                        if (key.ToLower().Equals("setcontrolbits") && !groupEnableDisableFound)
                            controlBitsFirst = true;
                    }

                }
            }
            // Header values are stored only when the host has settings.
            if (SettingsAccessor.Get(host) != null)
            {
                // An empty xsdversion stores "1.0"; otherwise the prefix text is prepended, so "2"
                // is stored as XsdVersionPrefix + "2".
                if (((IniSection)sections["header"]).GetValue("xsdversion").Equals(string.Empty))
                    StringSetter.Set(SettingsAccessor.Get(host).Settings, "1.0");
                else
                    StringSetter.Set(SettingsAccessor.Get(host).Settings, string.Concat(Resources.Strings.XsdVersionPrefix, ((IniSection)sections["header"]).GetValue("xsdversion")));
                if (((IniSection)sections["header"]).GetValue("xsdsubversion").Equals(string.Empty))
                    IntSetter.Set(SettingsAccessor.Get(host).Settings, 0);
                else
                {
                    int subVersion;
                    // The sub-version must parse as int; an empty value stores 0.
                    if (!int.TryParse(((IniSection)sections["header"]).GetValue("xsdsubversion"), out subVersion))
                        throw new Exception("XSD sub-version is not valid uint-32");
                    IntSetter.Set(SettingsAccessor.Get(host).Settings, subVersion);
                }
                string unsignedText = ((IniSection)sections["header"]).GetValue(Resources.Strings.HeaderUnsignedKey);
                // Optional; when present it must parse as uint, so "-1" or "abc" throws with
                // HeaderUnsignedInvalid.
                if (!string.IsNullOrEmpty(unsignedText))
                {
                    uint unsignedValue;
                    if (!uint.TryParse(unsignedText, out unsignedValue))
                        throw new Exception(Resources.Strings.HeaderUnsignedInvalid);
                    UIntSetter.Set(SettingsAccessor.Get(host).Settings, unsignedValue);
                }

                if (((IniSection)sections["header"]).GetValue("filedatetime") != string.Empty)
                    FileDateTimeSetter.Set
                        (SettingsAccessor.Get(host).Settings,
                        ((IniSection)sections["header"]).GetValue("filedatetime"));

                // Only a non-empty protocolversion is stored, and it must parse as int or loading
                // stops with an exception.
                if (((IniSection)sections["header"]).GetValue("protocolversion") != string.Empty)
                {
                    int protocolVersion;
                    if (!int.TryParse(((IniSection)sections["header"]).GetValue("protocolversion"), out protocolVersion))
                        throw new Exception("Protocol Version must be valid integer");
                    IntOptionSetter.Set(SettingsAccessor.Get(host).Settings, protocolVersion);
                }
            }
            // A device section always leads to loading one configuration file, either the named
            // filecfgx1 or one derived from the filter list name, and throws when that file does
            // not exist; its overwrite flag can only be set to true here.
            if (((IniSection)sections["device"]) != null)
            {
                if (!((IniSection)sections["device"]).GetValue(Resources.Strings.ConfigPathKey).Equals(string.Empty))
                    PathSetter.Set(host, ((IniSection)sections["device"]).GetValue(Resources.Strings.ConfigPathKey));
                if (!((IniSection)sections["device"]).GetValue("overwriteparametersoverride").Equals(string.Empty))
                    if (((IniSection)sections["device"]).GetValue("overwriteparametersoverride").ToString().ToLower() == "yes")
                        FlagSetter.Set(host, true);
                string configFile = string.Empty;
                if (((IniSection)sections["device"]).GetValue("filecfgx1").Equals(string.Empty))
                {
                    // The derived name is everything before the last occurrence of
                    // FilterListExtension followed by ".x1"; if that text first appears at index
                    // 10, the first ten characters plus ".x1" are used.
                    int extensionIndex = fileName.LastIndexOf(Resources.Strings.FilterListExtension);
                    configFile = fileName.Substring(0, extensionIndex) + ".x1";
                    if (!File.Exists(configFile))
                        throw new Exception("Attempt to load filenameCfg (" + configFile + ") but file does not exist");
                    SettingsAccessor.Get(host).LoadFile(configFile);
                }
                else
                {
                    configFile = ((IniSection)sections["device"]).GetValue("filecfgx1");
                    if (!File.Exists(configFile))
                        throw new Exception("Attempt to load filenameCfg (" + configFile + ") but file does not exist");
                    SettingsAccessor.Get(host).LoadFile(configFile);
                }
            }

            // Same handling as the device section, without the overwrite flag.
            if (((IniSection)sections[Resources.Strings.ControlBitsSection]) != null)
            {
                if (!((IniSection)sections[Resources.Strings.ControlBitsSection]).GetValue(Resources.Strings.ConfigPathKey).Equals(string.Empty))
                    PathSetter.Set(host, ((IniSection)sections[Resources.Strings.ControlBitsSection]).GetValue(Resources.Strings.ConfigPathKey));
                string controlBitsFile = string.Empty;
                if (((IniSection)sections[Resources.Strings.ControlBitsSection]).GetValue("filecfgx1").Equals(string.Empty))
                {
                    int extensionIndex = fileName.LastIndexOf(Resources.Strings.FilterListExtension);
                    controlBitsFile = fileName.Substring(0, extensionIndex) + ".x1";
                    if (!File.Exists(controlBitsFile))
                        throw new Exception("Attempt to load filenameCfg (" + controlBitsFile + ") but file does not exist");
                    SettingsAccessor.Get(host).LoadFile(controlBitsFile);
                }
                else
                {
                    controlBitsFile = ((IniSection)sections[Resources.Strings.ControlBitsSection]).GetValue("filecfgx1");
                    if (!File.Exists(controlBitsFile))
                        throw new Exception("Attempt to load filenameCfg (" + controlBitsFile + ") but file does not exist");
                    SettingsAccessor.Get(host).LoadFile(controlBitsFile);
                }
            }
            if (((IniSection)sections["ptqm"]) != null)
            {
                // In ptqm each flag is set true by "yes" and false by "no"; any other value leaves
                // it as it was.
                if (!((IniSection)sections["ptqm"]).GetValue("overwriteparametersoverride").Equals(string.Empty))
                    if (((IniSection)sections["ptqm"]).GetValue("overwriteparametersoverride").ToString().ToLower() == "yes")
                        FlagSetter.Set(host, true);
                if (((IniSection)sections["ptqm"]).GetValue("overwriteparametersoverride").ToString().ToLower() == "no")
                    FlagSetter.Set(host, false);

                if (!((IniSection)sections["ptqm"]).GetValue("setgroupenabledisablefix").Equals(string.Empty))
                    if (((IniSection)sections["ptqm"]).GetValue("setgroupenabledisablefix").ToString().ToLower() == "yes")
                        setGroupEnableDisableFix = true;
                if (!((IniSection)sections["ptqm"]).GetValue("setgroupenabledisablefix").Equals(string.Empty))
                    if (((IniSection)sections["ptqm"]).GetValue("setgroupenabledisablefix").ToString().ToLower() == "no")
                        setGroupEnableDisableFix = false;

                if (!((IniSection)sections["ptqm"]).GetValue("usescanorder").Equals(string.Empty))
                    if (((IniSection)sections["ptqm"]).GetValue("usescanorder").ToString().ToLower() == "yes")
                        useScanOrder = true;
                if (!((IniSection)sections["ptqm"]).GetValue("usescanorder").Equals(string.Empty))
                    if (((IniSection)sections["ptqm"]).GetValue("usescanorder").ToString().ToLower() == "no")
                        useScanOrder = false;

                if (!((IniSection)sections["ptqm"]).GetValue("setgroupenabledisable").Equals(string.Empty))
                {
                    groupEnableDisableCriteria = new List<string[]>();
                    // One value carries several lines: the two-character sequences \r and \n
                    // become carriage returns before splitting. "seg.a\nseg_b.c" gives ["seg","a"]
                    // and ["seg","b","c"], while a \r\n pair leaves an empty line between them and
                    // so an empty criterion.
                    string[] lines = ((IniSection)sections["ptqm"]).GetValue("setgroupenabledisable").Replace("\\r", "\r").Replace("\\n", "\r").Split('\r');
                    for (int i = 0; i < lines.Length; i++)
                    {
                        lines[i] = lines[i].Replace(Resources.Strings.CriteriaIgnoredText, "");
                        groupEnableDisableCriteria.Add(lines[i].ToLower().Split(new char[] { '.', '_' }, StringSplitOptions.RemoveEmptyEntries));
                    }
                    // Sorting by part count puts ["seg","b","c"] before ["seg","a"]; List.Sort is
                    // not stable, so lines with equal counts may change their relative order.
                    groupEnableDisableCriteria.Sort((x, y) => y.Length.CompareTo(x.Length));
                }
                if (!((IniSection)sections["ptqm"]).GetValue("setcontrolbits").Equals(string.Empty))
                {
                    // Parsed exactly like the group enable/disable value above.
                    controlBitsCriteria = new List<string[]>();
                    string[] lines = ((IniSection)sections["ptqm"]).GetValue("setcontrolbits").Replace("\\r", "\r").Replace("\\n", "\r").Split('\r');
                    for (int i = 0; i < lines.Length; i++)
                    {
                        lines[i] = lines[i].Replace(Resources.Strings.CriteriaIgnoredText, "");
                        controlBitsCriteria.Add(lines[i].ToLower().Split(new char[] { '.', '_' }, StringSplitOptions.RemoveEmptyEntries));
                    }
                    controlBitsCriteria.Sort((x, y) => y.Length.CompareTo(x.Length));
                }
            }
        }
    }
}
