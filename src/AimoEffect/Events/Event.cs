using AimoFX;
using System;
using System.Collections.Generic;
using System.Windows;

namespace AimoEffect.Events
{
	/// <summary>
	/// Manages basic click impulse effect resulting in bouncy, throbby rings
	/// </summary>
	class ClickImpulseEventBouncy
	{
		//Variables for the Click impulse:
		private readonly int _TIME_TO_START_RETREATING = 400;
		private readonly int _TIME_TO_START_GROWING = 30;
		readonly int _TTL = 1000;
		int _MAXIMUM_CIRCLE_SIZE = 110;
		bool mouse;

		System.Threading.Mutex mut = new System.Threading.Mutex();

		double _THRESH = 10;
		float _CIRCLE_INCREMENT_STEP = 0.035f;
		float _CIRCLE_DECREMENT_STEP = 0.03f;

		/// <summary>
		/// Whether circles are growing (1), retreating (-1) or holding (0)
		/// </summary>
		int direction = 0;
		
		/// <summary>
		/// List of the circles
		/// </summary>
		RingList rings = null;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="pids">Device PIDs the effect is shown on</param>
		public ClickImpulseEventBouncy(string[] pids)
		{
			Logger.Write(Logger.Level.Info, "ClickImpulseEventBouncy");
			rings = new RingList();
			UpdatePIDs(pids);
		}

		public void UpdatePIDs(string[] pids)
		{
			// Mouse mode applies only when there is exactly one pid and it contains "2E27". That
			// mode uses a smaller threshold and finer steps.
			mouse = pids.Length == 1 && pids[0].Contains("2E27");
			var effectRc = Engine.GetSizeOfActualFrame(pids);
			_MAXIMUM_CIRCLE_SIZE = (int)(Math.Max(effectRc.Width, effectRc.Height) * 1.5);
			_THRESH = mouse ? 1.0 : 10;
			_CIRCLE_INCREMENT_STEP = mouse ? 0.01f : 0.035f;
			_CIRCLE_DECREMENT_STEP = mouse ? 0.015f : 0.03f;
		}

		/// <summary>
		/// Increases diameter of the circle with the specified number. Triggering ClickImpulse event.
		/// </summary>
		/// <param name="ledNum">Number of the led which sends event (starting with 1)</param>
		public void SendClick(int ledNum, int pid)
		{
			Point p = Engine.GetLedPoint(ledNum, pid);

			if (!rings.ContainsByPosition(p))
			{
				mut.WaitOne();
				rings.Add(new Ring(p, 0));
				mut.ReleaseMutex();
			}
			else
				rings.GetRingByPosition(p).Tick();
		}

		/// <summary>
		/// Updates all circles, retreat or grow them
		/// </summary>
		/// <returns>True, if all circles where deleted from the list.</returns>
		public bool Tick()
		{
			if (rings.Count <= 0) return true;

			for (int i = 0; i < rings.Count; i++)
			{
				Ring ring = rings[i];
				double d = DateTime.Now.Subtract(ring.LastCallTime).TotalMilliseconds;

				// This is the time since the ring's LastCallTime. Under 30 ms the ring grows, over
				// 400 ms it shrinks, and in between it holds. direction is recomputed per ring, so
				// it carries nothing from one ring to the next.
				if (d > _TIME_TO_START_RETREATING)
					direction = -1;
				else if (d < _TIME_TO_START_GROWING)
					direction = 1;
				else
					direction = 0;

				if (direction > 0)
				{
					// SizeFactor stays in [0,1]. Growing takes about 29 ticks (1/0.035), or 100 in
					// mouse mode. Shrinking takes about 34 ticks (1/0.03), or 67 in mouse mode.
					ring.SizeFactor += _CIRCLE_INCREMENT_STEP;
					ring.SizeFactor = Math.Min(ring.SizeFactor, 1.0f);
				}
				else if (direction < 0)
				{
					ring.SizeFactor -= _CIRCLE_DECREMENT_STEP;
					ring.SizeFactor = Math.Max(ring.SizeFactor, 0.0f);
				}

				ring.Diameter = Mathfx.Sinerp(0, _MAXIMUM_CIRCLE_SIZE, ring.SizeFactor);

				if (ring.Diameter <= 0)
				{
					ring.Diameter = 0;

					mut.WaitOne();
					rings.Remove(ring);
					mut.ReleaseMutex();
					// Step back so the ring that moved into slot i is not skipped.
					i--;

					if (rings.Count <= 0) break;
				}
			}

			return rings.Count <= 0;
		}

