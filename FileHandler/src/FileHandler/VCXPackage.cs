/*
 * Represents a package node in a tree of file-system elements, holding child packages and files,
 * UI flags parsed from a selection string, and slots for DCT-related files. The constructor sets
 * default flags and then lets DetectVCXOptions override them from keywords in the selection text.
 * GetDCTCompatiblePackages walks the package subtree recursively and collects every package that
 * has a DCT identification file. NumberInParent and LastPackage look through the parent's Children
 * list and count only package siblings, so they depend on AddElement having set Parent.
 */
using System;
using System.Collections.Generic;
using PELDEBEX.CommUtils;

namespace FileHandler
{
    public class VCXPackage : VCXFileSystemElement
    {
        /// <summary>
        /// Used both to detect the radio option and to strip it from the matching token before
        /// parsing the group number.
        /// </summary>
        private static readonly string RadioKeyword = "RADIO";

        public VCXPackage(string path, ContentVDB contentFile, bool option, string selection)
        {
            this.LoaderFile = new List<VCXFile>();
            this.m_UIChecked = true;
            this.UIEnabled = true;
            this.Path = path;
            this.ContentFile = contentFile;
            this.Include = true;
            this.m_UIOption = option;
            // Must run last, because it only changes flags away from the defaults set above; a
            // null selection throws on ToUpper.
            this.DetectVCXOptions(selection);
        }

