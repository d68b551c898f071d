// Stand-in for the Unity engine's textures. Row 0 is the bottom row of the picture, as in the engine;
// LoadImage and EncodeToPNG hand on to the BigGustave package.
using BigGustave;

namespace UnityEngine {
	public struct Color32 {
		public byte r, g, b, a;
		public Color32(byte r, byte g, byte b, byte a) { this.r = r; this.g = g; this.b = b; this.a = a; }
	}

	public class Texture2D {
		Color32[] pixels;
		public int width { get; private set; }
		public int height { get; private set; }

		public Texture2D(int width, int height) {
			this.width = width;
			this.height = height;
			pixels = new Color32[width * height];
		}

		public Color32[] GetPixels32() => (Color32[])pixels.Clone();
		public void SetPixels32(Color32[] colors) => colors.CopyTo(pixels, 0);
		public void Apply() { }

		public bool LoadImage(byte[] data) {
			Png png = Png.Open(data);
			width = png.Width;
			height = png.Height;
			pixels = new Color32[width * height];
			for (int y = 0; y < height; y++)
				for (int x = 0; x < width; x++) {
					Pixel p = png.GetPixel(x, y);
					pixels[(height - 1 - y) * width + x] = new Color32(p.R, p.G, p.B, p.A);
				}
			return true;
		}

		public byte[] EncodeToPNG() {
			PngBuilder builder = PngBuilder.Create(width, height, true);
			for (int y = 0; y < height; y++)
				for (int x = 0; x < width; x++) {
					Color32 c = pixels[(height - 1 - y) * width + x];
					builder.SetPixel(new Pixel(c.r, c.g, c.b, c.a, false), x, y);
				}
			return builder.Save();
		}
	}
}
