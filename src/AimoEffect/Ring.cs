/*
 * Holds one click ring's position, diameter and timing for ClickImpulseEvent. Diameter is the
 * stored size and Radius is derived from it. Tick adds the milliseconds since LastCallTime to
 * TimeAlive and then refreshes LastCallTime, the timestamp the click event uses to decide when a
 * ring grows and when it shrinks.
 */
using System;
using System.Windows;
using AimoFX;

namespace AimoEffect
{
    class Ring : IComparable<Ring>
    {
        Point position;
        double radius = 0;
        double diameter = 0;

        double fTimeAlive = 0;
        float sizeFactor;
        DateTime lastCallTime;

        public double TimeAlive
        {
            get
            {
                return this.fTimeAlive;
            }
            set
            {
                this.fTimeAlive = value;
            }
        }

        public Point Position
        {
            get
            {
                return position;
            }
            set
            {
                position = value;
            }
        }

        public double Radius
        {
            get
            {
                // Derived from the diameter, so it always matches it; the setter below ignores
                // assignments.
                return diameter / 2;
            }
            private set
            {
            }
        }

        public double Diameter
        {
            get
            {
                return diameter;
            }
            set
            {
                // Keeps the radius field in step with the diameter.
                diameter = value;
                radius = value / 2;
            }
        }

        public DateTime LastCallTime
        {
            get
            {
                return lastCallTime;
            }
            set
            {
                lastCallTime = value;
            }
        }

 

        public float SizeFactor
        {
            get
            {
                return sizeFactor;
            }
            set
            {
                sizeFactor = value;
            }
        }



        public Ring()
        {
            this.Position = new System.Windows.Point(0, 0);
            this.Diameter = 0;
            this.LastCallTime = System.DateTime.Now;
        }

        public Ring(Point position, int diameter)
        {
            this.Position = position;
            this.Diameter = diameter;
            this.LastCallTime = System.DateTime.Now;
        }

        int IComparable<Ring>.CompareTo(Ring other)
        {
            // Orders rings by ascending diameter, so sorting a list puts the smallest ring first.
            if (other.Diameter > this.Diameter)
                return -1;

            if (other.Diameter == this.Diameter)
                return 0;

            return 1;
        }

        public void Tick()
        {
            // Each call adds the gap since the previous call; calls 40 ms apart add 40 to
            // TimeAlive.
            var elapsedTime = System.DateTime.Now.Subtract(LastCallTime).TotalMilliseconds;
            this.TimeAlive += elapsedTime;
            this.LastCallTime = System.DateTime.Now;
        }
    }


}
