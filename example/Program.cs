// The start: plays Unity's part. It registers the two scenes as Unity's build list, loads scene 0,
// and runs frames from typed commands, one a line, printing one status line after each (see README.md).
using System;
using UnityEngine;

public static class Program {

	/// <summary>
	/// Set when sceneInGame is built; once its object is destroyed it compares equal to null
	/// through the overloaded ==, so the guarded commands below stop working outside the game
	/// scene.
	/// </summary>
	static scriptGameController sm_controller;

	public static void Main(string[] args){
		if(args.Length > 0){
			// The first argument replaces the boot manager's server address before any scene
			// exists.
			scriptBootManager.sm_serverAddress = args[0];
		}
		Start();
		string status;
		// End of input counts as quit, so closing the input still sends OnApplicationQuit before
		// the null status ends the loop.
		while((status = Command(Console.ReadLine() ?? "quit")) != null){
			Console.WriteLine(status);
		}
	}

	public static void Start(){
		Host.sm_scenes.Clear();
		Host.sm_scenes.Add(("sceneBoot", BuildSceneBoot));
		Host.sm_scenes.Add(("sceneInGame", BuildSceneInGame));
		// Host.LoadLevel builds scene 0 now, whereas Application.LoadLevel would only queue it for
		// the end of a frame.
		Host.LoadLevel(0);
	}

	//Runs one typed command; null once the game has quit.
	public static string Command(string line){
		// Splits at the first space only, so typed text keeps its spaces: "type Ann Lee" sets the
		// name label to "Ann Lee".
		string[] words = line.Split(' ', 2);
		string text = words.Length > 1 ? words[1] : "";
		switch(words[0]){
		case "wait":
		case "hold":
			Host.sm_mouseButton = words[0] == "hold";
			// For example "hold 3" runs three frames with the mouse button reported down and the
			// floor applied after each, then releases the button.
			for(int n = int.Parse(text); n > 0; n--){
				Host.RunFrame();
				Floor();
			}
			Host.sm_mouseButton = false;
			break;
		// Without a live controller these commands, like unknown words, do nothing and just report
		// the status.
		case "hit" when sm_controller != null:
			scriptGameController.SubtractHealth(1, sm_controller.m_rigidBodyTurd.transform.position, true);
			break;
		case "type" when sm_controller != null:
			sm_controller.m_labelInputName.text = text;
			break;
		case "submit" when sm_controller != null:
			// Calls the controller's handler by name, private or not, passing the button's
			// GameObject as its argument.
			Host.Send(sm_controller, "OnPressedSubmit", sm_controller.m_buttonSubmit.gameObject);
			break;
		case "replay" when sm_controller != null:
			Host.Send(sm_controller, "OnPressedReplay", sm_controller.m_buttonRestart.gameObject);
			break;
		case "pause":
		case "resume":
			Host.SendToAll("OnApplicationPause", words[0] == "pause");
			break;
		case "quit":
			Host.SendToAll("OnApplicationQuit");
			return null;
		}
		return Status();
	}

	//The bottom wall row's collision: how a dead turd comes to rest.
	static void Floor(){
		if(sm_controller == null){
			return;
		}
		Rigidbody2D turd = sm_controller.m_rigidBodyTurd;
		Vector3 p = turd.transform.position;
		// A turd below -5.5 is put back at -5.5 and stopped, so gravity cannot carry it further
		// down.
		if(p.y < -5.5f){
			turd.transform.position = new Vector3(p.x, -5.5f, p.z);
			turd.velocity = new Vector2(0, 0);
		}
	}

	public static string Status(){
		// Starts with the loaded scene's name; outside the game scene that is the whole line.
		string status = Host.sm_scenes[Application.loadedLevel].name;
		scriptGameController c = sm_controller;
		if(c == null){
			return status;
		}
		status += " | score " + c.m_labelScore.text + " | best " + c.m_labelHighScore.text + " | shown:";
		// parts and names pair up by index; gameover stands for the first game-over graphic, the
		// panel.
		Transform[] parts = { c.m_gameStartGraphics, c.m_labelStory, c.m_gameOverGraphics[0], c.m_inputName, c.m_buttonSubmit, c.m_buttonRestart };
		string[] names = { "start", "story", "gameover", "name", "submit", "restart" };
		for(int n = 0; n < parts.Length; n++){
			if(Shown(parts[n])){
				status += " " + names[n];
			}
		}
		status += " | sprite " + c.m_rigidBodyTurd.GetComponent<SpriteRenderer>().sprite.name;
		// The table appears only while the game-over panel shows, with at most five rows, each a
		// score line and the name line at the same index.
		if(Shown(c.m_gameOverGraphics[0])){
			string[] scores = c.m_labelScores.text.Split('\n');
			string[] players = c.m_labelNames.text.Split('\n');
			status += " | table:";
			for(int n = 0; n < 5 && n < scores.Length; n++){
				status += " " + scores[n] + " " + players[n] + ";";
			}
		}
		return status;
	}

