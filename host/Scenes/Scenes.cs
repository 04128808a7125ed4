// The scene builders: one for each scene that the game loads by name, standing for the editor's scene files.
// A builder is a static method marked [Scene("name")] anywhere in the host; each creates just the objects,
// components and serialized values that the scene's scripts use.
using System;
using System.Linq;
using System.Reflection;
using LORVEVEX.Common;
using LORVEVEX.ShipHUD;
using LORVEVEX.UI;
using LORVEVEX.Utility;
using Rewired;
using Rewired.UI.ControlMapper;
using UnityEngine;
using static Host.Build;

namespace Host {
	[AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
	public sealed class SceneAttribute : Attribute {
		public readonly string Name;
		public SceneAttribute(string name) { Name = name; }
	}

	public static partial class Scenes {
		public static void RegisterAll() {
			Prefabs.Clear();
			foreach (var method in typeof(Scenes).Assembly.GetTypes().SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)))
				foreach (var scene in method.GetCustomAttributes<SceneAttribute>()) {
					var build = (Action)Delegate.CreateDelegate(typeof(Action), method);
					EngineHost.RegisterScene(scene.Name, build);
				}
		}

		/// <summary>"root": RootLogic and ControlsGlyphMapper on "Root", the control mapper, the UI sounds, the device console,
		/// the music player (over the menu and every mission) and the EventSystemManager that the scenes' event systems
		/// register with.</summary>
		[Scene("root")]
		private static void Root() {
			var root = Go("Root");
			var mapper = Go("ControlMapper", root.transform).AddComponent<ControlMapper>();
			root.Add<RootLogic>(new { controlMapper = mapper });
			// Its device pictures (the controls overlay shows the mouse beside a Yaw binding); the glyphs stay empty.
			root.Add<ControlsGlyphMapper>(new { deviceSprites = new[] { ControllerType.Keyboard, ControllerType.Mouse, ControllerType.Joystick }
				.Select(type => new SerializableKeyValuePair<ControllerType, Sprite>(type, Sprite(type.ToString()))).ToList() });
			var sounds = Go("UI Sounds");
			foreach (var name in new[] { "Button Click", "Enemies nearby" })
				Sound(name, sounds.transform).clip = Asset<AudioClip>(name).Set("clipLength", 1f);
			// The device console, at hand in every scene like the control mapper; its panel "UIContainer" is shut.
			var console = Go("Console");
			console.Add<MelvoVexConsoleCommands>();
			Go("UIContainer", console.transform).SetActive(false);
			MusicPlayer();
			Go("Event System Manager").Add<EventSystemManager>();
		}

		/// <summary>The event system of a scene whose UI opens over another's, on an object of its own (EventSystemManager
		/// switches off the object of every system but the topmost), with the scene's first button selected first.</summary>
		internal static void EventSystem(Component firstButton = null) =>
			Go("EventSystem").Add<LORVEVEXRewiredEventSystemWrapper>(new { firstSelectedGameObject = firstButton });

		private static void MusicPlayer() {
			var tracks = new[] { MusicType.CALM, MusicType.BUILDUP, MusicType.BATTLE, MusicType.EPIC_BUILDUP, MusicType.EPIC_BATTLE }
				.SelectMany(mood => new[] { 1, 2 }.Select(n => new MusicClip {
					audioClip = Asset<AudioClip>($"{mood} {n}").Set("clipLength", 120f), types = new[] { mood } }))
				.ToList();
			var music = Go("Music");
			music.Add<AudioSource>();
			music.Add<MusicPlayer>(new { music = tracks });
		}
	}
}
