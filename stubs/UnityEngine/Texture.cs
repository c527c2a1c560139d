// Stand-in for UnityEngine's Texture2D and Sprite: real pixels kept in memory (8-bit formats store
// bytes, as Unity's do), raw data in the format's byte order, PNG through BigGustave.
using System;
using System.IO;
using BigGustave;

namespace UnityEngine
{
	public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, BGRA32 = 14, RGBAHalf = 17, RGBAFloat = 20 }
	public enum FilterMode { Point, Bilinear, Trilinear }
	public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }
	public enum SpriteMeshType { FullRect, Tight }

	public class Texture : Object
	{
		public virtual int width { get; protected set; }
		public virtual int height { get; protected set; }
		public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
		public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;
	}

	public class Texture2D : Texture
	{
		Color[] pixels;

		public TextureFormat format { get; private set; }

		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true, false) { }
		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false) { }

		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
		{
			this.width = width;
			this.height = height;
			format = textureFormat;
			pixels = new Color[width * height];
		}

		bool Bytes { get { return format != TextureFormat.RGBAFloat && format != TextureFormat.RGBAHalf; } }

		Color Store(Color c)
		{
			if (!Bytes) return c;
			Color32 q = c;
			if (format == TextureFormat.RGB24 || format == TextureFormat.RGB565) q.a = 255;
			return q;
		}

		int Wrap(int v, int size)
		{
			if (size == 0) return 0;
			if (wrapMode == TextureWrapMode.Clamp) return Math.Max(0, Math.Min(size - 1, v));
			int m = v % size;
			return m < 0 ? m + size : m;
		}

		/// <summary>The pixel at x, y (y = 0 is the bottom row); outside the texture the wrap mode decides.</summary>
		public Color GetPixel(int x, int y) { return pixels[Wrap(y, height) * width + Wrap(x, width)]; }

		/// <summary>Writes one pixel; writes outside the texture are ignored.</summary>
		public void SetPixel(int x, int y, Color color)
		{
			if (x < 0 || y < 0 || x >= width || y >= height) return;
			pixels[y * width + x] = Store(color);
		}

		public Color[] GetPixels() { return (Color[])pixels.Clone(); }

		public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
		{
			Color[] block = new Color[blockWidth * blockHeight];
			for (int j = 0; j < blockHeight; j++)
				for (int i = 0; i < blockWidth; i++)
					block[j * blockWidth + i] = GetPixel(x + i, y + j);
			return block;
		}

		public void SetPixels(Color[] colors) { SetPixels(0, 0, width, height, colors); }

		public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
		{
			if (colors.Length < blockWidth * blockHeight) throw new ArgumentException("Array size must be at least width*height");
			for (int j = 0; j < blockHeight; j++)
				for (int i = 0; i < blockWidth; i++)
					SetPixel(x + i, y + j, colors[j * blockWidth + i]);
		}

		/// <summary>
		/// Apply does nothing here, since pixels live only in this object. In Unity it uploads them
		/// to the GPU, and with makeNoLongerReadable true, later pixel reads fail; in this stub
		/// they keep working.
		/// </summary>
		public void Apply() { }
		public void Apply(bool updateMipmaps) { }
		public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }

		/// <summary>Changes the size; the pixels become undefined (here transparent black), as in Unity.</summary>
		public bool Resize(int newWidth, int newHeight)
		{
			width = newWidth;
			height = newHeight;
			pixels = new Color[newWidth * newHeight];
			return true;
		}

		public bool Resize(int newWidth, int newHeight, TextureFormat newFormat, bool hasMipMap)
		{
			format = newFormat;
			return Resize(newWidth, newHeight);
		}

		int BytesPerPixel
		{
			get
			{
				switch (format)
				{
					case TextureFormat.Alpha8: return 1;
					case TextureFormat.RGB24: return 3;
					case TextureFormat.RGB565: return 2;
					case TextureFormat.RGBAFloat: return 16;
					case TextureFormat.RGBAHalf: return 8;
					default: return 4;
				}
			}
		}

		/// <summary>The pixels in the format's byte order (ARGB32: a, r, g, b), rows from the bottom.</summary>
		public byte[] GetRawTextureData()
		{
			// RGB565, RGBAHalf and RGBAFloat throw here; Unity returns raw data for these formats
			// too.
			if (!Bytes || format == TextureFormat.RGB565) throw new NotSupportedException("raw data of " + format);
			int bpp = BytesPerPixel;
			byte[] data = new byte[pixels.Length * bpp];
			for (int i = 0; i < pixels.Length; i++)
			{
				Color32 c = pixels[i];
				int o = i * bpp;
				switch (format)
				{
					case TextureFormat.Alpha8: data[o] = c.a; break;
					case TextureFormat.RGB24: data[o] = c.r; data[o + 1] = c.g; data[o + 2] = c.b; break;
					case TextureFormat.ARGB32: data[o] = c.a; data[o + 1] = c.r; data[o + 2] = c.g; data[o + 3] = c.b; break;
					case TextureFormat.BGRA32: data[o] = c.b; data[o + 1] = c.g; data[o + 2] = c.r; data[o + 3] = c.a; break;
					default: data[o] = c.r; data[o + 1] = c.g; data[o + 2] = c.b; data[o + 3] = c.a; break;
				}
			}
			return data;
		}

		public void LoadRawTextureData(byte[] data)
		{
			int bpp = BytesPerPixel;
			// The same formats are refused here that Unity accepts.
			if (!Bytes || format == TextureFormat.RGB565) throw new NotSupportedException("raw data of " + format);
			if (data.Length < pixels.Length * bpp) throw new UnityException("LoadRawTextureData: not enough data provided (will result in overread).");
			for (int i = 0; i < pixels.Length; i++)
			{
				int o = i * bpp;
				Color32 c;
				switch (format)
				{
					case TextureFormat.Alpha8: c = new Color32(255, 255, 255, data[o]); break;
					case TextureFormat.RGB24: c = new Color32(data[o], data[o + 1], data[o + 2], 255); break;
					case TextureFormat.ARGB32: c = new Color32(data[o + 1], data[o + 2], data[o + 3], data[o]); break;
					case TextureFormat.BGRA32: c = new Color32(data[o + 2], data[o + 1], data[o], data[o + 3]); break;
					default: c = new Color32(data[o], data[o + 1], data[o + 2], data[o + 3]); break;
				}
				pixels[i] = c;
			}
		}

		/// <summary>Loads a PNG, taking its size; false when the bytes are not an image.</summary>
		public bool LoadImage(byte[] data) { return LoadImage(data, false); }

		/// <summary>
		/// markNonReadable is ignored here, and the pixels stay readable.
		/// </summary>
		public bool LoadImage(byte[] data, bool markNonReadable)
		{
			Png png;
			// Only PNG is decoded here, so JPG bytes give false; Unity's LoadImage also reads JPG.
			try { png = Png.Open(data, (IChunkVisitor)null); }
			catch (Exception) { return false; }
			width = png.Width;
			height = png.Height;
			if (!Bytes) format = TextureFormat.RGBA32;
			pixels = new Color[width * height];
			for (int y = 0; y < height; y++)
				for (int x = 0; x < width; x++)
				{
					Pixel p = png.GetPixel(x, height - 1 - y);
					pixels[y * width + x] = Store(new Color32(p.R, p.G, p.B, png.HasAlphaChannel ? p.A : (byte)255));
				}
			return true;
		}

		public byte[] EncodeToPNG()
		{
			PngBuilder builder = PngBuilder.Create(width, height, true);
			for (int y = 0; y < height; y++)
				for (int x = 0; x < width; x++)
				{
					Color32 c = pixels[y * width + x];
					builder.SetPixel(new Pixel(c.r, c.g, c.b, c.a, false), x, height - 1 - y);
				}
			using (MemoryStream stream = new MemoryStream())
			{
				builder.Save(stream, new PngBuilder.SaveOptions());
				return stream.ToArray();
			}
		}
	}

	public sealed class Sprite : Object
	{
		public Texture2D texture { get; private set; }
		public Rect rect { get; private set; }
		public Vector2 pivot { get; private set; }
		public float pixelsPerUnit { get; private set; }

		/// <summary>The sprite's extent in world units: its rect around the pivot, over pixels per unit.</summary>
		public Bounds bounds
		{
			get
			{
				Vector3 size = new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0f);
				Vector3 center = new Vector3((rect.width / 2f - pivot.x) / pixelsPerUnit, (rect.height / 2f - pivot.y) / pixelsPerUnit, 0f);
				return new Bounds(center, size);
			}
		}

		Sprite() { }

		/// <summary>pivot is given as a fraction of the rect, as in Unity; the pivot property reads in pixels.</summary>
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) { return Create(texture, rect, pivot, 100f); }
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude = 0, SpriteMeshType meshType = SpriteMeshType.Tight) { return Create(texture, rect, pivot, pixelsPerUnit, extrude, meshType, new Vector4()); }

		/// <summary>
		/// extrude, meshType and border are ignored here and no mesh is built. The bounds always
		/// come from the full rect, even for Tight, where Unity fits them to the sprite's generated
		/// mesh.
		/// </summary>
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType, Vector4 border)
		{
			if (texture == null) throw new ArgumentNullException("texture");
			return new Sprite
			{
				texture = texture,
				rect = rect,
				pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height),
				pixelsPerUnit = pixelsPerUnit,
				name = texture.name
			};
		}
	}
}
