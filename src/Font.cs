/*
 * Builds a table that maps single-character strings to cell coordinates in a glyph grid, and
 * answers lookups by character. Init must run before GetGlyph, which scans the table and falls
 * back to the entry at index 0.
 */
using UnityEngine;
using System.Collections.Generic;
public class Font : MonoBehaviour {
	public Texture2D fontTex;
	public int charWidth = 4;
	public int charHeight = 6;
	/// <summary>
	/// The order of entries matters: index 0 must be the fallback glyph.
	/// </summary>
	List<FontGlyph> glyphs = new List<FontGlyph>();


	public void Init() {
		// Rebuilds the list from scratch, so calling Init again does not duplicate entries.
		glyphs = new List<FontGlyph>();
		// The -1,-1 cell marks "no glyph" and must stay first, because GetGlyph returns glyphs[0]
		// when nothing matches.
		AddGlyph(string.Empty, -1, -1); // empty glyph for index 0
		#region alphabet
		// Space uses column 26 of row 0, just past A–Z at columns 0–25.
		AddGlyph(" ", 26, 0);
		AddGlyph("A", 0, 0);
		AddGlyph("B", 1, 0);
		AddGlyph("C", 2, 0);
		AddGlyph("D", 3, 0);
		AddGlyph("E", 4, 0);
		AddGlyph("F", 5, 0);
		AddGlyph("G", 6, 0);
		AddGlyph("H", 7, 0);
		AddGlyph("I", 8, 0);
		AddGlyph("J", 9, 0);
		AddGlyph("K", 10, 0);
		AddGlyph("L", 11, 0);
		AddGlyph("M", 12, 0);
		AddGlyph("N", 13, 0);
		AddGlyph("O", 14, 0);
		AddGlyph("P", 15, 0);
		AddGlyph("Q", 16, 0);
		AddGlyph("R", 17, 0);
		AddGlyph("S", 18, 0);
		AddGlyph("T", 19, 0);
		AddGlyph("U", 20, 0);
		AddGlyph("V", 21, 0);
		AddGlyph("W", 22, 0);
		AddGlyph("X", 23, 0);
		AddGlyph("Y", 24, 0);
		AddGlyph("Z", 25, 0);
		AddGlyph("a", 0, 1);
		AddGlyph("b", 1, 1);
		AddGlyph("c", 2, 1);
		AddGlyph("d", 3, 1);
		AddGlyph("e", 4, 1);
		AddGlyph("f", 5, 1);
		AddGlyph("g", 6, 1);
		AddGlyph("h", 7, 1);
		AddGlyph("i", 8, 1);
		AddGlyph("j", 9, 1);
		AddGlyph("k", 10, 1);
		AddGlyph("l", 11, 1);
		AddGlyph("m", 12, 1);
		AddGlyph("n", 13, 1);
		AddGlyph("o", 14, 1);
		AddGlyph("p", 15, 1);
		AddGlyph("q", 16, 1);
		AddGlyph("r", 17, 1);
		AddGlyph("s", 18, 1);
		AddGlyph("t", 19, 1);
		AddGlyph("u", 20, 1);
		AddGlyph("v", 21, 1);
		AddGlyph("w", 22, 1);
		AddGlyph("x", 23, 1);
		AddGlyph("y", 24, 1);
		AddGlyph("z", 25, 1);
		#endregion
		// Digits fill row 2 with "1" at column 0 through "0" at column 9.
		AddGlyph("1", 0, 2);
		AddGlyph("2", 1, 2);
		AddGlyph("3", 2, 2);
		AddGlyph("4", 3, 2);
		AddGlyph("5", 4, 2);
		AddGlyph("6", 5, 2);
		AddGlyph("7", 6, 2);
		AddGlyph("8", 7, 2);
		AddGlyph("9", 8, 2);
		AddGlyph("0", 9, 2);
		AddGlyph("£", 29, 2);
		AddGlyph("€", 30, 2);
		AddGlyph("|", 31, 2);
		AddGlyph("!", 0, 3);
		AddGlyph("?", 1, 3);
		AddGlyph(",", 2, 3);
		AddGlyph(".", 3, 3);
		AddGlyph("\"", 4, 3);
		AddGlyph("'", 5, 3);
		AddGlyph("`", 6, 3);
		AddGlyph("^", 7, 3);
		AddGlyph(":", 8, 3);
		AddGlyph(";", 9, 3);
		AddGlyph("_", 10, 3);
		AddGlyph("-", 11, 3);
		AddGlyph("+", 12, 3);
		AddGlyph("*", 13, 3);
		AddGlyph("÷", 14, 3);
		AddGlyph("/", 15, 3);
		AddGlyph("\\", 16, 3);
		AddGlyph("@", 17, 3);
		AddGlyph("#", 18, 3);
		AddGlyph("%", 19, 3);
		AddGlyph("&", 20, 3);
		AddGlyph("(", 21, 3);
		AddGlyph(")", 22, 3);
		AddGlyph("<", 23, 3);
		AddGlyph(">", 24, 3);
		AddGlyph("{", 25, 3);
		AddGlyph("}", 26, 3);
		AddGlyph("[", 27, 3);
		AddGlyph("]", 28, 3);
		AddGlyph("~", 29, 3);
		AddGlyph("=", 30, 3);
		AddGlyph("$", 31, 3);
		AddGlyph("é", 0, 4);
		AddGlyph("ö", 1, 4);
		AddGlyph("ő", 2, 4);
		AddGlyph("기", 3, 4);
		AddGlyph("용", 4, 4);
		AddGlyph("박", 5, 4);
	}

	/// <summary>
	/// Width and height default to one grid cell and are stored as given.
	/// </summary>
	void AddGlyph(string c, int x, int y, int w = 1, int h = 1) {
		FontGlyph glyph = new FontGlyph();
		glyph.character = c;
		glyph.x = x;
		glyph.y = y;
		glyph.width = w;
		glyph.height = h;
		glyphs.Add(glyph);
	}
	/// <summary>
	/// Linear scan using string equality, so duplicate characters resolve to the earliest entry.
	/// Unknown input such as "Å" returns the empty glyph. Before Init the list is empty, so
	/// glyphs[0] throws.
	/// </summary>
	public FontGlyph GetGlyph(string c) {
		for (int i = 0; i < glyphs.Count; i++) {
			if (glyphs[i].character == c) {
				return glyphs[i];
			}
		}
		return glyphs[0];
	}
}
