/*
 * Checks that JSON arrays convert into rects, points and an int matrix, then checks the RectList
 * and PointList geometry helpers against hand-computed values. The Rects and Points helpers pass
 * JSON text through SimpleJSON's parser into the AimoFX conversion methods.
 */
using System.Linq;
using System.Windows;
using AimoFX;
using SimpleJSON;
using Xunit;

namespace AimoEffect.Tests
{
    /// <summary>
    /// Layouts read from JSON as the engine reads them, and the geometry helpers of AimoFX
    /// </summary>
    public class LayoutTests
    {
        static RectList Rects(string json)
        {
            return JSON.Parse(json).AsArray.ToRectList();
        }

        static PointList Points(string json)
        {
            return JSON.Parse(json).AsArray.ToPointList();
        }

        [Fact]
        public void JsonToRectsPointsAndMatrix()
        {
            // JSON rect entries are ordered width, height, x, y, so [10, 20, 1, 2] becomes a rect
            // at (1, 2) sized 10 by 20.
            Assert.Equal(new[] { new Rect(1, 2, 10, 20), new Rect(5, 6, 3, 4) }, Rects("[[10, 20, 1, 2], [3, 4, 5, 6]]"));
            Assert.Equal(new Rect(7, 8, 5, 6), JSON.Parse("[5, 6, 7, 8]").AsArray.ToRect());
            Assert.Equal(new[] { new Point(1.5, 2), new Point(-3, 4.25) }, Points("[[1.5, 2], [-3, 4.25]]"));

            int[,] matrix = JSON.Parse("{\"m\": [[1, 2, 3], [4, 5, 6], [7, 8, 9]]}")["m"].AsArray.ToMatrix();
            // Cast reads the array row by row, so the outer JSON array fills the first index.
            Assert.Equal(new[] { 1, 2, 3, 4, 5, 6, 7, 8, 9 }, matrix.Cast<int>());
        }

        [Fact]
        public void RectListGeometry()
        {
            RectList keys = Rects("[[10, 10, 30, 12], [10, 10, 10, 12], [10, 10, 20, 0], [10, 10, 10, 0]]");

            // The expected order sorts by Y, then by X among equal Y.
            Assert.Equal(new[] { new Point(10, 0), new Point(20, 0), new Point(10, 12), new Point(30, 12) }, keys.SortRectList().Select(r => r.TopLeft));
            // The rects span x from 10 to 40 and y from 0 to 22, giving 30 by 22, with the corner
            // at the lowest x and y.
            Assert.Equal(new Size(30, 22), keys.GetOutlineSize());
            Assert.Equal(new Point(10, 0), keys.GetOutlinePosition());
            Assert.Equal(new Size(20, 20), Rects("[[10, 10, 0, 0], [10, 10, 10, 0], [10, 10, 0, 10]]").GetOutlineSize());
            Assert.Equal(new Size(10, 10), Rects("[[10, 10, 4, 4]]").GetOutlineSize());
            Assert.Equal(new Size(0, 0), new RectList().GetOutlineSize());

            RectList moved = keys.MoveIntoPosition(new Point(0, 1), new Size(48, 18));
            Assert.Equal(new[] { 0d, 1d }, new[] { moved.GetLowestX(), moved.GetLowestY() });
            // The rect at (30, 12), shifted by the same (-10, +1) that takes the outline corner to
            // (0, 1), lands at (20, 13).
            Assert.Equal(new Rect(20, 13, 10, 10), moved[3]);

            // 5 times 2.5 is 12.5 and 5 times 0.3 is 1.5, so the expected 12 and 1 show that
            // fractions are dropped.
            Assert.Equal(new Rect(12, 0, 12, 12), Rects("[[5, 5, 5, 0]]").Resize(2.5)[0]);
            Assert.Equal(new Rect(1, 0, 1, 1), Rects("[[5, 5, 5, 0]]").Resize(0.3)[0]);
            // The expected rect matches scaling by 0.1, the smaller of 30/100 and 10/100.
            Assert.Equal(new Rect(2, 1, 1, 1), Rects("[[10, 10, 20, 10]]").FitIntoSize(new Size(30, 10), new Size(100, 100))[0]);
        }

        [Fact]
        public void PointListGeometry()
        {
            PointList points = Points("[[4, 2], [10, 6], [7, 1]]");
            PointList clone = points.Clone();
            clone[0] = new Point(0, 0);

            // Writing to the clone leaves the source list unchanged.
            Assert.Equal(new Point(4, 2), points[0]);
            Assert.Equal(new[] { 4d, 1d, 10d, 6d }, new[] { points.GetLowestX(), points.GetLowestY(), points.GetHighestX(), points.GetHighestY() });
            // The point is added as an offset, so (4, 2) plus (2, 3) gives (6, 5).
            Assert.Equal(new Point(6, 5), points.MoveIntoPosition(new Point(2, 3))[0]);
            // Both match (size minus highest coordinate) / 2: (20 - 10) / 2 and (10 - 6) / 2.
            Assert.Equal(new[] { 5d, 2d }, new[] { points.GetXOffsetToCenter(20), points.GetYOffsetToCenter(10) });

            Assert.Equal(new Point(2, 1), points.FitIntoSize(new Size(10, 50), new Size(20, 10), false)[0]);
            Assert.Equal(new Point(16, 8), points.FitIntoSize(new Size(80, 10), new Size(20, 10), false)[0]);
            // Scaling by 100/400 turns (4, 2) into (1, 0.5), and the y is cut to 0. With the flag
            // set, the same call keeps (4, 2).
            Assert.Equal(new Point(1, 0), points.FitIntoSize(new Size(10, 100), new Size(10, 400), false)[0]);
            Assert.Equal(new Point(4, 2), points.FitIntoSize(new Size(10, 100), new Size(10, 400), true)[0]);
        }
    }
}
