/*
 * Builds a character avatar from a configuration string and, in editor mode, lets the player
 * browse and save one through an IMGUI panel. Outside editor mode, Start finds the owning car and
 * network player. It picks a random config for bots, or waits for the network player's config, and
 * builds the avatar either by enabling parts of a local prefab set or through a
 * CharacterGenerator. Update turns a ready generator config into a character object: it replaces
 * the object after a character change and regenerates it in place after an element change. The
 * OnGUI buttons call ChangeCharacter and ChangeElement, which save the config to PlayerPrefs and
 * mark the current character as out of date.
 */
using UnityEngine;
using System.Collections;

namespace Zalritor
{
	public class MTAvatar : MonoBehaviour
	{
		/// <summary>
		/// The PlayerPrefs key that holds the saved avatar config.
		/// </summary>
		public static string prefName = "MotorToonsAvatar";
		
		public bool isDataLocal = false;
		public bool isEditor = true;
		public GameObject allFabs;
		public Texture bgPanel;

		GameObject allFabsObj;
		Material[] _materials;
		

		CharacterGenerator generator;
		GameObject character;
		
		/// <summary>
		/// Starts true, so the first ready config creates a fresh character instead of regenerating
		/// one.
		/// </summary>
		bool newCharacterRequested = true;
		bool usingLatestConfig = false;
		bool firstCharacter = true;
		/// <summary>
		/// Set by ChangeElement and played once, after the next in-place regeneration.
		/// </summary>
		string nonLoopingAnimationToPlay = null;
		
		const float fadeLength = 0.6f; //In sec
		const int typeWidth = 80;
		const int buttonWidth = 20;

		private PlayerEntity car;
		mgNetPlayer netPlayer;

		
		IEnumerator Start()
		{
			if (!isEditor)
			{
				car = transform.root.GetComponent<PlayerEntity>();
				netPlayer = transform.root.GetComponent<mgNetPlayer>();
				// A car nobody drives (the garage's) has no driver to show; the client's car is not
				// under its network player, which the car's player holds.
				if (car != null && !car.player) yield break;
				if (netPlayer == null && car != null) netPlayer = car.player.netPlayer;

				if (car != null && car.player.isBot)
				{
					if (isDataLocal)
						createCharacterLocal(mgNetPlayer.getRndAvatarConfig());
					else
						startCreateCharacter(mgNetPlayer.getRndAvatarConfig());
				}

				else if (netPlayer != null)
				{
					// Polls every 0.3 s until the network player has a config, with no time limit.
					while (netPlayer.avatarConfig.Length == 0)
						yield return new WaitForSeconds(0.3f);

					if(isDataLocal)
						createCharacterLocal(netPlayer.avatarConfig);
					else
						startCreateCharacter(netPlayer.avatarConfig);

				}

				yield break;
			}

			while(!CharacterGenerator.ReadyToUse)yield return 0;

			// Editor mode: once the generator is ready, loads the saved config, or a random female
			// one if none is saved.
			if (PlayerPrefs.HasKey(prefName))
			{
				generator = CharacterGenerator.CreateWithConfig(PlayerPrefs.GetString(prefName));
			}
			else
			{
				generator = CharacterGenerator.CreateWithRandomConfig("Female");
			}
		}
		
		public void createCharacterLocal(string config)
		{
			// The config is saved locally only when this avatar belongs to the game's own client.
			if (Game.s.client && netPlayer == Game.s.client.netPlayer)
			{
				PlayerPrefs.SetString(prefName, config);
			}

			allFabsObj = Instantiate (allFabs);

			allFabsObj.transform.parent = transform;
			allFabsObj.transform.localPosition = Vector3.zero;
			allFabsObj.transform.localRotation = Quaternion.identity;
			allFabsObj.transform.localScale = new Vector3 (1,1,1);
			_materials = allFabsObj.GetComponent<MaterialPack>().materials;

			// The config is a body name followed by category/name pairs separated by '|'. For
			// "bodyA|top|x_shirt", "bodyA" is enabled, its child "shirt" is enabled, and that
			// child gets the material named "x_shirt".
			string[] settings = config.Split ('|');

			// body settings
			
			string body = settings[0];
			GameObject current_body = allFabsObj.transform.Find(body).gameObject;
			current_body.SetActive(true);
			
			
			// item pieces
			int index = 1;
			while ( index < settings.Length )
			{
				string category = settings[index++];
				string name = settings[index++];
				
				string[] nameParts = name.Split('_');
				
				
				// The piece is the body's child named by the part after the first underscore, so
				// each item name needs at least one '_'.
				GameObject piece = current_body.transform.Find(nameParts[1]).gameObject;
				piece.SetActive(true);
				
				piece.GetComponent<Renderer>().material =  getMaterialNamed(name);
				
			}
		}

		/// <summary>
		/// Linear search by exact material name; returns null when nothing matches.
		/// </summary>
		Material getMaterialNamed(string matName)
		{
			foreach(Material mat in _materials)
			{
				if(mat.name == matName)
				{
					return mat;
				}
			}

			return null;
		}

		
		public void startCreateCharacter(string config)
		{
			print("startCreateCharacter:"+config);
			StartCoroutine(createCharacter(config));
		}
		
		IEnumerator createCharacter(string config)
		{
			while(!CharacterGenerator.ReadyToUse)yield return new WaitForSeconds(0.5f);
			// A config of zero or one character is treated as absent, and a random config with a
			// roughly even male/female split is used.
			if (config.Length > 1)
			{
				generator = CharacterGenerator.CreateWithConfig(config);
				// The generated character is placed under this object's parent.
				generator.assignParent(transform.parent);
			}
			else
			{
				string gender = "Female";
				if (Random.value > 0.5f) gender = "Male";
				generator = CharacterGenerator.CreateWithRandomConfig(gender);
				generator.assignParent(transform.parent);
			}
		}
		
