/*
 * Drives the patcher screen from its status text: both buttons start hidden, then each frame an
 * "Update required" status triggers the update through ProgressPatch, and "Update not required"
 * loads the next scene in build order.
 */
using UnityEngine;
using MGPatcherClient.Core;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class mgPatcherUI : MonoBehaviour {

	private GameObject playBtn;
	private GameObject updateBtn;
	private Text statusText;
	// Use this for initialization
	void Start () 
	{
		playBtn = transform.Find("Play").gameObject;
		updateBtn = transform.Find("Update").gameObject;
		statusText = transform.Find("StatusInfo").GetComponent<Text>();
		playBtn.SetActive(false);
		updateBtn.SetActive(false);
	}

	void Update()
	{
		if(statusText.text.Equals("Update required") && !updateBtn.GetActive()) 
		{
			ProgressPatch.instance.OnClickUpdate();
		}
		else if(statusText.text.Equals("Update not required") && !playBtn.GetActive())
		{
			SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex+1);
		}
	}
}
