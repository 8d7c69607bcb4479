/*
 * Settings handed to RoadPave for each road. ProcRoad sets the shared ones, and the rest keep
 * these defaults.
 */
using UnityEngine;

namespace Zalritor {
public class RoadPaveProps {
	public TerrainManager terrainManager;
	public TerrainManager[] connectedTerrains;	// [0] above, [1] below
	public BezierSpline spline;
	public AnimationCurve roadShape;
	public int splineSteps = 64;
	public int paveDir = 1;
	public float width = 12;
	public float hardShoulderCoef = 1.5f;
	public float wideShoulderCoef = 3f;
	public float bankingCoef = 20;
	public float uvTile = 0.1f;
	public float roadShapeYcoef = 1;
	public int zoneID;
	public float lampDist = 60;
}
}
