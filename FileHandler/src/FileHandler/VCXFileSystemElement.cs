/*
 * Models a tree of package elements, each with a path inside the package, an optional parent and a
 * list of children, and leaves adding children to subclasses. VCXFile is a leaf that rejects
 * children. When its content length is nonzero, it buffers the whole content from the given stream
 * during construction, so that stream is read and closed before the constructor returns.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace FileHandler
{
    public abstract class VCXFileSystemElement
    {
        /// <summary>
        /// Shared with subclasses. Children returns this same list, so callers can change it
        /// directly.
        /// </summary>
        protected List<VCXFileSystemElement> m_children = new List<VCXFileSystemElement>();
        private VCXFileSystemElement m_parent;
        protected string m_pathInVCX = string.Empty;

        public VCXFileSystemElement()
        {
        }

        public VCXFileSystemElement Parent
        {
            get { return this.m_parent; }
            set { this.m_parent = value; }
        }

        public string Path
        {
            get { return m_pathInVCX; }
            set { m_pathInVCX = value; }
        }

        public List<VCXFileSystemElement> Children
        {
            get { return this.m_children; }
        }

        public abstract void AddElement(VCXFileSystemElement element);
        
    }

    public class VCXFile : VCXFileSystemElement
    {
        private string m_pathOnDrive = string.Empty;
        private string m_attrib = string.Empty;
        private string m_key = string.Empty;
        private string m_prehook = string.Empty;
        private string m_posthook = string.Empty;
        private string m_action = string.Empty;
        private byte[] m_contentBuffer;
        private Stream m_content;
        private int m_contentLength;

        /// <summary>
        /// Content is read eagerly here. For contentLength 0 the stream is neither read nor closed,
        /// and Content stays null.
        /// </summary>
        public VCXFile(string pathInVCX, string path, string attrib, string key, string preHook, string postHook, string action, Stream content, int contentLength)
        {
            this.m_pathInVCX = pathInVCX;
            this.m_pathOnDrive = path;
            this.m_attrib = attrib;
            this.m_key = key;
            this.m_prehook = preHook;
            this.m_posthook = postHook;
            this.m_action = action;
            this.m_content = content;
            this.m_contentLength = contentLength;
            this.m_contentBuffer = this.LoadContent();
        }
        public override void AddElement(VCXFileSystemElement element)
        {
            // A file has no children, so adding always throws.
            throw new Exception("Can't add element to a file");
        }

        /// <summary>
        /// The null check makes the buffer load once, and later calls return the cached array. From
        /// the constructor the buffer is always null, so reading happens at construction, and
        /// StreamConverter closes the stored stream.
        /// </summary>
        private byte[] LoadContent()
        {
            if (this.m_contentBuffer == null)
            {
                if (this.m_contentLength == 0)
                {
                    return null;
                }
                else
                {
                    StreamConverter sconv = new StreamConverter();
                    this.m_contentBuffer = sconv.GetFileAsByteArray(m_content, this.m_contentLength);
                }
            }
            return this.m_contentBuffer;
        }

        public string PathOnDrive
        {
            get { return this.m_pathOnDrive; }
        }

        public string Attrib
        {
            get { return this.m_attrib; }
        }

        public string Key
        {
            get { return this.m_key; }
        }

        public string PreHook
        {
            get { return this.m_prehook; }
        }

        public string PostHook
        {
            get { return this.m_posthook; }
        }

        public string Action
        {
            get { return this.m_action; }
        }

        /// <summary>
        /// Null when the file was created with length 0. It can be shorter than contentLength if
        /// the stream ended early.
        /// </summary>
        public byte[] Content
        {
            get { return this.m_contentBuffer; }
        }
    }
}
