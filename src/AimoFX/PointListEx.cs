/*
 * Reads point lists from JSON arrays of [x, y] pairs, scales them to fit a new size, shifts them
 * by an offset, and finds their bounds and centering offsets. Each transform returns a new
 * PointList and leaves its input unchanged. The bound and centering methods read element 0 first,
 * so they need a non-empty list.
 */
using System;
using System.Windows;
using System.Collections.Generic;
using System.Linq;
using SimpleJSON;

namespace AimoFX {
	public class PointList : List <Point> {
		public PointList () {}

	}

	public static class PointListEx {
		public static PointList Clone(this PointList other) {
			PointList clone = new PointList ();
			for (int i = 0; i < other.Count; i ++) {
				clone.Add (other[i]);
			}
			return clone;
		}
		public static PointList ToPointList(this JSONArray jsonArr) {
			PointList points = new PointList ();
			// Each element is read as an [x, y] array; entries past index 1 are ignored.
			foreach (JSONArray pt in jsonArr) {
				points.Add (new Point (pt [0].AsDouble, pt [1].AsDouble));
			}
			return points;
		}

		static PointList Resize(this PointList points, double factor) {
				PointList resized = new PointList ();
				for (int i = 0; i < points.Count; i++) {
					Point oldPoint = points [i];
					// The int cast truncates toward zero, e.g. X 7 with factor 1.5 gives 10.5 and
					// then 10.
					Point newPoint = new Point ((int)(oldPoint.X * factor), (int)(oldPoint.Y * factor));
					resized.Add (newPoint);
				}

				return resized;
		}

		public static PointList FitIntoSize (this PointList points, Size newSize, Size oldSize, bool isPartial) {
			double scaleW, scaleH;
			scaleW = newSize.Width / oldSize.Width;
			scaleH = newSize.Height / oldSize.Height;
			// Uses the width ratio for landscape sources or partial fits, otherwise the height
			// ratio: old 800x600 into 400x400 scales by 0.5, and so does old 600x800.
			if (oldSize.Width > oldSize.Height | isPartial) {
				return points.Resize (scaleW);
			} else {
				return points.Resize (scaleH);
			}
		}

		public static double GetLowestX(this PointList points) {
			double retVal = points [0].X;
			for (int i = 1; i < points.Count; i++) {
				double val = points [i].X;
				if (val < retVal)
					retVal = val;
			}
			return retVal;
		}
		public static double GetLowestY(this PointList points) {
			double retVal = points [0].Y;
			for (int i = 1; i < points.Count; i++) {
				double val = points [i].Y;
				if (val < retVal)
					retVal = val;
			}
			return retVal;
		}
		public static double GetHighestX(this PointList points) {
			double retVal = points[0].X;
			for (int i = 1; i < points.Count; i++) {
				double val = points [i].X;
				if (val > retVal) {
					retVal = val;
				}
			}
			return retVal;	
		}
		public static double GetHighestY(this PointList points) {
			double retVal = points [0].Y;
			for (int i = 1; i < points.Count; i++) {
				double val = points [i].Y;
				if (val > retVal) {
					retVal = val;
				}
			}
			return retVal;	
		}
		public static PointList MoveIntoPosition(this PointList points, Point newPosition) {
			PointList newPoints = new PointList ();
			Point offsetPoint = new Point(newPosition.X != 0 ? newPosition.X : 0d,
				newPosition.Y != 0 ? newPosition.Y : 0d);
			for (int i = 0; i < points.Count; i++) {
				// Point is a struct, so editing this copy leaves the source list untouched.
				Point last = points [i];
				last.X += offsetPoint.X;
				last.Y += offsetPoint.Y;
				newPoints.Add (last);
			}
			return newPoints;
		}
		public static double GetYOffsetToCenter (this PointList points, double maxY) {
			double highestY = points.GetHighestY ();
			// For example, maxY 100 and highest Y 61 give 19.5, which Math.Round turns into 20
			// (midpoints go to the even number). The result centers the points only when their
			// lowest Y is 0.
			return Math.Round ((maxY - highestY) / 2d);
		}
		public static double GetXOffsetToCenter(this PointList points, double maxX) {
			double highestX = points.GetHighestX ();
			return Math.Round ((maxX - highestX) / 2d);
		}
	}
}
