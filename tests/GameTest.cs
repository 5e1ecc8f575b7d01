using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Dordevel;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Builds the game as the start does, in English, with its own save folder and rooms' port, and
/// drives it as the start's typed input would.
/// </summary>
public abstract class GameTest : IDisposable
{
	protected readonly string dataPath = Directory.CreateTempSubdirectory("runner").FullName;
	protected readonly string port = System.Random.Shared.Next(20000, 60000).ToString();
	protected GameController gc;

	protected GameTest()
	{
		Environment.SetEnvironmentVariable("GAME_DATA_PATH", dataPath);
		Environment.SetEnvironmentVariable("ROOM_PORT", port);
		Environment.SetEnvironmentVariable("PLAYER_NAME", "Alice");
		CultureInfo.CurrentUICulture = CultureInfo.GetCultureInfo("en-US");
		lock (StandIn.Log)
			StandIn.Log.Clear();
		Restart();
	}

	public void Dispose() => Engine.Reset();

	protected void Restart()
	{
		gc = GameScene.Build();
		Engine.Frame();
	}

	protected GameScreenController game => gc.scene.game;
	protected string Screen => GameScene.Screen();

	protected string Line(string part) => Screen.Split(Environment.NewLine).FirstOrDefault(l => l.StartsWith(part + ":"));

	/// <summary>Taps the button, then runs a frame, as the start does before it shows the screen.</summary>
	protected void Click(string name)
	{
		Assert.Null(GameScene.Click(name));
		Engine.Frame();
	}

	protected bool Logged(string text)
	{
		lock (StandIn.Log)
			return StandIn.Log.Any(l => l.Contains(text));
	}

	protected void StartRace(int seconds, float speedupProb = 0.2f)
	{
		game.gameTime = seconds;
		game.speedupProb = speedupProb;
		Click("Play");
		Click("Offline");
	}

	/// <summary>Runs frames, step seconds at a time (0: one frame), until the condition holds, failing after the given time.</summary>
	protected void WaitUntil(Func<bool> condition, float seconds, float step = 0.05f)
	{
		var end = Time.time + seconds;
		while (!condition())
		{
			Assert.True(Time.time < end, "timed out; the screen shows:" + Environment.NewLine + Screen);
			Engine.Run(step);
		}
	}

	/// <summary>Another copy of the game, started as the README says, fed the given lines.</summary>
	protected sealed class Copy : IDisposable
	{
		private readonly Process process;
		private readonly StringBuilder output = new StringBuilder();

		public Copy(string name, string port, params string[] lines)
		{
			var info = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "Start.dll"))
			{
				RedirectStandardInput = true,
				RedirectStandardOutput = true
			};
			info.Environment["PLAYER_NAME"] = name;
			info.Environment["ROOM_PORT"] = port;
			info.Environment["GAME_DATA_PATH"] = Directory.CreateTempSubdirectory("runner").FullName;
			info.Environment["LANG"] = "en_US.UTF-8";
			process = Process.Start(info);
			process.OutputDataReceived += (_, e) =>
			{
				lock (output)
					output.AppendLine(e.Data);
			};
			process.BeginOutputReadLine();
			foreach (var line in lines)
				process.StandardInput.WriteLine(line);
		}

		public string Output
		{
			get
			{
				lock (output)
					return output.ToString();
			}
		}

		public void Dispose() => process.Kill();
	}
}
