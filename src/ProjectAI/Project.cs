/*
 * Base for AI projects that ships are assigned to. The agents list is a BiDirectionalList tied to
 * this project. It is given a callback that sets a ship's AiProject, plus hooks that subscribe and
 * unsubscribe its OnPropertyChange to the ship's project-change event. Subclasses supply
 * completion, per-frame update, debug drawing and per-ship scoring.
 */
using System;
using System.Linq;
using LORVEVEX.GalaxyView;
using LORVEVEX.Utility.Collections;
using UnityEngine;
// ReSharper disable InconsistentNaming

namespace LORVEVEX.ProjectAI {
    [Serializable]
    public abstract class Project {
        [SerializeField] protected readonly BiDirectionalList<ShipToken, Project> agents;
        
        public BiDirectionalList<ShipToken, Project> Agents => agents;

        protected Project() {
            agents = new BiDirectionalList<ShipToken, Project>(this, 
                (i, o) => i.AiProject = o, 
                i => i.RaiseProjectChangeEvent += agents.OnPropertyChange, 
                i => i.RaiseProjectChangeEvent -= agents.OnPropertyChange
            );
        }
        
        public abstract bool IsComplete();
        public abstract void Update();
        public abstract void DebugDraw();

        /// <summary>
        /// Averages agent x and z with y fixed at 0, and throws when no agents are assigned.
        /// </summary>
        public Vector3 GetGeometricCenter() {
            if (!agents.Any()) {
                throw new InvalidOperationException("Geometric center makes no sense with no ships");
            }
            return  new Vector3(agents.Average(a => a.transform.position.x), 0, agents.Average(a => a.transform.position.z));
        }

        public abstract float ScoreFor(ShipToken ship, int myPriority);
    }
}
