using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The level's cells, read from a text asset as a fantasy-console cart stores its map: one line a
/// row, two hex digits a cell.
/// </summary>
public class Map : MonoBehaviour {
	public TextAsset level;
	List<int[]> rows = new List<int[]>();

	void Awake() {
		rows.Clear();
		foreach (string line in level.text.Split('\n')) {
			string row = line.Trim();
			int[] cells = new int[row.Length / 2];
			for (int x = 0; x < cells.Length; x++)
				cells[x] = System.Convert.ToInt32(row.Substring(x * 2, 2), 16);
			rows.Add(cells);
		}
	}
	bool inside(int x, int y) {
		return y >= 0 && y < rows.Count && x >= 0 && x < rows[y].Length;
	}
	public int mget(int x, int y) {
		if (!inside(x, y)) return 0;
		return rows[y][x];
	}
	public void mset(int x, int y, int v) {
		if (inside(x, y)) rows[y][x] = v;
	}
}
