/*
 * Keeps a screen of palette indices that the drawing calls write into, and LateUpdate turns that
 * screen into colours on a texture. LoadPalette must run before LoadSpritesheet, because sheet
 * pixels are matched against the palette. InitScreen must run before any drawing, because it sizes
 * the screen and sets the clip to it. Every write goes through plot, which subtracts the camera
 * offset and drops pixels outside the clip. Only spr recolours through drawPalette. Nothing clears
 * the screen except cls, so a drawing stays until something overwrites it.
 */
using UnityEngine;

/// <summary>
/// The drawing chip the game draws through, with fantasy-console calls: a screen of palette indices
/// that lasts from frame to frame, a sprite sheet of indices, the map and the font. LateUpdate shows
/// the screen through the GameObject's Renderer.
/// </summary>
public class VideoChip : MonoBehaviour {
	/// <summary>
	/// When set, line draws each point as a 2 by 2 block reaching right and down.
	/// </summary>
	public bool doublepixels;
	Color32[] palette;
	int[] drawPalette;
	int screenWidth, screenHeight;
	/// <summary>
	/// Row-major with row 0 at the top; each entry indexes palette.
	/// </summary>
	int[] screen;
	/// <summary>
	/// Reused every frame to hold the colours in the texture's bottom-up row order.
	/// </summary>
	Color32[] shown;
	Texture2D screenTexture;
	int[] sheet;
	int sheetWidth, sheetHeight, spriteWidth, spriteHeight;
	int cameraX, cameraY;
	/// <summary>
	/// These are screen coordinates, checked after the camera offset; right and bottom are
	/// exclusive.
	/// </summary>
	int clipLeft, clipTop, clipRight, clipBottom;
	Font font;
	Color32[] fontPixels;
	int fontWidth, fontHeight;

