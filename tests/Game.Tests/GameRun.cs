using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Starts the game as the start does, on empty saved data: a fresh prefs folder per start.</summary>
public static class GameRun {
	public static void Start(string firstScene = "loader") {
		string dir = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
		Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", dir);
		Player.Reset();
		ApplicationController.didInitExecute = false;
		Scenes.Register();
		Player.LoadLevel(firstScene);
	}

	/// <summary>Runs a start command, as a line of standard input.</summary>
	public static void Command(string line) { Program.Run(line); }
}
