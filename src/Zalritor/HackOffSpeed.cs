/*
 * Registers a callback with the CodeStage anti-cheat speed-hack detector and, the first time it
 * fires, posts a report about the local client to the report URL. The upload first waits until the
 * game and its client exist. It then sends the chat log and the login saved by the previous
 * report, and stores the current login in its place.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

namespace Zalritor
{
	public class HackOffSpeed : Photon.MonoBehaviour 
	{
		public bool reported = false;

		Game g;
		bool isSendingReport = false;


		void Start()
		{
			g = Game.s;
			CodeStage.AntiCheat.Detectors.SpeedHackDetector.StartDetection(OnSpeedHackDetected);
		}

		private void OnSpeedHackDetected()
		{
			// sendReport sets reported, so later detections are ignored.
			if(!reported)
				sendReport("SpeedHack");
		}

		public void sendReport(string type)
		{
			if (isSendingReport) return;
			if (gameObject == null)
			{
				print("Speed report ignored because the gameObject HackOffSPeed is attached to does not exist!");
				return;
			}

			isSendingReport = true;

			StartCoroutine(sendingReport(type));
			// reported is set as soon as the upload starts, whatever its outcome.
			reported = true;
		}

		private IEnumerator sendingReport(string type)
		{
			while (Game.s == null) yield return new WaitForSeconds(0.5f);
			g = Game.s;
			while (g.client == null) yield return new WaitForSeconds(0.5f);

			// The two waits above poll every half second, so a detection that fires before the
			// game or its client exists is still reported once they appear.
			WWWForm data = new WWWForm();
			data.AddField("login", phpLogin.formLogin);
			// login and reportLogin both carry formLogin, because the reported player is the local
			// client.
			data.AddField("reportLogin", phpLogin.formLogin);
			data.AddField("type", type);
			data.AddField("nickname", g.client.nickname);
			data.AddField("level", g.client.curLevel);
			// reportSpeed reads the top average speed kept by the HackOff component on the client.
			data.AddField("reportSpeed", g.client.GetComponent<HackOff>().topAvgSpeed);
			data.AddField("reportLevel", g.client.curLevel);
			data.AddField("reportXP", g.client.curXP);
			data.AddField("game", Game.title);
			if(PhotonNetwork.room != null) data.AddField("room", PhotonNetwork.room.Name);
			data.AddField("reportUpgrades", (string)(g.client.netPlayer.photonView.owner.CustomProperties["upgrades"]));
			data.AddField("reportNickname", g.client.nickname);

			// Sends the login stored under "PL" by an earlier report, then overwrites it, so the
			// next report carries this one's login.
			data.AddField("previousLogin", PlayerPrefs.GetString("PL"));
			PlayerPrefs.SetString("PL",phpLogin.formLogin);

			string chat = string.Empty;
			for (int i = mgChat.Instance.messages.Count - 1; i >= 0; i--)
				chat += mgChat.Instance.messages[i];
			data.AddField("chat", chat);

			UnityWebRequest www = UnityWebRequest.Post(phpLogin.URL_reportPlayer, data);
			// Chunked transfer and the Expect: 100-continue handshake are disabled, so the form
			// goes out as one plain body.
			www.chunkedTransfer = false;
			www.useHttpContinue = false;
			yield return www.SendWebRequest();
			// The response is never inspected; the request is disposed and the flag cleared.
			www.Dispose();

			isSendingReport = false;
		}
	}
}
