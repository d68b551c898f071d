/*
 * Drives the drawing chip, the Map and the game's particle list directly on a scene from Play.
 * Results are read back with pget, with mget, or by sending LateUpdate alone and counting colours
 * on the rendered texture.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// <summary>The rules of the parts the game rests on: the drawing chip, the level and the particles.</summary>
public class PartTests {
	/// <summary>
	/// Background is the colour that index 3 shows, as the sprite fact's fill shows.
	/// </summary>
	const string Red = "FF004D", Blue = "29ADFF", Green = "00E436", Background = "008751";

	[Fact]
	public void ChipDrawsUnderTheCameraInsideTheClipAndReadsBack() {
		using Play play = new Play();
		VideoChip v = play.Scene.GetComponent<VideoChip>();
		v.cls();
		v.camera(100, 50);
		v.clip(10, 10, 20, 20);
		// The corners are backwards and far off screen: the camera shifts x to -100 through 300,
		// and the clip keeps only the 20 by 20 square at (10, 10).
		v.rectfill(400, 400, 0, 0, 8);
		// Floored to (115, 65), which the camera puts at screen (15, 15), inside the clip.
		v.pset(115.7f, 65.2f, 12);
		Assert.Equal(12, v.pget(115, 65));
		// Under the camera, (15, 15) is screen (-85, -35), off the screen.
		Assert.Equal(0, v.pget(15, 15));   // off the screen under the camera
		v.camera();
		Assert.Equal(12, v.pget(15, 15));
		play.Scene.SendMessage("LateUpdate");
		// 399 is the clipped square less the one pixel that pset drew over it.
		Assert.Equal(20 * 20 - 1, play.Count(Red, 0, 0, 256, 256));
		Assert.Equal(20 * 20 - 1, play.Count(Red, 10, 10, 30, 30));
	}

	[Fact]
	public void ChipSpritesKeepColourZeroTransparentSwapPaletteAndFlip() {
		using Play play = new Play();
		// sprite 1: its left half red, its top-left pixel blue, its right half transparent
		Texture2D sheet = new Texture2D(256, 256);
		Color32[] pixels = new Color32[256 * 256];
		for (int y = 0; y < 16; y++)
			for (int x = 16; x < 24; x++) pixels[(255 - y) * 256 + x] = new Color32(0xFF, 0x00, 0x4D, 255);
		pixels[255 * 256 + 16] = new Color32(0x29, 0xAD, 0xFF, 255);
		sheet.SetPixels32(pixels);
		VideoChip v = play.Scene.GetComponent<VideoChip>();
		v.LoadSpritesheet(sheet, 16, 16);
		v.camera();
		v.clip();
		v.rectfill(0, 0, 255, 255, 3);
		v.spr(1, 0, 0);
		v.spr(1, 32, 0, 1, 1, true);
		v.spr(1, 64, 0, 1, 1, false, true);
		v.spr(1, 96, 0, 2, 1, true);   // the block of sprites 1 and 2, mirrored as a whole
		v.pal(8, 11);
		v.spr(1, 160, 0);
		v.pal();
		play.Scene.SendMessage("LateUpdate");
		// 127 is the 128-pixel red half less the one blue pixel.
		Assert.Equal((Blue, 127, Background), (play.Pixel(0, 0), play.Count(Red, 0, 0, 8, 16), play.Pixel(8, 0)));
		Assert.Equal((Blue, 127, Background), (play.Pixel(47, 0), play.Count(Red, 40, 0, 48, 16), play.Pixel(39, 0)));
		Assert.Equal((Blue, Red), (play.Pixel(64, 15), play.Pixel(64, 0)));
		// The mirrored block puts sprite 1's left half at x 120 to 127, and sprite 2 adds no red.
		Assert.Equal((Blue, 127, 0), (play.Pixel(127, 0), play.Count(Red, 120, 0, 128, 16), play.Count(Red, 96, 0, 120, 16)));
		// pal() resets only the mapping; the screen already holds 11 where red would be.
		Assert.Equal(127, play.Count(Green, 160, 0, 168, 16));
	}

	[Fact]
	public void MapReadsTheShippedLevelAndIsEmptyOutside() {
		using Play play = new Play();
		Map map = play.Scene.GetComponent<Map>();
		Assert.Equal((62, 64, 31), (map.mget(5, 7), map.mget(0, 8), map.mget(13, 8)));
		Assert.Equal((0, 0, 0), (map.mget(-1, 0), map.mget(64, 0), map.mget(0, 28)));
		// A write outside the level is ignored.
		map.mset(64, 0, 5);
		map.mset(3, 3, 5);
		Assert.Equal((0, 5), (map.mget(64, 0), map.mget(3, 3)));
	}

	[Fact]
	public void ParticleAfterADeadOneStillMovesThatFrame() {
		using Play play = new Play();
		IList parts = play.Field<IList>("parts");
		int deaths = 0;
		for (int frame = 0; frame < 30; frame++) {
			Dictionary<object, (object, object)> before = new Dictionary<object, (object, object)>();
			// Positions before the frame, read by reflection and keyed by the part object.
			foreach (object part in parts) before[part] = (part.GetType().GetField("x").GetValue(part), part.GetType().GetField("y").GetValue(part));
			play.Frames(1);
			foreach (object part in parts)
				if (before.TryGetValue(part, out var place))
					Assert.NotEqual(place, (part.GetType().GetField("x").GetValue(part), part.GetType().GetField("y").GetValue(part)));
			foreach (object part in before.Keys) if (!parts.Contains(part)) deaths++;
		}
		// At least one removal must have happened, so the case after a removed part is exercised.
		Assert.True(deaths > 0);
	}
}
