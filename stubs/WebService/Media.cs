// Stand-in of the app's web service: the small sound (WAV) and picture (PNG) files it serves.
using System;
using System.Buffers.Binary;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace WebService {
	public static class Media {
		// 8 kHz, 8-bit mono tone of the given length (0.1 to 10 s)
		public static byte[] Wav(double seconds, double hz) {
			int rate = 8000, count = (int)(rate * Math.Max(0.1, Math.Min(seconds, 10)));
			MemoryStream stream = new MemoryStream();
			BinaryWriter w = new BinaryWriter(stream);
			w.Write(Encoding.ASCII.GetBytes("RIFF"));
			w.Write(36 + count);
			w.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
			w.Write(16);
			w.Write((short)1);
			w.Write((short)1);
			w.Write(rate);
			w.Write(rate);
			w.Write((short)1);
			w.Write((short)8);
			w.Write(Encoding.ASCII.GetBytes("data"));
			w.Write(count);
			for (int i = 0; i < count; i++)
				w.Write((byte)(128 + 40 * Math.Sin(2 * Math.PI * hz * i / rate)));
			return stream.ToArray();
		}

		// Length of a plain WAV (44-byte header), else 0
		public static double WavSeconds(byte[] data) {
			return data.Length > 44 && Encoding.ASCII.GetString(data, 0, 4) == "RIFF" && BitConverter.ToInt32(data, 28) > 0 ? (data.Length - 44) / (double)BitConverter.ToInt32(data, 28) : 0;
		}

		// w x h PNG of one colour
		public static byte[] Png(int width, int height, byte r, byte g, byte b) {
			byte[] row = new byte[1 + 3 * width];
			for (int x = 0; x < width; x++) {
				row[1 + 3 * x] = r;
				row[2 + 3 * x] = g;
				row[3 + 3 * x] = b;
			}
			MemoryStream pixels = new MemoryStream();
			using (ZLibStream zlib = new ZLibStream(pixels, CompressionLevel.Fastest, true))
				for (int y = 0; y < height; y++)
					zlib.Write(row, 0, row.Length);
			byte[] header = new byte[13];
			BinaryPrimitives.WriteInt32BigEndian(header, width);
			BinaryPrimitives.WriteInt32BigEndian(header.AsSpan(4), height);
			header[8] = 8;
			header[9] = 2;
			MemoryStream png = new MemoryStream();
			png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
			Chunk(png, "IHDR", header);
			Chunk(png, "IDAT", pixels.ToArray());
			Chunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}

		static void Chunk(Stream stream, string type, byte[] data) {
			byte[] bytes = new byte[12 + data.Length];
			BinaryPrimitives.WriteInt32BigEndian(bytes, data.Length);
			Encoding.ASCII.GetBytes(type).CopyTo(bytes, 4);
			data.CopyTo(bytes, 8);
			uint crc = 0xFFFFFFFF;
			for (int i = 4; i < 8 + data.Length; i++) {
				crc ^= bytes[i];
				for (int k = 0; k < 8; k++)
					crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
			}
			BinaryPrimitives.WriteUInt32BigEndian(bytes.AsSpan(8 + data.Length), ~crc);
			stream.Write(bytes, 0, bytes.Length);
		}
	}
}
