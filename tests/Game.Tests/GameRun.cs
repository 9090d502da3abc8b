using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Starts the game as the start does, on empty saved data: a fresh prefs folder per start, and the game's
/// static state and the stand-ins' as a new process has them.</summary>
public static class GameRun {
	static List<(FieldInfo field, object value)> statics;

	public static void Start(string firstScene = "loader") {
		string dir = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
		Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", dir);
		Environment.SetEnvironmentVariable("GAME_SERVER_PATH", Path.Combine(dir, "server"));
		Launch(firstScene);
	}

	/// <summary>Starts the game again on the same saved data, as a new process would.</summary>
	public static void Relaunch(string firstScene = "loader") {
		PlayerPrefs.Save();
		Launch(firstScene);
	}

	static void Launch(string firstScene) {
		Player.Reset();
		RestoreStatics();
		UnityEngine.Random.seed = 1;
		Scenes.Register();
		Player.LoadLevel(firstScene);
	}

	static void RestoreStatics() {
		const BindingFlags flags = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		if (statics == null)
			statics = new[] { typeof(ApplicationController).Assembly, typeof(GarnodorManager).Assembly }
				.SelectMany(a => a.GetTypes()).Where(t => !t.IsGenericTypeDefinition && t.Namespace?.StartsWith("UnityEngine") != true)
				.SelectMany(t => t.GetFields(flags)).Where(f => !f.IsLiteral && !f.IsInitOnly)
				.Select(f => (f, Copy(f.GetValue(null)))).ToList();
		foreach (var (field, value) in statics) field.SetValue(null, Copy(value));
	}
	static object Copy(object v) {
		if (v is Array a) return a.Clone();
		if (v is System.Collections.IList || v is System.Collections.IDictionary) return Activator.CreateInstance(v.GetType(), v);
		return v;
	}

	/// <summary>Runs start commands, as lines of standard input.</summary>
	public static void Command(params string[] lines) { foreach (string line in lines) Program.Run(line); }

	/// <summary>What the game and the start print while the action runs.</summary>
	public static string Output(Action action) {
		TextWriter console = Console.Out;
		StringWriter output = new StringWriter();
		Console.SetOut(output);
		try { action(); } finally { Console.SetOut(console); }
		return output.ToString();
	}
}
