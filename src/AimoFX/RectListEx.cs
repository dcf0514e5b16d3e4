using SimpleJSON;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace AimoFX
{
	/// <summary>
	/// This class is used to store collections of rectangles representing the keys for the layout template
	/// </summary>
	public class RectList : List<Rect>
	{
		public RectList() : base() { }
	}

	public static class RectListEx
	{
		/// <summary>
		/// Works in place and returns the same list. Every coordinate and size is truncated, so
		/// 10.9 becomes 10.
		/// </summary>
		public static RectList Resize(this RectList rects, double factor)
		{
			for (int i = 0; i < rects.Count; i++)
			{
				Rect r = new Rect(
					(int) (rects[i].X * factor),
					(int) (rects[i].Y * factor),
					(int) (rects[i].Width * factor),
					(int) (rects[i].Height * factor));
				rects[i] = r;
			}
			return rects;
		}

		/// <summary>
		/// Bubble sort in place. Neighbours whose tops differ by less than a third of the first
		/// one's height count as one row and order by Left, others by Top. Only neighbours are
		/// compared, so the result can depend on input order.
		/// </summary>
		public static RectList SortRectList(this RectList rects)
		{
			for (int i = rects.Count; i > 1; i--)
			{
				for (int j = 0; j < i - 1; j++)
				{
					if (IsClose(rects[j].Top, rects[j + 1].Top, rects[j].Height / 3))
					{
						// Side by side keys
						if (rects[j].Left > rects[j + 1].Left)
						{
							Rect helper = rects[j + 1];
							rects[j + 1] = rects[j];
							rects[j] = helper;
						}
					}
					else
					{
						// Below or Above Keys
						if (rects[j].Top > rects[j + 1].Top)
						{
							Rect helper = rects[j + 1];
							rects[j + 1] = rects[j];
							rects[j] = helper;
						}
					}
				}
			}
			return rects;
		}

		public static RectList ToRectList(this JSONArray jsonArray)
		{
			RectList rects = new RectList();
			foreach (JSONArray o in jsonArray)
			{
				rects.Add(o.ToRect());
			}
			return rects;
		}

		/// <summary>
		/// Converts a JSON array to a Rectangle
		/// </summary>
		/// <returns>The rectangle.</returns>
		/// <param name="rect">Rect.</param>
		public static Rect ToRect(this JSONArray rect)
		{
			// JSON order is [width, height, x, y], each read as an int.
			return new Rect(
				rect[2].AsInt,
				rect[3].AsInt,
				rect[0].AsInt,
				rect[1].AsInt);
		}

		public static Size GetOutlineSize(this RectList rects)
		{
			if (rects.Count < 1)
			{
				return new Size(0, 0);
			}
			if (rects.Count == 1)
			{
				Rect r = rects[0];
				return r.Size;
			}
			else
			{
				// Sorts the caller's list in place. Width runs from the first rect's Left to the
				// largest Right. For (0,0,10,10) and (20,30,10,10) the size is 30 by 40.
				RectList sorted = rects.SortRectList();
				Size size = new Size(0, 0);
				Rect topLeft = sorted[0];
				Rect bottomRight = sorted[sorted.Count - 1];
				size.Width += rects.Max(r => r.Right) - topLeft.Left;
				size.Height += bottomRight.Bottom - topLeft.Top;
				return size;
			}
		}

		public static Point GetOutlinePosition(this RectList rects)
		{
			if (rects.Count < 1)
			{
				return new Point(0, 0);
			}
			if (rects.Count == 1)
			{
				return new Point(rects[0].X, rects[0].Y);
			}
			else
			{
				RectList sorted = rects.SortRectList();
				// Also sorts in place and gives the first rect in sort order, not the lowest X and
				// Y.
				return sorted[0].TopLeft;
			}
		}

		/// <summary>
		/// Scales the rects by the ratio between the given sizes
		/// </summary>
		/// <param name="rects">rects scaled</param>
		/// <param name="newSize">which size rects should have?</param>
		/// <param name="oldSize">which size rects have now?</param>
		/// <returns>New layout</returns>
		public static RectList FitIntoSize(this RectList rects, Size newSize, Size oldSize)
		{
			// Calculate scale factor
			double widthRatio = newSize.Width/oldSize.Width;
			double heightRatio = newSize.Height/oldSize.Height;
			// The smaller ratio keeps both sides within newSize. Scaling happens in place.
			double factor = Math.Min(widthRatio, heightRatio);

			// Apply scale factor
			return rects.Resize(factor);
		}

		/// <summary>
		/// Shifts so the lowest X and lowest Y land on newPosition. maxSize and IsSorted are not
		/// read. Returns a new list, and throws on an empty one.
		/// </summary>
		public static RectList MoveIntoPosition(this RectList rects, Point newPosition, Size maxSize, bool IsSorted = true)
		{
			RectList returnRects = new RectList();
			Point offsets = new Point(
				                newPosition.X - rects.GetLowestX(),
				                newPosition.Y - rects.GetLowestY());

			for (int i = 0; i < rects.Count; i++)
			{
				Rect rect = rects[i];

				rect.X += offsets.X;
				rect.Y += offsets.Y;

				returnRects.Add(rect);
			}

			return returnRects;
		}

		#region Helper functions
		/// <summary>
		/// Returns wether a and b are sufficiently close in range thresh
		/// </summary>
		/// <returns><c>true</c>, if a and b are close, <c>false</c> otherwise.</returns>
		/// <param name="a">The first value.</param>
		/// <param name="b">The second value.</param>
		/// <param name="thresh">Thresh.</param>
		private static bool IsClose(double a, double b, double thresh)
		{
			// Strictly less, so a threshold of 0 is never close.
			return Math.Abs(a - b) < thresh;
		}

		public static double GetLowestX(this RectList rects)
		{
			double lowestX= rects[0].X;

			for (int i = 1; i < rects.Count; i++)
			{
				double currentX = rects[i].X;
				if(currentX < lowestX)
				{
					lowestX = currentX;
				}
			}

			return lowestX;
		}

		public static double GetLowestY(this RectList rects)
		{
			double lowestY = rects[0].Y;

			for (int i = 1; i < rects.Count; i++)
			{
				double currentY = rects[i].Y;
				if (currentY < lowestY)
				{
					lowestY = currentY;
				}
			}

			return lowestY;
		}
		#endregion
	}
}
