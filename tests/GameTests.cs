/*
 * Tests drive the whole game through Program.Start, Program.Command and Program.Status, then check
 * its objects, statics, printed sound lines and the local game server. The game keeps its
 * singletons, Time and AudioListener settings in statics, so the constructor destroys every object
 * and writes back the launch values before each test, and the assembly attribute stops tests
 * running in parallel. Boot takes an address from Address, which either starts the server or
 * leaves the port with no listener. Run sends commands in order.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

//Each test starts the game as the example does, on the stand-in engine, and types its commands.
public class GameTests {

	/// <summary>
	/// Takes all console output; tests search it for sound lines such as "play fart" and "stop
	/// fart".
	/// </summary>
	StringWriter m_speaker = new StringWriter();

	//Every static of the game and the engine as it was at launch.
	static (FieldInfo, object)[] sm_launch = new[] { typeof(scriptBGMManager), typeof(scriptSFXManager), typeof(scriptGameController), typeof(scriptBootManager), typeof(Time), typeof(AudioListener) }
		.SelectMany(type => type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
		.Where(field => !field.IsLiteral).Select(field => (field, field.GetValue(null))).ToArray();

	//A fresh start of the application: no objects, the statics as at launch.
	public GameTests(){
		// ToArray makes the loop walk a copy, so it does not rely on Host.sm_objects staying
		// unchanged while objects are destroyed.
		foreach(GameObject gO in Host.sm_objects.ToArray()){
			UnityEngine.Object.DestroyImmediate(gO);
		}
		foreach((FieldInfo field, object value) in sm_launch){
			field.SetValue(null, value);
		}
		// These lists are static and the listener threads outlive a test, so they are emptied here
		// too.
		GameServer.sm_entries.Clear();
		GameServer.sm_online.Clear();
		Console.SetOut(m_speaker);
	}

	static string Address(bool serverRunning){
		// Port 0 makes the system pick a free port. The listener is stopped at once, so GameServer
		// can take the port, or, with no server, nothing answers there.
		TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
		listener.Start();
		int port = ((IPEndPoint)listener.LocalEndpoint).Port;
		listener.Stop();
		if(serverRunning){
			GameServer.Start(port);
		}
		return "http://127.0.0.1:" + port + "/game/";
	}

	static string Run(params string[] commands){
		// Stays null when no command is given; otherwise it holds the last command's status.
		string status = null;
		foreach(string command in commands){
			status = Program.Command(command);
		}
		return status;
	}

	static void Boot(string address){
		scriptBootManager.sm_serverAddress = address;
		Program.Start();
	}

	static Vector3 Turd(){
		return scriptGameController.sm_this.m_rigidBodyTurd.transform.position;
	}

	//Boots (an empty table takes 5 s), flies a little, and is hit; returns the status once the dead turd has rested.
	static string PlayToGameOver(string address){
		Boot(address);
		// Lets the boot finish, then two short presses so the score rises above zero.
		Run("wait 400", "hold 5", "wait 10", "hold 5", "wait 10");
		Assert.True(scriptGameController.sm_this.m_score > 0);
		// After a press, one hit takes health from 1 to 0 and ends the run.
		return Run("hit", "wait 300");
	}

	[Fact]
	public void MusicLoopsTheTrackPlaysAJingleOnceStopsAtVolumeZeroAndFollowsTheApplication(){
		Boot(Address(false));
		Run("wait 5");
		scriptBGMManager bgm = scriptBGMManager.sm_this;
		AudioSource source = bgm.GetComponent<AudioSource>();
		Assert.True(source.isPlaying && source.loop && source.clip == bgm.m_bgm1);

		// A jingle is expected to play once without looping, and then the looping track returns.
		scriptBGMManager.Override(7);
		Run("wait 1");
		Assert.True(source.isPlaying && !source.loop && source.clip == bgm.m_jingleMatchEnd);
		Run("wait 120");
		Assert.True(source.isPlaying && source.loop && source.clip == bgm.m_bgm1);

		// Volume 0 is expected to stop the source, and a nonzero volume to restart it at that
		// level.
		scriptBGMManager.sm_bgmVolume = 0;
		Run("wait 1");
		Assert.False(source.isPlaying);
		scriptBGMManager.sm_bgmVolume = 0.3f;
		Run("wait 1");
		Assert.True(source.isPlaying && source.volume == 0.3f);

		Run("pause");
		Assert.False(source.isPlaying);
		Assert.Equal(0, AudioListener.volume);
		Run("resume", "wait 1");
		Assert.True(source.isPlaying);
		Assert.Equal(1, AudioListener.volume);

		// The second manager is expected to be destroyed at once, so Unity's == says it equals
		// null.
		Assert.True(new GameObject("Music").AddComponent<scriptBGMManager>() == null);
		Assert.True(scriptBGMManager.sm_this == bgm);
	}

	[Fact]
	public void ARoundWaitsTwoSecondsTellsTheStoryWhenIdleThenFliesFartsAndScores(){
		Boot(Address(false));
		Run("wait 3", "hold 40");
		// A press in the round's first seconds only flushes; no fart yet.
		Assert.Contains("play toiletFlush", m_speaker.ToString());
		Assert.DoesNotContain("fart", m_speaker.ToString());
		Assert.Contains("shown: start story", Run("wait 150"));

		float y = Turd().y;
		string status = Run("hold 10");
		// Holding lifts the turd and starts the particles and the fart loop, which stops one wait
		// after release.
		Assert.True(Turd().y > y);
		Assert.True(scriptGameController.sm_this.m_particleSystemFart.isPlaying);
		Assert.Contains("shown: |", status);
		Assert.Contains("play fart", m_speaker.ToString());
		Assert.DoesNotContain("stop fart", m_speaker.ToString());
		Run("wait 1");
		Assert.Contains("stop fart", m_speaker.ToString());

		Run("hold 5", "wait 10", "hold 5", "wait 10");
		Assert.InRange(scriptGameController.sm_this.m_inGameCamera.transform.position.x - Turd().x, 5.8f, 6.0f);
		// The score is turd x times 3, truncated: x = 10.4 gives 31. On a first run, best equals
		// it.
		int score = (int)(Turd().x * 3);
		Assert.True(score > 0);
		Assert.Contains("score " + score + " | best " + score + " |", Program.Status());
	}

	[Fact]
	public void TerrainBringsPiecesOutOfViewBackFromTheCacheAndTheGameSpeedsUp(){
		Boot(Address(false));
		Run("wait 100");
		while(scriptGameController.sm_this.m_score < 450){
			Run("hold 2", "wait 14");
		}
		// The object count is the same at 450 and 900 points, so terrain pieces are reused and not
		// created again.
		int instances = Host.sm_objects.Count;
		while(scriptGameController.sm_this.m_score < 900){
			Run("hold 2", "wait 14");
		}
		Assert.Equal(instances, Host.sm_objects.Count);
		Assert.Contains("sprite turd4", Program.Status());
		Assert.True(Time.timeScale > 3);
	}

	[Fact]
	public void AHitOnlySoundsBeforeTheFirstPressThenEndsTheRunAndTheScoreGoesIntoTheTable(){
		Boot(Address(false));
		// Before the first press, a hit only plays its sound.
		Run("wait 100", "hit", "wait 1");
		Assert.Contains("play hit", m_speaker.ToString());
		Assert.Equal(1, scriptGameController.sm_health);

		string status = PlayToGameOver(Address(false));
		Assert.Equal(0, scriptGameController.sm_health);
		int score = scriptGameController.sm_this.m_score;
		// The unnamed score sits above empty rows reading 0 and ?; typing then names it.
		Assert.Contains("shown: gameover name submit restart | sprite turdHit | table: " + score + " Enter name; 0 ?;", status);
		Assert.Contains("table: " + score + " Dee; 0 ?;", Run("type Dee", "wait 1"));
	}

	[Fact]
	public void SubmitWithoutANameSendsNothingAndReplayStartsTheSceneAgain(){
		PlayToGameOver(Address(true));
		scriptGameController controller = scriptGameController.sm_this;
		// With no name, submit leaves only restart shown and sends nothing.
		Assert.Contains("shown: gameover restart |", Run("submit"));
		Assert.Empty(GameServer.sm_entries);

		Assert.Contains("score 0 | best " + controller.m_score + " | shown: start |", Run("replay", "wait 2"));
		Assert.True(scriptGameController.sm_this != null && scriptGameController.sm_this != controller);
	}

	[Fact]
	public void BootTellsTheTrackerLoadsTheTableAndStartsTheGame(){
		string address = Address(true);
		GameServer.sm_entries.Add(new GameServer.Entry(12, "Ann", "a", "1"));
		GameServer.sm_entries.Add(new GameServer.Entry(30, "Cy", "c", "2"));
		Boot(address);
		// The server gives entries best first; rows after them are filled with 0 and ?.
		Assert.StartsWith("sceneInGame", Run("wait 3"));
		Assert.Equal(new[] { "YOUR_TRACKER_ID" }, GameServer.sm_online);
		Assert.Equal(new[] { 30, 12, 0 }, scriptBootManager.sm_scores[0..3]);
		Assert.Equal(new[] { "Cy", "Ann", "?" }, scriptBootManager.sm_names[0..3]);
	}

	[Fact]
	public void BootWaitsFiveSecondsWhenTheTableDoesNotLoad(){
		// With no entries the server answers an empty body, which the boot treats as no table, so
		// it waits its five seconds.
		Boot(Address(true));
		Assert.StartsWith("sceneBoot", Run("wait 250"));
		Assert.StartsWith("sceneInGame", Run("wait 2"));
		Assert.Equal(0, scriptBootManager.sm_scores[0]);
		Assert.Equal("?", scriptBootManager.sm_names[0]);
	}

	[Fact]
	public void ASubmittedScoreReachesTheServerAndTheNextBootListsIt(){
		string address = Address(true);
		PlayToGameOver(address);
		int score = scriptGameController.sm_this.m_score;
		Run("type Dee", "submit");
		GameServer.Entry entry = Assert.Single(GameServer.sm_entries);
		// c1 only has to parse as a positive number.
		Assert.Equal((score, "Dee", SystemInfo.deviceUniqueIdentifier), (entry.score, entry.name, entry.uniqueID));
		Assert.True(int.Parse(entry.c1) > 0);

		Boot(address);
		Run("wait 3");
		Assert.Equal(score, scriptBootManager.sm_scores[0]);
		Assert.Equal("Dee", scriptBootManager.sm_names[0]);
	}
}
