using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>The scene's part, as the engine would play it: one GameObject with the game's components.</summary>
public static class Scene {
	static Texture2D Load(string assets, string name) {
		Texture2D texture = new Texture2D(1, 1);
		texture.LoadImage(File.ReadAllBytes(Path.Combine(assets, name)));
		return texture;
	}

	/// <summary>Builds the GameObject from the files in assets/, then sends it Awake and Start.</summary>
	public static GameObject Start(string assets, bool quickstart) {
		GameObject scene = new GameObject();
		scene.AddComponent<Renderer>();
		scene.AddComponent<VideoChip>();
		scene.AddComponent<Map>().level = new TextAsset(File.ReadAllText(Path.Combine(assets, "map.txt")));
		Font font = scene.AddComponent<Font>();
		font.charWidth = 8;
		font.charHeight = 12;
		font.fontTex = Load(assets, "font.png");
		DuskChildHD game = scene.AddComponent<DuskChildHD>();
		game.screenWidth = game.screenHeight = 256;
		game.spriteWidth = game.spriteHeight = 16;
		game.spritesheetSource = Load(assets, "spritesheet.png");
		game.spritesheetSource_old = Load(assets, "spritesheet_old.png");
		game.fontSheet = font.fontTex;
		game.fontSheet_old = Load(assets, "font_old.png");
		game.paletteImg = Load(assets, "palette.png");
		game.audio = scene.AddComponent<AudioSource>();
		game.audiofx = new AudioClip[15];
		for (int i = 0; i < game.audiofx.Length; i++) game.audiofx[i] = new AudioClip { name = "sfx" + i };
		game.quickstart = quickstart;
		scene.SendMessage("Awake");
		scene.SendMessage("Start");
		return scene;
	}

	/// <summary>One frame with these keys held.</summary>
	public static void Frame(GameObject scene, IEnumerable<KeyCode> keys) {
		Input.SetKeys(keys);
		scene.SendMessage("Update");
		scene.SendMessage("LateUpdate");
	}
}
