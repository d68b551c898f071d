/// <summary>
/// One character of the font sheet: its cell (x, y) and size, in cells of the font's charWidth by
/// charHeight. A glyph at x -1 has no place on the sheet.
/// </summary>
public class FontGlyph {
	public string character;
	public int x;
	public int y;
	public int width;
	public int height;
}
