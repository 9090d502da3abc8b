// Stand-in for the engine's image types (UnityEngine: Texture, Texture2D, RenderTexture, Cubemap, Sprite, GL).
// Textures keep their pixels in memory; nothing reaches a screen. GL.Clear fills the active RenderTexture, and
// ReadPixels copies from it (from a black screen when none is active). EncodeToPNG writes a real PNG of the
// pixels (RGB for RGB24, RGBA otherwise); LoadImage reads 8-bit, non-interlaced PNGs.
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine {
	public enum TextureFormat { RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7 }
	public enum RenderTextureFormat { ARGB32 = 0 }

	public class Texture : Object {
		protected int widthValue, heightValue;
		public int width { get { return widthValue; } }
		public int height { get { return heightValue; } }
		public int anisoLevel = 1;
	}

	public class Texture2D : Texture {
		Color[] pixels;
		public TextureFormat format { get; private set; }

		/// <summary>A blank placeholder image (what Resources.Load of art gives).</summary>
		public Texture2D() : this(2, 2) { }
		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
		/// <summary>
		/// mipmap is ignored and no mip levels are kept here; Unity builds mip levels when it is
		/// true.
		/// </summary>
		public Texture2D(int width, int height, TextureFormat format, bool mipmap) {
			Init(width, height);
			this.format = format;
		}
		void Init(int w, int h) {
			widthValue = w; heightValue = h;
			pixels = new Color[w * h];
		}

		public void SetPixel(int x, int y, Color color) {
			if (x >= 0 && y >= 0 && x < width && y < height) pixels[y * width + x] = color;
		}
		/// <summary>
		/// Does nothing here, as pixels set by SetPixel are read straight from memory; in Unity,
		/// Apply is what uploads changed pixels to the GPU.
		/// </summary>
		public void Apply() { }

		/// <summary>Copies a block of the active render target (RenderTexture.active, or the screen) to (destX, destY).</summary>
		public void ReadPixels(Rect source, int destX, int destY) { ReadPixels(source, destX, destY, true); }
		public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps) {
			RenderTexture rt = RenderTexture.active;
			for (int y = 0; y < (int)source.height; y++)
				for (int x = 0; x < (int)source.width; x++) {
					int sx = (int)source.x + x, sy = (int)source.y + y;
					SetPixel(destX + x, destY + y, rt != null ? rt.Pixel(sx, sy) : Color.black);
				}
		}

		public byte[] EncodeToPNG() {
			bool alpha = format != TextureFormat.RGB24 && format != TextureFormat.RGB565;
			int bpp = alpha ? 4 : 3, stride = width * bpp + 1;
			byte[] raw = new byte[stride * height];
			for (int row = 0; row < height; row++) {
				int y = height - 1 - row; // the image's first row is the texture's top row
				for (int x = 0; x < width; x++) {
					Color32 c = pixels[y * width + x];
					int o = row * stride + 1 + x * bpp;
					raw[o] = c.r; raw[o + 1] = c.g; raw[o + 2] = c.b;
					if (alpha) raw[o + 3] = c.a;
				}
			}
			var png = new MemoryStream();
			png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
			byte[] ihdr = new byte[13];
			BigEndian(ihdr, 0, (uint)width); BigEndian(ihdr, 4, (uint)height);
			ihdr[8] = 8; ihdr[9] = (byte)(alpha ? 6 : 2);
			Chunk(png, "IHDR", ihdr);
			var z = new MemoryStream();
			using (var zs = new ZLibStream(z, CompressionLevel.Optimal, true)) zs.Write(raw, 0, raw.Length);
			Chunk(png, "IDAT", z.ToArray());
			Chunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}

		/// <summary>Reads a PNG into this texture (resized to the image); false when the data is not a PNG it can read.</summary>
		public bool LoadImage(byte[] data) {
			try {
				// Unity's LoadImage also reads JPG data, which gives false here.
				if (data == null || data.Length < 33 || data[1] != 'P' || data[2] != 'N' || data[3] != 'G') return false;
				int pos = 8, w = 0, h = 0, depth = 0, type = 0, interlace = 0;
				var idat = new MemoryStream();
				while (pos + 8 <= data.Length) {
					int len = (int)ReadBigEndian(data, pos);
					string kind = System.Text.Encoding.ASCII.GetString(data, pos + 4, 4);
					if (kind == "IHDR") {
						w = (int)ReadBigEndian(data, pos + 8); h = (int)ReadBigEndian(data, pos + 12);
						depth = data[pos + 16]; type = data[pos + 17]; interlace = data[pos + 20];
					} else if (kind == "IDAT") idat.Write(data, pos + 8, len);
					else if (kind == "IEND") break;
					pos += 12 + len;
				}
				int channels = type == 0 ? 1 : type == 2 ? 3 : type == 4 ? 2 : type == 6 ? 4 : 0;
				if (w <= 0 || h <= 0 || depth != 8 || channels == 0 || interlace != 0) return false;
				idat.Position = 0;
				var raw = new MemoryStream();
				using (var zs = new ZLibStream(idat, CompressionMode.Decompress)) zs.CopyTo(raw);
				byte[] b = raw.ToArray();
				int stride = w * channels;
				byte[] prev = new byte[stride], cur = new byte[stride];
				Init(w, h);
				format = channels == 3 ? TextureFormat.RGB24 : TextureFormat.RGBA32;
				for (int row = 0; row < h; row++) {
					int f = b[row * (stride + 1)];
					Array.Copy(b, row * (stride + 1) + 1, cur, 0, stride);
					for (int i = 0; i < stride; i++) {
						int a = i >= channels ? cur[i - channels] : 0, up = prev[i], c = i >= channels ? prev[i - channels] : 0;
						int p = a + up - c, pa = Math.Abs(p - a), pb = Math.Abs(p - up), pc = Math.Abs(p - c);
						int pred = f == 1 ? a : f == 2 ? up : f == 3 ? (a + up) / 2 : f == 4 ? (pa <= pb && pa <= pc ? a : pb <= pc ? up : c) : 0;
						cur[i] = (byte)(cur[i] + pred);
					}
					for (int x = 0; x < w; x++) {
						int o = x * channels;
						byte r = cur[o], g = channels >= 3 ? cur[o + 1] : r, bl = channels >= 3 ? cur[o + 2] : r;
						byte al = channels == 4 ? cur[o + 3] : channels == 2 ? cur[o + 1] : (byte)255;
						pixels[(h - 1 - row) * w + x] = new Color32(r, g, bl, al);
					}
					var t = prev; prev = cur; cur = t;
				}
				return true;
			} catch (Exception) { return false; }
		}

		static void BigEndian(byte[] b, int o, uint v) { b[o] = (byte)(v >> 24); b[o + 1] = (byte)(v >> 16); b[o + 2] = (byte)(v >> 8); b[o + 3] = (byte)v; }
		static uint ReadBigEndian(byte[] b, int o) { return (uint)(b[o] << 24 | b[o + 1] << 16 | b[o + 2] << 8 | b[o + 3]); }
		static void Chunk(Stream s, string kind, byte[] body) {
			byte[] head = new byte[8];
			BigEndian(head, 0, (uint)body.Length);
			for (int i = 0; i < 4; i++) head[4 + i] = (byte)kind[i];
			s.Write(head, 0, 8); s.Write(body, 0, body.Length);
			uint crc = 0xFFFFFFFF;
			for (int i = 4; i < 8 + body.Length; i++) {
				crc ^= i < 8 ? head[i] : body[i - 8];
				for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
			}
			byte[] tail = new byte[4];
			BigEndian(tail, 0, ~crc);
			s.Write(tail, 0, 4);
		}
	}

	public class RenderTexture : Texture {
		Color[] pixels;
		public static RenderTexture active;
		public int depth;
		public RenderTextureFormat format;
		public int antiAliasing = 1;

		public RenderTexture(int width, int height, int depth, RenderTextureFormat format) {
			widthValue = width; heightValue = height; this.depth = depth; this.format = format;
		}
		/// <summary>
		/// A new texture is made on each call here, where Unity may hand back a pooled one;
		/// ReleaseTemporary does nothing.
		/// </summary>
		public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format) {
			return new RenderTexture(width, height, depthBuffer, format);
		}
		public static void ReleaseTemporary(RenderTexture temp) { }

		internal Color Pixel(int x, int y) {
			return pixels == null || x < 0 || y < 0 || x >= width || y >= height ? Color.black : pixels[y * width + x];
		}
		internal void Fill(Color c) {
			if (pixels == null || pixels.Length != width * height) pixels = new Color[width * height];
			for (int i = 0; i < pixels.Length; i++) pixels[i] = c;
		}
	}

	public class Cubemap : Texture { }

	public class Sprite : Object {
		public Rect rect;
	}

	public static class GL {
		/// <summary>Clears the active RenderTexture to the colour (when clearColor is set).</summary>
		public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor, float depth = 1f) {
			// clearDepth and depth are ignored here, as no depth buffer is kept; Unity clears the
			// depth buffer when clearDepth is true.
			if (clearColor && RenderTexture.active != null) RenderTexture.active.Fill(backgroundColor);
		}
	}
}
