// Scene pieces for the guns, the chase camera and explosions, laid on the game's car prefabs from SharedScene:
// the chase camera's settings, the explosion a shot leaves and how long a shot lives, a jet with a cockpit and a tank.
using UnityEngine;
using Zalritor;

public static class GunsScenes {
	public static void armCars(GameObject[] carPrefabs) {
		foreach (GameObject car in carPrefabs) {
			armCar(car);
		}
	}

	/// The car's CarCam as the game sets it (speed FOV, shake, the death pull-back, underwater fog) and its
	/// shots: gone after 3 s, exploding where they hit.
	public static void armCar(GameObject car) {
		CarCam cam = car.GetComponent<CarCam>();
		cam.relative_FOV_enabled = true;
		cam.shakeEnabled = true;
		cam.lookAhead = 10;
		cam.deathCam = AnimationCurve.Linear(0, 0, 1, 1);
		cam.underwaterFogColor = new Color(0, 0.2f, 0.4f, 1);
		cam.underwaterFogEnd = 40;

		GameObject shot = car.GetComponentInChildren<mgGun>().weapons[0].projectilePrefab;
		WaitForDestroy life = shot.AddComponent<WaitForDestroy>();
		life.relativeToDistance = false;
		life.lifeTime = 3;
		shot.GetComponent<mgProjectile>().explosionPrefab = explosionPrefab();
	}

	/// A blast: a sound, two effects (a particle system with a child system) and debris, gone after 2 s.
	public static GameObject explosionPrefab() {
		GameObject go = Host.Prefab("Explosion");
		Explosion ex = go.AddComponent<Explosion>();
		ex.radius = 20;
		ex.clientForceCoef = 0.5f;
		ex.debriScale = 2.5f;
		ex.scaleFX = 2;
		ex.gravityModifier = 0.3f;
		ex.Sounds = new AudioClip[] {new AudioClip()};
		ex.fxPrefabs = new GameObject[] {fxPrefab("Fire"), fxPrefab("Smoke")};
		WaitForDestroy life = go.AddComponent<WaitForDestroy>();
		life.relativeToDistance = false;
		return go;
	}

	static GameObject fxPrefab(string name) {
		GameObject fx = Host.Prefab(name);
		fx.AddComponent<ParticleSystem>();
		GameObject sparks = new GameObject("Sparks");
		sparks.transform.SetParent(fx.transform, false);
		sparks.AddComponent<ParticleSystem>();
		return fx;
	}

	/// Turns a car prefab into a jet whose cockpit view the gun's C key toggles.
	public static void makeCockpitJet(GameObject car) {
		car.GetComponent<mgCar>().carType = CarType.Jet;
		car.AddComponent<JetParams>().cockpitEnabled = true;
		mgCar c = car.GetComponent<mgCar>();
		c.cockpit = part("Cockpit", car.transform, new Vector3(0, 0.8f, 0.5f));
		c.cockpit.gameObject.SetActive(false);
		c.cockpitCamPos = part("CockpitCamPos", car.transform, new Vector3(0, 1.2f, 0.6f));
	}

	/// Turns a car prefab into a tank: the gun's turret turns an aim dummy carrying the barrel and its fire point.
	public static void makeTank(GameObject car) {
		car.GetComponent<mgCar>().isTank = true;
		mgGun gun = car.GetComponentInChildren<mgGun>();
		GunTurret turret = gun.gameObject.AddComponent<GunTurret>();
		turret.aimDummyTF = part("AimDummy", gun.transform, Vector3.zero);
		turret.recoilTF = part("Barrel", turret.aimDummyTF, new Vector3(0, 0, 1));
		gun.firePoint.SetParent(turret.recoilTF, false);
		gun.firePoint.localPosition = new Vector3(0, 0, 1.5f);
	}

	static Transform part(string name, Transform parent, Vector3 localPos) {
		GameObject go = new GameObject(name);
		go.transform.SetParent(parent, false);
		go.transform.localPosition = localPos;
		return go.transform;
	}
}
