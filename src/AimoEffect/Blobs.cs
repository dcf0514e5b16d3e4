/*
 * Keeps a per-pixel colour frame and animates a square patch of it, centred in the given bounds,
 * from the background colour towards a radial gradient of the effect colour. The constructor fills
 * the frame with the background, builds the gradient and starts the first patch. Each Refresh
 * moves every pending pixel transition one step. Once all transitions have finished, the effect
 * colour becomes the new background, its hue moves on by 0.01, and a fresh patch starts.
 * GetColorAtPoint reads the frame as it stands between refreshes.
 */
#region Includes
using System;
using System.Collections.Generic;
using System.Windows;
using AimoFX;
#endregion //Includes

namespace AimoEffect
{
    class Blobs
    {
        #region Variables
        private Color backgroundColor;
        private Color effectColor;
        /// <summary>
        /// Keyed by pixel position and holds one transition per pixel of the current patch. It is
        /// emptied before each new patch, so Add never meets a repeated key.
        /// </summary>
        private Dictionary<Point, ColorTransition> transitionDictionary = new Dictionary<Point, ColorTransition>();
        private int radius;
        private Point position;
        private Random rng;
        private DateTime creationTime;
        private DateTime lastCallTime;
        private int minY;
        private int maxY;
        private int minX;
        private int maxX;
        /// <summary>
        /// Indexed by whole-pixel distance from the patch centre; index 0 is the effect colour.
        /// </summary>
        private Color[] colorAtRadius;
        private Color[,] blobFrame;
        private System.Threading.Mutex mut;

        private System.Windows.Size frameSize;
        #endregion //Variables

        #region Construction

        public Blobs(Color background, Color effect, int minX, int maxX, int minY, int maxY, int radius, System.Windows.Size frameSize)
        {
            rng = new Random();
            backgroundColor = new Color(background);
            effectColor = new Color(effect);
            this.minX = minX;
            this.minY = minY;
            this.maxX = maxX;
            this.maxY = maxY;
            this.radius = radius;
            this.frameSize = frameSize;
            // The frame is indexed [x, y], and a fractional width or height is truncated.
            blobFrame = new Color[((int)frameSize.Width), ((int)frameSize.Height)];
            for (int i = 0; i < frameSize.Width; i++)
                for (int j = 0; j < frameSize.Height; j++)
                {
                    blobFrame[i, j] = new Color(backgroundColor);
                }

            // The gradient must exist before SpawBlob, because SpawBlob looks its colours up in
            // it.
            CreateColorAtAllRadii(this.radius);
            SpawBlob();
        }

        #endregion // Construction

        #region Public interface
        public Color GetColorAtPoint(Point pt)
        {
            // Coordinates are truncated, and a point outside the frame throws
            // IndexOutOfRangeException.
            return blobFrame[(int)pt.X, (int)pt.Y];
        }

        public void Refresh()
        {
            for (int i = 0; i < frameSize.Width; i++)
                for (int j = 0; j < frameSize.Height; j++)
                {
                    Point tr = new Point(i, j);
                    // Pixels outside the patch keep their last colour. A finished transition no
                    // longer writes, so its final colour stays in the frame.
                    if (transitionDictionary.ContainsKey(tr))
                    {
                        if (!transitionDictionary[tr].IsFinished)
                        {
                            blobFrame[i, j] = new Color(transitionDictionary[tr].GetNext());
                        }
                    }
                }

            // An empty dictionary counts as all finished, which starts the next patch straight
            // away.
            bool bAllIsFinished = true;
            foreach (var pair in transitionDictionary)
            {
                if (!pair.Value.IsFinished)
                {
                    bAllIsFinished = false;
                }
            }

            if (!bAllIsFinished)
            {
                return;
            }

            // Order matters here. The gradient is rebuilt from the new background and effect
            // colours, and the dictionary must be cleared before SpawBlob adds the same positions
            // again.
            backgroundColor = new Color(effectColor);
            effectColor = new Color(IncreaseColor(effectColor, 0.01f)); // magnitude of change is 1 / 100
            CreateColorAtAllRadii(radius);
            transitionDictionary.Clear();
            SpawBlob();
        }

        #endregion //Public interface

