/*
 * Clears every seen-tip record so tips can show again, but only in the editor. The reset runs on
 * Awake and again whenever performReset is ticked.
 */
using LORVEVEX.Common;
using UnityEngine;

namespace LORVEVEX.ShipHUD.ContextualHelp
{
    public class ResetContextualHelp : MonoBehaviour
    {
        [SerializeField] private bool performReset;
        
        private void Awake()
        {
            if (!Application.isEditor)
            {
                // Outside the editor the component is disabled, so Update never runs and no reset
                // happens.
                enabled = false;
            } 
            else
            {
                MelvoVexSettings.ResetContextualTips();
            }
        }

        private void Update()
        {
            if (performReset)
            {
                MelvoVexSettings.ResetContextualTips();
                // Clearing the flag makes each tick of the inspector box trigger exactly one
                // reset.
                performReset = false;
            }
        }
    }
}
