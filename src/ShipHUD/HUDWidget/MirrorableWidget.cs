/*
 * A HUD widget that, while isMirrored is set, places itself in a named alternative layout at an
 * alternative position instead of the base Widget layout; DamageOverlay sets it for target
 * displays.
 */
using LORVEVEX.Common;
using UnityEngine;

namespace LORVEVEX.ShipHUD.HUDWidget {
    public class MirrorableWidget : Widget {
        public string alternativeLayoutName;
        public int alternativeLayoutPosition;

        public bool isMirrored = false;

        /// <summary>
        /// isMirrored is read at call time, so it must be set before addSelfToLayout runs.
        /// </summary>
        protected override int getLayoutPosition() {
            if(!isMirrored)
            {
                return layoutPosition;
            }

            return alternativeLayoutPosition;
        }

        public override void addSelfToLayout() {
            if(isMirrored) {
                addToLayout(this.transform, alternativeLayoutName, alternativeLayoutPosition);    
            }
            else {
                base.addSelfToLayout();
            }
        }
    }
}
