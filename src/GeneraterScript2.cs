/*
 * On start, loads the Data/masterJson text asset and hands its text to Generater2.LoadMaster.
 */
using UnityEngine;

public class GeneraterScript2 : MonoBehaviour {
	// Use this for initialization
	void Start () {
		TextAsset textAsset =  Resources.Load<TextAsset> ("Data/masterJson");
		Generater2.LoadMaster (textAsset.text);
	}
}
