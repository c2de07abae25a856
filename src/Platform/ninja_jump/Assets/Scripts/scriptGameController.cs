/*
 * A one-button side-scroller: each physics step, FixedUpdate runs the player body (input, jump
 * thrust, tilt, speed-up, game-over and high-score table), then camera follow and scoring, then
 * terrain generation, which reads the camera position just moved. Terrain pieces come from a pool
 * keyed by scriptObjectInfo type, filled in Start, and go back to it once they fall behind the
 * camera. Other scripts report hits through the static SubtractHealth, which relies on sm_this
 * being set in Start; the hit sound is recorded there and played on the next step. Scores are
 * posted as a form carrying a checksum of the payload.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Collections;

public class scriptGameController : MonoBehaviour {
		
	public Rigidbody2D 		m_rigidBodyTurd;
	private	bool			m_gameIsOn;
	private float			m_gameIsOnTimerS;
	public float			m_turdJumpPower = 250.0f;
	
	public Camera			m_inGameCamera;
	
	/// <summary>
	/// Next floor/ceiling column in world x; it starts at an integer and grows by exactly 1, so the
	/// == -3 and == 3 tests in RunTerrain match exactly.
	/// </summary>
	private float 			m_generatedUntilX = -20.0f;
	/// <summary>
	/// Next background tube x; grows by 16 per tube.
	/// </summary>
	private float 			m_generatedUntilBGX = -20.0f;
	/// <summary>
	/// Columns generated so far; gates the walls with gaps (after 32, every 10th).
	/// </summary>
	private int				m_generatedTerrainPiecesN = 0;
	
	public Transform[]		m_prefabs;
	private List<GameObject> m_terrainPieces = new List<GameObject>();
	/// <summary>
	/// Bottom-wall height of the last gap; each new gap must differ from it, within 2..7 after
	/// clamping.
	/// </summary>
	private int				m_oldBottomHeight;
	/// <summary>
	/// Remaining jump thrust time; while positive, RunTurd overwrites vertical velocity every step.
	/// </summary>
	private float			m_turdJumpTimerS;
	public bool				m_reset;
	
	public Transform		m_walls;
	public Transform		m_background;
	public Transform		m_gameStartGraphics;
	public Transform		m_labelStory;
	/// <summary>
	/// Counts down only before the first press; the story label appears once it drops below zero.
	/// </summary>
	private float			m_storyTimerS = 4.0f;
	
	private float 			m_gameTimerS;
	
	public Transform[] 		m_gameOverGraphics;
	
	public UILabel			m_labelScore;
	public int				m_score;
	public UILabel			m_labelHighScore;
	/// <summary>
	/// Static, so the session best survives the scene reload done on reset.
	/// </summary>
	public static int		sm_highScore;
	public ParticleSystem	m_particleSystemFart;
	public float			m_fartTimerS;
	/// <summary>
	/// Static and reset to 1 in Start, so one hit of delta 1 ends the run.
	/// </summary>
	public static int		sm_health = 1;
	public Vector3			m_hitPosition;
	public bool				m_hitPositionValid;
	
	AudioSource				m_fartAudioSource;
	
	public static scriptGameController	sm_this;
	
	public Sprite			m_spriteTurdHit;
	public Sprite			m_spriteTurd2;
	public Sprite			m_spriteTurd3;
	public Sprite			m_spriteTurd4;
	
	/// <summary>
	/// Highest sprite stage shown so far; the Show methods only raise it, and the hit sprite sets
	/// 100 so no stage replaces it.
	/// </summary>
	int						m_spriteID;

	// Use this for initialization
	void Start () {
		sm_this = this;
		
		Application.targetFrameRate = 60;
		
		// Integer Range excludes the top, giving 0..7.
		m_oldBottomHeight = UnityEngine.Random.Range(0, 8);
		
		sm_health = 1;
		
		for(int n = 0; n < m_gameOverGraphics.Length; n++){
			NGUITools.SetActive(m_gameOverGraphics[n].gameObject, false);
		}
		NGUITools.SetActive(m_labelStory.gameObject, false);
		
		//Update gravity constant.
		Physics2D.gravity = new Vector2(0, -6.0f);
		
		scriptBGMManager.Play(scriptBGMManager.BGM.music0);
		scriptSFXManager.PlayToiletFlush(m_rigidBodyTurd.gameObject.transform.position);
		
		// Filling the pool first lets the first terrain batch reuse pooled pieces; calling
		// FixedUpdate directly builds the initial terrain and places the camera before the first
		// frame.
		PreWarmObjectCache();
		FixedUpdate();
		System.GC.Collect();
	}
	
	float					m_oldPX;
	/// <summary>
	/// Pool of idle pieces parked at x = -100; ExtractFromCache takes the first one of a matching
	/// type.
	/// </summary>
	List<scriptObjectInfo>	m_terrainPiecesCache = new List<scriptObjectInfo>();
	
	bool					m_enterName;
	/// <summary>
	/// Row of the high-score table that received this run's score; -1 until a score is inserted.
	/// </summary>
	int						m_scoreSlot = -1;
	
	/// <summary>
	/// 0 waits 3 s, 1 scrolls the table up, 2 waits 3 s, 3 scrolls back down, then repeats.
	/// </summary>
	int						m_highScoreScrollMode = 0;
	float					m_highScoreScrollTimerS = 0;
	
	public UILabel			m_labelScores;
	public UILabel			m_labelNames;
	private bool			m_mouseDown;
	
	float					m_theEndTimerS = 0;

	/// <summary>
	/// Order matters: RunTurd applies input and time scale, RunGame moves the camera, and
	/// RunTerrain then spawns and recycles against the new camera x.
	/// </summary>
	void FixedUpdate () {
		RunTurd();
		
		m_gameTimerS += Time.deltaTime;
		
		// RunTurd changes timeScale only while alive, so after death this restores normal speed.
		if(sm_health <= 0){
			Time.timeScale = 1.0f;
		}
		
		RunGame();
		RunTerrain();
		
		if(m_fartTimerS > 0){
			m_fartTimerS -= Time.deltaTime;
			
			// Each press sets the timer back to 0.2 s, so the particles stop 0.2 s after the last
			// step with the button held.
			if(m_fartTimerS < 0){
				m_particleSystemFart.Stop();
			}
		}
		
		//Render story.
		if(m_storyTimerS > 0){
			if(!m_gameIsOn){
				m_storyTimerS -= Time.deltaTime;
				
				if(m_storyTimerS < 0){
					NGUITools.SetActive(m_labelStory.gameObject, true);
				}
			}
		}
		
		//Play sound.
		if(m_hitPositionValid){
			// SubtractHealth only records the position, so several hits within one step play one
			// sound.
			m_hitPositionValid = false;
			
			scriptSFXManager.PlayHit(m_hitPosition);
		}
		
		//Reset.
		if(m_reset){
			// Reloading the scene runs Start again, which resets sm_health; sm_highScore is static
			// and keeps its value.
			Application.LoadLevel(Application.loadedLevel);
		}
	}
	
	public UnityEngine.Transform	m_buttonRestart;
	public UnityEngine.Transform	m_buttonSubmit;
	public UnityEngine.Transform	m_inputName;
	public UILabel					m_labelInputName;
	private bool					m_scoreShow;
	
	/// <summary>
	/// The sound is flagged even before the game starts, but health drops only after the first
	/// press. At zero health the body's rotation is unfrozen, so it can tumble.
	/// </summary>
	public static void SubtractHealth(int delta, Vector3 hitPosition, bool playSound){
		if(playSound){
			sm_this.m_hitPosition = hitPosition;
			sm_this.m_hitPositionValid = true;
		}
		
		if(!sm_this.m_gameIsOn)return;
		sm_health -= delta;
		
		if(sm_health <= 0){
			sm_this.m_rigidBodyTurd.fixedAngle = false;
		}
	}
	
	public void ShowHitSprite(){
		if(m_spriteID >= 100)return;
		SpriteRenderer spriteRenderer = m_rigidBodyTurd.transform.GetComponent<SpriteRenderer>();
		spriteRenderer.sprite = m_spriteTurdHit;
		m_spriteID = 100;
	}
	
	public void ShowSprite2(){
		// Ignores requests for a stage no higher than the current one; the same guard is used in
		// ShowSprite3 and ShowSprite4.
		if(m_spriteID >= 2)return;
		SpriteRenderer spriteRenderer = m_rigidBodyTurd.transform.GetComponent<SpriteRenderer>();
		spriteRenderer.sprite = m_spriteTurd2;
		m_spriteID = 2;
	}
	
	public void ShowSprite3(){
		if(m_spriteID >= 3)return;
		SpriteRenderer spriteRenderer = m_rigidBodyTurd.transform.GetComponent<SpriteRenderer>();
		spriteRenderer.sprite = m_spriteTurd3;
		m_spriteID = 3;
	}
	
	public void ShowSprite4(){
		if(m_spriteID >= 4)return;
		SpriteRenderer spriteRenderer = m_rigidBodyTurd.transform.GetComponent<SpriteRenderer>();
		spriteRenderer.sprite = m_spriteTurd4;
		m_spriteID = 4;
	}
	
	void OnPressedReplay(GameObject gO){
		m_reset = true;
	}
	
	void OnPressedSubmit(GameObject gO){
		SendScore();
		
		m_enterName = false;
		HideNameEnterButtons();
	}
	
	void HideNameEnterButtons(){
		m_buttonRestart.localPosition = new Vector3(0, -290.4146f, 0);
		NGUITools.SetActive(m_buttonRestart.gameObject, true);
		NGUITools.SetActive(m_buttonSubmit.gameObject, false);
		NGUITools.SetActive(m_inputName.gameObject, false);
	}
	
	void SendScore(){
		// The placeholder text or an empty name skips the submission, and the entry form stays
		// hidden afterwards.
		string name = m_labelInputName.text;
		
		if(name == "Enter name" || name == ""){
			return;
		}
		
		string uniqueID = SystemInfo.deviceUniqueIdentifier;
		int score = m_score;
		// The checksum is computed over this exact field order, and the same score, name and id
		// are sent as separate fields beside it as c1.
		string s = "uniqueID:" + uniqueID + ":score:" + score + ":name:" + name;
		
		int checksum = CalculateChecksum(s);
		
		WWWForm form = new WWWForm();
		form.AddField("score", score);
		form.AddField("name", name);
		form.AddField("uniqueID", uniqueID);
		form.AddField("c1", checksum);
		
		WWW www = new WWW(scriptBootManager.sm_serverAddress + "submitScore.php", form);
        StartCoroutine(WaitForRequestSubmitScore(www));
	}
	
	//Checksum key table (128 entries), placeholder values.
	int[] m_numberTable = new int[128];
	
	/// <summary>
	/// Returns -1 for null. The sum starts at the string length. Even positions add the byte XOR a
	/// table entry, and odd positions add the byte plus its position. The table index starts at
	/// length mod 128 and wraps, so a 130-character string starts at entry 2. The result is masked
	/// to 16 bits (0..65535).
	/// </summary>
	int CalculateChecksum(string s){
		if(s == null){
			return -1;
		}
		
		byte[] getData = System.Text.Encoding.ASCII.GetBytes(s);
		int length = s.Length;
		
		int checksum = length;
		
		int index = length & 127;
		
		for(int i=0; i<length; ++i){
			
			int code = getData[i];
			
			if((i & 1) == 0){
				checksum += code ^ m_numberTable[index];
			}
			else{
				checksum += code + i;
			}
			
			index = (index+1) & 127;
		}
		
		checksum &= 0xffff;
		
		return checksum;
		
	}

	/// <summary>
	/// Called every step after game over unless a name is being entered; at 100 units/s, each
	/// scroll between 0 and 850 takes 8.5 s.
	/// </summary>
	void RunHighScores(){
		switch(m_highScoreScrollMode){
		case 0:
			m_highScoreScrollTimerS += Time.deltaTime;
			if(m_highScoreScrollTimerS > 3.0f){
				m_highScoreScrollTimerS = 0;
				m_highScoreScrollMode = 1;
			}
			break;
		case 1:
			Transform t = m_gameOverGraphics[1];
			Vector3 p = t.localPosition;
			p.y += Time.deltaTime * 100.0f;
			
			if(p.y > 850){
				p.y = 850;
				m_highScoreScrollMode = 2;
			}
			
			t.localPosition = p;
			break;
		case 2:
			m_highScoreScrollTimerS += Time.deltaTime;
			if(m_highScoreScrollTimerS > 3.0f){
				m_highScoreScrollTimerS = 0;
				m_highScoreScrollMode = 3;
			}
			break;
		case 3:
			Transform t2 = m_gameOverGraphics[1];
			Vector3 p2 = t2.localPosition;
			p2.y -= Time.deltaTime * 100.0f;
			
			if(p2.y < 0){
				p2.y = 0;
				m_highScoreScrollMode = 0;
			}
			
			t2.localPosition = p2;
			break;
		}
	}
	
	/// <summary>
	/// Rebuilds both newline-joined columns from the shared tables, cutting names to 16 characters
	/// and showing null names as "?"; labels are assigned only when the text changed.
	/// </summary>
	void UpdateHighScores(){
		string[] names = scriptBootManager.sm_names;
		int[] scores = scriptBootManager.sm_scores;
		
		string scoresA = string.Empty;
		for(int n = 0; n < scores.Length; n++){
			scoresA += scores[n] + string.Empty;
			
			if(n < scores.Length-1){
				scoresA += "\n";
			}
		}
		
		if(m_labelScores.text != scoresA){
			m_labelScores.text = scoresA;
		}
		
		string namesA = string.Empty;
		for(int n = 0; n < names.Length; n++){
			
			string name = names[n];
			if(name != null && name.Length > 16){
				name = name.Substring(0, 16);
			}
		
			if(name == null){
				namesA += "?";
			}
			else{
				namesA += name;
			}
			
			if(n < names.Length-1){
				namesA += "\n";
			}
		}
		
		if(m_labelNames.text != namesA){
			m_labelNames.text = namesA;
		}
	}

	private IEnumerator WaitForRequestSubmitScore(WWW www){
        yield return www;
    }
	
	void RunTurd(){
		bool alive = sm_health > 0;
		
		if(alive){
			// Sprite stages change at scores 300, 600 and 900; the stage guards stop a lower stage
			// from being restored.
			if(m_score >= 300 && m_score < 600){
				ShowSprite2();
			}
			else if(m_score >= 600 && m_score < 900){
				ShowSprite3();
			}
			else if(m_score >= 900){
				ShowSprite4();
			}
		}
		else{
			// After death, the hit sprite appears once the body has been dead for more than 1 s.
			m_theEndTimerS += Time.deltaTime;
			if(m_theEndTimerS > 1.0f){
				ShowHitSprite();
			}
		}
		
		// Input is ignored for the first 2 s of the scene.
		if(Input.GetMouseButton(0) && m_gameTimerS > 2.0f){
			
			if(m_gameStartGraphics.gameObject.activeSelf && alive){
				NGUITools.SetActive(m_gameStartGraphics.gameObject, false);
				NGUITools.SetActive(m_labelStory.gameObject, false);
			}
			
			// Edge detection: starting the game, the sound and the particles happen only on the
			// step where the press begins.
			if(!m_mouseDown){
				m_mouseDown = true;
				m_gameIsOn = true;
				m_fartAudioSource = scriptSFXManager.PlayFart(m_rigidBodyTurd.gameObject.transform.position);
				m_particleSystemFart.Play();
			}
			
			if(alive){
				// Holding the button keeps refreshing the 0.2 s thrust and cancels any fall before
				// the thrust below is applied.
				m_turdJumpTimerS = 0.2f;
				m_rigidBodyTurd.velocity = new Vector2(m_rigidBodyTurd.velocity.x, 0);
			}
			
			m_fartTimerS = 0.2f;
		}
		else{
			m_mouseDown = false;
			
			if(m_fartAudioSource != null){
				m_fartAudioSource.Stop();
				m_fartAudioSource = null;
			}
		
		}
		
		Vector3 e = m_rigidBodyTurd.transform.eulerAngles;
		
		// Vertical velocity is dT × power; with power 250 and a 0.02 s step that is 5 units/s. The
		// last step is clamped to the remaining time, so one press gives exactly 0.2 s of thrust.
		if(m_turdJumpTimerS > 0){
			float dT = Time.deltaTime;
			if(dT > m_turdJumpTimerS){
				dT = m_turdJumpTimerS;
			}
			m_turdJumpTimerS -= dT;
			m_rigidBodyTurd.velocity = new Vector2(m_rigidBodyTurd.velocity.x, dT * m_turdJumpPower);
			
			// Tilts up at 40°/s to a 20° cap while thrusting, and relaxes at 20°/s back to 0
			// otherwise.
			e.z += Time.deltaTime * 40.0f;
			
			if(e.z > 20.0f){
				e.z = 20.0f;
			}
		}
		else{
			e.z -= Time.deltaTime * 20.0f;
			
			if(e.z < 0){
				e.z = 0;
			}
		}
		
		m_rigidBodyTurd.transform.eulerAngles = e;
		
		if(m_gameIsOn && alive){
			// Constant forward push each step while alive; the velocity clamp below caps the
			// result at 5 units/s.
			m_rigidBodyTurd.AddForce(new Vector2(3, 0));
			m_gameIsOnTimerS += Time.deltaTime;
		}
		
		if(alive){
			//Speed up over time to make it hard.
			int score_a = m_score;
			if(score_a > 1100){
				score_a = 1100;
			}
			float speedMult = 1.1f + score_a * 0.0022f;
			Time.timeScale = speedMult;
		}
		
		//Restrict velocity.
		Vector2 v = m_rigidBodyTurd.velocity;
		if(v.x < -5){
			v.x = -5;
		}
		else if(v.x > 5){
			v.x = 5;
		}
		m_rigidBodyTurd.velocity = v;
		
		if(!alive){
			v *= 0.98f;
			
			// The body counts as stopped while its scaled speed stays under 0.3 (squared 0.09);
			// any faster step restarts the 1 s count.
			if(v.sqrMagnitude < 0.09f){
				m_turdHasStoppedTimerS += Time.deltaTime;
			}
			else{
				m_turdHasStoppedTimerS = 0;
			}
		}
		
		//use turdHasStoppedTimer to check
		if(m_turdHasStoppedTimerS >= 1.0f){
			if(!m_scoreShow){
				//Save high score.
				int[] scores = scriptBootManager.sm_scores;
				
				// Qualifies when the score is at least the last entry, but insertion needs a
				// strictly lower entry. With scores [50,40,30], a score of 40 takes row 2 and
				// drops 30; a score of 30 inserts nothing.
				if(m_score >= scores[scores.Length-1]){
					for(int n = 0; n < scores.Length; n++){
						if(m_score > scores[n]){

							m_scoreSlot = n;
							string[] names = scriptBootManager.sm_names;
							
							// Shifts rows down from the end so none is overwritten before it
							// moves; the last entry falls off.
							for(int m = scores.Length-2; m >= n; m--){
								scores[m+1] = scores[m];
								names[m+1] = names[m];
							}
							
							scores[n] = m_score;
							names[n] = string.Empty;
							m_enterName = true;
							
							//Compensate scroll to match new number.
							if(n >= 3 && n <= 16){
								m_gameOverGraphics[1].localPosition = new Vector3(0, (n-2) * 57.666668f, 0);
							}
							else if(n > 16){
								m_gameOverGraphics[1].localPosition = new Vector3(0, 844, 0);
							}
							break;
						}
					}
				}
				
				UpdateHighScores();
				
				//Show game over graphics.
				for(int m = 0; m < sm_this.m_gameOverGraphics.Length; m++){
					NGUITools.SetActive(sm_this.m_gameOverGraphics[m].gameObject, true);
				}
				
				// Without a qualifying score there is no name to enter, so the restart button is
				// shown at once.
				if(!m_enterName){
					HideNameEnterButtons();
				}
				
				m_scoreShow = true;
			}
			
			if(!m_enterName){
				RunHighScores();
			}
			else{
				// Copies the live input text into the reserved row each step so the table shows
				// the name as it is typed.
				scriptBootManager.sm_names[m_scoreSlot] = m_labelInputName.text;
				
				UpdateHighScores();
			}
		}
	}
	
	void RunGame(){
		Vector3 p = m_rigidBodyTurd.gameObject.transform.position;
		Vector3 cP = m_inGameCamera.transform.position;
		
		//Make the cam follow the player.
		if(sm_health > 0){
			// The camera leads the player by 6 units and freezes once the player dies.
			m_inGameCamera.transform.position = new Vector3(p.x+6.0f, cP.y, cP.z);
		}
		
		//Add score based on how far you progress in x.
		int score = (int)(p.x * 3);
		if(m_score < score){
			m_score = score;
		}
		
		string scoreString = m_score + string.Empty;
		if(m_labelScore.text != scoreString){
			m_labelScore.text = scoreString;
		}
		
		if(sm_highScore < m_score){
			sm_highScore = m_score;
		}
		
		scoreString = sm_highScore + string.Empty;
		if(m_labelHighScore.text != scoreString){
			m_labelHighScore.text = scoreString;
		}
	}
	
	public float			m_turdHasStoppedTimerS;
	
	void RunTerrain(){
		Vector3 p = m_inGameCamera.transform.position;
		// Pieces more than 22 units left of the camera are recycled; terrain is kept built to 20
		// units right of it.
		float camLeft = p.x - 14.0f - 8.0f;
		float minRight = p.x + 20.0f;
		// Negative when the camera moves right, so tubes below shift right by half that motion and
		// appear to scroll at half speed.
		float deltaCamX = m_oldPX - p.x;
		
		m_oldPX = p.x;
		
		for(int n = 0; n < m_terrainPieces.Count; n++){
			GameObject terrainPiece = m_terrainPieces[n];
			if(terrainPiece.transform.position.x < camLeft){
				// Parked at x = -100 and returned to the pool; n-- re-checks the element that
				// shifted into this index.
				m_terrainPieces.RemoveAt(n);
				terrainPiece.transform.position = new Vector3(-100, 0, 0);
				m_terrainPiecesCache.Add(terrainPiece.transform.GetComponent<scriptObjectInfo>());
				n--;
			}
			
			scriptObjectInfo soi = terrainPiece.GetComponent<scriptObjectInfo>();
			
			if(soi.m_type == scriptObjectInfo.TYPE_BG_TUBE){
				//Parallax scroll bg
				Vector3 p1 = terrainPiece.transform.position;
				p1.x -= deltaCamX * 0.5f;
				terrainPiece.transform.position = p1;
			}
			else if(soi.m_type == scriptObjectInfo.TYPE_BG_FISH){
				//Fish sprite.
				Vector3 p1 = terrainPiece.transform.position;
				p1.x -= Time.deltaTime;
				terrainPiece.transform.position = p1;
			}
		}
		
		// Tubes are placed every 16 units at y = 1.5, built 40 units ahead of the camera.
		while(m_generatedUntilBGX < minRight + 20.0f){
			Transform t = ReInstantiate(scriptObjectInfo.TYPE_BG_TUBE, new Vector3(m_generatedUntilBGX, 1.5f, 0), Quaternion.identity);
			t.parent = m_background;
			m_terrainPieces.Add(t.gameObject);
			
			m_generatedUntilBGX += 16;
		}
		
		while(m_generatedUntilX < minRight){
			Transform t = ReInstantiate(scriptObjectInfo.TYPE_TILE_WALL_H, new Vector3(m_generatedUntilX, -6.0f, 0), Quaternion.identity);
			t.parent = m_walls;
			m_terrainPieces.Add(t.gameObject);
			
			t = ReInstantiate(scriptObjectInfo.TYPE_TILE_WALL_BLACK, new Vector3(m_generatedUntilX, -7.0f, 0), Quaternion.identity);
			t.parent = m_walls;
			m_terrainPieces.Add(t.gameObject);
			
			// Columns -3 through 3 get no ceiling, leaving an opening over the start; columns -3
			// and 3 instead get a 10-tile vertical stack from y = 8.
			if(m_generatedUntilX < -3 || m_generatedUntilX > 3){
				t = ReInstantiate(scriptObjectInfo.TYPE_TILE_WALL_H, new Vector3(m_generatedUntilX, 8.0f, 0), Quaternion.identity);
				t.parent = m_walls;
				m_terrainPieces.Add(t.gameObject);
				
				t = ReInstantiate(scriptObjectInfo.TYPE_TILE_WALL_BLACK, new Vector3(m_generatedUntilX, 9.0f, 0), Quaternion.identity);
				t.parent = m_walls;
				m_terrainPieces.Add(t.gameObject);
			}
			
			if(m_generatedUntilX == -3 || m_generatedUntilX == 3){
				for(int n = 0; n < 10; n++){
					t = ReInstantiate(scriptObjectInfo.TYPE_TILE_WALL_V, new Vector3(m_generatedUntilX, 8 + 1.0f * n, 0), Quaternion.identity);
					t.parent = m_walls;
					m_terrainPieces.Add(t.gameObject);
				}
			}
			
			//Walls with holes in.
			//Update wall pattern.
			if(m_generatedTerrainPiecesN > 32 && m_generatedTerrainPiecesN % 10 == 0){
				//generate
				int randH = m_oldBottomHeight;
				// Moves up to 2 rows from the last height, clamps to 2..7, and retries until the
				// height differs: from 7, the draws 5..9 clamp to 5, 6, 7, 7, 7, and only 5 or 6
				// is accepted.
				while(randH == m_oldBottomHeight){
					randH = m_oldBottomHeight + UnityEngine.Random.Range(-2, 3);
					if(randH < 2){
						randH = 2;
					}
					else if(randH > 7){
						randH = 7;
					}
				}
				m_oldBottomHeight = randH;
				
				float perc_a = m_score / 2000.0f;
				float perc_c = m_score / 3000.0f;
				float perc_b = m_score / 2000.0f;
				float perc_d = m_score / 2000.0f;
				
				// Each chance is score/2000; skulls also need a score over 500, and ceiling spikes
				// over 250.
				bool skulls = UnityEngine.Random.Range(0.0f, 1.0f) < perc_a && m_score > 500;
				bool spikeBall = false;
				bool ceilingSpikes = UnityEngine.Random.Range(0.0f, 1.0f) < perc_b && m_score > 250;
				bool spookers = UnityEngine.Random.Range(0.0f, 1.0f) < perc_d;
				
				//Bottom walls.
				for(int n = 1; n < randH; n++){
					t = null;
					
					// Only the topmost bottom tile can become a hazard. A saw blade (large in 25%
					// of cases, set lower) takes precedence; otherwise, with ceilingSpikes and n >
					// 1, a TYPE_LOOSE_SKULL is placed.
					if(n == (randH-1)){
						if(skulls && n >= 1){
							if(UnityEngine.Random.Range(0.0f, 1.0f) < 0.25f){
								t = ReInstantiate(scriptObjectInfo.TYPE_SAW_BLADE_L, new Vector3(m_generatedUntilX, -6 + 1.0f * n - 1.5f, 0), Quaternion.identity);
							}
							else{
								t = ReInstantiate(scriptObjectInfo.TYPE_SAW_BLADE_S, new Vector3(m_generatedUntilX, -6 + 1.0f * n - 0.5f, 0), Quaternion.identity);
							}
							HingeJoint2D j = t.GetComponent<HingeJoint2D>();
							// The hinge is anchored at the spawn point, so a pooled blade pivots
							// where it is placed now.
							j.connectedAnchor = new Vector2(t.position.x, t.position.y);
						}
						else if(ceilingSpikes && n > 1){
							t = ReInstantiate(scriptObjectInfo.TYPE_LOOSE_SKULL, new Vector3(m_generatedUntilX, -6 + 1.0f * n, 0), Quaternion.identity);
						}
					}
					
					if(t == null){
						t = ReInstantiate(scriptObjectInfo.TYPE_TILE_WALL_V, new Vector3(m_generatedUntilX, -6 + 1.0f * n, 0), Quaternion.identity);
					}
					
					t.parent = m_walls;
					m_terrainPieces.Add(t.gameObject);
				}
				
				//Top walls.
				for(int n = 13; n > randH + 5; n--){
					t = null;
					
					if(n == (randH + 5 + 1)){
						if(spikeBall){
							t = ReInstantiate(scriptObjectInfo.TYPE_CEILING_SPIKE, new Vector3(m_generatedUntilX, -6 + 1.0f * n, 0), Quaternion.identity);
						}
					}
					
					if(t == null){
						t = ReInstantiate(scriptObjectInfo.TYPE_TILE_WALL_V, new Vector3(m_generatedUntilX, -6 + 1.0f * n, 0), Quaternion.identity);
					}
					
					t.parent = m_walls;
					m_terrainPieces.Add(t.gameObject);
				}
				
				if(spookers){
					//Top or middle or bottom
					int n = UnityEngine.Random.Range(2, 11);
					t = ReInstantiate(scriptObjectInfo.TYPE_BG_FISH, new Vector3(m_generatedUntilX, -6 + 1.0f * n, 0), Quaternion.identity);
					t.parent = m_walls;
					m_terrainPieces.Add(t.gameObject);
				}
			}
			
			m_generatedUntilX++;
			m_generatedTerrainPiecesN++;
		}
	}
	
	/// <summary>
	/// Reuses a pooled piece of the type or instantiates m_prefabs[type]; reused bodies have their
	/// linear velocity zeroed. Callers set the parent and track the piece.
	/// </summary>
	Transform ReInstantiate(int type, Vector3 position, Quaternion rotation){
		Transform t = ExtractFromCache(type);
		if(t == null){
			t = Instantiate(m_prefabs[type], position, rotation) as Transform;
		}
		else{
			t.position = position;
			t.rotation = rotation;
			if(t.GetComponent<Rigidbody2D>() != null){
				t.GetComponent<Rigidbody2D>().velocity = new Vector2(0, 0);
			}
		}
		
		return t;
	}
	
	/// <summary>
	/// Linear scan that removes and returns the first match, or null when the pool has none of that
	/// type.
	/// </summary>
	Transform ExtractFromCache(int type){
		for(int n = 0; n < m_terrainPiecesCache.Count; n++){
			scriptObjectInfo soi = m_terrainPiecesCache[n]; 
			if(soi.m_type == type){
				m_terrainPiecesCache.RemoveAt(n);
				return soi.transform;
			}
		}
		return null;
	}
	
	/// <summary>
	/// Fills the pool with 40 each of the three tile types and 5 each of the other six types, all
	/// parked at x = -100 under m_walls.
	/// </summary>
	void PreWarmObjectCache(){
		//Weighted.
		for(int n = 0; n < 40; n++){
			Transform t = Instantiate(m_prefabs[scriptObjectInfo.TYPE_TILE_WALL_V], new Vector3(-100, 0, 0), Quaternion.identity) as Transform;
			t.parent = m_walls;
			m_terrainPiecesCache.Add(t.GetComponent<scriptObjectInfo>());
			
			t = Instantiate(m_prefabs[scriptObjectInfo.TYPE_TILE_WALL_H], new Vector3(-100, 0, 0), Quaternion.identity) as Transform;
			t.parent = m_walls;
			m_terrainPiecesCache.Add(t.GetComponent<scriptObjectInfo>());
		}
		
		//Weighted.
		for(int n = 0; n < 40; n++){
			Transform t = Instantiate(m_prefabs[scriptObjectInfo.TYPE_TILE_WALL_BLACK], new Vector3(-100, 0, 0), Quaternion.identity) as Transform;
			t.parent = m_walls;
			m_terrainPiecesCache.Add(t.GetComponent<scriptObjectInfo>());
		}
		
		//Unweighted.
		for(int n = 0; n < 5; n++){
			Transform t = Instantiate(m_prefabs[scriptObjectInfo.TYPE_SAW_BLADE_S], new Vector3(-100, 0, 0), Quaternion.identity) as Transform;
			t.parent = m_walls;
			HingeJoint2D j = t.GetComponent<HingeJoint2D>();
			// Anchored at the park position; RunTerrain re-anchors each blade when it places it.
			j.connectedAnchor = new Vector2(t.position.x, t.position.y);
			m_terrainPiecesCache.Add(t.GetComponent<scriptObjectInfo>());
			
			t = Instantiate(m_prefabs[scriptObjectInfo.TYPE_SAW_BLADE_L], new Vector3(-100, 0, 0), Quaternion.identity) as Transform;
			t.parent = m_walls;
			j = t.GetComponent<HingeJoint2D>();
			j.connectedAnchor = new Vector2(t.position.x, t.position.y);
			m_terrainPiecesCache.Add(t.GetComponent<scriptObjectInfo>());
			
			t = Instantiate(m_prefabs[scriptObjectInfo.TYPE_LOOSE_SKULL], new Vector3(-100, 0, 0), Quaternion.identity) as Transform;
			t.parent = m_walls;
			m_terrainPiecesCache.Add(t.GetComponent<scriptObjectInfo>());
			
			t = Instantiate(m_prefabs[scriptObjectInfo.TYPE_BG_TUBE], new Vector3(-100, 0, 0), Quaternion.identity) as Transform;
			t.parent = m_walls;
			m_terrainPiecesCache.Add(t.GetComponent<scriptObjectInfo>());
			
			t = Instantiate(m_prefabs[scriptObjectInfo.TYPE_BG_FISH], new Vector3(-100, 0, 0), Quaternion.identity) as Transform;
			t.parent = m_walls;
			m_terrainPiecesCache.Add(t.GetComponent<scriptObjectInfo>());
			
			t = Instantiate(m_prefabs[scriptObjectInfo.TYPE_CEILING_SPIKE], new Vector3(-100, 0, 0), Quaternion.identity) as Transform;
			t.parent = m_walls;
			m_terrainPiecesCache.Add(t.GetComponent<scriptObjectInfo>());
		}
	}
}