        #region Utils
        /// <summary>
        /// Rotates the hue by increaseStep and wraps it once past 1, keeping saturation and value.
        /// Example: h = 0.995 with the default step gives 1.005, which is stored as 0.005.
        /// </summary>
        private Color IncreaseColor(Color toInrease, float increaseStep = 0.01f)
        {
            float h, s, v;
            ColorEx.ToHSV(new Color(toInrease), out h, out s, out v);
            h += increaseStep;
            if (h > 1)
            {
                h--;
            }
            return Color.FromHSV(h, s, v);
        }
        #endregion // Utils

        #region Blob operations
        private void SpawBlob()
        {
            // The centre uses integer division, so minX 0 and maxX 10 give x = 5.
            position = new Point((maxX + minX) / 2, (maxY + minY) / 2);

            for (int i = minX; i < maxX; i++)
                for (int j = minY; j < maxY; j++)
                {
                    // Only points strictly inside the square of side 2·radius around the centre
                    // take part. With centre 5 and radius 3, x runs from 3 to 7.
                    if (i > (position.X - radius) && i < (position.X + radius))
                        if (j > (position.Y - radius) && j < (position.Y + radius))
                        {
                            Point pointToAddToTransitions = new Point(i, j);
                            int distToPoint = (int)Ex.DistanceTo(position, pointToAddToTransitions);
                            // The square's corners lie farther away than radius, so they are
                            // clamped to the outermost gradient colour. Example: (3,3) is 2.83
                            // from (5,5), which truncates to index 2.
                            if (distToPoint >= radius)
                            {
                                distToPoint = radius - 1;
                            }
                            // Each pixel fades from the current background to its gradient colour
                            // with a step of 0.1f.
                            transitionDictionary.Add(pointToAddToTransitions, new ColorTransition(new Color(backgroundColor), new Color(colorAtRadius[distToPoint]), 0.1f));
                        }
                }
        }

        private Point GetRandomPoint()
        {
            // Upper bounds are exclusive, as Random.Next defines them.
            return new Point(rng.Next(minX, maxX), rng.Next(minY, maxY));
        }
        #endregion //Blob operations

        #region Color generation
        /// <summary>
        /// Fills colorAtRadius with maxRadius colours. It starts at the effect colour in index 0
        /// and steps in HSV towards the background, adding a fixed share of the difference per
        /// index.
        /// </summary>
        private void CreateColorAtAllRadii(int maxRadius = -1)
        {
            // Without a positive radius, the existing array is reused.
            if (maxRadius > 0)
            {
                colorAtRadius = new Color[maxRadius];
            }

            float hBegin, hEnd, h, sBegin, sEnd, s, vBegin, vEnd, v;

            ColorEx.ToHSV(backgroundColor, out hBegin, out sBegin, out vBegin);
            ColorEx.ToHSV(effectColor, out hEnd, out sEnd, out vEnd);
            h = hEnd;
            s = sEnd;
            v = vEnd;

            float deltaH = Math.Abs(hBegin - hEnd);
            float deltaS = Math.Abs(sBegin - sEnd);
            float deltaV = Math.Abs(vBegin - vEnd);

            float hPerStep = deltaH / maxRadius;
            float sPerStep = deltaS / maxRadius;
            float vPerStep = deltaV / maxRadius;

            if (hBegin < hEnd)
                hPerStep *= -1;

            // Example: with background hue 0.1, effect hue 0.9 and maxRadius 4, the step is 0.2.
            // It is negated to -0.2, then scaled by -0.2/0.8 to +0.05, so the hue runs 0.9, 0.95,
            // 1.0 and then wraps.
            if (deltaH > 0.5)
                hPerStep *= (deltaH - 1) / deltaH; // turn round and take the shorter way over the hue circle

            if (sBegin < sEnd)
                sPerStep *= -1;

            if (vBegin < vEnd)
                vPerStep *= -1;

            colorAtRadius[0] = effectColor;

            for (int i = 1; i < maxRadius; i++)
            {
                h += hPerStep;
                // A component that leaves [0,1] jumps to the opposite end instead of being
                // clamped.
                if (h < 0) h = 1;
                if (h > 1) h = 0;
                s += sPerStep;
                if (s < 0) s = 1;
                if (s > 1) s = 0;
                v += vPerStep;
                if (v < 0) v = 1;
                if (v > 1) v = 0;
                colorAtRadius[i] = Color.FromHSV(h, s, v);
            }

            Ex.Output("Created {0} colors", colorAtRadius.Length, false);
        }

        #endregion //Color generation
    }
}
