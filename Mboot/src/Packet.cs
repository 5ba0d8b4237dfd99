using System;
using Mboot;

namespace Bootloader
{

	/// <summary>
	/// All instances share one version byte and checksum kind read from the embedded table, so they
	/// cannot differ per packet.
	/// </summary>
	public class Packet {

		private byte m_kind;
		private bool m_padded;
		private uint m_id;
		private byte[] m_payload;
		private byte m_version = (byte)EmbeddedData.ReadInt32(316);
		private Cipher m_cipher = new Cipher((Cipher.CipherKind)EmbeddedData.ReadInt32(320));

		//description: the constructor of the class
		//input:      byte kind, the packet type
		//            uint id, the packet identifier
		//            byte[] data, the payload
		//            bool padded, if the payload is padded before the checksum
		public Packet(byte kind, uint id, byte[] data, bool padded) {
			m_padded = padded;
			m_kind = kind;
			m_id = id;
			m_payload = data;
		}

		//description: build the bytes of the packet
		//input:      nothing
		//return:     the header, payload, padding and checksum
		public byte[] Serialize() {
			uint pos = (uint)EmbeddedData.ReadInt32(180);
			byte[] buffer = null;
			if(m_padded) {
				// The padding count here uses the same modulo as the padding loop; change both
				// together or the checksum lands off its slot.
				buffer = new byte[EmbeddedData.ReadInt32(184) + PayloadLength + PayloadLength % EmbeddedData.ReadInt32(188) + EmbeddedData.ReadInt32(192)];
			} else {
				buffer = new byte[EmbeddedData.ReadInt32(196) + PayloadLength + EmbeddedData.ReadInt32(200)];
			}

			buffer[pos] = Version;
			pos += (uint)EmbeddedData.ReadInt32(204);
			buffer[pos] = Kind;
			pos += (uint)EmbeddedData.ReadInt32(208);

			buffer[pos] = (byte)(Id >> EmbeddedData.ReadInt32(216));
			pos += (uint)EmbeddedData.ReadInt32(212);
			buffer[pos] = (byte)(Id >> EmbeddedData.ReadInt32(224));
			pos += (uint)EmbeddedData.ReadInt32(220);
			buffer[pos] = (byte)(Id >> EmbeddedData.ReadInt32(232));
			pos += (uint)EmbeddedData.ReadInt32(228);
			buffer[pos] = (byte)Id;
			pos += (uint)EmbeddedData.ReadInt32(236);

			buffer[pos] = (byte)(PayloadLength >> EmbeddedData.ReadInt32(244));
			pos += (uint)EmbeddedData.ReadInt32(240);
			buffer[pos] = (byte)PayloadLength;
			pos += (uint)EmbeddedData.ReadInt32(248);

			// Writes run version, kind, four Id bytes, two length bytes, payload, padding,
			// checksum; pos must end where the reserved checksum bytes begin.
			for(int i = EmbeddedData.ReadInt32(252); i < PayloadLength; i += EmbeddedData.ReadInt32(260)) {
				buffer[pos] = Payload[i];
				pos += (uint)EmbeddedData.ReadInt32(256);
			}

			if(m_padded) {
				for(int i = EmbeddedData.ReadInt32(264); i < PayloadLength % EmbeddedData.ReadInt32(280); i += EmbeddedData.ReadInt32(276)) {
					buffer[pos] = (byte)EmbeddedData.ReadInt32(272);
					pos += (uint)EmbeddedData.ReadInt32(268);
				}
			}

			// On failure the error is logged and the frame is still returned, its trailing bytes
			// left zero.
			try {
				// The checksum covers every byte before the reserved trailing slot.
				byte[] sum = m_cipher.Compute(buffer, buffer.Length - EmbeddedData.ReadInt32(284));
				for(int k = EmbeddedData.ReadInt32(288); k < sum.Length; k += EmbeddedData.ReadInt32(296)) {
					buffer[pos] = sum[k];
					pos += (uint)EmbeddedData.ReadInt32(292);
				}
			} catch(Exception e) {
				ErrorLog.Write(ErrorDetails.Describe(e));
			}

			return buffer;
		}

		public byte Version {
			get {
				return m_version;
			}
		}

		public uint Id {
			get {
				return m_id;
			}
		}

		public byte[] Payload {
			get {
				return m_payload;
			}
		}

		/// <summary>
		/// A null payload throws here; lengths above 65535 keep only their low 16 bits.
		/// </summary>
		public ushort PayloadLength {
			get {
				return (ushort)m_payload.Length;
			}
		}

		public byte Kind {
			get {
				return m_kind;
			}
		}

		//description: the checksum stored at the end of the serialized packet
		public ushort Checksum {
			// Each read serializes the whole packet again and rebuilds the value from two trailing
			// bytes.
			get {
				ushort sum = (ushort)EmbeddedData.ReadInt32(300);
				byte[] bytes = Serialize();
				sum += (ushort)(bytes[bytes.Length - EmbeddedData.ReadInt32(304)] << EmbeddedData.ReadInt32(308));
				sum += bytes[bytes.Length - EmbeddedData.ReadInt32(312)];
				return sum;
			}
		}
	}
}
