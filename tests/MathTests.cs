using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;
using Random = UnityEngine.Random;

public class MathTests {
	static void near(float expected, float actual, float tol = 1e-3f) {
		Assert.True(Math.Abs(expected - actual) <= tol, "expected " + expected + " got " + actual);
	}

	static void near(Vector3 expected, Vector3 actual, float tol = 1e-3f) {
		Assert.True((expected - actual).magnitude <= tol, "expected " + expected + " got " + actual);
	}

	static float angleNear(float expected, float actual) {
		float d = Math.Abs(expected - actual) % 360f;
		return Math.Min(d, 360f - d);
	}

	[Fact]
	public void eulerAnglesRoundTripInRange() {
		float[][] cases = {
			new float[] { 30f, 45f, 60f },
			new float[] { 10f, 200f, 300f },
			new float[] { 80f, 350f, 5f },
			new float[] { 300f, 120f, 170f },
		};
		foreach (float[] c in cases) {
			Vector3 e = Quaternion.Euler(c[0], c[1], c[2]).eulerAngles;
			Assert.True(angleNear(c[0], e.x) < 1e-2f && angleNear(c[1], e.y) < 1e-2f && angleNear(c[2], e.z) < 1e-2f, "got " + e);
		}
		Vector3 w = Quaternion.Euler(-30f, 370f, -90f).eulerAngles;
		near(new Vector3(330f, 10f, 270f), w, 1e-2f);
		Assert.True(w.x >= 0f && w.x < 360f && w.y >= 0f && w.y < 360f && w.z >= 0f && w.z < 360f);
	}

	[Fact]
	public void eulerRotatesZThenXThenY() {
		near(Vector3.right, Quaternion.Euler(0f, 90f, 0f) * Vector3.forward);
		near(Vector3.up, Quaternion.Euler(0f, 0f, 90f) * Vector3.right);
		near(Vector3.down, Quaternion.Euler(90f, 0f, 0f) * Vector3.forward);
		near(Vector3.down, Quaternion.Euler(90f, 90f, 0f) * Vector3.forward);
		near(Vector3.up, Quaternion.Euler(0f, 90f, 90f) * Vector3.right);
		near(Vector3.right, Quaternion.AngleAxis(90f, Vector3.up) * Vector3.forward);
		Quaternion q = Quaternion.Euler(20f, 40f, 60f);
		near(q * Vector3.forward, Quaternion.Euler(0f, 40f, 0f) * (Quaternion.Euler(20f, 0f, 0f) * (Quaternion.Euler(0f, 0f, 60f) * Vector3.forward)));
	}

	[Fact]
	public void lookRotationPointsForwardAlongDirection() {
		Vector3 dir = new Vector3(3f, -2f, 5f);
		Quaternion q = Quaternion.LookRotation(dir, Vector3.up);
		near(dir.normalized, q * Vector3.forward);
		Assert.True((q * Vector3.up).y > 0f);
		near(0f, Vector3.Dot(q * Vector3.right, Vector3.up), 1e-4f);
		near(new Vector3(0f, 90f, 0f), Quaternion.LookRotation(Vector3.right, Vector3.up).eulerAngles, 1e-2f);
		near(Vector3.left, Quaternion.LookRotation(Vector3.back, Vector3.up) * Vector3.right);
	}

	[Fact]
	public void roundToIntRoundsHalvesToEven() {
		Assert.Equal(0, Mathf.RoundToInt(0.5f));
		Assert.Equal(2, Mathf.RoundToInt(1.5f));
		Assert.Equal(2, Mathf.RoundToInt(2.5f));
		Assert.Equal(0, Mathf.RoundToInt(-0.5f));
		Assert.Equal(-2, Mathf.RoundToInt(-1.5f));
		Assert.Equal(3, Mathf.RoundToInt(2.6f));
	}

	[Fact]
	public void randomIsRepeatableForASeed() {
		Random.InitState(1234);
		List<float> first = new List<float>();
		for (int i = 0; i < 20; i++) first.Add(Random.value);
		int a = Random.Range(0, 1000);
		Random.InitState(1234);
		for (int i = 0; i < 20; i++) Assert.Equal(first[i], Random.value);
		Assert.Equal(a, Random.Range(0, 1000));
		Assert.Equal(1234, Random.seed);
		Random.InitState(1235);
		Assert.NotEqual(first[0], Random.value);
	}

	[Fact]
	public void randomIntRangeExcludesMaxFloatRangeStaysInside() {
		Random.InitState(7);
		bool[] seen = new bool[3];
		for (int i = 0; i < 2000; i++) {
			int n = Random.Range(0, 3);
			Assert.InRange(n, 0, 2);
			seen[n] = true;
			float f = Random.Range(-2f, 5f);
			Assert.InRange(f, -2f, 5f);
		}
		Assert.True(seen[0] && seen[1] && seen[2]);
		Assert.Equal(4, Random.Range(4, 4));
	}
}
