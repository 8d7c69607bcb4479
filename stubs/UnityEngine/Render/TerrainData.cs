// Stand-in for Unity's TerrainData (and the SplatPrototype it lists): a heightmap of heightmapResolution squared samples, [y, x] as Unity, over size,
// and the splat alphamaps: alphamapResolution squared weights [y, x, layer], a layer per splat prototype.
using System;

namespace UnityEngine {
	public sealed class SplatPrototype {
	}

	public sealed class TerrainData : Object {
		int resolution = 33;
		float[,] heights = new float[33, 33];

		public Vector3 size { get; set; } = new Vector3(1000f, 600f, 1000f);
		SplatPrototype[] splats = new SplatPrototype[0];
		int alphaResolution = 512;
		float[,,] alphamaps = new float[512, 512, 0];

		// New layers or a new resolution start the alphamaps over, all weights 0.
		public SplatPrototype[] splatPrototypes {
			get { return splats; }
			set {
				splats = value ?? new SplatPrototype[0];
				alphamaps = new float[alphaResolution, alphaResolution, splats.Length];
			}
		}

		public int alphamapResolution {
			get { return alphaResolution; }
			set {
				alphaResolution = Math.Max(1, value);
				alphamaps = new float[alphaResolution, alphaResolution, splats.Length];
			}
		}

		public int alphamapLayers { get { return splats.Length; } }

		public float[,,] GetAlphamaps(int x, int y, int width, int height) {
			int layers = splats.Length;
			float[,,] result = new float[height, width, layers];
			for (int j = 0; j < height; j++) {
				for (int i = 0; i < width; i++) {
					for (int l = 0; l < layers; l++) result[j, i, l] = alphamaps[y + j, x + i, l];
				}
			}
			return result;
		}

		public void SetAlphamaps(int x, int y, float[,,] map) {
			int h = map.GetLength(0), w = map.GetLength(1), layers = Math.Min(map.GetLength(2), splats.Length);
			for (int j = 0; j < h; j++) {
				for (int i = 0; i < w; i++) {
					if (y + j >= alphaResolution || x + i >= alphaResolution) continue;
					for (int l = 0; l < layers; l++) alphamaps[y + j, x + i, l] = map[j, i, l];
				}
			}
		}

		public TerrainData() { }

		// Setting the resolution starts a flat heightmap of that many samples a side.
		public int heightmapResolution {
			get { return resolution; }
			set {
				resolution = Math.Max(1, value);
				heights = new float[resolution, resolution];
			}
		}

		// Heights are 0..1 of size.y; heights[y, x] lands at sample (xBase + x, yBase + y).
		public void SetHeights(int xBase, int yBase, float[,] heights) {
			int h = heights.GetLength(0), w = heights.GetLength(1);
			for (int y = 0; y < h; y++) {
				for (int x = 0; x < w; x++) {
					int sy = yBase + y, sx = xBase + x;
					if (sy < 0 || sx < 0 || sy >= resolution || sx >= resolution) continue;
					this.heights[sy, sx] = Mathf.Clamp01(heights[y, x]);
				}
			}
		}

		public float[,] GetHeights(int xBase, int yBase, int width, int height) {
			float[,] result = new float[height, width];
			for (int y = 0; y < height; y++) {
				for (int x = 0; x < width; x++) result[y, x] = heights[yBase + y, xBase + x];
			}
			return result;
		}

		// The height (0..size.y) at a point given in 0..1 of the terrain's width and length, bilinear between samples.
		internal float interpolatedHeight(float u, float v) {
			float gx = Mathf.Clamp01(u) * (resolution - 1), gy = Mathf.Clamp01(v) * (resolution - 1);
			int x0 = Math.Min((int)gx, Math.Max(resolution - 2, 0)), y0 = Math.Min((int)gy, Math.Max(resolution - 2, 0));
			int x1 = Math.Min(x0 + 1, resolution - 1), y1 = Math.Min(y0 + 1, resolution - 1);
			float fx = gx - x0, fy = gy - y0;
			float bottom = heights[y0, x0] + (heights[y0, x1] - heights[y0, x0]) * fx;
			float top = heights[y1, x0] + (heights[y1, x1] - heights[y1, x0]) * fx;
			return (bottom + (top - bottom) * fy) * size.y;
		}

		internal override Object cloneAsset() {
			TerrainData d = (TerrainData)base.cloneAsset();
			d.heights = (float[,])heights.Clone();
			d.alphamaps = (float[,,])alphamaps.Clone();
			return d;
		}
	}
}
