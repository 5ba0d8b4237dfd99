using System;
using System.Collections.Generic;
using CommInterfaces;
using CommUtils;

namespace Protocol
{
    /// <summary>
    /// A property read from a device's property container: its type name, its length as written
    /// in a command file and its values as text.
    /// </summary>
    public class Property
    {
        private string m_type;
        private int m_xmlLength;
        private List<string> m_dataList;

        public Property(string type, int xmlLength, List<string> dataList)
        {
            m_type = type;
            m_xmlLength = xmlLength;
            m_dataList = dataList;
        }

        public string Type
        {
            get { return m_type; }
        }

        public int XMLLength
        {
            get { return m_xmlLength; }
        }

        public List<string> DataList
        {
            get { return m_dataList; }
        }
    }

    /// <summary>
    /// Reads properties from the property container in a memory area of a device. The container
    /// is a tree of nodes, each a node header followed by its data; a container node's data are
    /// its child nodes. The root node starts at address 0.
    /// </summary>
    public class DPCConnector
    {
        public event DPCConnectorDebugInfoEventDelegate DPCConnectorInfoEvent;

        private IMemoryConnection m_memory;
        private SegmentOptions m_options = new SegmentOptions();

        public DPCConnector(IMemoryConnection memory)
        {
            m_memory = memory;
            m_options.MessageReported += delegate (object sender, string info) { Log(info); };
        }

        /// <summary>
        /// The property at the path of property IDs below the root, or null when there is none.
        /// </summary>
        public Property GetProperty(ushort[] path)
        {
            m_memory.open();
            try
            {
                uint offset;
                ProtocolNode node = Locate(m_memory, m_options, path, out offset);
                if (node == null)
                {
                    Log("Property " + string.Join("/", Array.ConvertAll(path, p => p.ToString())) + " not found.");
                    return null;
                }
                byte[] data = new byte[node.DataSize];
                if (data.Length > 0)
                {
                    m_memory.read(offset + NodeHeaderLength, (uint)data.Length, data);
                }
                node.LoadEntries(data, false);
                return new Property(new IECTypeConverter().IecToString(node.Kind), node.BodySize, new List<string>(node.Entries));
            }
            finally
            {
                m_memory.close();
            }
        }

        internal const uint NodeHeaderLength = 8;

        /// <summary>
        /// Walks the tree from the root along path; gives the node and the address of its header.
        /// </summary>
        internal static ProtocolNode Locate(IMemoryConnection memory, ISegmentOptions options, ushort[] path, out uint offset)
        {
            ProtocolNode parent = ReadNode(memory, options, null, 0);
            uint start = NodeHeaderLength;
            uint end = NodeHeaderLength + parent.DataSize;
            offset = 0;
            for (int level = 0; level < path.Length; level++)
            {
                ProtocolNode found = null;
                uint position = start;
                while (position + NodeHeaderLength <= end)
                {
                    ProtocolNode node = ReadNode(memory, options, parent, position);
                    if (node.Address == path[level])
                    {
                        found = node;
                        break;
                    }
                    position += NodeHeaderLength + node.DataSize;
                }
                if (found == null)
                {
                    return null;
                }
                offset = position;
                parent = found;
                start = position + NodeHeaderLength;
                end = start + found.DataSize;
            }
            return parent;
        }

        private static ProtocolNode ReadNode(IMemoryConnection memory, ISegmentOptions options, ProtocolNode parent, uint address)
        {
            byte[] header = new byte[NodeHeaderLength];
            memory.read(address, NodeHeaderLength, header);
            return new ProtocolNode(parent, header, false, 0, options);
        }

        private void Log(string info)
        {
            if (DPCConnectorInfoEvent != null)
            {
                DPCConnectorInfoEvent(this, info);
            }
        }
    }

    /// <summary>
    /// Runs a DPC command file against the property container in a memory area of a device: Set
    /// writes a property's new value over the old one, Get reads it, Erase clears it and Sign
    /// signs the whole container.
    /// </summary>
    public class DPCMain
    {
        public event DPCDebugInfoEventDelegate DPCInfoEvent;

        private IMemoryConnection m_memory;
        private SegmentOptions m_options = new SegmentOptions();

        public DPCMain(IMemoryConnection memory)
        {
            m_memory = memory;
            m_options.MessageReported += delegate (object sender, string info) { Log(info); };
        }

        /// <summary>
        /// Runs every command of the file in order; false when the file cannot be read or a
        /// command fails, which stops the batch.
        /// </summary>
        public bool ExecuteBatch(string batchFile)
        {
            List<Request> requests;
            try
            {
                requests = new CommandFileSerializer(m_options).LoadFromFile(batchFile);
            }
            catch (Exception e)
            {
                Log("Failed to read batch file " + batchFile + ". " + e.Message);
                return false;
            }

            m_memory.open();
            try
            {
                foreach (Request request in requests)
                {
                    Execute(request);
                }
                return true;
            }
            catch (Exception e)
            {
                Log("Batch failed. " + e.Message);
                return false;
            }
            finally
            {
                m_memory.close();
            }
        }

        private void Execute(Request request)
        {
            ushort[] path = request.IsMulti ? request.Keys : new ushort[] { request.Cas };
            string name = request.KeyText;
            uint offset;
            switch (request.CommandKind)
            {
                case Request.CommandType.Sign:
                    {
                        ProtocolNode root = DPCConnector.Locate(m_memory, m_options, new ushort[0], out offset);
                        uint length = DPCConnector.NodeHeaderLength + root.DataSize;
                        Log("Signing property container, " + length + " bytes.");
                        if (!m_memory.sign(0, length, length))
                        {
                            throw new Exception("Signing failed.");
                        }
                        return;
                    }
                case Request.CommandType.Set:
                case Request.CommandType.Get:
                case Request.CommandType.Erase:
                    break;
                default:
                    throw new Exception("Command " + request.CommandKind + " on " + name + " is not supported.");
            }

            ProtocolNode node = DPCConnector.Locate(m_memory, m_options, path, out offset);
            if (node == null)
            {
                throw new Exception("Property " + name + " not found.");
            }
            uint size = DPCConnector.NodeHeaderLength + node.DataSize;
            switch (request.CommandKind)
            {
                case Request.CommandType.Set:
                    {
                        if (request.Record == null)
                        {
                            throw new Exception("Set " + name + " has no value.");
                        }
                        byte[] bytes = request.Record.ToBytes(false);
                        if (bytes.Length != size)
                        {
                            throw new Exception("Set " + name + ": value of " + bytes.Length + " bytes does not fit the " + size + " bytes of the property.");
                        }
                        Log("Set " + name + ".");
                        m_memory.write(offset, size, bytes);
                        break;
                    }
                case Request.CommandType.Get:
                    {
                        byte[] data = new byte[node.DataSize];
                        if (data.Length > 0)
                        {
                            m_memory.read(offset + DPCConnector.NodeHeaderLength, (uint)data.Length, data);
                        }
                        node.LoadEntries(data, false);
                        Log("Get " + name + ": " + string.Join(", ", node.Entries.ToArray()));
                        break;
                    }
                case Request.CommandType.Erase:
                    {
                        byte[] zeros = new byte[node.DataSize];
                        Log("Erase " + name + ".");
                        if (zeros.Length > 0)
                        {
                            m_memory.write(offset + DPCConnector.NodeHeaderLength, (uint)zeros.Length, zeros);
                        }
                        break;
                    }
            }
        }

        private void Log(string info)
        {
            if (DPCInfoEvent != null)
            {
                DPCInfoEvent(this, info);
            }
        }
    }
}
