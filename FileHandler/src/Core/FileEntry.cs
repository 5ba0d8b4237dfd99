using System;
using System.IO;

namespace Core
{

  /// <summary>
  /// A file node whose content is read from a stream
  /// </summary>
  public class FileEntry : ConfigNode {

    private byte[] content_;
    private Stream contentStream_;
    private int contentLength_;
    private string label_ = string.Empty;
    private string description_ = string.Empty;
    private string category_ = string.Empty;
    private string author_ = string.Empty;
    private string owner_ = string.Empty;
    private string comment_ = string.Empty;

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="name">Name of the entry</param>
    /// <param name="label">Label of the entry</param>
    /// <param name="description">Description of the entry</param>
    /// <param name="category">Category of the entry</param>
    /// <param name="author">Author of the entry</param>
    /// <param name="owner">Owner of the entry</param>
    /// <param name="comment">Comment of the entry</param>
    /// <param name="contentStream">Stream holding the content</param>
    /// <param name="contentLength">Number of bytes of the content</param>
    public FileEntry(string name, string label, string description, string category, string author,
      string owner, string comment, Stream contentStream, int contentLength) {
      nodeName = name;
      label_ = label;
      description_ = description;
      category_ = category;
      author_ = author;
      owner_ = owner;
      comment_ = comment;
      contentStream_ = contentStream;
      contentLength_ = contentLength;
      // The content is read eagerly in the constructor, so the stream is consumed and closed
      // before the constructor returns, unless the length is zero.
      content_ = ReadContent();
    }

    /// <summary>
    /// A file entry cannot be attached to another node
    /// </summary>
    /// <param name="node">The node to attach to</param>
    public override void AttachTo(ConfigNode node) {
      // File entries are meant to be leaves; attaching them always throws.
      throw new NotSupportedException();
    }

    /// <summary>
    /// Reads the content from the stream, if not done yet
    /// </summary>
    /// <returns>The content, null if there is none</returns>
    private byte[] ReadContent() {
      if (content_ == null) {
        // A length of zero leaves the content null instead of an empty array and leaves the stream
        // unread and open.
        if (contentLength_ == 0) {
          return null;
        }
        StreamBytesReader reader = new StreamBytesReader();
        // The reader closes the stream, so the content cannot be read a second time; the cached
        // array is the only copy.
        content_ = reader.ReadBytes(contentStream_, contentLength_);
      }
      return content_;
    }

    /// <summary>Gets the label</summary>
    public string Label {
      get { return label_; }
    }

    /// <summary>Gets the description</summary>
    public string Description {
      get { return description_; }
    }

    /// <summary>Gets the category</summary>
    public string Category {
      get { return category_; }
    }

    /// <summary>Gets the author</summary>
    public string Author {
      get { return author_; }
    }

    /// <summary>Gets the owner</summary>
    public string Owner {
      get { return owner_; }
    }

    /// <summary>Gets the comment</summary>
    public string Comment {
      get { return comment_; }
    }

    /// <summary>Gets the content</summary>
    public byte[] Content {
      // Returns the cached array itself, so changes made by a caller are visible to every other
      // holder of this entry.
      get { return content_; }
    }
  }
}
