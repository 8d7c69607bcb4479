using System.Linq;

namespace MapMagicExternalGenerators {
    /// <summary>
    /// This is provides implementations of various image operations. Most notably, the edge detection using Sobel filter.
    /// </summary>
    public class ImageEdgeDetection {
        public ImageEdgeDetection () {
        }

        /// <summary>
        /// Each access allocates a new array, so callers may change it without affecting others.
        /// </summary>
        public static float[,] SobelFilterHorizontal {
            get { return new float[3, 3] { { -1, 0, 1 }, { -2, 0, 2 }, { -1, 0, 1 } }; }
        }

        public static float[,] SobelFilterVertical {
            get { return new float[3, 3] { { 1, 2, 1 }, { 0, 0, 0 }, { -1, -2, -1 } }; }
        }

        /// <summary>
        /// Convolution mask.
        /// </summary>
        public static float convolution (MapMagic.Matrix source, int x, int y, float[,] kernel) {
            // The kernel is indexed [row, column], with the row as the y offset and the column as
            // the x offset. It is applied without flipping. Every neighbour of (x, y) is read, so
            // the point needs a cell on each side in source.
            float pixel = kernel [0, 0] * source [x - 1, y - 1] +
                          kernel [0, 1] * source [x, y - 1] +
                          kernel [0, 2] * source [x + 1, y - 1] +
                          kernel [1, 0] * source [x - 1, y] +
                          kernel [1, 1] * source [x, y] +
                          kernel [1, 2] * source [x + 1, y] +
                          kernel [2, 0] * source [x - 1, y + 1] +
                          kernel [2, 1] * source [x, y + 1] +
                          kernel [2, 2] * source [x + 1, y + 1];
            return pixel;
        }

    }

    public abstract class GradientNoiseProvider {
        protected int [] permutation;
        protected int seed;

        /// <summary>
        /// The default seed of 0 falls back to the tick count, so unseeded providers differ between
        /// runs.
        /// </summary>
        public GradientNoiseProvider (int seed = 0) {
            SetSeed(seed);
        }

        /// <summary>
        /// Generate noise in 1D
        /// </summary>
        /// <param name="x">The point where to sample the noise from 0..inf</param>
        /// <param name="frequency">Ingoing frequency of the noise from 0..1</param>
        public abstract float Generate (float x, float frequency);

        /// <summary>
        /// Generate noise in 2D
        /// </summary>
        /// <param name="x">Where along the X axis to sample</param>
        /// <param name="y">Where along the Y axis to sample</param>
        /// <param name="frequency">Ingoing frequency of the noise: range from 0..1</param>
        public abstract float Generate (float x, float y, float frequency);

        /// <summary>
        /// Generate noise in 3D
        /// </summary>
        /// <param name="x">Where along the X axis to sample</param>
        /// <param name="y">Where along the Y axis to sample</param>
        /// <param name="z">Where along the Z axis to sample</param>
        /// <param name="frequency">Ingoing frequency of the noise: range from 0..1</param>
        public abstract float Generate (float x, float y, float z, float frequency);

        public int getSeed () {
            return seed;
        }


        /// <summary>
        /// Set a new random seed to be used
        /// </summary>
        /// <param name="seed">random seed; values of 0 or less use the current tick count instead</param>
        public void SetSeed (int seed) {
            // Zero and negative seeds both use the tick count; getSeed returns the value actually
            // used, so the noise can be reproduced.
            if (seed > 0)
                this.seed = seed;
            else
                this.seed = System.Environment.TickCount;

            var random = new System.Random(this.seed);
            permutation = new int [512]; 
            var p = Enumerable.Range(0, 256).ToArray();
            // Every step is a swap, so p always stays a permutation of 0..255.
            for (var i = 0; i < p.Length; i++) {
                var j = random.Next(p.Length);
                var x = p [i];
                p [i] = p [j];
                p [j] = x;
            }
            // Stored twice so that an index of up to 511, such as a lookup plus an offset below
            // 256, needs no wrap.
            for (var i = 0; i < 256; i++)
                permutation [i] = permutation [256 + i] =  p [i];
        }
    }
}
