// Stand-in for NGUI, the UI package, which is not here: only what the game's scripts call.
using UnityEngine;

public class UILabel : MonoBehaviour {
	public string text = "";
}

public static class NGUITools {
	public static void SetActive(GameObject go, bool state){
		go.SetActive(state);
	}
}
