/*
 * Adds position lookups to a list of rings; each lookup is a linear scan using exact Point
 * equality.
 */
using System.Collections.Generic;
using System.Windows;

namespace AimoEffect
{
    class RingList : List<Ring>
    {
        public bool ContainsByPosition(Ring item)
        {
            foreach (var ring in this)
            {
                if (ring.Position == item.Position)
                    return true;
            }

            return false;
        }

        public bool ContainsByPosition(Point position)
        {
            foreach (var ring in this)
            {
                if (ring.Position == position)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Returns the first ring at exactly that position, or null when none matches.
        /// </summary>
        public Ring GetRingByPosition(Point position)
        {
            foreach (var ring in this)
            {
                if (ring.Position == position)
                    return ring;
            }

            return null;
        }
    }
}
