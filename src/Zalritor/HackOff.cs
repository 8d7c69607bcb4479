/*
 * Samples the attached player's car position about twice a second, keeps a ten-sample rolling
 * average of ground speed, and tracks the highest average seen. Every twentieth sample, it posts a
 * "Speeding" report form to the report URL if that highest average is above maxSpeed and above the
 * last reported value. Start removes the component for bots and starts sampling only when the game
 * enables automatic reports. sendReport allows one upload at a time through isSendingReport, which
 * sendingReport clears once the request finishes.
 */
using System.Collections;
using UnityEngine;

namespace Zalritor {
	public class HackOff : Photon.MonoBehaviour 
	{
		public bool reported;
		private int avgSpeed;
		public int topAvgSpeed;
		private float cAvgSpeedTime;
		private int cPrevAvgSpeedSamples;
		private Vector3 prevAvgSpeedPos = Vector3.zero;
		private int[] prevAvgSpeedSamples = new int[10];
		private int prevDistTraveled;
		private int cAvgSpeedTimeSample;

		public float maxSpeed = 260f;
		private float reportedTopAvgSpeed;

		private long timeOfLastSample;
		private Player player;


		private Game g;
		private bool isSendingReport = false;

		void Start()
		{
			g = Game.s;
			player = GetComponent<Player>();

			if (player.isBot) { Destroy(this); return; }

			// Ticks are 100 ns units, so dividing by 10000 gives milliseconds.
			timeOfLastSample = System.DateTime.UtcNow.Ticks / 10000;

			if (g.autoReportHackOff)
				StartCoroutine(step());
		}

		private IEnumerator step()
		{
			yield return new WaitForSeconds(0.5f);

			while (true)
			{
				long curTime = System.DateTime.UtcNow.Ticks / 10000;
				// A gap of 500 ms gives elapsedSeconds 0.5.
				int timeDif = Mathf.RoundToInt(curTime - timeOfLastSample);
				float elapsedSeconds = timeDif * 0.001f;
				Vector3 curPos = player.drivingCar.tf.position;
				// Height is dropped, so only horizontal movement counts toward speed.
				curPos.y = 0;
				int distTraveled = Mathf.FloorToInt(Vector3.Distance(curPos, prevAvgSpeedPos));

				// If the distance jumps by more than 400 over the previous sample, the previous
				// distance is reused. On the first pass prevAvgSpeedPos is the origin, so a car
				// standing 1000 units away counts as 0 instead of 1000.
				if (distTraveled - prevDistTraveled > 400) distTraveled = prevDistTraveled;

				// The counter cycles 1 to 10, so slots 0 to 9 are overwritten in turn.
				if (++cPrevAvgSpeedSamples > 10)
					cPrevAvgSpeedSamples = 1;
				// The speed is in units per second: 30 units over 0.5 s stores 60.
				prevAvgSpeedSamples[cPrevAvgSpeedSamples - 1] = Mathf.FloorToInt(distTraveled / elapsedSeconds);
				timeOfLastSample = curTime;
				avgSpeed = 0;
				for (int i = 0; i < 10; ++i)
					avgSpeed += prevAvgSpeedSamples[i];
				
				// All ten slots are averaged, including unfilled zeros, so a first sample of 60
				// gives an average of 6.
				avgSpeed = Mathf.FloorToInt(avgSpeed * 0.1f);
				
				if (topAvgSpeed < avgSpeed)
					topAvgSpeed = avgSpeed;

				cAvgSpeedTimeSample++;
				if (cAvgSpeedTimeSample % 20 == 0)
				{
					// topAvgSpeed never decreases, and a report fires only when it beats the last
					// reported value, so a given record is reported at most once.
					if (topAvgSpeed > maxSpeed && reportedTopAvgSpeed < topAvgSpeed)
					{
						sendReport("Speeding");
						reported = true;
						player.reported = true;
						reportedTopAvgSpeed = topAvgSpeed;
					}
				}

				prevAvgSpeedPos = curPos;
				prevDistTraveled = distTraveled;
				cAvgSpeedTime = 0;
				
				yield return new WaitForSeconds(0.5f);
			}
		}

		public void sendReport(string type)
		{
			if (isSendingReport) return;
			isSendingReport = true;

			StartCoroutine(sendingReport(type));
		}

		private IEnumerator sendingReport(string type)
		{
			WWWForm f = new WWWForm();
			f.AddField("type", type);
			// The login falls back to formLogin when loggedWithIP is empty.
			if (phpLogin.loggedWithIP.Length > 0)
				f.AddField("login", phpLogin.loggedWithIP);
			else
				f.AddField("login", phpLogin.formLogin);

			f.AddField("nickname", g.client.nickname);
			f.AddField("level", g.client.curLevel);
			f.AddField("reportSpeed", topAvgSpeed);
			// Fields prefixed "report" describe the watched player, taken from its Photon owner's
			// custom properties and Player data. The plain fields describe the local client.
			f.AddField("reportLogin", ((string)photonView.owner.CustomProperties["login"]));
			f.AddField("reportLevel", player.curLevel);
			f.AddField("reportXP", player.curXP);
			f.AddField("game", Game.title);
			f.AddField("room", PhotonNetwork.room.Name);
			f.AddField("reportUpgrades", ((string)photonView.owner.CustomProperties["upgrades"]));
			f.AddField("reportNickname", player.nickname);
			if (type == "cheating")
			{
				string chat = string.Empty;
				// Chat messages are joined in reverse list order with no separator.
				for (int i = mgChat.Instance.messages.Count - 1; i >= 0; i--)
					chat += mgChat.Instance.messages[i];
				f.AddField("chat", chat);
			}

			WWW www = new WWW(phpLogin.URL_reportPlayer, f);
			// The request is polled once a second until it completes.
			while (!www.isFinished())
				yield return new WaitForSeconds(1);

			// The flag is cleared before the result is checked, so a failed upload can still be
			// retried.
			isSendingReport = false;

			if (www.hasError())
                print("www.error=" + www.error);

			// Only a body of exactly "success" counts as accepted. Feedback is shown only for
			// "cheating" reports.
			if (www.hasError() || !string.Equals(www.text, "success"))
			{
				if (type == "cheating")
					g.inform("** OOPS: Report Failed! **");
				yield break;
			}
			else
			{
				if (type == "cheating")
					g.inform("Thank You!");
			}
		}
	}
}