	/// <summary>
	/// Takes the first count pixels in GetPixels32 order, which starts at the image's bottom row,
	/// then resets drawPalette to identity; count must not exceed the image's pixel count.
	/// </summary>
	public void LoadPalette(Texture2D img, int count) {
		Color32[] pixels = img.GetPixels32();
		palette = new Color32[count];
		for (int i = 0; i < count; i++) palette[i] = pixels[i];
		drawPalette = new int[count];
		pal();
	}
	/// <summary>
	/// Points the Renderer's material at the new texture, so a Renderer must already be on the
	/// GameObject; the clip is reset to the full screen and the camera is left as it was.
	/// </summary>
	public void InitScreen(int w, int h) {
		screenWidth = w;
		screenHeight = h;
		screen = new int[w * h];
		shown = new Color32[w * h];
		screenTexture = new Texture2D(w, h);
		GetComponent<Renderer>().material.mainTexture = screenTexture;
		clip();
	}
	/// <summary>A pixel of a palette colour is that index; a transparent or other pixel is 0.</summary>
	public void LoadSpritesheet(Texture2D img, int w, int h) {
		sheetWidth = img.width;
		sheetHeight = img.height;
		spriteWidth = w;
		spriteHeight = h;
		Color32[] pixels = img.GetPixels32();
		sheet = new int[sheetWidth * sheetHeight];
		for (int y = 0; y < sheetHeight; y++) {
			for (int x = 0; x < sheetWidth; x++) {
				// GetPixels32 stores the bottom row first, so sheet row y comes from pixel row
				// height-1-y, which makes row 0 the top of the picture.
				Color32 c = pixels[(sheetHeight - 1 - y) * sheetWidth + x];
				if (c.a == 0) continue;
				// Only RGB is compared and the first matching index wins; any non-zero alpha
				// counts as opaque, and unmatched pixels stay 0.
				for (int i = 0; i < palette.Length; i++) {
					if (palette[i].r == c.r && palette[i].g == c.g && palette[i].b == c.b) {
						sheet[y * sheetWidth + x] = i;
						break;
					}
				}
			}
		}
	}
	public void sset(int x, int y, int col) {
		if (x >= 0 && x < sheetWidth && y >= 0 && y < sheetHeight) sheet[y * sheetWidth + x] = col;
	}
	/// <summary>
	/// The font is cached after the first load; passing reload runs Font.Init again and copies the
	/// current fontTex pixels, for use after the texture is replaced.
	/// </summary>
	public void InitFont(bool reload) {
		if (fontPixels != null && !reload) return;
		font = GetComponent<Font>();
		font.Init();
		fontWidth = font.fontTex.width;
		fontHeight = font.fontTex.height;
		fontPixels = font.fontTex.GetPixels32();
	}
	public void camera(int x = 0, int y = 0) {
		cameraX = x;
		cameraY = y;
	}
	public void clip() {
		clip(0, 0, screenWidth, screenHeight);
	}
	/// <summary>
	/// The rectangle is clamped to the screen; for example, clip(-5, 10, 20, 300) on a 256 square
	/// gives left 0, top 10, right 15, bottom 256.
	/// </summary>
	public void clip(int x, int y, int w, int h) {
		clipLeft = System.Math.Max(x, 0);
		clipTop = System.Math.Max(y, 0);
		clipRight = System.Math.Min(x + w, screenWidth);
		clipBottom = System.Math.Min(y + h, screenHeight);
	}
	public void pal() {
		for (int i = 0; i < drawPalette.Length; i++) drawPalette[i] = i;
	}
	/// <summary>
	/// Only spr reads drawPalette, so this recolours sprites but not points, lines, rectangles or
	/// text.
	/// </summary>
	public void pal(int c0, int c1) {
		drawPalette[c0] = c1;
	}
	public void cls() {
		System.Array.Clear(screen);
	}
	void plot(int x, int y, int col) {
		x -= cameraX;
		y -= cameraY;
		if (x >= clipLeft && x < clipRight && y >= clipTop && y < clipBottom) screen[y * screenWidth + x] = col;
	}
	public void pset(float x, float y, int col) {
		plot(Mathf.FloorToInt(x), Mathf.FloorToInt(y), col);
	}
	/// <summary>
	/// Applies the camera the way plot does, but bounds the read by the whole screen rather than
	/// the clip; off-screen reads return 0.
	/// </summary>
	public int pget(int x, int y) {
		x -= cameraX;
		y -= cameraY;
		if (x < 0 || x >= screenWidth || y < 0 || y >= screenHeight) return 0;
		return screen[y * screenWidth + x];
	}
	/// <summary>
	/// Both corners are inclusive and can come in either order; for example, (400, 400, 0, 0)
	/// covers 0 to 400 each way, and plot trims the result.
	/// </summary>
	public void rectfill(float x0, float y0, float x1, float y1, int col) {
		int left = Mathf.FloorToInt(Mathf.Min(x0, x1)), right = Mathf.FloorToInt(Mathf.Max(x0, x1));
		int top = Mathf.FloorToInt(Mathf.Min(y0, y1)), bottom = Mathf.FloorToInt(Mathf.Max(y0, y1));
		for (int y = top; y <= bottom; y++)
			for (int x = left; x <= right; x++) plot(x, y, col);
	}
	public void line(float x0, float y0, float x1, float y1, int col) {
		int ax = Mathf.FloorToInt(x0), ay = Mathf.FloorToInt(y0);
		int dx = Mathf.FloorToInt(x1) - ax, dy = Mathf.FloorToInt(y1) - ay;
		// Steps along the longer axis, one point per step, rounding the other coordinate with
		// Math.Round, which rounds halves to even. From (0,0) to (4,2) the points are (0,0),
		// (1,0), (2,1), (3,2), (4,2).
		int steps = System.Math.Max(System.Math.Abs(dx), System.Math.Abs(dy));
		for (int i = 0; i <= steps; i++) {
			int x = ax, y = ay;
			// When both ends fall in the same pixel, steps is 0; this check avoids dividing by
			// zero and draws that one point.
			if (steps > 0) {
				x += Mathf.RoundToInt(dx * i / (float)steps);
				y += Mathf.RoundToInt(dy * i / (float)steps);
			}
			plot(x, y, col);
			if (doublepixels) {
				plot(x + 1, y, col);
				plot(x, y + 1, col);
				plot(x + 1, y + 1, col);
			}
		}
	}
	/// <summary>The w x h block of sprites from n, colour 0 transparent, mirrored as a whole.</summary>
	public void spr(int n, float x, float y, int w = 1, int h = 1, bool flipx = false, bool flipy = false) {
		int left = Mathf.FloorToInt(x), top = Mathf.FloorToInt(y);
		int perRow = sheetWidth / spriteWidth;
		int blockWidth = w * spriteWidth, blockHeight = h * spriteHeight;
		for (int j = 0; j < blockHeight; j++) {
			for (int i = 0; i < blockWidth; i++) {
				int si = flipx ? blockWidth - 1 - i : i;
				int sj = flipy ? blockHeight - 1 - j : j;
				// (si, sj) is the mirrored offset inside the block; the sprite number grows by
				// whole sprites across and perRow for each row down. With 16-pixel sprites on a
				// 256-wide sheet, n 1, w 2 and flipx, i 0 gives si 31, cell 2 and sheet column 47.
				int cell = n + si / spriteWidth + sj / spriteHeight * perRow;
				int sy = cell / perRow * spriteHeight + sj % spriteHeight;
				// Rows past the sheet's bottom are skipped. A block running past the right edge
				// continues with the sprites at the start of the next row, because the numbering
				// wraps.
				if (sy >= sheetHeight) continue;
				int col = sheet[sy * sheetWidth + cell % perRow * spriteWidth + si % spriteWidth];
				// Transparency is tested on the sheet index before drawPalette, so pal can map
				// other indices to 0 and they still draw.
				if (col != 0) plot(left + i, top + j, drawPalette[col]);
			}
		}
	}
	/// <summary>Every non-zero cell of the Map; the sheet has no sprite flags for the layer to select.</summary>
	public void map(int celx, int cely, int sx, int sy, int celw, int celh, int layer) {
		Map level = GetComponent<Map>();
		for (int j = 0; j < celh; j++) {
			for (int i = 0; i < celw; i++) {
				// mget returns 0 outside the level, so cells off the map draw nothing; each cell
				// is drawn as one sprite, spaced spriteWidth by spriteHeight apart.
				int cell = level.mget(celx + i, cely + j);
				if (cell != 0) spr(cell, sx + i * spriteWidth, sy + j * spriteHeight);
			}
		}
	}
	public void print(string text, int x, int y, int col = 6) {
		InitFont(false);
		foreach (char c in text) {
			FontGlyph glyph = font.GetGlyph(c.ToString());
			int w = glyph.width * font.charWidth, h = glyph.height * font.charHeight;
			if (glyph.x >= 0) {
				for (int j = 0; j < h; j++) {
					int fy = glyph.y * font.charHeight + j;
					for (int i = 0; i < w; i++) {
						int fx = glyph.x * font.charWidth + i;
						// Font rows are flipped the same way as the sheet. Pixels beyond the
						// texture are skipped, any non-zero alpha draws, and col bypasses
						// drawPalette.
						if (fx < fontWidth && fy < fontHeight && fontPixels[(fontHeight - 1 - fy) * fontWidth + fx].a != 0)
							plot(x + i, y + j, col);
					}
				}
			}
			// The pen moves by the glyph's width in cells even when the glyph has no place; '\n'
			// is just another glyph and does not start a new line.
			x += w;
		}
	}
	/// <summary>
	/// Every screen index passes through palette, not drawPalette, and rows flip into texture
	/// order, so each index must be below the palette's count.
	/// </summary>
	void LateUpdate() {
		for (int y = 0; y < screenHeight; y++)
			for (int x = 0; x < screenWidth; x++)
				shown[(screenHeight - 1 - y) * screenWidth + x] = palette[screen[y * screenWidth + x]];
		screenTexture.SetPixels32(shown);
		screenTexture.Apply();
	}
}
