/*
 * Maintains a player's on-screen name label and infotag entry. assignTeam must run first: it
 * creates the coloured label for non-client players, registers an Infotag with the game canvas and
 * starts slowUpdate once a second to refresh the tag text. LateUpdate then places the label above
 * the player each frame, hiding it for bots, players behind the camera and, unless recently
 * revealed, opposing teams.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Zalritor
{
	public class Infotag{
		public bool showFlag;
		public string infoString=string.Empty;
		public string teamName=string.Empty;
	}

	public class Nametag : MonoBehaviour {
		
		[HideInInspector]
		public float cShowName;
		[HideInInspector]
		public Text nameText;
		GameObject nameTextObj;
		private Infotag playerInfoTag;
		private string teamName=string.Empty;

		private Transform tf;
		private Transform tfCam;
		private RectTransform rectTF;
		private Game g;
		private Player player;
		
		void Awake ()
		{
			g = Game.s;
			tf = transform;
			player=GetComponent<Player>();
			if(Camera.main) tfCam = Camera.main.transform;
		}

		void OnDestroy(){
			if(g.canvasGame){
				g.canvasGame.infotags.removeTag(playerInfoTag);
			}
			if(nameText){
				Destroy(nameText.gameObject);
			}
		}

		void slowUpdate(){
			if(g.canvasGame){
				playerInfoTag.showFlag=false;
				if(player){
					if(Game.arenaMode == ArenaMode.CaptureTheFlag){
						playerInfoTag.infoString=player.nickname+"\nK: "+player.killsWon+"  F: "+player.flagsWon+"  Lvl: "+player.curLevel;
						playerInfoTag.showFlag=player.drivingCar.flagAttached ? true:false;
					}else{
						playerInfoTag.infoString = player.nickname+"\nKills: "+player.killsWon+"  Lvl: "+player.curLevel;
					}
				}
			}
		}
		
		public void assignTeam(string _teamName){
			teamName = _teamName;
			if(player.isClient==false){
				nameTextObj=Instantiate(g.nameTextPrefab);
				nameTextObj.transform.SetParent(g.canvasUI.transform);
				nameText = nameTextObj.GetComponent<Text>();
				nameText.text = player.nickname;
				print("assignTeam: nameText.text="+nameText.text  );
				rectTF = nameTextObj.GetComponent<RectTransform>();
				if(teamName=="red"){
					// The red team gets a reddish label; every other team name gets blue.
					nameText.color = new Color(1,0.3f,0.3f,0.8f);
				}else{
					nameText.color = new Color(0.3f,0.3f,1,0.8f);
				}
			}
			if(g.canvasGame){
				playerInfoTag=g.canvasGame.infotags.addTag(teamName);
			}
			InvokeRepeating("slowUpdate", 0, 1);
		}

		public void showEnemyTag(){
			cShowName = 5;
		}
		
		void LateUpdate () {
			if(!nameText) return;
			if(!g.client) return;
			if(player.isBot && g.hideBotNames) return;
			if(g.alwaysShowNicknames==false && teamName!=g.client.teamName){
				// showEnemyTag sets a five-second countdown during which an opposing player's name
				// stays visible.
				if(cShowName>0){
					cShowName-=Time.deltaTime;
				}else{
					nameText.text = string.Empty;
					return;
				}
			}
		
			if(!player.curEntity.isInFront){
				nameText.text = string.Empty;
				return;
			}

			nameText.text = player.nickname;
			Vector3 posLocation=player.tf.position;
			
			float camDistToTag=Vector3.Distance(Camera.main.transform.position, posLocation);
		
			// The label is raised higher the farther the camera is, by nametagDistYcoef per unit
			// of distance.
			Vector3 screenPos=Camera.main.WorldToScreenPoint(posLocation+Vector3.up*(g.nametagYPos+(camDistToTag*g.nametagDistYcoef)));
			// A negative z means the point is behind the camera.
			if(screenPos.z>=0 && player.isActive){
				screenPos.z=1;
				nameText.text = player.nickname;
				nameText.rectTransform.position = screenPos;
				// Scale shrinks with distance from 0.8 to a floor of 0.1: at 2000 units it is 0.7,
				// and beyond 14000 it stays 0.1.
				float size = 0.8f-Mathf.Clamp(camDistToTag*0.00005f, 0,0.7f);
				rectTF.localScale = new Vector3(size,size,size);
			}else{
				nameText.text = string.Empty;
			}
		}
	}
}