		/// <summary>
		/// Get color at the point.
		/// Color depends on all of rings on canvas.
		/// </summary>
		/// <param name="pt">The point</param>
		/// <param name="effectColorAtPt">EffectBuffer color at the point</param>
		/// <returns>Exact color</returns>
		public Color GetColorAtPoint(Point pt, Color effectColorAtPt, Color seedColor)
		{
			Color color = null;

			// Without a seed the colour is plain red and is not rotated. A seed's hue is turned
			// half a turn, e.g. 0.1 becomes 0.6.
			if (seedColor == null)
				color = new Color(1f, 0f, 0f, 1f);
			else
			{
				color = seedColor;
				float h, s, v;
				color.ToHSV(out h, out s, out v);
				h = (360 * h + 180) % 360 / 360;
				color = Color.FromHSV(h, s, v);
			}

			float alpha = 0.0f;
			float distAlpha = 0.0f;

			for (int i = 0; i < rings.Count; i++)
			{
				Ring ring = rings[i];
				if (ring != null)
				{
					if (mouse)
					{
						// Distance is floored at 0.1 so it is never zero as a divisor. Mouse mode
						// divides by 0.5 times the threshold, or 20 times it within 1 unit of the
						// LED.
						double dist = Math.Max(ring.Position.DistanceTo(pt), 0.1);
						double a = 0;

						if (dist < 1)
						{
							a = ring.Diameter / dist / (_THRESH * 20);
						}
						else
						{
							a = ring.Diameter / dist / (_THRESH * 0.5);
                        }

						double a2 = Math.Min(a, 1.0);
						distAlpha = alpha;
						// Keeps the largest alpha over all rings.
						alpha = (float)Math.Max(a2, distAlpha);
					}
					else
					{
						double dist = Math.Max(ring.Position.DistanceTo(pt), 0.1);
						double a = 0;

						if (dist < 1)
						{
							a = ring.Diameter / dist / (_THRESH * 10);
						}
						else
						{
							// Alpha is diameter / distance / threshold, with a divisor ten times
							// larger within 1 unit. Diameter 50 gives 0.5 at distance 10 and 1.0
							// at distance 0.5.
							a = ring.Diameter / dist / _THRESH;
						}

						double a2 = Math.Min(a, 1.0);
						distAlpha = alpha;
						alpha = (float)Math.Max(a2, distAlpha);
					}
				}
			}

			Color ringColor = new Color(color);
			ringColor.A = Mathfx.SinerpPow(0, 1.0f, alpha);

			// The effect colour gets the remaining alpha, so the two weights sum to 1.
			Color effColor = new Color(effectColorAtPt);
			effColor.A = 1 - ringColor.A;

			return Color.BlendByAlpha(ringColor, effColor).Saturate(0.5f, 0);
		}
	}


	/// <summary>
	/// Manages so called DPI effect.
	/// An effect triggered by the direction pad on gamepad and by mouse's feature "DPI"
	/// </summary>
	class DpiEvent
	{
		/// <summary>
		/// Band half-width: only points within 12 units of the nearest ring's radius are tinted.
		/// </summary>
		private const int _RINGWIDTH = 12;
		private const int _INCREMENT_STEP = 2;
		private const int _INACTIVE_TICK_MAXIMUM = 20;
		Point _MIDDLE_POINT = new Point(96, 60);

		int ringMaxSize = 30;
		int ringId = 0;
		List<DpiRing> rings;
		System.Threading.Mutex mut = new System.Threading.Mutex();

		/// <summary>
		/// Constructor
		/// </summary>
		public DpiEvent(string[] pids)
		{
			Logger.Write(Logger.Level.Info, "DpiEvent");
			rings = new List<DpiRing>();

			var effectRc = Engine.GetRectOfActualFrame(pids);
			// Rings span from the frame centre out to the larger frame side.
			ringMaxSize = (int)Math.Max(effectRc.Width, effectRc.Height);
			_MIDDLE_POINT = new Point(effectRc.Left + effectRc.Width / 2, effectRc.Top + effectRc.Height / 2);
		}