	static bool Shown(Transform t){
		// An object counts as shown only if it and every ancestor are active: ButtonSubmit counts
		// as shown only while GameOverPanel is active too.
		return t.gameObject.activeSelf && (t.parent == null || Shown(t.parent));
	}

	static AudioClip Clip(string name, float lengthS){
		return new AudioClip { name = name, length = lengthS };
	}

	static Sprite Picture(string name){
		return new Sprite { name = name };
	}

	static GameObject Part(string name, Transform parent = null){
		GameObject gO = new GameObject(name);
		gO.transform.parent = parent;
		return gO;
	}

	static void BuildSceneBoot(){
		Part("BootManager").AddComponent<scriptBootManager>();
		GameObject music = Part("Music");
		music.AddComponent<AudioSource>();
		scriptBGMManager bgm = music.AddComponent<scriptBGMManager>();
		bgm.m_bgm1 = Clip("bgm1", 60);
		bgm.m_bgm2 = Clip("bgm2", 60);
		bgm.m_bgm3 = Clip("bgm3", 60);
		bgm.m_jingleMatchStart = Clip("jingleMatchStart", 2);
		bgm.m_jingleMatchEnd = Clip("jingleMatchEnd", 2);
		scriptSFXManager sfx = Part("SFX").AddComponent<scriptSFXManager>();
		sfx.m_toiletFlush = Clip("toiletFlush", 2);
		sfx.m_fart = Clip("fart", 1);
		sfx.m_hit = Clip("hit", 0.5f);
	}

	static void BuildSceneInGame(){
		// sm_controller is set as soon as the component exists; AddComponent has already sent any
		// Awake before the fields below are filled, while Start waits for the next RunFrame.
		scriptGameController c = sm_controller = Part("GameController").AddComponent<scriptGameController>();
		c.m_inGameCamera = Part("Camera").AddComponent<Camera>();
		c.m_inGameCamera.transform.position = new Vector3(0, 0, -10);
		GameObject turd = Part("Turd");
		c.m_rigidBodyTurd = turd.AddComponent<Rigidbody2D>();
		c.m_rigidBodyTurd.fixedAngle = true;
		turd.AddComponent<SpriteRenderer>().sprite = Picture("turd");
		c.m_particleSystemFart = Part("FartParticles", turd.transform).AddComponent<ParticleSystem>();
		c.m_spriteTurdHit = Picture("turdHit");
		c.m_spriteTurd2 = Picture("turd2");
		c.m_spriteTurd3 = Picture("turd3");
		c.m_spriteTurd4 = Picture("turd4");
		c.m_walls = Part("Walls").transform;
		c.m_background = Part("Background").transform;
		c.m_gameStartGraphics = Part("GameStartGraphics").transform;
		c.m_labelStory = Part("LabelStory").transform;
		c.m_labelScore = Part("LabelScore").AddComponent<UILabel>();
		c.m_labelHighScore = Part("LabelHighScore").AddComponent<UILabel>();
		Transform panel = Part("GameOverPanel").transform;
		Transform table = Part("ScoreTable").transform;
		// The panel must stay first: Status treats index 0 as the game-over graphic.
		c.m_gameOverGraphics = new Transform[] { panel, table };
		c.m_labelScores = Part("LabelScores", table).AddComponent<UILabel>();
		c.m_labelNames = Part("LabelNames", table).AddComponent<UILabel>();
		c.m_buttonRestart = Part("ButtonRestart", panel).transform;
		c.m_buttonSubmit = Part("ButtonSubmit", panel).transform;
		c.m_inputName = Part("InputName", panel).transform;
		c.m_labelInputName = Part("LabelInputName", c.m_inputName).AddComponent<UILabel>();
		c.m_labelInputName.text = "Enter name";
		// Nine prefabs, one per object type, each tagged with its own index; only the two saw
		// blade types get a HingeJoint2D.
		c.m_prefabs = new Transform[9];
		for(int n = 0; n < c.m_prefabs.Length; n++){
			GameObject prefab = Part("Prefab" + n);
			prefab.AddComponent<scriptObjectInfo>().m_type = n;
			if(n == scriptObjectInfo.TYPE_SAW_BLADE_S || n == scriptObjectInfo.TYPE_SAW_BLADE_L){
				prefab.AddComponent<HingeJoint2D>();
			}
			c.m_prefabs[n] = prefab.transform;
		}
	}
}
