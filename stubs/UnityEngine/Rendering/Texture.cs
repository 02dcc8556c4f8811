// Stand-in for UnityEngine.Texture, Texture2D and RenderTexture: keep their size and settings; hold no pixels; draw nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Texture : Object
	{
		internal int m_Width;
		internal int m_Height;

		internal Texture() { }

		public virtual int width { get { return m_Width; } set { throw new Exception("not implemented"); } }
		public virtual int height { get { return m_Height; } set { throw new Exception("not implemented"); } }
	}

	public class Texture2D : Texture
	{
		// Prefab fields: m_Width, m_Height, m_Format, m_MipMap.
		TextureFormat m_Format;
		bool m_MipMap;
		byte[] m_ImageData;

		public Texture2D(int width, int height) : this(width, height, TextureFormat.ARGB32, true) { }
		public Texture2D(int width, int height, TextureFormat format, bool mipmap)
		{
			m_Width = width;
			m_Height = height;
			m_Format = format;
			m_MipMap = mipmap;
		}

		// Takes the size from a PNG or JPEG header; other bytes leave the size as it was. The bytes
		// are kept; nothing is decoded.
		public bool LoadImage(byte[] data)
		{
			if (data == null)
				return false;
			m_ImageData = (byte[])data.Clone();
			if (ImageSize(data, out int w, out int h))
			{
				m_Width = w;
				m_Height = h;
			}
			return true;
		}

		internal byte[] imageData { get { return m_ImageData; } }

		static bool ImageSize(byte[] d, out int w, out int h)
		{
			w = h = 0;
			// PNG: the 8-byte signature, then the IHDR chunk with width and height big-endian.
			if (d.Length >= 24 && d[0] == 0x89 && d[1] == 'P' && d[2] == 'N' && d[3] == 'G' && d[12] == 'I' && d[13] == 'H' && d[14] == 'D' && d[15] == 'R')
			{
				w = (d[16] << 24) | (d[17] << 16) | (d[18] << 8) | d[19];
				h = (d[20] << 24) | (d[21] << 16) | (d[22] << 8) | d[23];
				return w > 0 && h > 0;
			}
			// JPEG: walk the segments to the first start-of-frame marker, which holds height then width.
			if (d.Length >= 4 && d[0] == 0xFF && d[1] == 0xD8)
			{
				int i = 2;
				while (i + 9 < d.Length)
				{
					if (d[i] != 0xFF)
						return false;
					byte marker = d[i + 1];
					if (marker == 0xFF)
					{
						i++;
						continue;
					}
					if (marker == 0xD8 || marker == 0x01 || (marker >= 0xD0 && marker <= 0xD7))
					{
						i += 2;
						continue;
					}
					if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
					{
						h = (d[i + 5] << 8) | d[i + 6];
						w = (d[i + 7] << 8) | d[i + 8];
						return w > 0 && h > 0;
					}
					if (marker == 0xD9 || marker == 0xDA)
						return false;
					i += 2 + ((d[i + 2] << 8) | d[i + 3]);
				}
			}
			return false;
		}

		// Places the textures side by side in rows (tallest first) in the smallest square-ish power-of-two
		// atlas that holds them, scaled down to fit maxAtlasSize if need be; this texture takes the atlas
		// size. The rects, in the order of the textures, are in 0..1 atlas coordinates; a null texture
		// gets an empty rect.
		public Rect[] PackTextures(Texture2D[] textures, int padding) { return PackTextures(textures, padding, 2048); }
		public Rect[] PackTextures(Texture2D[] textures, int padding, int maximumAtlasSize)
		{
			int n = textures.Length;
			int[] ws = new int[n], hs = new int[n];
			long area = 0;
			int widest = 1;
			for (int i = 0; i < n; i++)
			{
				if (textures[i] == null)
					continue;
				ws[i] = textures[i].width + padding;
				hs[i] = textures[i].height + padding;
				area += (long)ws[i] * hs[i];
				widest = Math.Max(widest, ws[i]);
			}
			List<int> order = new List<int>();
			for (int i = 0; i < n; i++)
				if (ws[i] > 0 && hs[i] > 0)
					order.Add(i);
			order.Sort((a, b) => hs[b] != hs[a] ? hs[b].CompareTo(hs[a]) : a.CompareTo(b));

			int width = 1;
			while (width < widest || (long)width * width < area)
				width *= 2;
			int[] xs = new int[n], ys = new int[n];
			int height;
			while (true)
			{
				height = Shelve(order, ws, hs, width, xs, ys);
				if (height <= width)
					break;
				width *= 2;
			}
			int atlasHeight = 1;
			while (atlasHeight < height)
				atlasHeight *= 2;
			float scale = 1f;
			int atlasWidth = width;
			if (atlasWidth > maximumAtlasSize || atlasHeight > maximumAtlasSize)
			{
				scale = Math.Min((float)maximumAtlasSize / atlasWidth, (float)maximumAtlasSize / atlasHeight);
				atlasWidth = Math.Min(atlasWidth, maximumAtlasSize);
				atlasHeight = Math.Min(atlasHeight, maximumAtlasSize);
			}
			m_Width = atlasWidth;
			m_Height = atlasHeight;

			Rect[] rects = new Rect[n];
			foreach (int i in order)
				rects[i] = new Rect(xs[i] * scale / atlasWidth, ys[i] * scale / atlasHeight,
					(ws[i] - padding) * scale / atlasWidth, (hs[i] - padding) * scale / atlasHeight);
			return rects;
		}

		static int Shelve(List<int> order, int[] ws, int[] hs, int width, int[] xs, int[] ys)
		{
			int x = 0, y = 0, rowHeight = 0;
			foreach (int i in order)
			{
				if (x + ws[i] > width)
				{
					x = 0;
					y += rowHeight;
					rowHeight = 0;
				}
				xs[i] = x;
				ys[i] = y;
				x += ws[i];
				rowHeight = Math.Max(rowHeight, hs[i]);
			}
			return y + rowHeight;
		}
	}

	public class RenderTexture : Texture
	{
		// Prefab fields: m_Width, m_Height, m_Depth, isCubemap.
		public bool isCubemap;
		int m_Depth;

		public RenderTexture(int width, int height, int depth)
		{
			m_Width = width;
			m_Height = height;
			m_Depth = depth;
		}

		public override int width { get { return m_Width; } set { m_Width = value; } }
		public override int height { get { return m_Height; } set { m_Height = value; } }
	}
}