        /// <summary>
        /// Matching is case-insensitive and by substring, so each keyword is checked on its own,
        /// several can apply at once, and a keyword found inside a longer word still counts.
        /// </summary>
        private void DetectVCXOptions(string packageToUse)
        {
            if (packageToUse.ToUpper().Contains("HIDE")) {
                this.m_UIChecked = false;
            }
            if (packageToUse.ToUpper().Contains("GOUCHE")) {
                this.m_UIHidden = true;
            }
            if (packageToUse.ToUpper().Contains("DEACTIVATED")) {
                this.UIEnabled = false;
            }
            if (packageToUse.ToUpper().Contains("GROUP")) {
                this.UiGroup = true;
            }
            if (packageToUse.ToUpper().Contains(RadioKeyword)) {
                // Only the first space-separated token containing RADIO is used. For example,
                // "RADIO2DEFAULT" leaves "2DEFAULT", which sets RadioDefault and then parses group
                // 2, while "RADIO 3" leaves an empty string, fails to parse and clears both radio
                // flags.
                string[] array = packageToUse.Split(new char[] { ' ' });
                foreach (string str in array) {
                    if (str.ToUpper().Contains(RadioKeyword)) {
                        string text = str.ToUpper().Replace(RadioKeyword, "");
                        this.m_Radio = true;
                        if (text.ToUpper().Contains("DEFAULT")) {
                            text = text.ToUpper().Replace("DEFAULT", "");
                            this.m_RadioDefault = true;
                        }
                        int num;
                        if (!Int32.TryParse(text, out num)) {
                            this.m_Radio = false;
                            this.m_RadioDefault = false;
                            break;
                        }
                        this.m_RadioGroupNumber = num;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Parent is set before the add so that sibling-based properties can find this package
        /// through the element.
        /// </summary>
        public override void AddElement(VCXFileSystemElement element)
        {
            element.Parent = this;
            m_children.Add(element);
        }

        /// <summary>
        /// Pre-order and depth-first: a package is appended before its descendants, and only
        /// children that are packages are visited, so files never contribute.
        /// </summary>
        public void GetDCTCompatiblePackages(ref List<VCXPackage> packages)
        {
            if (DCTCompatible) {
                packages.Add(this);
            }
            foreach (VCXPackage package in Children.FindAll(item => item is VCXPackage)) {
                package.GetDCTCompatiblePackages(ref packages);
            }
        }

        private bool CheckForFiles()
        {
            foreach (VCXFileSystemElement element in Children) {
                if (element is VCXFile) {
                    return true;
                }
            }
            return false;
        }

        public int Sytaxver
        {
            get
            {
                // 600 is returned only when there is no ContentFile; if SyntaxVer is present but
                // not a number, TryParse sets result to 0.
                int result = 600;
                if (ContentFile != null) {
                    Int32.TryParse(ContentFile.SyntaxVer, out result);
                }
                return result;
            }
        }

        /// <summary>
        /// Recomputed on each access and checks direct children only, not files inside nested
        /// packages.
        /// </summary>
        public bool HasFiles
        {
            get
            {
                return CheckForFiles();
            }
        }

        public ContentVDB ContentFile { get; set; }

        public List<VCXFile> LoaderFile { get; set; }

        public bool UIOption
        {
            get
            {
                return this.m_UIOption;
            }
        }

        public bool UIHidden
        {
            get
            {
                return this.m_UIHidden;
            }
        }

        public bool UIChecked
        {
            get
            {
                return this.m_UIChecked;
            }
        }

        public bool Radio
        {
            get
            {
                return this.m_Radio;
            }
        }

        public bool RadioDefault
        {
            get
            {
                return this.m_RadioDefault;
            }
        }

        public Int32 RadioGroupNumber
        {
            get
            {
                return this.m_RadioGroupNumber;
            }
        }

        public bool UIEnabled { get; private set; }

        public bool Include { get; set; }

        public bool UiGroup { get; private set; }

        /// <summary>
        /// One-based position among package siblings, skipping other elements; with children [file,
        /// pkgA, pkgB], pkgB gives 2. It returns 0 when there is no parent.
        /// </summary>
        public Int32 NumberInParent
        {
            get
            {
                Int32 num = 0;
                if (this.Parent != null) {
                    foreach (VCXFileSystemElement element in this.Parent.Children) {
                        if (element is VCXPackage) {
                            num += 1;
                            if (element == this) {
                                break;
                            }
                        }
                    }
                }
                return num;
            }
        }

        /// <summary>
        /// The loop does not stop early, so the result reflects whether the last package sibling
        /// seen is this one; non-package elements after it do not affect the result.
        /// </summary>
        public bool LastPackage
        {
            get
            {
                bool result = false;
                if (this.Parent != null) {
                    foreach (VCXFileSystemElement element in this.Parent.Children) {
                        if (element is VCXPackage) {
                            if (element == this) {
                                result = true;
                            }
                            else {
                                result = false;
                            }
                        }
                    }
                }
                return result;
            }
        }

        public List<DCTTable> DCTTables { get; set; }

        public VDBFile Variables { get; set; }

        public Dictionary<Int32, DCTLanguage> DCTLanguages { get; set; }

        public VDBFile DCTLanguageLinkFile { get; set; }

        public VDBFile Infofile { get; set; }

        public VDBAESFile GlobalVariables { get; set; }

        public VDBAESFile GlobalScales { get; set; }

        public VDBFile DCTDefineVDBFile { get; set; }

        public VBNFile DCTMicroAppIDFile { get; set; }

        public Boolean DCTCompatible
        {
            get
            {
                // Either identification file alone is enough to make the package collectable by
                // GetDCTCompatiblePackages.
                return (this.DCTDefineVDBFile != null || this.DCTMicroAppIDFile != null);
            }
        }

        public byte[] DCTIdentificationFile
        {
            get
            {
                // The define VDB file takes precedence when both are set; null means neither is
                // present.
                if (this.DCTDefineVDBFile != null) {
                    return this.DCTDefineVDBFile.GetAsBinary();
                }
                if (this.DCTMicroAppIDFile != null) {
                    return this.DCTMicroAppIDFile.GetAsBinary();
                }
                return null;
            }
        }

        private bool m_UIOption;
        private bool m_UIChecked;
        private bool m_UIHidden;
        private bool m_Radio;
        private bool m_RadioDefault;
        /// <summary>
        /// Stays 0 unless a RADIO token parses to a number.
        /// </summary>
        private int m_RadioGroupNumber;
    }
}
