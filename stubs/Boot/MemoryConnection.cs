// Stand-in for CommInterfaces.IMemoryConnection of the maker's communication framework: a
// connection that reads, writes and signs a memory area of a device (called by 014's MbootMemory
// and 006's DPC classes).
namespace CommInterfaces
{
    public partial interface IMemoryConnection
    {
        void open();
        void close();
        void read(uint address, uint length, byte[] data);
        void write(uint address, uint length, byte[] data);
        bool sign(uint dataAddress, uint dataLength, uint macAddress);
    }
}
