// The start: builds the game's scene, then reads typed input a line at a time and prints the screen.
using System;
using System.Globalization;
using UnityEngine;

GameScene.Build();
// A frame runs before the first picture and after each command, so each printed screen shows what
// that step changed.
Engine.Frame();
Console.WriteLine(GameScene.Screen());
for (var line = Console.ReadLine(); line != null && line.Trim() != "quit"; line = Console.ReadLine())
{
	// Split into at most two words, so everything after the command, such as the name in "click
	// Play", is one argument.
	var words = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
	string said = null;
	switch (words.Length == 0 ? "" : words[0])
	{
		case "click" when words.Length == 2:
			said = GameScene.Click(words[1]);
			break;
		// The invariant culture reads 2.5 with a dot on any locale.
		case "wait" when words.Length == 2 && float.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var seconds):
			Engine.Run(seconds);
			break;
		case "pause":
			Engine.Broadcast("OnApplicationPause", true);
			break;
		case "resume":
			Engine.Broadcast("OnApplicationPause", false);
			break;
		default:
			Console.WriteLine("unknown: " + line + " (click NAME, wait SECONDS, pause, resume, quit)");
			// An unknown command skips the frame and the picture.
			continue;
	}
	if (said != null)
		Console.WriteLine(said);
	Engine.Frame();
	Console.WriteLine(GameScene.Screen());
}
Engine.Broadcast("OnApplicationQuit");
