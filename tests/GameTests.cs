/*
 * Plays the whole game through Play on the shipped assets: it holds keys for frames, then checks
 * map cells, named colours counted or read on the rendered screen, game fields read by name, the
 * message log and the sounds played. Sounds come back as clip names, each followed by a space, as
 * the expected strings show. A call to Sounds whose result is dropped comes before each step whose
 * sounds are checked. Most facts start from walks such as Begin, Awaken or TakeOrb, and positions
 * are level x coordinates.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using static Play;

/// <summary>What the player does and meets in the game, and the branches it rests on.</summary>
public class GameTests {
	/// <summary>
	/// Six hex digits, the form in which Pixel returns colours and Count takes them.
	/// </summary>
	const string Sky = "1D2B53", Black = "000000", Grey = "C2C3C7", White = "FFF1E8", Orange = "FFA300", Yellow = "FFEC27";

	[Fact]
	public void StartTurnsMarkersIntoActorsAndShowsTheTitle() {
		using Play play = new Play();
		// No frame has run yet when these cells are read.
		Assert.Equal(19, play.Cell(2, 16));   // fire on the title's screen
		Assert.Equal(56, play.Cell(45, 0));   // tablet
		Assert.Equal(97, play.Cell(24, 22));  // statue's hand
		play.Frames(30);
		// Counts cover (x0, y0) up to (x1, y1), exclusive. The top 224 rows hold 57344 pixels, so
		// more than 40000 means sky fills most of the play area.
		Assert.True(play.Count(Sky, 0, 0, 256, 224) > 40000);
		Assert.True(play.Count(Orange, 0, 0, 256, 256) + play.Count(Yellow, 0, 0, 256, 256) > 0);
		Assert.Equal("", play.Sounds());
	}

	[Fact]
	public void ButtonFourBeginsAfterTheFade() {
		using Play play = new Play();
		play.Frames(5);
		play.Press(KeyCode.Z);
		// A single press plays sfx1 and logs the opening lines, which the log joins with '|'.
		Assert.Equal("sfx1 ", play.Sounds());
		Assert.Contains("You finally arrive...|Why were you drawn here?", play.Messages);
		play.Frames(20);
		// Twenty frames later fewer than 100 sky pixels remain, which means the fade has happened.
		Assert.True(play.Count(Sky, 0, 0, 256, 224) < 100);
		play.Frames(40);
		Assert.False(play.Field<bool>("gametitle"));
		Assert.Equal(24, play.X);
		// The bottom 32 rows hold the item box and the message box.
		Assert.Equal(Grey, play.Pixel(10, 229));  // the item box
		Assert.Equal(Black, play.Pixel(100, 250)); // the message box
		Assert.True(play.Count(Sky, 0, 0, 256, 224) > 40000);
	}

	[Fact]
	public void MoveWalksJumpsAndCrawlsWhereWallsStopIt() {
		using Play play = new Play();
		play.Begin();
		play.Sounds();
		play.Walk(-20);
		// A target past the wall leaves the player at x 8, within 0.5.
		Assert.Equal(8, play.X, 0.5);               // the level's left wall
		play.Walk(92);
		Assert.Contains("sfx2", play.Sounds());
		play.Jump(Right);
		Assert.StartsWith("sfx4 ", play.Sounds());
		// After the jump, woff reads 1.
		Assert.Equal(1, play.Field<int>("woff"));   // the next screen
		play.Walk(240);
		Assert.True(play.X < 208);                   // the passage's wall
		// Standing, the player stops short of 208; holding Down lets the player crawl past 232,
		// which plays sfx3.
		play.Walk(240, Down);
		Assert.True(play.X > 232);
		Assert.Contains("sfx3", play.Sounds());
	}

	[Fact]
	public void ExamineReadsWhatIsThere() {
		using Play play = new Play();
		play.Begin();
		play.Walk(44);
		// Press returns the message text, so EndsWith checks the newest message for each spot.
		Assert.EndsWith("It Reads:|\"WARNING:|To step forward is to accept|that you may not return.\"", play.Press(KeyCode.Z));
		play.Walk(52);
		Assert.EndsWith("There is nothing here", play.Press(KeyCode.Z));
		play.Walk(60);
		Assert.EndsWith("You see yourself reflected", play.Press(KeyCode.Z));
		play.Walk(76);
		Assert.EndsWith("A pile of bones,|they look... human", play.Press(KeyCode.Z));
		play.Walk(84);
		Assert.EndsWith("A large stone door", play.Press(KeyCode.Z));
		play.Walk(100);
		Assert.EndsWith("These look sharp...", play.Press(KeyCode.Z));
	}

	[Fact]
	public void ExamineTheLockAndTheStatuesHand() {
		using Play play = new Play(quickstart: true);
		play.Begin();
		// Standing in front of the west lock.
		play.Walk(236);
		Assert.EndsWith("A hole in the stone, looks|like something is missing", play.Press(KeyCode.Z));
		play.ClimbWestStatue();
		Assert.EndsWith("A statue, it has some very|old burn marks on it's hands", play.Press(KeyCode.Z));
	}

	[Fact]
	public void CarryPicksUpAndPutsDownTheOrb() {
		using Play play = new Play();
		play.TakeOrb();
		Assert.EndsWith("You pick up the orb", play.Messages);
		// inv reads -1 when nothing is carried.
		Assert.NotEqual(-1, play.Field<int>("inv"));
		Assert.EndsWith("You put down the orb", play.Press(KeyCode.Z));
		Assert.Equal(-1, play.Field<int>("inv"));
	}

	[Fact]
	public void BucketFillsLeaksAndEvaporates() {
		using Play play = new Play();
		play.Awaken();
		play.Walk(420, Down);
		// taking the bucket puts the orb down
		Assert.EndsWith("You put down the orb|You pick up the bucket|it has a hole in the base", play.Press(KeyCode.Z, Down));
		play.Walk(436);
		// At 436, the shelf, an empty bucket is set down to no effect.
		Assert.EndsWith("You put down the bucket|It is too light when empty", play.Press(KeyCode.Z));
		play.Walk(412, Down);
		Assert.EndsWith("The fire burns brightly", play.Press(KeyCode.Z, Down));
		play.Walk(400, Down);
		// 412 holds a fire and 400 holds water.
		Assert.EndsWith("It's wet", play.Press(KeyCode.Z));
		play.Walk(436, Down);
		play.Press(KeyCode.Z);
		play.Walk(400, Down);
		// Fifteen crouched frames in the water fill the bucket; when it is set down full on the
		// shelf, the message is different.
		play.Frames(15, Down);
		play.Walk(436, Down);
		Assert.EndsWith("You put down the bucket|sealing a hole in it's base", play.Press(KeyCode.Z));
		play.Frames(300);
		// After 300 frames the bucket leaks, and after 300 more it is empty again.
		Assert.EndsWith("water starts to leak from it", play.Press(KeyCode.Z));
		play.Frames(300);
		Assert.EndsWith("It is too light when empty", play.Press(KeyCode.Z));
		play.Press(KeyCode.Z);
		play.Walk(400, Down);
		play.Frames(15, Down);
		play.Sounds();
		// Pressing X with a full bucket while crouched in the water brings the evaporation
		// message.
		play.Press(KeyCode.X, Down);
		Assert.Contains("The water evaporates|", play.Messages);
		// and the player, made of fire, dies in the water
		Assert.Equal("sfx14 sfx0 ", play.Sounds());
	}

	[Fact]
	public void DeathInFireRespawnsWithTheSavedState() {
		using Play play = new Play();
		play.Awaken();   // the sphere at the screen's edge saves, the orb held
		play.FillBucket();
		play.Sounds();
		play.Walk(430);
		// Walking to 430 with a full bucket ends in death by evaporation; sfx0 ends each death
		// checked here.
		Assert.Contains("The water evaporates...|", play.Messages);
		Assert.EndsWith("sfx0 ", play.Sounds());
		play.Until(() => !play.Field<bool>("dead"));
		// 48 * 8 + 4 is 388, where the save was made.
		Assert.Equal(48 * 8 + 4, play.X);
		play.Frames(20);
		// The saved state includes the held orb, so Z puts it down.
		Assert.EndsWith("You put down the orb", play.Press(KeyCode.Z));
	}

	[Fact]
	public void SpikesKillAndTheSphereSavesOnce() {
		using Play play = new Play();
		play.Begin();
		play.Sounds();
		play.Walk(60);
		// sfx6 is the sphere saving.
		Assert.Contains("sfx6", play.Sounds());
		play.Walk(120);
		Assert.EndsWith("sfx0 ", play.Sounds());
		play.Frames(20);
		Assert.True(play.Count(Sky, 0, 0, 256, 224) < 10000);   // the fade
		play.Until(() => !play.Field<bool>("dead"));
		// The respawn is at 7 * 8 + 4, that is 60, the sphere's spot.
		Assert.Equal(7 * 8 + 4, play.X);
		play.Walk(80);
		// Passing the sphere a second time plays no sfx6.
		Assert.DoesNotContain("sfx6", play.Sounds());
	}

	[Fact]
	public void EyedolLooksGlaresAndKills() {
		using Play play = new Play();
		play.Begin();
		play.Walk(92);
		play.Jump(Right);
		play.Walk(176);
		play.Walk(240, Down);
		play.Sounds();
		play.Walk(345);
		// Any number of sfx2 may come between sfx8, sfx7 and the final sfx9 sfx0.
		Assert.Matches("^(sfx2 )*sfx8 (sfx2 )*sfx7 (sfx2 )*sfx9 sfx0 $", play.Sounds());
		Assert.Contains("The eyedol glares at you|Dont anger eyedols", play.Messages);
	}

	[Fact]
	public void OrbCarriedOrOnTheScreenPacifies() {
		using Play play = new Play();
		play.TakeOrb();
		play.Walk(176);
		play.Walk(262, Down);
		Assert.EndsWith("The orb pacifies eyedols", play.Messages);
		play.Press(KeyCode.Z);   // left on the eyedol's screen
		play.Sounds();
		play.Walk(345);
		// None of sfx7, sfx8 or sfx9 plays.
		Assert.DoesNotMatch("sfx[789]", play.Sounds());
		Assert.False(play.Field<bool>("dead"));
	}

	[Fact]
	public void ShelfOpensItsDoorAndKeystonesOpenTheTemples() {
		using Play play = new Play();
		play.Awaken();
		play.FillBucket();
		play.Walk(436, Down);
		play.Sounds();
		play.Press(KeyCode.Z);
		play.Frames(20);
		Assert.Equal("sfx10 ", play.Sounds());
		// Cell (56, 7) reads 0 while the full bucket weighs the shelf down.
		Assert.Equal(0, play.Cell(56, 7));
		play.Press(KeyCode.Z);   // the weight taken off, the door closes again
		play.Frames(20);
		Assert.Equal("sfx11 ", play.Sounds());
		Assert.Equal(97, play.Cell(56, 7));
		play.Press(KeyCode.Z);
		play.Frames(20);
		play.Walk(468);
		play.Press(KeyCode.Z);
		play.Walk(490);
		play.Walk(462);
		// Taken before the keystone goes in; the later checks expect none of these two colours
		// here yet.
		int sandBefore = play.Count("29ADFF", 40, 0, 80, 180) + play.Count("83769C", 40, 0, 80, 180);
		play.Sounds();
		Assert.EndsWith("You put down the keystone|The keystone slots in", play.Press(KeyCode.Z));
		play.Frames(20);
		Assert.Equal("sfx10 ", play.Sounds());
		// Both door cells are cleared.
		Assert.Equal(0, play.Cell(55, 24));
		Assert.Equal(0, play.Cell(55, 23));
		Assert.Equal(0, sandBefore);
		Assert.True(play.Count("29ADFF", 40, 0, 80, 180) + play.Count("83769C", 40, 0, 80, 180) > 0);
		// over the east statue to the second keystone and the west lock
		play.Walk(436);
		play.Jump(Left, 12);
		play.Walk(392);
		play.Jump(Left);
		play.Walk(308);
		play.Press(KeyCode.Z);
		play.Walk(236);
		// The west lock's cell reads 97 before the keystone and 0 after it.
		Assert.Equal(97, play.Cell(27, 24));
		Assert.EndsWith("The keystone slots in", play.Press(KeyCode.Z));
		play.Frames(20);
		Assert.Equal(0, play.Cell(27, 24));
	}

	[Fact]
	public void ButtonFiveBeforeTheTabletIsAQuestion() {
		using Play play = new Play();
		play.Begin();
		play.Sounds();
		// X before the tablet only logs '?' and plays no sound.
		Assert.EndsWith("|?", play.Press(KeyCode.X));
		Assert.Equal("", play.Sounds());
	}

	[Fact]
	public void TabletAwakensSuperMode() {
		using Play play = new Play();
		play.ToTablet();
		Assert.Contains("You look up at the tablet", play.Messages);
		play.Frames(450);
		Assert.Contains("The writing almost seems...", play.Messages);
		// Waits on the message rather than on a fixed number of frames.
		play.Until(() => play.Messages.Contains("Awakened"));
		Assert.Contains("You feel different|Awakened", play.Messages);
		play.Sounds();
		play.Press(KeyCode.X);
		Assert.Equal("sfx14 ", play.Sounds());
	}

	[Fact]
	public void SuperModeBurnsAndLightsAStatue() {
		using Play play = new Play(quickstart: true);
		play.Begin();
		play.Sounds();
		play.Press(KeyCode.X);
		play.Press(KeyCode.X);
		// The first X plays sfx14 and the second sfx13; the third adds orange or yellow pixels to
		// the play area.
		Assert.Equal("sfx14 sfx13 ", play.Sounds());
		int fire = play.Count(Orange, 0, 0, 256, 224) + play.Count(Yellow, 0, 0, 256, 224);
		play.Press(KeyCode.X);
		Assert.True(play.Count(Orange, 0, 0, 256, 224) + play.Count(Yellow, 0, 0, 256, 224) > fire);
		play.ClimbWestStatue();
		Assert.EndsWith("You light the statue fire", play.Messages);
		play.Frames(5);
		Assert.Equal(19, play.Cell(24, 21));   // the player stands in the temple's fire, unharmed
		Assert.False(play.Field<bool>("dead"));

		string assets = Directory.CreateTempSubdirectory().FullName;
		foreach (string file in Directory.GetFiles(Assets)) File.Copy(file, Path.Combine(assets, Path.GetFileName(file)));
		string[] rows = File.ReadAllLines(Path.Combine(Assets, "map.txt"));
		// Map rows are two hex digits per cell, so characters 48 and 49 of row 22 are cell 24, set
		// here to 5f.
		rows[22] = rows[22].Remove(48, 2).Insert(48, "5f");   // the west statue, unlightable
		File.WriteAllLines(Path.Combine(assets, "map.txt"), rows);
		using Play dark = new Play(quickstart: true, assets);
		dark.Begin();
		dark.Press(KeyCode.X);
		dark.ClimbWestStatue();
		dark.Frames(5);
		// With that cell changed, no fire appears at (24, 21).
		Assert.Equal(0, dark.Cell(24, 21));
		Assert.DoesNotContain("You light the statue fire", dark.Messages);
	}

	[Fact]
	public void BothStatuesLitOpenTheGateToTheEnd() {
		using Play play = new Play(quickstart: true);
		// A solid white font texture turns every glyph cell into a filled block, so text can be
		// counted by colour.
		play.Scene.GetComponent<Font>().fontTex = Solid(256, 60, 255, 255, 255);
		play.Begin();
		play.Press(KeyCode.X);
		play.ClimbWestStatue();
		play.Walk(140);
		play.Walk(56);
		Assert.EndsWith("The door begins to open", play.Messages);
		play.Until(() => play.Field<bool>("gameover"));
		play.Frames(60);
		// After the gameover flag, most of the screen is white, with black and grey text on it.
		Assert.True(play.Count(White, 0, 0, 256, 256) > 50000);
		Assert.True(play.Count(Black, 70, 108, 200, 120) > 0);   // "Fear not child
		Assert.True(play.Count(Grey, 98, 200, 160, 212) > 0);    // The End
	}

	[Fact]
	public void TabSwapsTheSheetAndWipesTheTabletsCells() {
		using Play play = new Play();
		// Tab shows the old sheet, here one solid colour; a second Tab swaps back.
		play.Game.spritesheetSource_old = Solid(256, 256, 0xFF, 0x00, 0x4D);
		play.Press(KeyCode.Tab);
		Assert.Equal("FF004D", play.Pixel(8, 100));       // the left wall of the title's screen
		// Cells wiped on the swap draw no sprite.
		Assert.NotEqual("FF004D", play.Pixel(40, 40));    // a fire cell, wiped
		play.Press(KeyCode.Tab);
		Assert.NotEqual("FF004D", play.Pixel(8, 100));
	}

	[Fact]
	public void EscapeQuits() {
		using Play play = new Play();
		bool quit = false;
		Action quitting = () => quit = true;
		Application.quitting += quitting;
		play.Press(KeyCode.Escape);
		// Application.quitting is static and shared by every fact, so the handler is removed
		// before the assert.
		Application.quitting -= quitting;
		Assert.True(quit);
	}

	[Fact]
	public void QuickstartStartsAtTheOpenTemples() {
		using Play play = new Play(quickstart: true);
		play.Begin();
		// Quickstart places the player at 360 and gives X right away.
		Assert.Equal(360, play.X);
		play.Sounds();
		play.Press(KeyCode.X);
		Assert.Equal("sfx14 ", play.Sounds());
		play.Walk(388);
		// At 388 the east statue's cell shows 19, the same value as the fire on the title's
		// screen.
		Assert.Equal(19, play.Cell(49, 21));   // the east statue burns
		play.Walk(236);
		play.Frames(20);
		Assert.Equal(0, play.Cell(27, 24));    // the west temple's door is open
	}

	[Fact]
	public void MessagesScrollInTheBox() {
		using Play play = new Play();
		play.Scene.GetComponent<Font>().fontTex = Solid(256, 60, 255, 255, 255);
		play.Begin();
		play.Frames(60);
		// The newest line is white at the bottom and the one above it is grey; no text appears
		// left of x 32 or in the play area.
		Assert.True(play.Count(White, 32, 240, 256, 252) > 0);   // the newest line, brightest
		Assert.True(play.Count(Grey, 32, 226, 256, 238) > 0);
		Assert.Equal(0, play.Count(White, 0, 0, 32, 256) + play.Count(Grey, 32, 0, 256, 224));
		play.Walk(44);
		play.Press(KeyCode.Z);
		play.Frames(40);
		// Returns the first row from 224 down that holds a white pixel, or 256 when there is none.
		int top() { for (int y = 224; y < 256; y++) if (play.Count(White, 32, y, 256, y + 1) > 0) return y; return 256; }
		int[] tops = new int[30];
		for (int i = 0; i < tops.Length; i++) {
			play.Frames(1);
			tops[i] = top();
		}
		// Each step pairs a frame's top with the one before it: a smaller value means the line
		// rose.
		Assert.Contains(tops.Skip(1).Zip(tops), step => step.First < step.Second);   // a line moves up
		Assert.Contains(tops.Skip(1).Zip(tops), step => step.First > step.Second);   // the next comes in below
	}

	[Fact]
	public void FontBuildsTheGlyphTableAndPrintDrawsThroughIt() {
		using Play play = new Play();
		Font font = play.Scene.GetComponent<Font>();
		font.fontTex = Solid(256, 60, 255, 255, 255);
		font.Init();
		FontGlyph glyph = font.GetGlyph("0");
		// '0' is at cell (9, 2) of the glyph table, and '기' is at (3, 4).
		Assert.Equal((9, 2), (glyph.x, glyph.y));
		Assert.Equal((3, 4), (font.GetGlyph("기").x, font.GetGlyph("기").y));
		// A string of more than one character, and '\n', have no place on the sheet.
		Assert.Equal(-1, font.GetGlyph("AB").x);
		Assert.Equal(-1, font.GetGlyph("\n").x);
		VideoChip v = play.Scene.GetComponent<VideoChip>();
		v.print("A\nB", 10, 20, 8);
		// Sending LateUpdate alone shows the screen without running a frame of the game.
		play.Scene.SendMessage("LateUpdate");
		Assert.Equal(8 * 12, play.Count("FF004D", 10, 20, 18, 32));
		// 'A' fills 8 by 12 at x 10, '\n' leaves x 18 to 25 empty while moving the pen, and 'B'
		// starts at 26; colour 8 shows as FF004D.
		Assert.Equal(0, play.Count("FF004D", 18, 20, 26, 32));   // the empty glyph moves the pen
		Assert.Equal(8 * 12, play.Count("FF004D", 26, 20, 34, 32));
	}
}