		public void UpdatePIDs(string[] pids)
		{
			var effectRc = Engine.GetRectOfActualFrame(pids);
			ringMaxSize = (int)Math.Max(effectRc.Width, effectRc.Height);
			_MIDDLE_POINT = new Point(effectRc.Left + effectRc.Width / 2, effectRc.Top + effectRc.Height / 2);
		}

		/// <summary>
		/// Start a ring animation.
		/// </summary>
		/// <param name="ringColor">Ring's color</param>
		/// <param name="dpiUp">If true, Dpi up event will be called. If false, Dpi down event will be called</param>
		public void Call(Color ringColor, bool dpiUp)
		{
			// Up rings start at size 1 and grow; down rings start at ringMaxSize and shrink.
			if (dpiUp)
			{
				Console.WriteLine("Adding up ring");
				mut.WaitOne();
				rings.Add(new DpiRing(ringId, 1, ringColor, true, 1));
				mut.ReleaseMutex();
			}
			else
			{
				Console.WriteLine("Adding down ring");
				
				mut.WaitOne();
				rings.Add(new DpiRing(ringId, ringMaxSize, ringColor, true, -1));
				mut.ReleaseMutex();
			}
			//the ring id is used to search the ring during the update
			//the id must increment so that no two rings will be the same id
			ringId++;
		}

