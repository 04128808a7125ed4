// Stand-in for the Unity engine: Texture2D, RenderTexture, Sprite and ScreenCapture. Nothing is drawn, so a render
// reads back blank (black) and a screenshot is a blank PNG of the screen's size.
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine {
	public enum TextureFormat { RGB24 = 3 }

	public class Texture : Object {
		internal int width, height;
	}

	public sealed class Texture2D : Texture {
		private Color[] pixels;

		internal Texture2D() : this(1, 1, TextureFormat.RGB24, false) { }
		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) {
			this.width = width;
			this.height = height;
			pixels = new Color[width * height];
		}

		public Color[] GetPixels() => (Color[])pixels.Clone();

		// Copies a block of the active render target (the screen when none is active) into the texture.
		public void ReadPixels(Rect source, int destX, int destY) {
			// Only the active target's size bounds the copy here: every pixel written below is
			// opaque black, whereas Unity copies the colours that were rendered.
			int sourceWidth = RenderTexture.active != null ? RenderTexture.active.width : Screen.width;
			int sourceHeight = RenderTexture.active != null ? RenderTexture.active.height : Screen.height;
			for (int y = 0; y < (int)source.height; y++)
				for (int x = 0; x < (int)source.width; x++) {
					int sx = (int)source.x + x, sy = (int)source.y + y, dx = destX + x, dy = destY + y;
					if (sx < 0 || sy < 0 || sx >= sourceWidth || sy >= sourceHeight || dx < 0 || dy < 0 || dx >= width || dy >= height) continue;
					pixels[dy * width + dx] = RenderTarget.Blank;
				}
		}

		// Sends the pixels to the graphics card; there is none.
		public void Apply() { }
	}

	public sealed class RenderTexture : Texture {
		internal RenderTexture() : this(256, 256) { }
		internal RenderTexture(int width, int height) { this.width = width; this.height = height; }
		public static RenderTexture active { get; set; }
	}

	public sealed class Sprite : Object {
		private Texture2D spriteTexture;
		internal Sprite() { spriteTexture = new Texture2D(); }
		public Texture2D texture => spriteTexture;
	}

	internal static class RenderTarget {
		internal static readonly Color Blank = new Color(0f, 0f, 0f, 1f);
	}

	public static class ScreenCapture {
		/// <summary>
		/// The blank file is written at once during this call; Unity takes the screenshot at the
		/// end of the frame.
		/// </summary>
		public static void CaptureScreenshot(string filename) => Png.WriteBlank(filename, Screen.width, Screen.height);
	}

	// A PNG of one colour (black), RGB, 8 bits a channel: signature, IHDR, one zlib IDAT, IEND.
	internal static class Png {
		internal static void WriteBlank(string path, int width, int height) {
			using (var file = File.Create(path)) {
				file.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
				var header = new byte[13];
				BigEndian(header, 0, (uint)width);
				BigEndian(header, 4, (uint)height);
				header[8] = 8;   // bit depth
				header[9] = 2;   // truecolour
				Chunk(file, "IHDR", header);
				var row = new byte[1 + width * 3];   // filter type 0, then RGB
				uint adler = 1;
				using (var data = new MemoryStream()) {
					data.WriteByte(0x78); data.WriteByte(0x9C);
					using (var deflate = new DeflateStream(data, CompressionLevel.Fastest, true))
						for (int y = 0; y < height; y++) { deflate.Write(row, 0, row.Length); adler = Adler32(adler, row); }
					var tail = new byte[4];
					BigEndian(tail, 0, adler);
					data.Write(tail, 0, 4);
					Chunk(file, "IDAT", data.ToArray());
				}
				Chunk(file, "IEND", new byte[0]);
			}
		}

		private static void Chunk(Stream s, string type, byte[] data) {
			var buf = new byte[12 + data.Length];
			BigEndian(buf, 0, (uint)data.Length);
			for (int i = 0; i < 4; i++) buf[4 + i] = (byte)type[i];
			Array.Copy(data, 0, buf, 8, data.Length);
			BigEndian(buf, 8 + data.Length, Crc32(buf, 4, 4 + data.Length));
			s.Write(buf, 0, buf.Length);
		}

		private static void BigEndian(byte[] b, int at, uint v) {
			b[at] = (byte)(v >> 24); b[at + 1] = (byte)(v >> 16); b[at + 2] = (byte)(v >> 8); b[at + 3] = (byte)v;
		}

		private static uint Adler32(uint adler, byte[] data) {
			uint a = adler & 0xFFFF, b = adler >> 16;
			foreach (var d in data) { a = (a + d) % 65521; b = (b + a) % 65521; }
			return (b << 16) | a;
		}

		private static uint[] crcTable;
		private static uint Crc32(byte[] data, int offset, int count) {
			if (crcTable == null) {
				crcTable = new uint[256];
				for (uint n = 0; n < 256; n++) {
					uint c = n;
					for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
					crcTable[n] = c;
				}
			}
			uint crc = 0xFFFFFFFFu;
			for (int i = offset; i < offset + count; i++) crc = crcTable[(crc ^ data[i]) & 0xFF] ^ (crc >> 8);
			return crc ^ 0xFFFFFFFFu;
		}
	}
}
