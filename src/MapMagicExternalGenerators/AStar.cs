using System.Collections;
using System.Collections.Generic;
using System;
using System.Diagnostics;
using UnityEngine;
using Zalritor;

namespace MapMagicExternalGenerators {
	public class AStar {
		Node[,] grid;
		uint width, height;
		Heuristics heuristic;
		
		PriorityQueue<Node> open;
        List<Node> closed;
        
        /// <summary>
        /// The grid is indexed [x, y]; dimension 0 is the width.
        /// </summary>
        public AStar(Node[,] grid, Heuristics heuristic) {
            if (grid == null)
                throw new InvalidOperationException("The grid is invalid!");

            if (heuristic == null)
                throw new InvalidOperationException("The delegate is invalid!");

            this.grid = grid;
            this.width = (uint) grid.GetLength(0);
            this.height = (uint) grid.GetLength(1);
            this.heuristic = heuristic;
        }

        /// <summary>
        /// Returns the points from start to goal inclusive, or an empty list when either end is not
        /// walkable or no route exists. Both points must lie inside the grid.
        /// </summary>
        public List<Point> FindPath (Point from, Point to) {
            Stopwatch sw = new Stopwatch();
            sw.Start();
            List<Point> path = new List<Point>();
            
            // GCost, HCost and ParentNode are written onto the grid's own nodes; only the start's
            // parent is cleared here, so each call sees whatever else an earlier call left.
            Node fromNode = grid[from.X, from.Y];
            Node toNode = grid[to.X, to.Y];
            bool pathFound = false;
            
            if (!fromNode.IsWalkable || !toNode.IsWalkable) {
                // the from or to nodes are not walkable - return empty path
                
            } else {
                closed = new List<Node>();
                open = new PriorityQueue<Node>();
                    
                fromNode.ParentNode = null;
                open.Enqueue(fromNode);
            
                while (open.Count > 0) {
                    Node currentNode = open.Dequeue();
                    // A node is closed when dequeued; closed is a list, so each membership check
                    // is linear in its size.
                    closed.Add(currentNode);
                    
                    if (currentNode == toNode) {
                        // the path has been found.
                        sw.Stop();
                        UnityEngine.Debug.Log("Path found: " + sw.ElapsedMilliseconds + " ms");
                        pathFound = true;
                        break;
                    }
                
                    foreach (Node adjacentNode in GetAdjacentWalkableNodes(currentNode)) {
                        // Step cost is the heuristic between the two neighbours plus the
                        // neighbour's Weight. Example: GCost 5, heuristic 1 and Weight 0.5 give
                        // 6.5.
                        float nextNodeCost = currentNode.GCost 
                                                + heuristic(currentNode.Location, adjacentNode.Location);

                        // Next, we'll add that TraversalCost to the Node
                        nextNodeCost += adjacentNode.Weight;
                        
                        // A node not yet in open takes the new cost whatever its stored GCost is.
                        if (nextNodeCost < adjacentNode.GCost || !open.Contains(adjacentNode)) {
                            adjacentNode.GCost = nextNodeCost;                       
                            adjacentNode.HCost = heuristic(adjacentNode.Location, toNode.Location);
                            adjacentNode.ParentNode = currentNode;
                        
                            if (!open.Contains(adjacentNode)) {
                                open.Enqueue(adjacentNode);
                            } else {
                                open.Update(adjacentNode);
                            }
                        }
                    }
                }
            }
            
            if (pathFound) {
                // by now, we have found a path. this works by starting at
                // the end (the destination) and checking the parent nodes
                // until we get back to the origin. this gives us the path
                // in reverse order, so we'll need to flip it at the end.
                Node pathNode = toNode;
                // Reconstruction stops at the first node with no parent.
                while (pathNode.ParentNode != null) {
                    path.Add(pathNode.Location);
                    pathNode = pathNode.ParentNode;
                }
                
                // we're going to follow the path in sequential order, 
                // so flip it here...
                path.Add(pathNode.Location);
                path.Reverse();
            }
            
            return path;
        }
        
