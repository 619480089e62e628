// Stand-in for the Unity engine: Texture, Texture2D (stores its pixels, read back repeating, Unity's default wrap mode) and TextureWrapMode.
using System;

namespace UnityEngine
{
	public enum TextureWrapMode { Repeat = 0 }

	public class Texture : Object
	{
		public int width { get; protected set; }
		public int height { get; protected set; }
		public TextureWrapMode wrapMode { get; set; }
	}

	public class Texture2D : Texture
	{
		readonly Color[] pixels;

		public Texture2D(int width, int height)
		{
			this.width = width;
			this.height = height;
			pixels = new Color[width * height];
		}

		public Color GetPixel(int x, int y) { return pixels[Wrap(y, height) * width + Wrap(x, width)]; }

		public void SetPixel(int x, int y, Color color)
		{
			if (x >= 0 && x < width && y >= 0 && y < height) pixels[y * width + x] = color;
		}

		public Color[] GetPixels() { return (Color[])pixels.Clone(); }

		public void SetPixels(Color[] colors)
		{
			if (colors.Length < pixels.Length) throw new ArgumentException("Array size must be at least width*height");
			Array.Copy(colors, pixels, pixels.Length);
		}

		// Nothing is uploaded anywhere.
		public void Apply() { }

		int Wrap(int v, int size)
		{
			return ((v % size) + size) % size;
		}
	}
}
