/*
 * Treats a file as a byte-addressed memory image. Every read or write reloads the whole file and
 * checks the requested range against its size. A read then copies bytes out into the caller's
 * buffer, and a write patches bytes and rewrites the whole file. Failures surface as exceptions
 * whose messages gain a prefix at each layer.
 */
using System;
using System.Linq;
using System.IO;

namespace GalbeVan
{
	public class MicroFileMemoryDebug
	{
		string m_filePath;

		public MicroFileMemoryDebug(string filePath)
		{
			m_filePath = filePath;
		}

		private byte[] getFileData(string path)
		{
			try
			{
				FileStream fs = new FileStream(path, FileMode.Open);

				byte[] data = new byte[fs.Length];

				for (int i = 0; i < fs.Length; i++)
				{
					data[i] = (byte)fs.ReadByte();
				}

				fs.Close();

				return data;
			}
			catch (Exception e)
			{				
				throw new Exception("Failed to open file. Reason: " + e.Message);
			}
		}

		public void read(UInt32 address, UInt32 length, byte[] data)
		{
			try
			{
				byte[] serviceRev = getFileData(m_filePath);
				
				// The range must fit inside the file: with a 16-byte file, address 12 and length 4
				// pass, but length 5 throws.
				if (address + length > serviceRev.Length)
				{
					throw new Exception("Index out of memory range.");
				}

				if (length > data.Length)
				{
					throw new Exception("Length size bigger than actual data size.");
				}

				UInt32 j = 0;

				for (int i = (int)address; i < length + (int)address; i++)
				{
					data[j] = serviceRev[i];
					j++;
				}
			}
			catch(Exception e)
			{
				throw new Exception("Failed to read from file. " + e.Message);
			}
		}

		public void write(UInt32 address, UInt32 length, byte[] data)
		{
			try
			{
				byte[] serviceRev = getFileData(m_filePath);

				if (address + length > serviceRev.Length)
				{
					throw new Exception("Index out of memory range.");
				}

				if (length > data.Length)
				{
					throw new Exception("Length size bigger than actual data size.");
				}

				for (int i = 0; i < length; i++)
				{
					serviceRev[(int)address + i] = data[i];
				}

				// FileMode.Create truncates the file, and the full patched image is then written
				// back.
				FileStream fs = new FileStream(m_filePath, FileMode.Create);
				fs.Write(serviceRev, 0, serviceRev.Length);
				Array.Clear(serviceRev, 0, serviceRev.Length);
				fs.Close();
			}
			catch (Exception e)
			{

				throw new Exception("Failed to write into file. " + e.Message);
			}
		}
	}
}
