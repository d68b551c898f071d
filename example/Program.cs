using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

// Reads lines of "N KEY KEY ...": N frames with those keys held. Writes the frame shown to screen.png at the end.
bool quit = false;
Application.quitting += () => quit = true;
GameObject scene = Scene.Start("assets", args.Contains("quickstart"));
string line;
while (!quit && (line = Console.ReadLine()) != null) {
	string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
	if (words.Length == 0) continue;
	List<KeyCode> keys = words.Skip(1).Select(Enum.Parse<KeyCode>).ToList();
	for (int i = int.Parse(words[0]); i > 0 && !quit; i--) Scene.Frame(scene, keys);
}
File.WriteAllBytes("screen.png", scene.GetComponent<Renderer>().material.mainTexture.EncodeToPNG());
