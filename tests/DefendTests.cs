/*
 * Plays the defend map, where UFO bots abduct villagers and shoot their homes while the client
 * carries villagers to an escape vehicle. startDefendMap sets the static single-player and car
 * choices, registers the scenes, loads the map and runs one frame before reading
 * GameManagerDefend.s. firstUfo waits until a UFO has its car. putUnder sets a villager 30 below a
 * UFO, inside its BeamDetector box, and runs the frame in which the detector reacts. Most tests
 * end by checking that Host caught no exception.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Zalritor;

public class DefendTests : EngineTest {
	GameManagerDefend startDefendMap() {
		Game.isSinglePlayer = true;
		Game.chosenCarNum = 1;
		DefendScenes.register();
		SceneManager.LoadScene(DefendScenes.defendMapName);
		Host.Frame();
		return GameManagerDefend.s;
	}

	static UFO firstUfo() {
		Assert.True(Host.RunUntil(() => Object.FindObjectOfType<UFO>() && Object.FindObjectOfType<UFO>().car, 300));
		Host.Frame();
		return Object.FindObjectOfType<UFO>();
	}

	static Victim victim(int num) {
		return GameObject.Find("Villager" + num).GetComponent<Victim>();
	}

	static bool beamTouches(UFO ufo, Collider other) {
		// Tests whether the beam detector's world bounds overlap the other collider. It does not
		// wait for a trigger event.
		return ufo.transform.Find("BeamDetector").GetComponent<BoxCollider>().bounds.Intersects(other.bounds);
	}

	static void putUnder(Victim v, UFO ufo) {
		v.tf.position = ufo.tf.position + Vector3.down * 30;
		Assert.True(beamTouches(ufo, v.GetComponent<Collider>()));
		Host.Frame();
	}

	[Fact]
	public void UfoBeamsUpTheVictimItsDetectorFindsAndHandsItToTheManager() {
		startDefendMap();
		UFO ufo = firstUfo();
		BotBrain brain = ufo.GetComponent<BotBrain>();
		Light headlight = ufo.headlightObj.GetComponent<Light>();
		Host.RunSeconds(3);
		Vector3 dummyPos = Object.FindObjectsOfType<Rigidbody>().First(rb => rb.name.StartsWith("Track Player Dummy")).position;
		// After three seconds the headlight looks at the track player dummy within about 8 degrees
		// (a dot product over 0.99), as a bright, narrow spot.
		Assert.True(Vector3.Dot(ufo.headlightObj.transform.forward, (dummyPos - ufo.headlightObj.transform.position).normalized) > 0.99f);
		Assert.True(headlight.intensity > 1 && headlight.spotAngle < 40);

		// A cut of 25 takes a home out, which the all-homes test below also relies on, and losing
		// a home turns the UFOs on the villagers.
		GameObject.Find("Home1").GetComponent<Building>().addHealth(-25);
		Assert.Equal(BotBrain.Intention.AttackVictims, brain.intent);
		Assert.True(Host.RunUntil(() => brain.attackVictim && beamTouches(ufo, brain.attackVictim.GetComponent<Collider>()), 1000));
		Victim target = brain.attackVictim;
		float start = Time.time, highest = 0;
		// Records the victim's highest y on each frame until the victim is destroyed, for up to
		// 260 frames.
		Host.RunUntil(() => { if (target) highest = Mathf.Max(highest, target.tf.position.y); return !target; }, 260);

		Assert.False(target);
		// The abduction ends within 5 seconds after lifting the villager above 10. At the end the
		// burst effect is on, the beam is off and no victim is held.
		Assert.True(Time.time - start < 5);
		Assert.True(highest > 10);
		Assert.Contains(Host.log, l => l.StartsWith("Villager abducted by UFO"));
		Assert.True(ufo.abductBeamBurst.activeSelf);
		Assert.False(ufo.beamObj.activeSelf);
		Assert.Null(ufo.abductingVictim);
		Host.RunFrames(2);
		Assert.Equal(BotBrain.Intention.AttackVictims, brain.intent);
		// Two frames later the brain has moved on to a different villager.
		Assert.True(brain.attackVictim && brain.attackVictim != target);
		Assert.Empty(Host.exceptions);
	}

	[Fact]
	public void BeamDetectorTurnsTheUfoOnTheClientAndStartsAbductingAVictim() {
		GameManagerDefend gm = startDefendMap();
		UFO ufo = firstUfo();
		Victim first = victim(1), second = victim(2);
		putUnder(first, ufo);
		// The first villager caught is held, and its gravity is turned off for the lift.
		Assert.Same(first, ufo.abductingVictim);
		Assert.True(ufo.beamObj.activeSelf);
		Assert.False(first.rb.useGravity);
		putUnder(second, ufo);
		// A second villager under the beam does not replace the first.
		Assert.Same(first, ufo.abductingVictim);

		Collider clientCar = gm.g.client.curEntity.GetComponent<Collider>();
		clientCar.transform.position = ufo.tf.position + Vector3.down * 30;
		Assert.True(beamTouches(ufo, clientCar));
		Host.Frame();
		// The client's car under the beam makes the UFO track the player instead, switch to
		// AttackClient and drop its beam.
		Assert.True(ufo.car.isTrackingPlayer);
		Assert.Equal(BotBrain.Intention.AttackClient, ufo.GetComponent<BotBrain>().intent);
		Assert.False(ufo.beamObj.activeSelf);
		Assert.Empty(Host.exceptions);
	}

	[Fact]
	public void UfoShotsWearTheHomeDownUntilItExplodesOnceIntoFlyingPieces() {
		GameManagerDefend gm = startDefendMap();
		Building home = GameObject.Find("Home1").GetComponent<Building>();
		Transform bar = home.transform.Find("HealthBar");
		Assert.True(Host.RunUntil(() => home.health < 100, 2000));
		// Each shot takes 40, so health falls from 100 to 60 to 20, and the bar's x scale is
		// health / 100.
		Assert.Equal(0, (100 - home.health) % 40);
		Assert.Equal(home.health / 100, bar.localScale.x, 4);

		// Taken before the explosion: the debris should be centred 15 above the home.
		Vector3 debrisCenter = home.transform.position + new Vector3(0, 15, 0);
		Assert.True(Host.RunUntil(() => !home.isActive, 2000));
		Assert.Equal(0, bar.localScale.x);
		Assert.DoesNotContain(home, gm.victimHomes);
		Assert.All(home.GetComponentsInChildren<MeshRenderer>(), r => Assert.False(r.enabled));
		Assert.All(home.GetComponentsInChildren<Collider>(), c => Assert.False(c.enabled));
		// The home is hidden and disabled rather than destroyed, and its HomeDebris child has left
		// the Exploder.
		Assert.Null(home.transform.Find("Exploder").Find("HomeDebris"));
		// Another hit on the dead home must not explode it again, which the single inform line
		// checked below confirms.
		home.addHealth(-10);
		Host.Frame();

		List<Rigidbody> pieces = new List<Rigidbody>();
		Vector3 center = Vector3.zero, meanVel = Vector3.zero;
		foreach (Rigidbody rb in Object.FindObjectsOfType<Rigidbody>()) {
			if (rb.name.StartsWith("HomeDebris piece")) {
				pieces.Add(rb);
				// Dividing each of the eight pieces' values by 8 gives the mean position and the
				// mean velocity directly.
				center += rb.transform.position / 8;
				meanVel += rb.velocity / 8;
			}
		}
		Assert.Equal(8, pieces.Count);
		Assert.True(Vector3.Distance(center, debrisCenter) < 1);
		Assert.True(meanVel.y > 5);
		// Relative to the mean velocity, every piece moves away from the centre: a burst outward
		// on top of a shared upward push.
		Assert.All(pieces, p => Assert.True(Vector3.Dot(p.velocity - meanVel, p.transform.position - center) > 0));
		Assert.Single(Host.log.FindAll(l => l == "inform: A Villager's home was destroyed!"));
		// Losing a home sends every enemy bot after the villagers.
		foreach (Player bot in gm.botManager.bots) {
			if (bot.isEnemy) {
				Assert.Equal(BotBrain.Intention.AttackVictims, bot.curEntity.botBrain.intent);
			}
		}
		Assert.Empty(Host.exceptions);
	}

	[Fact]
	public void UfoBotsHoverOverTheNearestHomeAndTurnOnTheClientWhenNoHomeIsLeft() {
		GameManagerDefend gm = startDefendMap();
		firstUfo();
		// Waits up to 1200 frames for three bots, with the third inside its magnet range.
		Assert.True(Host.RunUntil(() => gm.botManager.bots.Count == 3 && gm.botManager.bots[2].curEntity.botBrain.withinTargetMagnetRange, 1200));
		BotBrain brain = gm.botManager.bots[1].curEntity.botBrain;
		Building home1 = GameObject.Find("Home1").GetComponent<Building>();
		Assert.Same(home1, brain.targetBuilding);
		Vector3 before = brain.transform.position;
		for (int i = 0; i < 100; i++) {
			Host.Frame();
			Assert.True(brain.withinTargetMagnetRange);
			// For 100 frames the second bot stays within magnetTargetRange of the point
			// magnetTargetAltitude above Home1, yet it moves more than 10, so it circles rather
			// than hangs.
			Assert.True(Vector3.Distance(brain.transform.position, home1.transform.position + Vector3.up * brain.magnetTargetAltitude) < brain.magnetTargetRange);
		}
		Assert.True(Vector3.Distance(before, brain.transform.position) > 10);

		// A copy is walked because a destroyed home is removed from victimHomes.
		foreach (Building home in gm.victimHomes.ToArray()) {
			home.addHealth(-25);
		}
		Host.RunSeconds(1);
		foreach (Player bot in gm.botManager.bots) {
			if (bot.isEnemy) {
				Assert.Equal(BotBrain.Intention.AttackClient, bot.curEntity.botBrain.intent);
				Assert.True(bot.curEntity.isTrackingPlayer);
			}
		}
		Assert.Empty(Host.exceptions);
	}

	[Fact]
	public void RescuedVillagersRideWithTheClientToTheEscapeThatTheUfosFollow() {
		GameManagerDefend gm = startDefendMap();
		firstUfo();
		Host.RunSeconds(4);
		// After four seconds the HUD asks the client to fetch a villager.
		Assert.Contains("Go Get a Villager!", GUI.drawn);
		mgCar car = gm.g.client.drivingCar;
		GameObject arrow = Camera.main.transform.Find("arrowPointer").gameObject;
		Assert.False(arrow.activeSelf);

		car.tf.position = victim(1).tf.position;
		// Driving onto villager 1 for 40 frames picks it up. The villager rides hidden as a
		// passenger, and the arrow turns on, pointing within about 8 degrees of the escape spawn.
		Host.RunFrames(40);
		Assert.Single(car.passengers);
		Assert.False(car.passengers[0].gameObject.activeSelf);
		Assert.True(arrow.activeSelf);
		Vector3 toSpawn = (gm.escapeVehicleSpawnTF.position - arrow.transform.position).normalized;
		Assert.True(Vector3.Dot(arrow.transform.forward, toSpawn) > 0.99f);

		Player escape = gm.botManager.bots[0];
		// bots[0] is the escape vehicle, frozen in place while it waits.
		Assert.Equal(RigidbodyConstraints.FreezeAll, escape.curEntity.rb.constraints);
		for (int i = 2; i <= 3; i++) {
			car.tf.position = victim(i).tf.position;
			Host.Frame();
		}
		car.tf.position = escape.curEntity.tf.position;
		// Reaching the escape with all three villagers unloads them and counts 3 rescued. It also
		// hides the arrow and sends every bot, the escape included, to FlyAway.
		Host.RunFrames(2);
		Assert.Equal(3, gm.numVictimsRescued);
		Assert.Empty(car.passengers);
		Assert.False(arrow.activeSelf);
		Assert.Equal(BotBrain.Intention.FlyAway, escape.curEntity.botBrain.intent);
		Assert.All(gm.botManager.bots, b => Assert.Equal(BotBrain.Intention.FlyAway, b.curEntity.botBrain.intent));

		// The escape is still present 11.5 seconds later, and a second after that it is gone along
		// with the other bots. The prompt is no longer drawn.
		Host.RunSeconds(11.5f);
		Assert.True(escape);
		Host.RunSeconds(1);
		Assert.All(gm.botManager.bots, b => Assert.False(b));
		Assert.DoesNotContain("Go Get a Villager!", GUI.drawn);
		Assert.Empty(Host.exceptions);
	}

	[Fact]
	public void ClientDamageRaisesUfoAngerAndAboveFiveTheVictimIsDroppedForTheClient() {
		GameManagerDefend gm = startDefendMap();
		UFO ufo = firstUfo();
		BotBrain brain = ufo.GetComponent<BotBrain>();
		Victim first = victim(1);
		putUnder(first, ufo);
		Player client = gm.g.client, bot = ufo.GetComponent<Player>();

		client.doDamage(bot, -4, Vector3.zero);
		// Anger rises by half the damage: 4 gives 2, which is below the threshold, so the villager
		// is kept.
		Assert.Equal(2, brain.anger, 4);
		Assert.Same(first, ufo.abductingVictim);
		// 8 more makes 6, above 5. The villager is dropped with its gravity back on, and the UFO
		// turns on the client.
		client.doDamage(bot, -8, Vector3.zero);
		Assert.Null(ufo.abductingVictim);
		Assert.True(first.rb.useGravity);
		Assert.True(ufo.car.isTrackingPlayer);
		Assert.Equal(BotBrain.Intention.AttackClient, brain.intent);

		Victim second = victim(2);
		second.tf.position = ufo.tf.position + Vector3.down * 30;
		Host.Frame();
		// While attacking the client, the UFO ignores a villager under its beam.
		Assert.Null(ufo.abductingVictim);
		Assert.Empty(Host.exceptions);
	}

	[Fact]
	public void AbductionIsGivenUpAfterFiveSecondsAndTheUfoGoesForTheNearestHome() {
		startDefendMap();
		UFO ufo = firstUfo();
		BotBrain brain = ufo.GetComponent<BotBrain>();
		brain.intendTargetVictim();
		Victim v = victim(3);
		// A kinematic villager can't be lifted, so the abduction can only run out of time.
		v.rb.isKinematic = true;
		putUnder(v, ufo);
		Host.RunSeconds(4.9f);
		Assert.Same(v, ufo.abductingVictim);
		Host.RunSeconds(0.2f);
		// Between 4.9 and 5.1 seconds the abduction is given up. The villager survives and falls,
		// the beam goes off, and the UFO targets the nearest home, Home1.
		Assert.Null(ufo.abductingVictim);
		Assert.True(v);
		Assert.True(v.rb.useGravity);
		Assert.False(ufo.beamObj.activeSelf);
		Assert.Equal(BotBrain.Intention.AttackVictimHomes, brain.intent);
		Assert.Equal("Home1", brain.targetBuilding.name);
		Assert.Empty(Host.exceptions);
	}

	[Fact]
	public void UfoEngineSoundStopsWhenItExplodesAndComesBackOnRevive() {
		startDefendMap();
		UFO ufo = firstUfo();
		ufo.car.addHealth(-100, PlayerEntity.InjuryCause.Projectile);
		// Taking 100 health turns the engine audio off, and it comes back just after respawnDelay.
		Assert.False(ufo.engineAudio.enabled);
		Host.RunSeconds(ufo.GetComponent<BotBrain>().respawnDelay + 0.1f);
		Assert.True(ufo.engineAudio.enabled);
		Assert.Empty(Host.exceptions);
	}

	[Fact]
	public void ArrowShowsTheEscapeWhenOutOfBoundsButNotWhileTheClientIsDead() {
		GameManagerDefend gm = startDefendMap();
		Host.RunFrames(5);
		GameObject arrow = Camera.main.transform.Find("arrowPointer").gameObject;
		gm.g.client.isOutOfBounds = true;
		Host.RunFrames(2);
		// Being out of bounds shows the arrow within two frames, and the client's death hides it
		// again.
		Assert.True(arrow.activeSelf);
		gm.g.client.curEntity.addHealth(-100, PlayerEntity.InjuryCause.Projectile);
		Host.RunFrames(2);
		Assert.False(arrow.activeSelf);
		Assert.Empty(Host.exceptions);
	}

	[Fact]
	public void HomeWithoutHealthManagerIgnoresDamageAndTheClosestBuildingIsTheNearestFirst() {
		Building[] homes = new Building[3];
		Host.Build(delegate {
			homes[0] = DefendScenes.victimHome("A", new Vector3(10, 0, 0));
			homes[1] = DefendScenes.victimHome("B", new Vector3(0, 0, 10));
			homes[2] = DefendScenes.victimHome("C", new Vector3(-4, 0, 0));
			// DestroyImmediate removes the HealthManager at once, still inside the build.
			Object.DestroyImmediate(homes[2].GetComponent<HealthManager>());
		});
		homes[2].addHealth(-50);
		// Without a HealthManager the -50 changes nothing, and the home stays active.
		Assert.Equal(100, homes[2].health);
		Assert.True(homes[2].isActive);

		// From (1, 0, 1), C at (-4, 0, 0) is about 5.1 away, against 9.06 for A and for B. From
		// (5, 0, 5), A and B tie at about 7.07, and A, listed first, wins. An empty array gives
		// null.
		Assert.Same(homes[2], Building.getClosestBuilding(new Vector3(1, 0, 1), homes));
		Assert.Same(homes[0], Building.getClosestBuilding(new Vector3(5, 0, 5), homes));
		Assert.Null(Building.getClosestBuilding(Vector3.zero, new Building[0]));
	}
}
