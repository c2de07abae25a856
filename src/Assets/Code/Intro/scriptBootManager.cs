using System;
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using System.Security.Cryptography;
using Structs;

/// <summary>
/// This class is the kickoff point for the entire application. 
/// </summary>
public class scriptBootManager : MonoBehaviour
{

    /// <summary>
    /// The server that we send our data to. 
    /// Must end in a '/'.
    /// </summary>
    public static string sm_serverAddress = "http://server1.example/game/";

    /// <summary>
    /// The scores that will be pulled from the server. 
    /// </summary>
    public static int[] sm_scores = new int[20];

    /// <summary>
    /// The names that correspond to each score.
    /// </summary>
    public static string[] sm_names = new string[20];

    private bool m_trackerDone = false; // Has our tracker request finished?
	private bool m_highScoresDone = false; // Are our high scores loaded?

	private float m_timerS = 0.0f; //<-- Seconds since the start of this scene's execution.

    /**
     * This function happens as the scene is loaded.
     * In here, we inform the server that this build is online. 
     * The URL of sm_serverAddress can be found at the top of the script.
     * We use the PHP file called tracker.php as a way to capture this information. 
     */
    private void Start()
    {
		// Slots the server does not fill keep these defaults of 0 and "?".
		for( int i = 0; i < sm_scores.Length; i++ )
		{
			sm_scores[ i ] = 0;
			sm_names[ i ] = "?";
		}
		
        WWWForm form = new WWWForm(); //<-- This is the form that we'll be connecting with.
        form.AddField("iD", "YOUR_TRACKER_ID"); //<-- Authenticates the sender.

        WWW www = new WWW(sm_serverAddress + "tracker.php", form);
        StartCoroutine(WaitForRequestTracker(www)); //<-- Blind fire and forget esque.

		form = new WWWForm(); //<-- Completely new form.
		// No form is passed, so this is a plain GET.
		www = new WWW( sm_serverAddress + "getHighScores.php" ); //<-- Here lies our high scores.
		StartCoroutine(WaitForRequestHighScores(www)); //<-- Another fire and forget request type.
    }

	private IEnumerator WaitForRequestHighScores( WWW www )
	{
		yield return www; //<-- This just suspends this coroutine until we have a response (or an error) from the server.

		if(www.error == null)
		{
			string[] scorestring = www.text.Split('|');
			if(scorestring != null)
			{
				// The response alternates score and name ("score|name|..."), so i steps by 2 and i
				// >> 1 is the slot, e.g. i = 4 fills slot 2. The bound caps reading at
				// sm_scores.Length pairs.
				for( int i = 0; i < scorestring.Length && i < sm_scores.Length * 2; i += 2 )
				{
					sm_scores[(i >> 1)] = int.Parse(scorestring[i]);
					sm_names[(i >> 1)] = scorestring[i + 1];
				}
			}
		}
		
		// Set even after an error, so a failed request never holds up the boot.
		m_highScoresDone = true; //<-- We are done with our score requests.
	}

    /**
     * A coroutine that waits for a response from the PHP file after a call is made. 
     * The response itself is ignored.
     */
    private IEnumerator WaitForRequestTracker( WWW www )
    {
        yield return www; //<-- This just suspends this coroutine until we have a response (or an error) from the server.
        if (www.error == null)
        {
        }
		
		// The result is not checked; only completion matters to Update.
		m_trackerDone = true;
    }

	/// <summary>
	/// The game scene loads once both requests finish or after 5 seconds, whichever comes first.
	/// </summary>
	private void Update()
	{
		m_timerS += Time.deltaTime; //<-- "Hey man, what's the time?"

		//I wait for my things or until the timer has expired.
		if( ( m_trackerDone && m_highScoresDone ) || m_timerS > 5.0f )
		{
			//Not frame-safe, force load.
			Application.LoadLevel("sceneInGame");
		}
	}

}