		void playInitAnim()
		{
			string LOOP = "idle1";
			// The editor preview loops "idle1", while avatars in play loop "drive".
			if(!isEditor) LOOP = "drive";
			
			character.GetComponent<Animation>().Play(LOOP);
			character.GetComponent<Animation>()[LOOP].wrapMode=WrapMode.Loop;
			print ("LOOP:"+LOOP);
			
		}
		
		void Update()
		{	
			// The local-prefab path never sets a generator, so Update does nothing for those
			// avatars.
			if (generator == null) return;
			if (!usingLatestConfig)
			{
				// ConfigReady is checked each frame; once it is true, usingLatestConfig stops
				// further work until a change clears it.
				if (generator.ConfigReady)
				{
					usingLatestConfig = true;
					if (newCharacterRequested)
					{
						Destroy(character);
						character = generator.Generate();
						playInitAnim();
						newCharacterRequested = false;
						
						if (isEditor)
						{
							// The walk-in plays only for the first character in the editor, and is
							// skipped if the clip is missing.
							if (!firstCharacter) return;
							firstCharacter = false;
							
							if (character.GetComponent<Animation>()["walkin"] == null) return;
							
							// Layer 1 lets the walk-in play over the looping clip set up by
							// playInitAnim.
							character.GetComponent<Animation>()["walkin"].layer = 1;
							character.GetComponent<Animation>().CrossFade("walkin", fadeLength);
							character.GetComponent<Animation>()["walkin"].weight = 1;
							
							character.GetComponent<SkinnedMeshRenderer>().updateWhenOffscreen = true;
						}
					}
					else
					{
						// An element change regenerates the existing object instead of replacing
						// it.
						character = generator.Generate(character);
						if (nonLoopingAnimationToPlay != null)
						{
							character.GetComponent<Animation>()[nonLoopingAnimationToPlay].layer = 1;
							character.GetComponent<Animation>().CrossFade(nonLoopingAnimationToPlay, fadeLength);
							nonLoopingAnimationToPlay = null;
						}
					}
				}
			}
		}

		
		void OnGUI()
		{
			if (!isEditor) return;
			if (generator == null) return;
			// Buttons are disabled while a config is loading or the walk-in is playing.
			GUI.enabled = (usingLatestConfig && !character.GetComponent<Animation>().IsPlaying("walkin"));
			Rect panelRect = new Rect(40, 60, 128, 500);

			Rect bgPanelRect = new Rect (0, 0, bgPanel.width, bgPanel.height);
			GUI.Label (bgPanelRect, bgPanel);

			GUILayout.BeginArea(panelRect);
			
			GUILayout.BeginHorizontal();
			
			//Button for previous character
			if (GUILayout.Button("<", GUILayout.Width(buttonWidth)))
			{
				ChangeCharacter(false); // previous
			}
			
			//Character
			GUILayout.Box("Character", GUILayout.Width(typeWidth));
			
			
			//Button for next character
			if (GUILayout.Button(">", GUILayout.Width(buttonWidth)))
			{
				ChangeCharacter(true); // next
			}
			
			GUILayout.EndHorizontal();
			
			
			AddCategory("face", "Head", null);
			AddCategory("eyes", "Eyes", null);
			AddCategory("hair", "Hair", null);
			AddCategory("top", "Shirt", "item_shirt");
			AddCategory("pants", "Pants", "item_pants");
			AddCategory("shoes", "Shoes", "item_boots");
			
			
			// Re-enabled so the progress box below draws normally.
			GUI.enabled = true;
			if (!usingLatestConfig)
			{
				float progress = generator.CurrentConfigProgress;
				string progressMsg = "Loading";
				// A progress of 0.42 shows "Downloading 42%"; exactly 1 shows "Loading".
				if(progress!=1)progressMsg = "Downloading " + ((int)(progress*100)) + "%";
				GUILayout.Box(progressMsg);
			}
			GUILayout.EndArea();
		}
		
		/// <summary>
		/// Draws one row of previous/next buttons; anim names the clip to play after the element
		/// changes.
		/// </summary>
		void AddCategory(string category, string displayName, string anim)
		{
			GUILayout.BeginHorizontal();
			
			//Button to change to previous one by saying false
			if (GUILayout.Button("<", GUILayout.Width(buttonWidth)))
			{
				ChangeElement(category, false, anim);
			}
			
			//Label
			GUILayout.Box(displayName, GUILayout.Width(typeWidth));
			
			//Button to change to next one by saying true
			if (GUILayout.Button(">", GUILayout.Width(buttonWidth)))
			{
				ChangeElement(category, true, anim);
			}
			
			GUILayout.EndHorizontal();
		}
		
		void ChangeCharacter(bool next)
		{
			generator.ChangeCharacter(next);
			PlayerPrefs.SetString(prefName, generator.GetConfig());
			print (PlayerPrefs.GetString(prefName));
			// Clearing both flags makes Update destroy the character and build a new one once the
			// config is ready.
			usingLatestConfig = false;
			newCharacterRequested = true;
		}
		
		void ChangeElement(string category, bool next, string anim)
		{
			generator.ChangeElement(category, next);
			PlayerPrefs.SetString(prefName, generator.GetConfig());
			print (PlayerPrefs.GetString(prefName));
			usingLatestConfig = false;
			// The clip is queued only if it is not already playing, so repeated clicks do not
			// restart it.
			if (!character.GetComponent<Animation>().IsPlaying(anim))
			{
				nonLoopingAnimationToPlay = anim;
			}
		}
		
		
	}
	
	
	
}
