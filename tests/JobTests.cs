using System;
using UnityEngine;
using Xunit;
using static Play;

/// <summary>One test a job of ../shared/JOBS.md, and the branches the jobs rest on.</summary>
public class JobTests {
	const string Sky = "1D2B53", Black = "000000", Grey = "C2C3C7", White = "FFF1E8", Orange = "FFA300", Yellow = "FFEC27";

	[Fact]
	public void Job01_StartTurnsMarkersIntoActorsAndShowsTheTitle() {
		using Play play = new Play();
		Assert.Equal(19, play.Cell(2, 16));   // fire on the title's screen
		Assert.Equal(56, play.Cell(45, 0));   // tablet
		Assert.Equal(97, play.Cell(24, 22));  // statue's hand
		play.Frames(30);
		Assert.True(play.Count(Sky, 0, 0, 256, 224) > 40000);
		Assert.True(play.Count(Orange, 0, 0, 256, 256) + play.Count(Yellow, 0, 0, 256, 256) > 0);
		Assert.Equal("", play.Sounds());
	}

	[Fact]
	public void Job02_ButtonFourBeginsAfterTheFade() {
		using Play play = new Play();
		play.Frames(5);
		play.Press(KeyCode.Z);
		Assert.Equal("sfx1 ", play.Sounds());
		Assert.Contains("You finally arrive...|Why were you drawn here?", play.Messages);
		play.Frames(20);
		Assert.True(play.Count(Sky, 0, 0, 256, 224) < 100);
		play.Frames(40);
		Assert.False(play.Field<bool>("gametitle"));
		Assert.Equal(24, play.X);
		Assert.Equal(Grey, play.Pixel(10, 229));  // the item box
		Assert.Equal(Black, play.Pixel(100, 250)); // the message box
		Assert.True(play.Count(Sky, 0, 0, 256, 224) > 40000);
	}
}
