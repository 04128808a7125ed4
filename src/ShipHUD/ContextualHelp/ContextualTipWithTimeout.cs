/*
 * Makes a tip's disappearance purely time based: it counts as done once secondsToLive seconds of
 * Time.time have passed since appearTime.
 */
using UnityEngine;

namespace LORVEVEX.ShipHUD.ContextualHelp
{
    public abstract class ContextualTipWithTimeout : ContextualTip
    {
        [SerializeField] private float secondsToLive;

        protected override bool DisappearCondition()
        {
            return Time.time - appearTime >= secondsToLive;
        }
    }
}
