/*
 * Each test puts the behaviour under test on a new object, advances time through Host by frames,
 * by seconds or until a condition holds, and then checks transforms, components, player prefs or a
 * mesh. Setups that set fields while the objects are created go through Host.Build. The others add
 * the component directly. A destroyed object is checked with == null, which Unity's operator makes
 * true once the object is destroyed.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Xunit;
using VolumetricFogAndMist;

// The small behaviours, each on an object in a scene driven by the frame loop.
public class BehaviourTests : EngineTest {
	/// <summary>
	/// Adds a component of type T to a fresh object with the given name and returns it, so the test
	/// can set its fields before any frame runs.
	/// </summary>
	static T add<T>(string name) where T : Component { return new GameObject(name).AddComponent<T>(); }

	[Fact]
	public void RotateObjectSpinsByAxisSpeedPerSecond() {
		RotateObject r = null;
		Host.Build(() => { r = add<RotateObject>("Fan"); r.axisSpeed = new Vector3(0, 90, 0); });
		// At 90 degrees a second around y, one second lands on y = 90, checked to two decimals.
		Host.RunSeconds(1f);
		Assert.Equal(90f, r.transform.eulerAngles.y, 2);
	}

	[Fact]
	public void OrbitCirclesKeepingHeight() {
		Orbit o = add<Orbit>("Moon");
		o.transform.localPosition = new Vector3(5, 3, 5);
		Host.RunFrames(10);
		// After ten frames only the height 3 of the start (5, 3, 5) is kept. x and z are the sine
		// and cosine of Time.time, which puts the object on a unit circle round the origin.
		Assert.Equal(new Vector3(Mathf.Sin(Time.time), 3, Mathf.Cos(Time.time)), o.transform.localPosition);
	}

	[Fact]
	public void GarageCamEasesTheMainCameraToItsTarget() {
		Camera cam = mainCamera(Vector3.zero);
		add<GarageCam>("Garage");
		// Two frames move the camera off the origin toward negative x, positive y and negative z,
		// but by less than 0.1, so each frame covers only part of the way.
		Host.RunFrames(2);
		Vector3 p = cam.transform.position;
		Assert.True(p.x < 0 && p.y > 0 && p.z < 0);
		Assert.True(p.magnitude < 0.1f);
	}

	[Fact]
	public void SkyCubeFollowsTheCameraScaledToItsFarPlane() {
		Camera cam = mainCamera(new Vector3(1, 2, 3));
		cam.farClipPlane = 1000f;
		SkyCube s = add<SkyCube>("Sky");
		Host.RunFrames(1);
		Assert.Equal(new Vector3(1, 2, 3), s.transform.position);
		// A far plane of 1000 gives a scale of 50, a twentieth of it, and the position copies the
		// camera's (1, 2, 3).
		Assert.Equal(Vector3.one * 50f, s.transform.localScale);
	}

	[Fact]
	public void StarSpriteSitsFarOutInItsParentsDirectionFacingTheCamera() {
		Camera cam = mainCamera(Vector3.zero);
		GameObject planet = new GameObject("Planet");
		planet.transform.position = new Vector3(0, 0, 50);
		StarSprite star = add<StarSprite>("Star");
		star.transform.SetParent(planet.transform);
		Host.RunFrames(1);
		// With the camera at the origin and the parent 50 along z, the star is pushed out to z
		// 2000 on that line, and its forward points back toward the camera.
		Assert.True(Vector3.Distance(star.transform.position, new Vector3(0, 0, 2000)) < 1f);
		Assert.True(Vector3.Angle(star.transform.forward, Vector3.back) < 0.1f);
		// the direction is the parent's from the camera, wherever the camera is
		cam.transform.position = new Vector3(100, 0, 0);
		// Moving both the camera and the parent by 100 along x moves the star by the same 100, so
		// the 2000 is measured from the camera.
		planet.transform.position = new Vector3(100, 0, 50);
		Host.RunFrames(1);
		Assert.True(Vector3.Distance(star.transform.position, new Vector3(100, 0, 2000)) < 1f);
	}

	[Fact]
	public void WaitForDestroyRemovesItsObjectAfterItsLifetime() {
		mainCamera(Vector3.zero);
		WaitForDestroy near = null, far = null;
		Host.Build(() => {
			near = add<WaitForDestroy>("Near");
			far = add<WaitForDestroy>("Far");
			far.transform.position = new Vector3(0, 0, 15000);
		});
		// The object set 15000 away already has a lifetime of 0 when the build ends, and it is
		// gone after one frame.
		Assert.Equal(0f, far.lifeTime);
		Host.RunFrames(1);
		Assert.True(far == null);
		Host.RunSeconds(1.9f);
		// The near object lasts about two seconds: it is still present at 1.9 and gone by 2.1.
		Assert.True(near != null);
		Host.RunSeconds(0.2f);
		Assert.True(near == null);
	}

	[Fact]
	public void ResetRotOnEnableRestoresTheRotationWhenToggled() {
		GameObject g = new GameObject("Door");
		g.transform.localRotation = Quaternion.Euler(0, 30, 0);
		g.AddComponent<ResetRotOnEnable>();
		g.transform.Rotate(0, 45, 0);
		g.SetActive(false);
		// The 45-degree turn is already undone when the object is deactivated, back to the 30 it
		// had when the component was added. The check after reactivation shows the same reset.
		Assert.Equal(30f, g.transform.localEulerAngles.y, 3);
		g.transform.Rotate(0, 45, 0);
		g.SetActive(true);
		Assert.Equal(30f, g.transform.localEulerAngles.y, 3);
	}

	[Fact]
	public void MarsCamOrbitFliesInAndBecomesReadyForTheLogo() {
		GameObject mars = new GameObject("Mars");
		mgMarsCamOrbit cam = null;
		Host.Build(() => {
			cam = add<mgMarsCamOrbit>("Cam");
			cam.transform.position = new Vector3(0, 0, -20);
			cam.mars = mars;
		});
		Host.RunFrames(400);
		Assert.True(cam.readyForLogo);
		// 0.1 × 0.02 per frame over 400 frames is 0.8 radians, about 45.8 degrees, checked to one
		// decimal.
		Assert.Equal(0.1f * 0.02f * 400 * Mathf.Rad2Deg, mars.transform.localEulerAngles.y, 1);
	}

	[Fact]
	public void TestForcePushesItsRigidbodyEachPhysicsStep() {
		testForce t = null;
		Host.Build(() => {
			t = add<testForce>("Box");
			Rigidbody rb = t.gameObject.AddComponent<Rigidbody>();
			rb.useGravity = false;
			rb.mass = 2f;
			t.dir = new Vector3(4, 0, 0);
		});
		Host.RunFrames(3);
		// Three frames give 6, a gain of 2 per frame, which equals dir's 4 over the mass of 2.
		// Gravity is off, so only the push counts.
		Assert.Equal(6f, t.GetComponent<Rigidbody>().velocity.x, 3);
	}

	[Fact]
	public void SleepRBuntilHitWakesOnAHitFromABodyAndSpawnsTheEffect() {
		GameObject fx = Host.Prefab("Sparks");
		SleepRBuntilHit s = null;
		Host.Build(() => {
			s = add<SleepRBuntilHit>("Crate");
			s.gameObject.AddComponent<Rigidbody>();
			s.gameObject.AddComponent<BoxCollider>();
			s.fx = fx;
			s.removeAfterSecs = 1f;
		});
		Rigidbody rb = s.GetComponent<Rigidbody>();
		// Right after the build the crate sleeps with every axis frozen.
		Assert.True(rb.IsSleeping());
		Assert.Equal(RigidbodyConstraints.FreezeAll, rb.constraints);

		GameObject shot = new GameObject("Shot");
		shot.transform.position = new Vector3(0, 3, 0);
		shot.AddComponent<Rigidbody>().velocity = new Vector3(0, -20, 0);
		BoxCollider tip = new GameObject("Tip").AddComponent<BoxCollider>();
		tip.transform.SetParent(shot.transform, false);
		// The shot hangs under a root that has no Rigidbody. The car below differs in having its
		// Rigidbody on the root, and only the car's pass unfreezes the crate.
		shot.transform.SetParent(new GameObject("Static").transform);
		Host.RunFrames(10);
		// The shot falls past the crate while the crate's constraints stay frozen.
		Assert.True(shot.transform.position.y < -1);
		Assert.Equal(RigidbodyConstraints.FreezeAll, rb.constraints);

		GameObject car = new GameObject("Car");
		car.transform.position = new Vector3(-3, 0, 0);
		Rigidbody body = car.AddComponent<Rigidbody>();
		body.useGravity = false;
		body.velocity = new Vector3(10, 0, 0);
		BoxCollider wheel = new GameObject("Wheel").AddComponent<BoxCollider>();
		wheel.transform.SetParent(car.transform, false);
		// The car starts at x -3 moving at +10, reaches the crate within 30 frames and releases
		// all of its constraints.
		Assert.True(Host.RunUntil(() => rb.constraints == RigidbodyConstraints.None, 30));
		// The spark clone appears between x -1 and 0, on the crate's side that faces the incoming
		// car.
		Assert.InRange(GameObject.Find("Sparks(Clone)").transform.position.x, -1f, 0f);
		Host.RunSeconds(1.1f);
		// With removeAfterSecs at 1, the crate is destroyed within 1.1 seconds of the hit.
		Assert.True(s == null);
	}

	[Fact]
	public void WorldspaceOnStartDetachesAndRemovesItself() {
		GameObject parent = new GameObject("Ship");
		parent.transform.position = new Vector3(5, 0, 0);
		WorldspaceOnStart w = add<WorldspaceOnStart>("Trail");
		w.transform.SetParent(parent.transform, false);
		Host.RunFrames(1);
		Assert.Null(w.transform.parent);
		// A zero local offset under a parent at x 5 gives world x 5. That position is kept after
		// the parent is cleared, and then the component removes itself.
		Assert.Equal(new Vector3(5, 0, 0), w.transform.position);
		Assert.True(w == null);
	}

	[Fact]
	public void SkinnedColorPutsTheTeamTextureOnTheSecondMaterial() {
		GameObject g = new GameObject("Soldier");
		SkinnedMeshRenderer smr = g.AddComponent<SkinnedMeshRenderer>();
		smr.materials = new Material[] { new Material(), new Material() };
		SkinnedColor sc = g.AddComponent<SkinnedColor>();
		Texture blue = new Texture2D(1, 1), red = new Texture2D(1, 1);
		sc.colorTextures = new Texture[] { blue, red };
		// The colour name picks the texture, blue the first and red the second, and it is always
		// set on material index 1. RequireReceiver makes a missing handler an error.
		g.SendMessage("setNameColor", "blue", SendMessageOptions.RequireReceiver);
		Assert.Same(blue, smr.materials[1].mainTexture);
		g.SendMessage("setNameColor", "red", SendMessageOptions.RequireReceiver);
		Assert.Same(red, smr.materials[1].mainTexture);
	}

	[Fact]
	public void MouseEventsForwardTheMouseMessages() {
		MouseEvents m = add<MouseEvents>("Button3D");
		int downs = 0;
		m.onMouseDown = new UnityEvent();
		m.onMouseDown.AddListener(() => downs++);
		m.gameObject.SendMessage("OnMouseDown", null, SendMessageOptions.RequireReceiver);
		// OnMouseUp must have a handler too, but it does not raise onMouseDown, so the count stays
		// at 1.
		m.gameObject.SendMessage("OnMouseUp", null, SendMessageOptions.RequireReceiver);
		Assert.Equal(1, downs);
	}

	[Fact]
	public void ResetBoundaryMovesTheEnteringRootToTheResetPoint() {
		ResetBoundary b = add<ResetBoundary>("Boundary");
		b.resetPos = new GameObject("Spawn").transform;
		b.resetPos.position = new Vector3(0, 10, 0);
		b.gameObject.AddComponent<BoxCollider>().isTrigger = true;
		GameObject car = new GameObject("Car");
		car.transform.position = new Vector3(0.5f, 0, 0);
		car.AddComponent<Rigidbody>().useGravity = false;
		BoxCollider body = new GameObject("Body").AddComponent<BoxCollider>();
		body.transform.SetParent(car.transform, false);
		Host.RunFrames(1);
		// The car's child collider sits inside the unit trigger at x 0.5. One frame moves the root
		// car, not the child, to the spawn at height 10.
		Assert.Equal(new Vector3(0, 10, 0), car.transform.position);
	}

	[Fact]
	public void TrailRenderLODWidensWithCameraDistanceEverySecond() {
		mainCamera(Vector3.zero);
		TrailRenderer tr = null;
		Host.Build(() => {
			GameObject g = new GameObject("Jet");
			g.transform.position = new Vector3(0, 0, 200);
			tr = g.AddComponent<TrailRenderer>();
			g.AddComponent<TrailRenderLOD>();
		});
		// 1.05 seconds gets past the first once-a-second update. At a camera distance of 200 it
		// sets a minimum vertex distance of 4 and a width multiplier of 3.
		Host.RunSeconds(1.05f);
		Assert.Equal(4f, tr.minVertexDistance, 3);
		Assert.Equal(3f, tr.widthMultiplier, 3);
	}

	[Fact]
	public void DemoPointLightSwingsThePointLightsTowardTheFocus() {
		mainCamera(Vector3.zero);
		GameObject lamp = null;
		Host.Build(() => {
			new GameObject("Fog").AddComponent<VolumetricFog>();
			lamp = new GameObject("Fairy");
			lamp.AddComponent<Light>().type = LightType.Point;
			lamp.transform.position = new Vector3(10, 0, 0);
			new GameObject("Demo").AddComponent<DemoPointLight>();
		});
		Host.RunFrames(3);
		Vector3 p = lamp.transform.position;
		// The point light started at (10, 0, 0). After three frames it has moved toward smaller x
		// and upward, with a positive z.
		Assert.True(p.x < 10f && p.z > 0f && p.y > 0f);
	}

	[Fact]
	public void SetPrefStoresThePreferenceAndNotifies() {
		SetPref s = add<SetPref>("Quality");
		s.prefName = "quality";
		int changes = 0;
		s.OnPrefValueChange.AddListener(() => changes++);
		// A string is stored under prefName as given. A Dropdown stores the text of its selected
		// option, index 1, which is Ultra. Each call fires OnPrefValueChange once, hence 2.
		s.set("High");
		Assert.Equal("High", PlayerPrefs.GetString("quality"));
		Dropdown d = new GameObject("Dropdown").AddComponent<Dropdown>();
		d.options.Add(new Dropdown.OptionData("Low"));
		d.options.Add(new Dropdown.OptionData("Ultra"));
		d.value = 1;
		s.set(d);
		Assert.Equal("Ultra", PlayerPrefs.GetString("quality"));
		Assert.Equal(2, changes);
	}

	[Fact]
	public void MusicToggleClickMutesAndUnmutes() {
		Sprite on = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero);
		Sprite off = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero);
		MusicToggle m = null;
		Host.Build(() => {
			GameObject g = new GameObject("Music");
			g.AddComponent<Image>();
			m = g.AddComponent<MusicToggle>();
			m.onSprite = on;
			m.offSprite = off;
		});
		Host.RunFrames(1);
		// The test adds only an Image, so the Button and AudioSource read here come with
		// MusicToggle after its first frame.
		Button b = m.GetComponent<Button>();
		b.onClick.Invoke();
		// The first click stores muteMusic as 1, disables the audio and shows offSprite. The
		// second click undoes all three.
		Assert.Equal(1, PlayerPrefs.GetInt("muteMusic"));
		Assert.False(m.GetComponent<AudioSource>().enabled);
		Assert.Same(off, b.image.sprite);
		b.onClick.Invoke();
		Assert.Equal(0, PlayerPrefs.GetInt("muteMusic"));
		Assert.True(m.GetComponent<AudioSource>().enabled);
		Assert.Same(on, b.image.sprite);
	}

	[Fact]
	public void MandelboxWritesItsHeightmapAndStepsEverySecond() {
		mandelbox mb = null;
		TerrainData td = new TerrainData();
		td.heightmapResolution = 33;
		Host.Build(() => {
			GameObject t = new GameObject("Terrain");
			t.AddComponent<Terrain>().terrainData = td;
			mb = add<mandelbox>("Fractal");
			mb.terrainObj = t;
			mb.realtimeUpdates = true;
			mb.stepPos = new Vector3(0.1f, 0.05f, 0.3f);
		});
		Host.RunFrames(2);
		// A resolution of 33 gives 33 × 33 heights. Sample points are the indices divided by 16.5,
		// so 0 to 32 maps to 0 up to about 1.94.
		float[,] h = td.GetHeights(0, 0, 33, 33);
		// Row 0 stays at 0. Row 7, column 5 is 1 minus heightScale times the estimated distance at
		// (5, 7, 0) / 16.5.
		Assert.Equal(0f, h[0, 5]);
		Assert.Equal(1f - mb.heightScale * mb.EstimateDistance(new Vector3(5, 7, 0) * (1f / 16.5f)), h[7, 5], 4);
		Host.RunSeconds(1.05f);
		// After one second pos has taken a single step, so it equals stepPos.
		Assert.Equal(mb.stepPos, mb.pos);
		h = td.GetHeights(0, 0, 33, 33);
		// The shifted sample adds pos.x to the column and pos.z to the row, and the result is
		// clamped to 0..1. pos.y (0.05) plays no part.
		for (int c = 1; c < 33; c++)
			Assert.Equal(Mathf.Clamp01(1f - mb.heightScale * mb.EstimateDistance(new Vector3(c + mb.pos.x, 7 + mb.pos.z, 0) * (1f / 16.5f))), h[7, c], 4);
	}

	[Fact]
	public void MgSphereBuildsTheUnitSphereMesh() {
		GameObject g = new GameObject("Planet");
		MeshFilter mf = g.AddComponent<MeshFilter>();
		g.AddComponent<mgSphere>().create();
		Mesh m = mf.mesh;
		// The sphere has 38562 vertices, starting at straight up. It has one normal and one uv per
		// vertex, and whole triangles whose indices all stay in range.
		Assert.Equal(38562, m.vertices.Length);
		Assert.Equal(Vector3.up, m.vertices[0]);
		Assert.Equal(m.vertices.Length, m.normals.Length);
		Assert.Equal(m.vertices.Length, m.uv.Length);
		Assert.Equal(0, m.triangles.Length % 3);
		foreach (int i in m.triangles) Assert.InRange(i, 0, m.vertices.Length - 1);
	}
}