        private List<Node> GetAdjacentWalkableNodes(Node from) {
            List<Node> walkableNodes = new List<Node>();
            IEnumerable<Point> nextLocations = GetAdjacentLocations(from.Location);
            
            foreach (Point location in nextLocations) {
                int x = location.X;
                int y = location.Y;
                
                // stay within the grid's boundaries
                if (x < 0 || x >= width || y < 0 || y >= height)
                    continue;
                
                Node node = grid[x, y];
                // ignore non-walkable nodes and avoid closed cells
                if (!node.IsWalkable || closed.Contains(node))
                    continue;
                
                walkableNodes.Add(node);
            }
            
            return walkableNodes;
        }
        
        // Gets the 8 nodes around the location indicated.
        private IEnumerable<Point> GetAdjacentLocations(Point from) {
            return new Point[] {
                new Point(from.X - 1, from.Y - 1),
                new Point(from.X - 1, from.Y),
                new Point(from.X - 1, from.Y + 1),
                
                new Point(from.X, from.Y - 1),
                new Point(from.X, from.Y + 1),
                
                new Point(from.X + 1, from.Y - 1),
                new Point(from.X + 1, from.Y),
                new Point(from.X + 1, from.Y + 1),
            };
        }
		
        public class Point {
            public Point (int x, int y) {
                X = x;
                Y = y;
            }
            
            public int X { get; set; }
            public int Y { get; set; }
            
            public override bool Equals (object obj) {
                if (obj == null)
                    return false;
                
                Point test = obj as Point;
                return (test.X == this.X && test.Y == this.Y);
            }
        }
        
        /// <summary>
        /// The heuristic returns an int, so fractional step distances are lost before they are
        /// added to the float costs.
        /// </summary>
        public delegate int Heuristics (Point p1, Point p2);
        
        public class Node : IItem<Node>, IComparable<Node> {
            private Node parent;
            private int index;
            
            public int Index {
                get { return index; }
                set {index = value;}
            }

            public delegate float TraversalCost (Node neighbour);

            private TraversalCost traversalCost;
            
            /// <summary>
            /// The z argument becomes Location.Y.
            /// </summary>
            public Node (int x, int z, bool walkable = true, float weight = 0.0f)
            {
                this.Location = new Point (x, z);
                this.IsWalkable = walkable;
                this.Weight = weight;
            }
			
			
			public Node ParentNode {
				get {return parent;}
				set {parent = value;}
			}
            
            public Point Location { get; private set; }
            public bool IsWalkable { get; set; }
            
            // GCost = the movement cost from the starting point to the current one
            public float GCost { get; internal set; }
            
            // HCost = the estimated movement cost from the current point to the 
            // finishing point
            public float HCost { get; internal set; }
            
            // FCost = GCost + HCost
            public float FCost {
                get { return this.GCost + this.HCost; }
            }
            
            // Add a weight parameter so we can weigh nodes differently. We can use
            // this as a way to cost different terrains in our game, such as water
            // requiring a boat, or having rough paths that take longer to traverse.
            public float Weight { get; set; }
						
			/// <summary>
			/// Orders by FCost, and on a tie prefers the node with the smaller HCost, the one
			/// estimated nearer the goal.
			/// </summary>
			public int CompareTo(Node other)
            {
                int ret;
                ret = this.FCost.CompareTo(other.FCost);
                if (ret == 0) {
                    ret = this.HCost.CompareTo(other.HCost);
                }
                return ret;
            }
       }
        
        public class CostComparer : IComparer<Node> {
            #region IComparer[Node] implementation
            /// <summary>
            /// Unlike CompareTo, this comparer has no HCost tie-break.
            /// </summary>
            public int Compare (Node x, Node y)
            {
                if (x.FCost < y.FCost) return -1;
                if (x.FCost > y.FCost) return 1;
                
                return 0;
            }
            #endregion
        }
    }
}
