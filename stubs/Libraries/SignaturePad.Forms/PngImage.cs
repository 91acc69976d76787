// Stands in for the platform image encoders behind SignaturePad.Forms and Plugin.Media: writes an RGBA PNG.
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace SignaturePad.Forms
{
    static class PngImage
    {
        static readonly uint[] table = CreateTable();

        // pixel(x, y) gives 0xRRGGBBAA.
        public static byte[] Encode(int width, int height, Func<int, int, uint> pixel)
        {
            var raw = new MemoryStream();
            for (var y = 0; y < height; y++)
            {
                // Each row is written with filter type 0 (None) and no interlacing, so the output
                // is valid PNG, but its bytes need not match a platform encoder's, which may
                // choose other filters per row.
                raw.WriteByte(0);
                for (var x = 0; x < width; x++)
                {
                    var p = pixel(x, y);
                    raw.WriteByte((byte)(p >> 24)); raw.WriteByte((byte)(p >> 16)); raw.WriteByte((byte)(p >> 8)); raw.WriteByte((byte)p);
                }
            }
            var packed = new MemoryStream();
            using (var z = new ZLibStream(packed, CompressionLevel.Optimal, true)) raw.WriteTo(z);
            var png = new MemoryStream();
            png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A });
            var header = new byte[13];
            BigEndian(header, 0, (uint)width); BigEndian(header, 4, (uint)height);
            header[8] = 8; header[9] = 6; // 8 bits, RGBA
            Chunk(png, "IHDR", header);
            Chunk(png, "IDAT", packed.ToArray());
            Chunk(png, "IEND", Array.Empty<byte>());
            return png.ToArray();
        }

        static void Chunk(Stream s, string type, byte[] data)
        {
            var bytes = new byte[12 + data.Length];
            BigEndian(bytes, 0, (uint)data.Length);
            Encoding.ASCII.GetBytes(type, 0, 4, bytes, 4);
            Buffer.BlockCopy(data, 0, bytes, 8, data.Length);
            var crc = 0xFFFFFFFFu;
            for (var i = 4; i < 8 + data.Length; i++) crc = table[(crc ^ bytes[i]) & 0xFF] ^ (crc >> 8);
            BigEndian(bytes, 8 + data.Length, crc ^ 0xFFFFFFFFu);
            s.Write(bytes, 0, bytes.Length);
        }

        static void BigEndian(byte[] b, int at, uint v) { b[at] = (byte)(v >> 24); b[at + 1] = (byte)(v >> 16); b[at + 2] = (byte)(v >> 8); b[at + 3] = (byte)v; }

        static uint[] CreateTable()
        {
            var t = new uint[256];
            for (uint n = 0; n < 256; n++)
            {
                var c = n;
                for (var k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                t[n] = c;
            }
            return t;
        }
    }
}
