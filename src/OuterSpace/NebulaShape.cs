/*
 * Turns a quad mesh of stacked closed rings, one per integer local z level, into a linked node
 * graph. It uses that graph to find the nearest surface point and to test whether a point is
 * inside. Start reads the MeshCollider's quads and links the corners of each quad that spans two
 * levels. It then sorts every node's links into Up, Down and two same-level neighbours, and walks
 * the bottom ring and each column above it to set Prev and Next. A query picks the nearest level
 * and ring node, then refines over the up to four quads around that node. Trigger events are
 * forwarded to the parent Nebula.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using LORVEVEX.UnityExtensions;
using UnityEngine;

namespace LORVEVEX.OuterSpace
{
    [RequireComponent(typeof(MeshCollider))]
    public class NebulaShape : MonoBehaviour
    {
        private MeshCollider meshCollider;
        /// <summary>
        /// Holds one node per integer level: the first node, in vertex-index order, whose truncated
        /// z gives that level. Ring walks and level lookups start from it.
        /// </summary>
        private readonly Dictionary<int, Node> verticesByZLevel = new Dictionary<int, Node>();
        /// <summary>
        /// The largest and smallest vertex distance from the local origin, times localScale.x,
        /// gathered while reading quads. IsPointInside uses them as quick outside and inside
        /// cutoffs.
        /// </summary>
        private float farthestPointDistance;
        private float closestPointDistance;

        /// <summary>
        /// This counter belongs to each shape, so node ids, and with them Node equality, are unique
        /// only within one shape.
        /// </summary>
        private int nextNodeId = 0;

        public Dictionary<int, Node> VerticesByZLevel => verticesByZLevel;
        public float FarthestPointDistance => farthestPointDistance;

        private Nebula nebula;

        /// <summary>
        /// Set only after the graph and level map are built, because Start registers the shape
        /// before building them.
        /// </summary>
        private bool isReady;
        public bool IsReady => isReady;
        public Nebula Nebula => nebula;

        private Bounds bounds;
        public Bounds Bounds => bounds;

        [SerializeField] private bool isDebug;

        private void Start()
        {
            Utility.EntityManagers.Instance.nebulaShapes.Register(this);

            nebula = GetComponentInParent<Nebula>();
            meshCollider = GetComponent<MeshCollider>();
            verticesByZLevel.Clear();
            farthestPointDistance = 0f;
            closestPointDistance = float.MaxValue;

            var vertices = meshCollider.sharedMesh.vertices;
            var nodes = BuildSegmentedMeshGraphFromQuads(vertices);
            BuildVerticesByZLevel(nodes);

            isReady = true;

            if (isDebug)
            {
                StartCoroutine(DebugDrawCoroutine());
            }
        }

        private void OnDestroy()
        {
            if (Utility.EntityManagers.Instance != null)
            {
                Utility.EntityManagers.Instance.nebulaShapes.Unregister(this);
            }
        }

        /// <summary>
        /// The shape passes itself so the Nebula can bind a new InsideNebula tracker to this
        /// particular shape.
        /// </summary>
        private void OnTriggerEnter(Collider other)
        {
            nebula.TriggerEnter(other, this);
        }

        private void OnTriggerExit(Collider other)
        {
            nebula.TriggerExit(other);
        }

        /// <summary>
        /// Compares only z, so this returns the root node of the nearest level, not the vertex
        /// nearest in space.
        /// </summary>
        public Node FindClosestNodeByZLevel(Vector3 worldPosition)
        {
            var localPosition = transform.InverseTransformPoint(worldPosition);
            return VerticesByZLevel.Values.OrderBy(n => Mathf.Abs(n.Vertex.z - localPosition.z)).First();
        }

        /// <summary>
        /// A point farther than any scaled vertex distance is outside, and one nearer than every
        /// vertex is inside, without a surface search. In between, it is inside when its
        /// transform.DistanceTo value is no larger than that of its nearest surface point.
        /// </summary>
        public bool IsPointInside(Vector3 worldPosition)
        {
            var distToPoint = transform.DistanceTo(worldPosition);

            if (distToPoint > farthestPointDistance)
            {
                return false; // outside
            }

            if (distToPoint < closestPointDistance)
            {
                return true; // inside
            }

            return distToPoint <= transform.DistanceTo(FindClosestSurfacePoint(worldPosition).Point);
        }

        public PointWithDistance FindClosestSurfacePoint(Vector3 worldPosition)
        {
            var localPosition = transform.InverseTransformPoint(worldPosition);

            // The search runs in local space: first the level, then the nearest vertex on that
            // ring by a full ring walk.
            var currentNode = FindClosestNode(GetTargetLevel(localPosition), localPosition);

            if (isDebug)
            {
                Debug.DrawLine(transform.TransformPoint(currentNode.Prev.Vertex), transform.TransformPoint(currentNode.Vertex), Color.green);
                Debug.DrawLine(transform.TransformPoint(currentNode.Next.Vertex), transform.TransformPoint(currentNode.Vertex), Color.green);
                
                if (currentNode.Up != null)
                {
                    Debug.DrawLine(transform.TransformPoint(currentNode.Up.Vertex), transform.TransformPoint(currentNode.Vertex), Color.yellow);
                }
                if (currentNode.Down != null)
                {
                    Debug.DrawLine(transform.TransformPoint(currentNode.Down.Vertex), transform.TransformPoint(currentNode.Vertex), Color.yellow);
                }
            }

            // The chosen node is shared by up to four quads, two with the ring below and two with
            // the ring above, each formed with the previous or next column. Bottom-ring nodes have
            // no Down and top-ring nodes have no Up, so only two quads are tested there. The
            // corner order is lower-previous, lower-next, upper-next, upper-previous.
            var quadsToTest = new LinkedList<Vector3[]>();

            if (currentNode.Down != null)
            {
                quadsToTest.AddLast(new[]{currentNode.Prev.Down.Vertex, currentNode.Down.Vertex, currentNode.Vertex, currentNode.Prev.Vertex});
                quadsToTest.AddLast(new[]{currentNode.Down.Vertex, currentNode.Down.Next.Vertex, currentNode.Next.Vertex, currentNode.Vertex});
            }

            if (currentNode.Up != null)
            {
                quadsToTest.AddLast(new[]{currentNode.Prev.Vertex, currentNode.Vertex, currentNode.Up.Vertex, currentNode.Prev.Up.Vertex});
                quadsToTest.AddLast(new[]{currentNode.Vertex, currentNode.Next.Vertex, currentNode.Next.Up.Vertex, currentNode.Up.Vertex});
            }

            // The quad with the smallest local distance wins, and TransformedWith converts its
            // point and distance to world space.
            return quadsToTest.Select(q => FindClosestDistanceOnPlane(q, localPosition)).OrderBy(pwd => pwd.Distance).First().TransformedWith(transform);
        }

        /// <summary>
        /// Approximates the nearest point on a quad by repeated subdivision. Each pass splits the
        /// quad at its edge midpoints into four quarters and estimates each quarter's centre as the
        /// midpoint of two adjacent edge midpoints. It keeps the quarter whose centre is nearest
        /// the target, so the search follows one branch only.
        /// </summary>
        private PointWithDistance FindClosestDistanceOnPlane(Vector3[] pointsABCD, Vector3 target)
        {
            Vector3 p1 = pointsABCD[0];
            Vector3 p2 = pointsABCD[1];
            Vector3 p3 = pointsABCD[2];
            Vector3 p4 = pointsABCD[3];

            Vector3 middle;

            int iter = 0;
            float distToTarget;
            do
            {
                iter++;

                if (isDebug)
                {
                    Debug.DrawLine(Tr(p1), Tr(p2), Color.red);
                    Debug.DrawLine(Tr(p2), Tr(p3), Color.red);
                    Debug.DrawLine(Tr(p3), Tr(p4), Color.red);
                    Debug.DrawLine(Tr(p4), Tr(p1), Color.red);
                }

                var v13 = p4 - p1;
                var v24 = p3 - p2;
                var v34 = p4 - p3;
                var v12 = p2 - p1;

                // middleLeft lies on edge p2–p3 and middleRight on edge p4–p1, and middle works
                // out to the midpoint of diagonal p2–p4.
                var middleDown = p1 + v12 / 2f;
                var middleUp = p3 + v34 / 2f;
                var middleLeft = p2 + v24 / 2f;
                var middleRight = p1 + v13 / 2f;

                middle = middleRight + v12 / 2f;

                // Debug only: every fourth pass outlines one quarter, chosen by the current
                // unscaled second modulo 4.
                if (isDebug && iter % 4 == 0)
                {
                    var index = Mathf.FloorToInt(Time.unscaledTime % 4);
                    Vector3 pa, pb, pc, pd;
                    if (index == 0) (pa, pb, pc, pd) = (p1, middleDown, middle, middleRight);
                    else if (index == 1) (pa, pb, pc, pd) = (middleDown, p2, middleLeft, middle);
                    else if (index == 2) (pa, pb, pc, pd) = (middle, middleLeft, p3, middleUp);
                    else  (pa, pb, pc, pd) = (middleRight, middle, middleUp, p4);
                    
                    Debug.DrawLine(Tr(pa), Tr(pb), Color.magenta);
                    Debug.DrawLine(Tr(pb), Tr(pc), Color.green);
                    Debug.DrawLine(Tr(pc), Tr(pd), Color.yellow);
                    Debug.DrawLine(Tr(pd), Tr(pa), Color.blue);
                }

                // c1 to c4 lie in the quarters at corners p4, p3, p2 and p1, in that order. Each
                // branch below keeps that corner and moves the other three to the matching
                // midpoints.
                var c1 = middleRight + (middleUp - middleRight) / 2f;
                var c2 = middleUp + (middleLeft - middleUp) / 2f;
                var c3 = middleDown + (middleLeft - middleDown) / 2f;
                var c4 = middleRight + (middleDown - middleRight) / 2f;

                var d1 = Vector3.Distance(c1, target);
                var d2 = Vector3.Distance(c2, target);
                var d3 = Vector3.Distance(c3, target);
                var d4 = Vector3.Distance(c4, target);

                distToTarget = Mathf.Min(Mathf.Min(d1, d2), Mathf.Min(d3, d4));

                // Exact float comparison works because distToTarget is one of d1 to d4. Ties go to
                // the first match in the order d1, d2, d3, d4.
                if (distToTarget.Equals(d1))
                {
                    p1 = middleRight;
                    p2 = middle;
                    p3 = middleUp;
                } else if (distToTarget.Equals(d2))
                {
                    p1 = middle;
                    p2 = middleLeft;
                    p4 = middleUp;
                } else if (distToTarget.Equals(d3))
                {
                    p1 = middleDown;
                    p3 = middleLeft;
                    p4 = middle;
                }
                else // d4
                {
                    p2 = middleDown;
                    p3 = middle;
                    p4 = middleRight;
                }
            } while (iter < 16 && Vector3.Distance(Tr(p1), Tr(p4)) >= 1f);

            // Returns the middle of the quad split in the last pass, together with that pass's
            // nearest quarter-centre distance, both in local space.
            return new PointWithDistance(middle, distToTarget);
        }

        /// <summary>
        /// Walks the ring from the level's root through Next until it returns to the root, so every
        /// ring must be closed.
        /// </summary>
        private Node FindClosestNode(int targetLevel, Vector3 localPosition)
        {
            var root = verticesByZLevel[targetLevel];
            var curr = root;
            var closest = curr;
            var minDist = float.MaxValue;
            var start = true;
            while (start || curr != root)
            {
                start = false;
                var dist = Vector3.Distance(localPosition, curr.Vertex);
                if (dist < minDist)
                {
                    minDist = dist;
                    closest = curr;
                }

                curr = curr.Next;
            }

            return closest;
        }

        /// <summary>
        /// Picks the level key nearest the local z. For example, z = 1.4 with levels 0, 1 and 2
        /// gives 1. On a tie, the key enumerated first is kept.
        /// </summary>
        private int GetTargetLevel(Vector3 localPosition)
        {
            var minDist = float.MaxValue;
            var minDistZ = verticesByZLevel.Keys.First();
            foreach (var level in verticesByZLevel.Keys)
            {
                var dist = Mathf.Abs(localPosition.z - level);
                if (dist < minDist)
                {
                    minDist = dist;
                    minDistZ = level;
                }
            }

            return minDistZ;
        }

        /// <summary>
        /// Submesh 0 must use quad topology, because indices are read four at a time. One node is
        /// made per vertex index on first use, so a shared index means a shared node.
        /// </summary>
        private Node[] BuildSegmentedMeshGraphFromQuads(Vector3[] vertices)
        {
            var nodes = new Node[vertices.Length];
            var indices = meshCollider.sharedMesh.GetIndices(0);
            for (var i = 3; i < indices.Length; i += 4)
            {
                var idx1 = indices[i - 3];
                var idx2 = indices[i - 2];
                var idx3 = indices[i - 1];
                var idx4 = indices[i];

                if (nodes[idx1] == null)
                {
                    nodes[idx1] = MakeNodeWithId(vertices[idx1]);
                }

                if (nodes[idx2] == null)
                {
                    nodes[idx2] = MakeNodeWithId(vertices[idx2]);
                }

                if (nodes[idx3] == null)
                {
                    nodes[idx3] = MakeNodeWithId(vertices[idx3]);
                }

                if (nodes[idx4] == null)
                {
                    nodes[idx4] = MakeNodeWithId(vertices[idx4]);
                }

                UpdateMinMaxDistance(vertices[idx1], vertices[idx2], vertices[idx3], vertices[idx4]);

                // Level is the truncated z, so 0.2 and 0.9 share level 0, and so do -0.5 and 0.5.
                var z1 = (int) vertices[idx1].z;
                var z2 = (int) vertices[idx2].z;
                var z3 = (int) vertices[idx3].z;
                var z4 = (int) vertices[idx4].z;

                if (z1 != z2 || z2 != z3 || z3 != z4)
                {
                    // quad contains edge between different heights
                    var v1 = nodes[idx1];
                    var v2 = nodes[idx2];
                    var v3 = nodes[idx3];
                    var v4 = nodes[idx4];
                    
                    // Corners are linked around the quad, 1–2–3–4–1, so each corner gains its two
                    // neighbours in that quad. The link sets merge duplicates coming from adjacent
                    // quads.
                    v1.LinkTo(v2, v4);
                    v2.LinkTo(v1, v3);
                    v3.LinkTo(v2, v4);
                    v4.LinkTo(v1, v3);

                    if (isDebug)
                    {
                        Debug.DrawLine(Tr(v1.Vertex), Tr(v2.Vertex), Color.green, 3f);
                        Debug.DrawLine(Tr(v2.Vertex), Tr(v3.Vertex), Color.green, 3f);
                        Debug.DrawLine(Tr(v3.Vertex), Tr(v4.Vertex), Color.green, 3f);
                        Debug.DrawLine(Tr(v4.Vertex), Tr(v1.Vertex), Color.green, 3f);
                    }
                }
            }

            // Bounds start at the first node's world position, so Encapsulate grows from the shape
            // itself rather than from zero-size bounds at the origin.
            bounds.center = Tr(nodes[0].Vertex);

            foreach (var node in nodes)
            {
                bounds.Encapsulate(Tr(node.Vertex));
                // With four links sorted by level, they are Down, two same-level neighbours, then
                // Up; for example, levels 0, 1, 1, 2 for a node on level 1. With three links, two
                // equal lowest levels mean a bottom-ring node with only Up; otherwise it is a
                // top-ring node with only Down.
                var linksByLevel = node.Links.OrderBy(n => Level(n.Vertex)).ToList();
                if (linksByLevel.Count == 4)
                {
                    node.Up = linksByLevel[3];
                    node.Down = linksByLevel[0];
                    node.PrevNext = new HashSet<Node> {linksByLevel[1], linksByLevel[2]};
                }
                else if (Level(linksByLevel[0]) == Level(linksByLevel[1]))
                {
                    node.Up = linksByLevel[2];
                    node.PrevNext = new HashSet<Node> {linksByLevel[0], linksByLevel[1]};
                }
                else
                {
                    node.Down = linksByLevel[0];
                    node.PrevNext = new HashSet<Node> {linksByLevel[1], linksByLevel[2]};
                }
                
                // Debug only: draws the Up and same-level links three seconds later, once the
                // three-second quad outlines have expired.
                if (isDebug)
                {
                    RunWithDelay(3f, () =>
                    {
                        if (node.Up != null)
                        {
                            Debug.DrawLine(Tr(node.Vertex), Tr(node.Up.Vertex), Color.cyan, 3f);
                        }

                        node.PrevNext.ToList().ForEach(n =>
                        {
                            Debug.DrawLine(Tr(node.Vertex), Tr(n.Vertex), Color.magenta, 3f);
                        });
                    });
                }
            }
            
            if (isDebug)
            {
                Debug.DrawLine(bounds.min, bounds.max, Color.magenta.DarkenPercent(50f), 5000f);
            }
            
            // Orientation pass: it starts at the bottom-ring node below node 0. Each step links
            // Next and Prev between the current column and the next one at every level above, then
            // moves to the same-level neighbour that is not the node just left, until the bottom
            // ring closes. Upper rings take their direction from the bottom ring.
            var visitedNodes = new HashSet<Node>();
            var root = nodes[0];
            while (root.Down != null)
            {
                root = root.Down;
            }

            // The order of the HashSet decides which way the rings run.
            var next = root.PrevNext.First();
            do
            {
                visitedNodes.Add(root);
                
                root.Next = next;
                next.Prev = root;

                var currNode = root.Up;
                var nextNode = next.Up;
                while (currNode != null)
                {
                    // A column that rises higher above root than above next means the rings have
                    // different heights here. The red lines mark the spot before the throw.
                    if (nextNode == null)
                    {
                        Debug.DrawLine(Tr(Vector3.zero), Tr(currNode.Vertex), Color.red, 1000f);
                        Debug.DrawLine(Tr(root.Vertex), Tr(next.Vertex), Color.red, 1000f);
                        throw new InvalidOperationException("segmented mesh invalid: unequal height");
                    }
                    currNode.Next = nextNode;
                    nextNode.Prev = currNode;
                    
                    currNode = currNode.Up;
                    nextNode = nextNode.Up;
                }

                // PrevNext holds two nodes, and the one that is not root is the next step along
                // the ring.
                var candidate1 = next.PrevNext.GetEnumerator();
                candidate1.MoveNext();
                var candidate1Val = candidate1.Current;
                candidate1.MoveNext();
                var candidate2Val = candidate1.Current;
                candidate1.Dispose();

                if (candidate1Val == root)
                {
                    next = candidate2Val;
                }
                else
                {
                    next = candidate1Val;
                }
                root = root.Next;

            } while (!visitedNodes.Contains(root));


            return nodes;
        }

        private int Level(Vector3 vertex) => (int)vertex.z;
        private int Level(Node node) => Level(node.Vertex);

        /// <summary>
        /// Keeps the first node found for each level; ring walks start there and loop back to it.
        /// </summary>
        private void BuildVerticesByZLevel(Node[] nodes)
        {
            foreach (var node in nodes)
            {
                var z = (int) node.Vertex.z;
                if (!verticesByZLevel.ContainsKey(z))
                {
                    verticesByZLevel[z] = node;
                }
            }
        }

        private void RunWithDelay(float seconds, Action action)
        {
            StartCoroutine(DoRunWithDelay(seconds, action));
        }

        private IEnumerator DoRunWithDelay(float seconds, Action action)
        {
            yield return new WaitForSeconds(seconds);
            action();
        }

        /// <summary>
        /// Decides which of two same-level nodes is current and which is next, from links already
        /// set. A node with Next becomes next; failing that, a node with Prev becomes current; with
        /// neither, A comes first.
        /// </summary>
        private static void CategorizeNodes(Node sameLevelA, Node sameLevelB, Node differentLevelC, out Node current, out Node next, out Node orthogonal)
        {
            if (sameLevelA.Next != null)
            {
                current = sameLevelB;
                next = sameLevelA;
            }
            else if (sameLevelB.Next != null)
            {
                current = sameLevelA;
                next = sameLevelB;
            }
            else if (sameLevelA.Prev != null)
            {
                current = sameLevelA;
                next = sameLevelB;
            }
            else if (sameLevelB.Prev != null)
            {
                current = sameLevelB;
                next = sameLevelA;
            }
            else
            {
                current = sameLevelA;
                next = sameLevelB;
            }

            orthogonal = differentLevelC;
        }

        /// <summary>
        /// Debug only: redraws every ring one segment per frame, from each level root until the
        /// walk returns to it.
        /// </summary>
        private IEnumerator DebugDrawCoroutine()
        {
            while (true)
            {
                foreach (var root in verticesByZLevel.Values)
                {
                    var prev = root.Prev;
                    var curr = root;

                    var start = true;
                    do
                    {
                        start = false;

                        Vector3 from = transform.TransformPoint(prev.Vertex);
                        Vector3 to = transform.TransformPoint(curr.Vertex);

                        Debug.DrawLine(from, to, Color.cyan, 0.2f);

                        prev = curr;
                        curr = curr.Next;

                        yield return new WaitForEndOfFrame();
                    } while (start || curr != root);

                    yield return new WaitForEndOfFrame();
                }

                yield return new WaitForEndOfFrame();
            }
        }

        /// <summary>
        /// Uses the local vertex length times localScale.x, which matches the world distance only
        /// under uniform scale.
        /// </summary>
        private void UpdateMinMaxDistance(params Vector3[] vertices)
        {
            foreach (var vertex in vertices)
            {
                var distance = vertex.magnitude * transform.localScale.x;
                if (distance > farthestPointDistance)
                {
                    farthestPointDistance = distance;
                }

                if (distance < closestPointDistance)
                {
                    closestPointDistance = distance;
                }
            }
        }

        private Node MakeNodeWithId(Vector3 vertex)
        {
            var node = new Node(vertex, nextNodeId);
            nextNodeId++;
            return node;
        }

        /// <summary>
        /// Equality and hashing use only the id, so the link and PrevNext sets merge repeated nodes
        /// from the same shape. Up and Down stay null on the top and bottom rings.
        /// </summary>
        public class Node
        {
            private readonly int id;
            private readonly HashSet<Node> links = new HashSet<Node>();

            public Node(Vector3 vertex, int id)
            {
                Vertex = vertex;
                this.id = id;
            }

            public Vector3 Vertex { get; }

            public Node Next { get; set; }
            public Node Prev { get; set; }
            
            public Node Up { get; set; }
            public Node Down { get; set; }
            public HashSet<Node> PrevNext { get; set; }

            public HashSet<Node> Links => links;

            public void LinkTo(params Node[] nodes)
            {
                foreach (var node in nodes)
                {
                    links.Add(node);
                }
            }

            public override bool Equals(object other)
            {
                if (other is Node otherNode)
                {
                    return id.Equals(otherNode.id);
                }

                return false;
            }

            public override int GetHashCode()
            {
                return id.GetHashCode();
            }
        }

        public struct PointWithDistance
        {
            private Vector3 point;
            private float distance;

            public PointWithDistance(Vector3 point, float distance)
            {
                this.point = point;
                this.distance = distance;
            }

            public PointWithDistance TransformedWith(Transform transform)
            {
                // Only the x component of the scale is applied to the distance.
                return new PointWithDistance(transform.TransformPoint(point), transform.localScale.x * distance);
            }

            public Vector3 Point => point;

            public float Distance => distance;
        }

        /// <summary>
        /// Local-to-world shorthand used by the debug drawing, the bounds and the subdivision stop
        /// test.
        /// </summary>
        private Vector3 Tr(Vector3 input) => transform.TransformPoint(input);
    }
}
