/*
 * Records DPI ring events. Each Call starts a new ring of size 1 and remembers its colour.
 */
#region Includes
using System.Collections.Generic;
using System.Windows;
using AimoFX;
#endregion // Includes

namespace AimoEffect
{
    class DpiEvent
    {
        #region Variables
        private List<int> ringSizes = new List<int>();
        private Dictionary<int, Color> ringColors = new Dictionary<int, Color>();
        private readonly Point _MIDDLE_POINT = new Point(96, 54);
        
        private const int _RINDWIDTH = 5;
        #endregion //Variables
        #region Construction

        public DpiEvent()
        { 
        }
        #endregion //Construction

        #region Interface
        public void Call(Color ringColor)
        {
            this.ringSizes.Add(1);
            // The colour is keyed by the ring's index in ringSizes, so keys run 0, 1, 2 in call
            // order.
            this.ringColors.Add(this.ringSizes.Count - 1, ringColor);
        }
        #endregion //Interface
    }
}