		/// <summary>
		/// Update rings
		/// </summary>
		/// <returns>True, if all rings are deleted from the list.</returns>
		public bool Tick()
		{
			if (rings.Count == 0 || rings == null)
			{
				return true;
			}

			// using foreach or for will sometimes cause a "collection was modified" exception
			// so, only way is to use for and go through it backwards
			// using a mutex as well in the delete section further down because of a race condition in the for loop
			for (int i = rings.Count - 1; i >= 0; i--)
			{
				try
				{
					DpiRing ring = rings[i];
					//debug
					Console.WriteLine("ring[{0}].Size: {1}, active: {2}, direction: {3}", rings.Count, ring.Size, ring.IsActive, ring.Direction);

					// Size moves 2 per tick. A ring leaves the list once it passes ringMaxSize or
					// reaches 0. With a max of 30, an up ring goes 1, 3, …, 31 and is removed on
					// tick 15.
					ring.Size = ring.Size + (_INCREMENT_STEP * ring.Direction);
					if (ring.Size > ringMaxSize || ring.Size <= 0)
						ring.IsActive = false;

					if (!ring.IsActive)
					{
						mut.WaitOne();
						try
						{
							rings.Remove(ring);
						}
						catch (Exception)
						{
							Console.WriteLine("removing failed");
						}
						mut.ReleaseMutex();
					}
				}
				catch (ArgumentOutOfRangeException)
				{
					// An index past the end of the list ends the tick and reports all rings done.
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Get color at the point.
		/// Color depends on all of rings on canvas.
		/// </summary>
		/// <param name="pt">The point</param>
		/// <param name="effectColorAtPoint">EffectBuffer color at the point</param>
		/// <returns>Exact color</returns>
		public Color GetColorAtPoint(Point pt, Color effectColorAtPoint)
		{
			//find the closest ring to the point
			double closestDistance = _MIDDLE_POINT.DistanceTo(pt);
			// closestDistance starts at the point's distance to the centre. A ring is picked only
			// when the point lies nearer its circle than the centre; otherwise closestIdx stays
			// -1.
			int closestIdx = -1;
			for (int i = 0; i < rings.Count; i++)
			{
				double currDistance = rings[i].DistanceToRing(pt, _MIDDLE_POINT);
				if (currDistance < closestDistance)
				{
					closestDistance = currDistance;
					closestIdx = i;
				}
			}

			return GetColorAtDistance(closestDistance, effectColorAtPoint, closestIdx);
		}

		public Color GetColorAtDistance(double distance, Color effectColorAtPoint, int idx)
		{
			if (idx == -1 || distance > _RINGWIDTH)
				return effectColorAtPoint;

			Color ringColor = rings[idx].RingColor;

			float alpha = 1.0f;
			// _RINGWIDTH / 2 is integer 6, and at exactly 6 alpha stays 1. The outer falloff
			// cos(distance/12·π/2) gives 0.38 at 9 and 0 at 12.
			if (distance > _RINGWIDTH / 2)
			{
				alpha = (float)Math.Cos(distance / _RINGWIDTH * 0.5 * Math.PI);
			}
			else if (distance < _RINGWIDTH / 2)
			{
				alpha = (float)Math.Cos((_RINGWIDTH - (distance / _RINGWIDTH)) * 0.5 * Math.PI);
			}

			//this dims the ring when it is inactive
			alpha = alpha / rings[idx].InactiveTick;

			Color ringclr = new Color(ringColor);
			ringclr.A = alpha;

			Color effectColor = new Color(effectColorAtPoint);
			effectColor.A = 1 - ringclr.A;

			return Color.BlendByAlpha(ringclr, effectColor).Saturate(0.5f, 0);
		}

		object[] GetColliding(double distance)
		{
			return null;
		}
	}

	/// <summary>
	/// Contains info about DPI event rings
	/// </summary>
	class DpiRing
	{
		private readonly int id;
		private readonly int direction;
		public int Direction
		{
			get { return direction; }
		}
		public int Id
		{
			get { return id; }
		}

		private readonly Color ringColor;
		public Color RingColor
		{
			get { return ringColor; }
		}

		private int size;
		public int Size
		{
			get { return size; }
			set { size = value; }
		}

		private bool isActive;
		public bool IsActive
		{
			get { return isActive; }
			set { isActive = value; }
		}

		private int inactiveTick;
		public int InactiveTick
		{
			get { return inactiveTick; }
			set { inactiveTick = value; }
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="id">An unique ID of the ring</param>
		/// <param name="size">Size in pixels</param>
		/// <param name="ringColor">Color of the ring</param>
		/// <param name="isActive">True if the ring is starting to appear, False if it ended its animation</param>
		public DpiRing(int id, int size, Color ringColor, bool isActive, int direction)
		{
			this.InactiveTick = 1;
			this.id = id;
			this.Size = size;
			this.ringColor = ringColor;
			this.IsActive = isActive;

			this.direction = direction;
		}

		/// <summary>
		/// Calculates distance from the middle of the ring to the specified point
		/// </summary>
		public double DistanceToRing(Point pt, Point middlePoint)
		{
			// Distance from the point to the ring's circle: Size 10 and a point 7 from the centre
			// give 3.
			return Math.Abs(Size - pt.DistanceTo(middlePoint));
		}
	}


	/// <summary>
	/// Manages the effect triggered by Easyshift button on mice or Dashboard
	/// </summary>
	class EasyShiftEvent
	{
		private readonly int _RING_INCREASE = 1;
		private readonly int _TIME_TO_START_RETREATING = 50;
		private int ringMaxSize = 110;
		private int ringSize;
		private DateTime lastCallTime;
		private DateTime lastTickTime;
		private bool firstDeltaTime = true;
		private int direction = 1;
		private float fTotalTime = 0;

		Color eventColor;
		private readonly Color _OLD_COLOR = new Color(101, 195, 247, 255);
		private readonly Color _NEW_COLOR = new Color(50, 162, 219, 255);
		private Point easyShiftPosition = new Point(-1, -1);

		/// <summary>
		/// Constructor
		/// </summary>
		public EasyShiftEvent(string[] pids)
		{
			eventColor = new Color(255, 0, 0, 255);
			ringMaxSize = (int)Math.Max(Engine.GetSizeOfActualFrame(pids).Width, Engine.GetSizeOfActualFrame(pids).Height);
			// Step is a tenth of the larger frame side, at least 1. A side of 110 gives 11, so
			// growing to full size takes 10 ticks.
			_RING_INCREASE = Math.Max(1, ringMaxSize / 10);
		}

		/// <summary>
		/// Increases the ring size.
		/// </summary>
		/// <param name="ledNum">Number of the led which sends event</param>
		public void Call(int ledNum, int pid)
		{
			// (-1,-1) marks an unset position, so only the first call sets it; later calls just
			// refresh lastCallTime.
			if (easyShiftPosition.Equals(new Point(-1, -1)))
			{
				easyShiftPosition = Engine.GetLedPoint(ledNum, pid);
			}
			lastCallTime = DateTime.Now;
		}

		/// <summary>
		/// Update the ring
		/// </summary>
		/// <returns>True, if ring is totally transparent</returns>
		public bool Tick()
		{
			bool transp = false;

			TimeSpan ts = DateTime.Now.Subtract(lastCallTime);

			// More than 50 ms after the last call, the ring shrinks at twice the growth step, so
			// size 110 at step 11 empties in 5 ticks.
			if (ts.TotalMilliseconds > _TIME_TO_START_RETREATING)
			{
				ringSize = ringSize - (2 * _RING_INCREASE);
				if (ringSize <= 0)
				{
					ringSize = 0;
					transp = true;
				}
			}
			else
				ringSize = Math.Min(ringSize + _RING_INCREASE, ringMaxSize);

			return transp;
		}

		/// <summary>
		/// Get color at the point.
		/// </summary>
		/// <param name="pt">The point</param>
		/// <param name="effectColorAtPoint">EffectBuffer color at the point</param>
		/// <returns>Exact color</returns>
		public Color GetColorAtPoint(Point pt, Color effectColorAtPoint)
		{
			return GetColorAtDistance(easyShiftPosition.DistanceTo(pt), effectColorAtPoint);
		}

		private float GetDeltaTimeF()
		{
			if (firstDeltaTime)
			{
				firstDeltaTime = false;
				lastTickTime = DateTime.Now;
			}

			float fDeltaTime = (float)DateTime.Now.Subtract(lastTickTime).TotalMilliseconds;
			lastTickTime = DateTime.Now;

			return fDeltaTime;
		}

		private Color GetColorAtDistance(double distance, Color effectColorAtPoint)
		{
			float alpha = 0.0f;

			if (distance < ringSize)
			{
				// distance < ringSize implies ringSize > 0. Alpha goes from 1 at the centre to 0
				// at the edge.
				alpha = (float)Math.Cos(distance / ringSize * 0.5 * Math.PI);

				Color ringColor = new Color(eventColor);
				ringColor.A = alpha;

				Color effectColor = new Color(effectColorAtPoint);
				effectColor.A = 1 - alpha;

				return Color.BlendByAlpha(ringColor, effectColor).Saturate(0.5f, 0);
			}

			return effectColorAtPoint;
		}
	}

	/// <summary>
	/// Nice throbby ring effect for easyshift
	/// </summary>
	class EasyShiftEventBouncy
	{
		//Variables for the EasyShift Effect:
		private readonly float TTL_INCREASING = 500;
		private readonly float TTL_DECREASING = 500;

        private readonly Color _EVENT_COLOR = new Color(50, 162, 219, 255);
		private Point ptEasyShiftPosition = new Point(-1, -1);

		private int _CIRCLE_MAXIMUM_SIZE;
		private int iDiameter = 0;
		private int iDirection = 1;
		/// <summary>
		/// The last time this was active
		/// </summary>
		private DateTime dtLastTickTime = DateTime.Now;
		private DateTime dtLastCallTime = DateTime.Now;

		/// <summary>
		/// If its the first time calculating time since last frame
		/// </summary>
		private bool bFirstDeltaTime = true;
		/// <summary>
		/// How much time has passed since ring has been visible
		/// </summary>
		private float fPassedTimeTotal = 0.0f;

        /// <summary>
        /// If the ring has been called
        /// </summary>
        private bool bCalled = false;

		/// <summary>
		/// Constructor
		/// </summary>
		public EasyShiftEventBouncy(string[] pids)
		{
			Logger.Write(Logger.Level.Info, "EasyShiftEventBouncy");
			_CIRCLE_MAXIMUM_SIZE = (int)Math.Max(Engine.GetSizeOfActualFrame(pids).Width, Engine.GetSizeOfActualFrame(pids).Height);
		}

		public void UpdatePIDs(string[] pids)
		{
			_CIRCLE_MAXIMUM_SIZE = (int)Math.Max(Engine.GetSizeOfActualFrame(pids).Width, Engine.GetSizeOfActualFrame(pids).Height);
		}

		/// <summary>
		/// Increases the ring size.
		/// </summary>
		/// <param name="ledNum">Number of the led which sends event</param>
		public void Call(int ledNum, int pid, byte speed)
		{
            // Each call restarts the phase clock. Any speed above 0 grows the ring; 0 shrinks it.
            if (speed > 0)
            {
                iDirection = 1;
                fPassedTimeTotal = 0.0f;
            }
            else
            {
                iDirection = -1;
                fPassedTimeTotal = 0.0f;
            }
			// Only the first call fixes the position.
			if (ptEasyShiftPosition.Equals(new Point(-1, -1)))
			{
				ptEasyShiftPosition = Engine.GetLedPoint(ledNum, pid);
			}
		}

		/// <summary>
		/// Update the diameter and check if ring should still be active
		/// </summary>
		/// <returns>True if the circle has finished its animation</returns>
		public bool Tick()
		{
			// Calculate passed time
			fPassedTimeTotal += GetDeltaTimeF();

			// Calculate the diameter size to be drawn
			if (iDirection > 0)
			{
				// Hermite runs over 500 ms with the ratio clamped at 1, so the ring stays at full
				// size after growing.
				iDiameter = (int)Mathfx.Hermite(0, _CIRCLE_MAXIMUM_SIZE, Math.Min(1.0f, fPassedTimeTotal / TTL_INCREASING));
			}
			else
			{
                iDiameter = (int)Mathfx.Hermite(_CIRCLE_MAXIMUM_SIZE, 0, Math.Min(1.0f, fPassedTimeTotal / TTL_INCREASING));

				// Circle has finished its animation
				if (iDiameter <= 0)
				{
					fPassedTimeTotal = 0.0f; // Reset time
					bFirstDeltaTime = true; // Restart time functionality
					return true; // Circle has reached end of animation
				}
			}
			return false;
		}

		/// <summary>
		/// Get color at the point.
		/// </summary>
		/// <param name="pt">The point</param>
		/// <param name="effectColorAtPoint">EffectBuffer color at the point</param>
		/// <returns>Exact color</returns>
		public Color GetColorAtPoint(Point pt, Color effectColorAtPoint)
		{
			return GetColorAtDistance(ptEasyShiftPosition.DistanceTo(pt), effectColorAtPoint);
		}

		/// <summary>
		/// Calculate color at point based on distance to ring's middle
		/// </summary>
		private Color GetColorAtDistance(double distance, Color effectColorAtPoint)
		{
			float alpha = 0.0f;

			// iDiameter > 0 here, and alpha falls from 1 at the centre to 0 at the edge.
			if (distance < iDiameter)
			{
				alpha = (float)Math.Cos(distance / iDiameter * 0.5 * Math.PI);

                Color ringColor = new Color(_EVENT_COLOR);
				ringColor.A = alpha;

				Color effectColor = new Color(effectColorAtPoint);
				effectColor.A = 1 - alpha;

				return Color.BlendByAlpha(ringColor, effectColor).Saturate(0.5f, 0);
			}

			return effectColorAtPoint;
		}

		/// <summary>
		/// Calculate time since last frame
		/// </summary>
		/// <returns>Milliseconds since the previous call</returns>
		private float GetDeltaTimeF()
		{
			// The first call after a reset returns about zero.
			if (bFirstDeltaTime)
			{
				bFirstDeltaTime = false;
				dtLastTickTime = DateTime.Now;
			}

			float fDeltaTime = (float)DateTime.Now.Subtract(dtLastTickTime).TotalMilliseconds;
			dtLastTickTime = DateTime.Now;

			return fDeltaTime;
		}
	}


	/// <summary>
	/// Manages mouse "scroll" effect
	/// </summary>
	class ScrollEvent
	{
		int xChange;
		int yChange;
		readonly Size maxSize;

		/// <summary>
		/// Constructor
		/// </summary>
		public ScrollEvent(Size maxSize)
		{
			this.maxSize = maxSize;
		}

		/// <summary>
		/// Send Scroll event
		/// </summary>
		/// <param name="direction">Scroll direction; odd values scroll vertically, even values horizontally</param>
		public void SendScroll(int direction)
		{
			//scroll up or down
			if (direction % 2 != 0)
			{
				// Each call moves one unit, and the offsets accumulate; nothing here resets them.
				// Direction 0 counts as even and moves x by -1.
				if (direction > 0)
				{
					yChange += 1;
				}
				else
				{
					yChange -= 1;
				}
			}
			//scroll right or left
			else
			{
				if (direction > 0)
				{
					xChange += 1;
				}
				else
				{
					xChange -= 1;
				}
			}
		}

		/// <summary>
		/// Calculates new point by applying the change which results from scrolling
		/// </summary>
		/// <param name="oldPoint">Original point</param>
		/// <returns>Changed point</returns>
		public Point GetNewPoint(Point oldPoint)
		{
			return new Point(oldPoint.X + xChange, oldPoint.Y + yChange);
		}
	}
}
