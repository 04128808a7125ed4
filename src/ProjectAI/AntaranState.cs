/*
 * Holds the Antaran AI's shared data (ships, the patrol project queue, scanner stations and three
 * zone polygons) and drives the AI every frame. Start creates the AntaranIntelligence that Update
 * depends on. Each Update drops completed projects, lets the intelligence re-score and refill the
 * queue, assigns each remaining ship to its best-scoring project, then updates and draws every
 * project.
 */
using System.Collections.Generic;
using System.Linq;
using LORVEVEX.GalaxyView;
using LORVEVEX.Utility;
using LORVEVEX.Utility.Linq;
using UnityEngine;
using UnityExtensions;

namespace LORVEVEX.ProjectAI {
    public class AntaranState : MonoBehaviour {
        [SerializeField] private List<ShipToken> myShips;
        [SerializeField] private PriorityQueue<PatrolProject> projects;
        [SerializeField] private List<ScannerStation> scannerStations;

        [SerializeField] private ZonePolygon coreZone;
        [SerializeField] private ZonePolygon interiorZone;
        [SerializeField] private ZonePolygon frontierZone;

        /// <summary>
        /// A new array is built on each access, always in the order core, interior, frontier.
        /// </summary>
        public ZonePolygon[] AllZones => new[] {coreZone, interiorZone, frontierZone};
        

        public List<ScannerStation> ScannerStations => scannerStations;
        
        public PriorityQueue<PatrolProject> Projects => projects;

        public AntaranIntelligence Intel => intel;

        private AntaranIntelligence intel;

        private void Start() {
            intel = new AntaranIntelligence(this);
        }

        private void Update() {
            // cleanup completed projects
            projects.Where(p => p.IsComplete()).ForEach(p => projects.Remove(p));
            
            intel.UpdatePatrolProjects();
            
            AssignShipsToProjects();

            projects.ForEach(p => {
                p.Update();
                p.DebugDraw();
            });
        }

        private void AssignShipsToProjects() {
            myShips.RemoveAll(s => s.IsDestroyed);
            foreach (var ship in myShips) {
                // Each ship takes the project with the highest ScoreFor given that project's queue
                // priority. This runs after the refill, and the stable ordering means a tie goes
                // to the earlier project in ToList.
                ship.AiProject = (from pair in projects.ToList.Select(p => new KeyValuePair<Project, float>(p, p.ScoreFor(ship, projects.PriorityOf(p)))) orderby pair.Value descending select pair).First().Key;
            }
        }

    }
}
