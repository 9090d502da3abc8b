// The start: does the engine's part. Registers the scenes and prefabs, hands web requests to the game server
// stand-in, loads "loader", then reads commands, one a line, from standard input (see README.md).
using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;

public static class Program {
	public static int Main(string[] args) {
		Scenes.Register();
		Player.LoadLevel("loader");
		if (args.Length > 0) LoadAfterLoader(args[0]);
		string line;
		while (!Player.quitRequested && (line = Console.ReadLine()) != null) {
			try { Run(line.Trim()); }
			catch (Exception e) { Console.WriteLine("error: " + (e is TargetInvocationException t ? t.InnerException : e).Message); }
		}
		PlayerPrefs.Save();
		return 0;
	}

	/// <summary>The start's scene argument: the loader runs until it has loaded the menu, then that scene loads.</summary>
	public static void LoadAfterLoader(string scene) {
		while (Application.loadedLevelName == "loader") Player.Step();
		Player.LoadLevel(scene);
	}

	/// <summary>Runs one command: wait, print, set, axis, tilt, key, mouse, touch, click, pause, connection, or Type.method [args].</summary>
	public static void Run(string line) {
		string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
		if (words.Length == 0 || words[0].StartsWith("#")) return;
		switch (words[0]) {
			case "wait": Player.Run(Number(words[1])); return;
			case "print": Console.WriteLine(Format(Resolve(words[1]))); return;
			case "set": Set(words[1], string.Join(" ", words.Skip(2))); return;
			case "axis": Input.SetAxis(words[1], Number(words[2])); return;
			case "tilt": Input.acceleration = new Vector3(Number(words[1]), Number(words[2]), Number(words[3])); return;
			case "pause":
				Player.Broadcast("OnApplicationPause", true);
				Time.realtimeSinceStartup += Number(words[1]);
				Player.Broadcast("OnApplicationPause", false);
				return;
			case "connection":
				WWW.handler = words[1] == "on" ? GameServer.Handle : (Func<WWW, byte[]>)null;
				GarnodorTools.Tools.connectivityChanged();
				return;
			case "key": Input.SetKey((KeyCode)Enum.Parse(typeof(KeyCode), words[1], true), words[2] == "down"); return;
			case "click": Click(line.Substring(6).Trim()); return;
			case "touch":
				Input.touches.Clear();
				for (int i = 1; i + 3 < words.Length; i += 4)
					Input.touches.Add(new Touch { fingerId = i / 4, position = new Vector2(Number(words[i]), Number(words[i + 1])),
						deltaPosition = new Vector2(Number(words[i + 2]), Number(words[i + 3])), phase = TouchPhase.Moved });
				return;
			case "mouse":
				Input.SetMouse(new Vector3(Number(words[1]), Number(words[2]), 0f), words.Length > 3 ? words[3] == "down" : (bool?)null);
				return;
		}
		int dot = words[0].LastIndexOf('.');
		Type type = Owner(words[0].Substring(0, dot), out object owner, out int index);
		string name = words[0].Substring(dot + 1);
		string[] args = words.Skip(1).ToArray();
		MethodInfo method = type.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static)
			.FirstOrDefault(m => m.Name == name && m.GetParameters().Length >= args.Length && m.GetParameters().Skip(args.Length).All(p => p.IsOptional))
			?? throw new ArgumentException("no method " + words[0] + " taking " + args.Length + " arguments");
		ParameterInfo[] ps = method.GetParameters();
		object[] values = ps.Select((p, i) => i < args.Length ? Parse(args[i], p.ParameterType) : p.DefaultValue).ToArray();
		object target = method.IsStatic ? null : owner ?? Instance(type, index);
		object result = method.Invoke(target, values);
		if (result is IEnumerator routine) ((MonoBehaviour)(owner ?? Instance(type, index))).StartCoroutine(routine);
	}

	/// <summary>What the inspector does: sets a public field of the scene's instance of a game type (or of a member path's object).</summary>
	static void Set(string path, string value) {
		int dot = path.LastIndexOf('.');
		Type type = Owner(path.Substring(0, dot), out object owner, out int index);
		FieldInfo field = type.GetField(path.Substring(dot + 1), BindingFlags.Public | BindingFlags.Instance) ?? throw new ArgumentException("no field " + path);
		field.SetValue(owner ?? Instance(type, index), Parse(value, field.FieldType));
	}

	/// <summary>A game type, or a member path's object (owner) and its game type.</summary>
	static Type Owner(string path, out object owner, out int index) {
		index = Index(path, out string typeName);
		Type type = typeof(ApplicationController).Assembly.GetType(typeName);
		owner = type == null ? Resolve(path) ?? throw new NullReferenceException(path + " is null") : null;
		return FindType((owner?.GetType() ?? type).FullName);
	}

	/// <summary>"Type#2" is the second instance of Type in the scene; "Type" the first.</summary>
	static int Index(string word, out string name) {
		int hash = word.IndexOf('#');
		if (hash >= 0 && int.TryParse(word.Substring(hash + 1), out int n)) { name = word.Substring(0, hash); return n; }
		name = word;
		return 1;
	}

	/// <summary>A tap on the active button that says the label (or is named so; NAME#N the N-th so named): its onClick runs.</summary>
	static void Click(string label) {
		foreach (UnityEngine.UI.Text text in Player.FindAll(typeof(UnityEngine.UI.Text)).Cast<UnityEngine.UI.Text>())
			if (text.gameObject.activeInHierarchy && text.text == label)
				for (Transform t = text.transform; t != null; t = t.parent) {
					UnityEngine.UI.Button b = t.GetComponentInChildren<UnityEngine.UI.Button>();
					if (b != null) { b.onClick.Invoke(); return; }
				}
		int index = Index(label, out string name);
		UnityEngine.UI.Button named = Player.FindAll(typeof(UnityEngine.UI.Button)).Cast<UnityEngine.UI.Button>()
			.Where(b => b.gameObject.activeInHierarchy && b.name == name).Skip(index - 1).FirstOrDefault() ?? throw new ArgumentException("no button " + label);
		named.onClick.Invoke();
	}

	static float Number(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }

	/// <summary>A type of the game's own code: taps reach its handlers, never a stand-in's.</summary>
	public static Type FindType(string name) {
		return typeof(ApplicationController).Assembly.GetType(name) ?? throw new ArgumentException("no game type " + name);
	}

	/// <summary>The scene's instance of a type (the index-th, from 1), inactive ones too.</summary>
	public static object Instance(Type type, int index = 1) {
		return Player.FindAll(type).Skip(index - 1).FirstOrDefault() ?? throw new ArgumentException("no " + type.Name + " #" + index + " in the scene");
	}

	static object Parse(string s, Type t) {
		if (t == typeof(string)) return s;
		if (t == typeof(GameObject)) return Player.FindAll(typeof(GameObject)).Cast<GameObject>().FirstOrDefault(g => g.name == s);
		if (t.IsEnum) return Enum.Parse(t, s, true);
		if (t == typeof(UnityEngine.EventSystems.BaseEventData)) t = typeof(UnityEngine.EventSystems.PointerEventData);
		if (!t.IsPrimitive && t != typeof(decimal)) return Newtonsoft.Json.JsonConvert.DeserializeObject(s, t);
		return Convert.ChangeType(s, t, CultureInfo.InvariantCulture);
	}

	/// <summary>Type.member[.member...]: a static member, else a member of the scene's instance.</summary>
	public static object Resolve(string path) {
		string[] parts = path.Split('.');
		Type type = null;
		int i = parts.Length - 1, index = 1;
		for (; i > 0; i--) {
			index = Index(string.Join(".", parts.Take(i)), out string typeName);
			type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(typeName)).FirstOrDefault(t => t != null);
			if (type != null) break;
		}
		if (type == null) throw new ArgumentException("no type in " + path);
		object value = null;
		const BindingFlags any = BindingFlags.Public | BindingFlags.NonPublic;
		bool first = true;
		for (; i < parts.Length; i++, first = false) {
			Type t = first ? type : value?.GetType() ?? throw new NullReferenceException(string.Join(".", parts.Take(i)) + " is null");
			if (!first && value is IList list && int.TryParse(parts[i], out int n)) { value = list[n]; continue; }
			object target = first ? null : value;
			MemberInfo m = t.GetMember(parts[i], any | BindingFlags.Static | BindingFlags.Instance | BindingFlags.FlattenHierarchy).FirstOrDefault();
			if (m == null) throw new ArgumentException("no member " + parts[i] + " of " + t.Name);
			bool isStatic = m is FieldInfo f0 ? f0.IsStatic : ((PropertyInfo)m).GetGetMethod(true).IsStatic;
			if (first && !isStatic) target = Instance(type, index);
			value = m is FieldInfo f ? f.GetValue(target) : ((PropertyInfo)m).GetValue(target);
		}
		return value;
	}

	static string Format(object v) {
		if (v == null) return "null";
		if (v is string s) return s;
		if (v is float x) return x.ToString(CultureInfo.InvariantCulture);
		if (v is IEnumerable e) return "[" + string.Join(", ", e.Cast<object>().Select(Format)) + "]";
		return Convert.ToString(v, CultureInfo.InvariantCulture);
	}
}
