using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Host;
using LORVEVEX.AI;
using LORVEVEX.Common;
using LORVEVEX.DamageRelated;
using LORVEVEX.ShipSystems;
using LORVEVEX.ShipSystems.Power;
using LORVEVEX.Utility;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests {
	public class ConsoleMusicTests : GameTest {
		private static GameObject Player => GameObject.Find("PlayerShip");
		private static MusicPlayer Music => Object.FindObjectOfType<MusicPlayer>();
		private static AudioSource Source => Music.GetComponent<AudioSource>();
		private static MusicType Mood => (MusicType)Music.Get("currentMood");
		private static MusicType MoodNow => (MusicType)Music.Get("currentMoodForInspector");

		/// <summary>From the welcome menu to the sandbox's fight, with as many pirate fighters bought for the opponent.</summary>
		private void StartCombat(int pirateFighters = 0) {
			Start(seed: 3);
			Run("wait 1");
			EnterSandbox();
			if (pirateFighters > 0) Run("click \"Next vendor\"", "wait 0.2");
			for (int i = 0; i < pirateFighters; i++) {
				BuyShip("Fighter");
				Run("wait 0.1");
			}
			Run("click \"Start combat\"", "wait 0.5");
		}

		/// <summary>The sandbox's fight with the pirates held still (their AI and turrets off) far off, once what they fired has
		/// passed and the player's ship is repaired.</summary>
		private void StartHeldFight(int pirateFighters) {
			StartCombat(pirateFighters);
			Near(0);
			Run("wait 6");
			Player.GetComponent<Damage>().RepairAll();
		}

		/// <summary>Near(n) puts the first n pirates 1500 ahead of the player and the rest 6000 away.</summary>
		private List<SpaceShip> pirates;
		private void Near(int n) {
			pirates ??= EntityManagers.Instance.spaceShips.All().Where(s => s.RadarTarget.race == Race.PIRATES).ToList();
			for (int i = 0; i < pirates.Count; i++) {
				foreach (var ai in pirates[i].GetComponentsInChildren<MonoBehaviour>().Where(b => b is ShipAI || b is StarshipAI || b is TurretAI)) ai.enabled = false;
				pirates[i].transform.position = Player.transform.position + Player.transform.forward * (i < n ? 1500 : 6000) + Player.transform.right * 30 * i;
			}
			Run("wait 0.5");
		}

		private bool Until(Func<bool> condition, float seconds) {
			for (float t = 0; t < seconds && !condition(); t += 0.1f) Run("wait 0.1");
			return condition();
		}

		// ---------- one test a job ----------

		[Fact]
		public void TheDeviceConsoleListsTheScenesAndAShipsDamageSetsItAddsCreditsAndRecharges() {
			Start();
			Run("wait 1", "console ls");
			Assert.True(Logged("Console") && Logged("   UIContainer") && Logged("Root") && Logged("   ControlMapper"));
			EnterSandbox();
			Run("click \"Start combat\"", "wait 0.5");

			Run("console lsdmg");
			Assert.True(Logged("Cockpit: 100 / 100") && Logged("Engines: 100 / 100"));
			Run("console dmg PlayerShip Engines 30", "console lsdmg PlayerShip");
			Assert.True(Logged("Engines: 30 / 100"));
			Assert.Equal(30, Player.GetComponent<Damage>().materials.Single(m => m.subsysKey == "Engines").hp);

			var credits = Player.GetComponent<CreditsHolder>();
			var before = credits.Credits;
			Run("console credits 500", "console credits PlayerShip 20");
			Assert.Equal(before + 520, credits.Credits);

			var storages = Player.GetComponent<PowerSystem>().Storages;
			storages.ForEach(s => s.Set("currentLevel", 0f));
			Run("console recharge");
			Assert.All(storages, s => Assert.True(s.CurrentLevel > s.Capacity * 0.99f));
			Assert.Empty(EngineHost.Exceptions);
		}

		[Fact]
		public void MusicFadesInACalmTrackAndCrossfadesToAnEpicBuildupInWarp() {
			Start();
			Run("wait 1", "click \"Tech Demo 2\"", "wait 0.5", "press Submit", "wait 1.5");
			Assert.StartsWith("CALM", Source.clip.name);
			Assert.True(Source.isPlaying);
			Assert.Equal(1, Source.volume);

			var volumes = new List<float>();
			void Sample() => volumes.Add(Source.volume);
			EngineHost.Updated += Sample;
			var player = EntityManagers.Instance.PlayerShip;
			var targeting = player.GetComponent<Targeting>();
			for (int i = 0; i < 10 && targeting.Target?.RadarTarget.name != "Planet"; i++) Run("press NextTarget");
			Run("press WarpToTarget");
			Assert.True(Until(() => Logged("mood changed to EPIC_BUILDUP"), 15));
			Assert.IsType<LORVEVEX.WarpStates.WarpStateInWarp>(player.GetComponent<Steering>().warpState);
			Run("wait 1");
			EngineHost.Updated -= Sample;
			Assert.StartsWith("EPIC_BUILDUP", Source.clip.name);
			// The old track fades out to silence within half a second (frames at 50 a second), then the new one fades in
			// to full.
			var silent = volumes.IndexOf(0f);
			Assert.InRange(volumes.Take(silent + 1).Reverse().TakeWhile(v => v < 1).Count(), 10, 26);
			Assert.InRange(volumes.Skip(silent).TakeWhile(v => v < 1).Count(), 20, 40);
			Assert.Equal(1, volumes.Last());
		}

		[Fact]
		public void RootsMusicPlaysOverTheMenuInTheMoodOfNoMission() {
			Start();
			Run("wait 1");
			Assert.Equal("root", Music.gameObject.scene.name);
			Assert.True(Source.isPlaying);
			Assert.Equal(MusicType.EPIC_BUILDUP, MoodNow);
		}

		[Fact]
		public void RecordFramesWritesANumberedPngEachFrameUntilPressedAgain() {
			// The game records under /media/dysk/<time>. The host runs here in a mount namespace of its own, where /media
			// is a temporary folder (its settings too), so the run writes nothing outside that folder.
			var dir = Directory.CreateTempSubdirectory("lorvevex-frames-").FullName;
			try {
				var start = new ProcessStartInfo("unshare") { RedirectStandardInput = true, RedirectStandardOutput = true };
				foreach (var arg in new[] { "-m", "--propagation", "private", "sh", "-c", "mount --bind \"$0\" /media && exec dotnet \"$1\"",
					dir, Path.Combine(AppContext.BaseDirectory, "host.dll") }) start.ArgumentList.Add(arg);
				start.Environment["XDG_DATA_HOME"] = dir;
				using var host = Process.Start(start);
				host.StandardInput.Write("wait 1\npress RecordFrames\nwait 0.1\npress RecordFrames\nwait 0.2\n");
				host.StandardInput.Close();
				var output = host.StandardOutput.ReadToEnd();
				host.WaitForExit();

				Assert.Contains("Recording: True\nRecording: False\n", output);
				var frames = Directory.GetDirectories(Path.Combine(dir, "dysk")).Single();
				// One frame for each of the seven frames from the first press to the second.
				Assert.Equal(Enumerable.Range(0, 7).Select(i => i + ".png"), Directory.GetFiles(frames).Select(Path.GetFileName).OrderBy(f => int.Parse(Path.GetFileNameWithoutExtension(f))));
			} finally {
				Directory.Delete(dir, true);
			}
		}

		// ---------- the rules ----------

		[Fact]
		public void TheConsoleNamesTheShipOrTakesThePlayersAndSaysWhatIsWrong() {
			StartCombat();
			Run("console dmg PlayerShip Engines", "console dmg OpponentShip Engines 30", "console lsdmg Nobody", "console credits");
			Assert.True(Logged("need 3 arguments") && Logged("no such material") && Logged("No such ship") && Logged("need 1 or 2 arguments"));
			// A quoted name may hold spaces, last on the line too.
			Run("console lsdmg \"Starship camera\"");
			Assert.True(Logged("It has no damage component"));
			Run("console dmg \"PlayerShip\" \"Cockpit\" 10", "console recharge OpponentShip");
			Assert.Equal(10, Player.GetComponent<Damage>().materials.Single(m => m.subsysKey == "Cockpit").hp);
			Assert.Empty(EngineHost.Exceptions);
		}

		[Fact]
		public void TheMoodFollowsThePiratesNearbyAndTheBattlesIntensity() {
			StartHeldFight(7);
			Assert.Equal(MusicType.CALM, MoodNow);
			Near(1);
			Assert.Equal(MusicType.BUILDUP, MoodNow);   // intensity 0.1
			// Damage counts only with a pirate near: below half the hull adds 0.2.
			Player.GetComponent<Damage>().Set("hp", 40f);
			Near(0);
			Assert.Equal(MusicType.CALM, MoodNow);
			Near(1);
			Assert.Equal(MusicType.BATTLE, MoodNow);
			Player.GetComponent<Damage>().Set("hp", 100f);
			Near(3);
			Assert.Equal(MusicType.BATTLE, MoodNow);    // 0.3
			Near(8);
			Assert.Equal(MusicType.EPIC_BATTLE, MoodNow);

			// Pirates the sensor has identified but no longer holds (gone quiet and hard to see) count where it last saw
			// them: a few mean a buildup, eight or more an epic one.
			void Hide(IEnumerable<SpaceShip> ships) {
				foreach (var p in ships) p.RadarTarget.Set(new { noise = 0f, detectionDifficulty = 1e6f, acquireDifficulty = 1e6f });
				Run("wait 1.5");
			}
			Near(2);
			Hide(pirates.Take(2));
			Assert.Equal(MusicType.BUILDUP, MoodNow);
			Near(8);
			Hide(pirates);
			Assert.Equal(MusicType.EPIC_BUILDUP, MoodNow);
		}

		[Fact]
		public void ABuildupPlaysOutIntoItsBattleAndAnEpicBattleHoldsUntilItsTrackEnds() {
			StartHeldFight(7);
			Near(1);
			Assert.True(Until(() => Mood == MusicType.BUILDUP, 12));
			Run("wait 1");
			Assert.Equal(0.7f, Source.volume, 3);
			var buildup = Source.clip;

			// Escalating into battle, the buildup track is kept to its end; then a battle track follows and the buildup
			// counts as heard.
			Near(3);
			Run("wait 11");
			Assert.Equal((MusicType.BUILDUP, buildup), (Mood, Source.clip));
			Music.Set("doSkip", true);
			Run("wait 3.5");
			Assert.Equal(MusicType.BATTLE, Mood);
			Assert.StartsWith("BATTLE", Source.clip.name);
			Assert.Contains(buildup.name == "BUILDUP 1" ? 2 : 3, MelvoVexSettings.HeardMusicTracks);

			// A battle track gives way at once; an epic one is not cut while more than six seconds remain, and stays
			// while the intensity is above 0.1.
			Near(8);
			Assert.True(Until(() => Mood == MusicType.EPIC_BATTLE, 12));
			var epic = Source.clip;
			Near(2);
			Assert.Equal(MusicType.EPIC_BATTLE, MoodNow);
			Near(0);
			Assert.Equal(MusicType.CALM, MoodNow);
			Run("wait 11");
			Assert.Equal((MusicType.EPIC_BATTLE, epic), (Mood, Source.clip));
			Music.Set("doSkip", true);
			Run("wait 3.5");
			Assert.StartsWith("CALM", Source.clip.name);
		}
	}
}
