using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

using telnelor.GraphWpf.Models;

namespace telnelor.GraphWpf.Arrangement {
	public class Layered : IArrangement {
	    /// <summary>
	    /// Layer Assignment
	    /// </summary>
	    protected List<INode>[] Layers;

        protected readonly Dictionary<INode, NodeArrangementData> ArrangementData = new Dictionary<INode, NodeArrangementData>();
        private  List<INode> _nodes = new List<INode>();

        protected readonly HashSet<INode> DummyNodes = new HashSet<INode>();

        /// <summary>
	    /// Cycle Removal
        /// To make the graph acyclic
        /// the transitions
        /// which go against the direction of an edge
        /// are removed. At the end of the arrangement
        /// the transitions are re-added.
	    /// </summary>
	    protected readonly List<Transition> RemovedTransitions = new List<Transition>();
        protected readonly List<Transition> InvertedTransitions = new List<Transition>();

		public Layered(IGraph graph, double marginX, double marginY, bool horizontal) {
			_graph = graph;
		    _marginY = marginY;
		    _marginX = marginX;
		    _horizontal = horizontal;
		}

        private readonly double _marginX;
        private readonly double _marginY;
        private readonly bool _horizontal;
        private readonly IGraph _graph;
        protected void BuildArrangementData() {
            _nodes = _graph.Nodes.ToList();
            ArrangementData.Clear();
            int i = 0;
            foreach (var node in _nodes) {
                ArrangementData[node] = new NodeArrangementData {
                    GenericCounter = i++
                };
            }
        }

        /// <summary>
        /// Main Routine
        /// </summary>
        public void Arrange() {
            BuildArrangementData();
            if (_nodes.Count == 0) {
                return;
            }

            RemoveControlPoints();

            // Phase 1: Cycle Removal
	        RemoveCycles();

	        if (RemoveTransitiveEdges) {
                RemoveTransitiveEdgesAction();
	        }

            // Phase 2: Layer Assignment
            // Tries to optimise the width of the layers
            // Longest path assignment a priori, make
            // narrower by moving elements down
            AssignLayersLongestPath();

		    // Phase 1a: Restore Cycles
		    RestoreCycles();

            // Phase 3: Crossing Reduction
		    // A "dummy node" is an invisible node added in case that a transition
		    // crosses multiple layers.
		    IntroduceDummyNodes();
            ReduceCrossings();
		
		    FlushPositions();

            ConvertDummyNodesToControlPoints();
        }

        public bool RemoveTransitiveEdges { get; set; }

        private void RemoveTransitiveEdgesAction() {
            var toRemove = new List<Transition>();

            // Walks backwards from each sink along incoming edges. Any outgoing edge of a node
            // that reaches a node already on the path, other than the one just stepped from, is a
            // shortcut and is collected.
            foreach (var origin in _nodes.Where(x => x.OutgoingEdges.Count == 0)) {
                var currentPath = new Stack<INode>();
                RemoveTransitiveEdgesRecursive(origin, currentPath, toRemove);
            }

            // Removal is deferred until the walk ends so the edge lists are not changed while they
            // are being enumerated.
            foreach (var t in toRemove) {
                var target = t.Target;
                var source = t.Source;
                target.IncomingEdges.Remove(t);
                source.OutgoingEdges.Remove(t);
                _graph.Transitions.Remove(t);
            }
        }

        private void RemoveTransitiveEdgesRecursive(INode target, Stack<INode> currentPath, IList<Transition> toRemove) {
            // Try to reach the origin
            if (currentPath.Contains(target)) {
                return;
            }

            if (currentPath.Count > 0) {
                var lastInPath = currentPath.Peek();
                for (int i = target.OutgoingEdges.Count - 1; i > -1; i--) {
                    var transition = target.OutgoingEdges[i];
                    if (transition.Target != lastInPath && currentPath.Contains(transition.Target)) {
                        toRemove.Add(transition);
                    }
                }
            }

            currentPath.Push(target);
             
            foreach (var transition in target.IncomingEdges) {
                RemoveTransitiveEdgesRecursive(transition.Source, currentPath, toRemove);
            }
            currentPath.Pop();

        }

        private void RemoveControlPoints() {
            var transitions = _graph.Transitions.ToList();
            foreach (var transition in transitions) {
                transition.ClearControlPoints();
            }
        }
        
        /// <summary>
        ///     Removes cycles from the graph.
        /// </summary>
        protected void RemoveCycles() {
            var edges = new HashSet<string>();
            var visitedNodes = new HashSet<int>();
            var paths = new Queue<INode[]>();

            // Create pseudo-edges, the 'start-edges'
            foreach (var node in _nodes.Where(x => x.IncomingEdges.Count == 0)) {
                paths.Enqueue(new[] { node });
            }

            // If there are no pseudo edges, just take the first node
            if (paths.Count == 0) {
                paths.Enqueue(new[] {_nodes[0]}); 
            }

            // Processes every connected part: when the queue empties with nodes still unvisited,
            // an unvisited node is queued as a new start, so the loop ends only when every node's
            // counter has been marked visited.
            while (visitedNodes.Count < ArrangementData.Count) {
                while (paths.Count > 0) {

                    // Look at the first item in the queue and pop it
                    INode[] path = paths.Dequeue();
                    INode pathEnd = path[path.Length - 1];
                    NodeArrangementData exploreData = ArrangementData[pathEnd];
                    for (int index = 0; index < pathEnd.OutgoingEdges.Count; index++) {
                        Transition edge = pathEnd.OutgoingEdges[index];
                        NodeArrangementData targetData = ArrangementData[edge.Target];

                        // If the next node in the path has already been visited
                        if (path.Contains(edge.Target)) {
						    // Store all removed transitions. We're going to put them back in later.
						    // A self-loop cannot be inverted, so it is removed too.
						    if (edge.Target == pathEnd ||
                                edges.Contains(exploreData.GenericCounter + "x" + targetData.GenericCounter) ||
                                edges.Contains(targetData.GenericCounter + "x" + exploreData.GenericCounter)) {
                                RemovedTransitions.Add(edge);
                                pathEnd.OutgoingEdges.RemoveAt(index);
                                edge.Target.IncomingEdges.Remove(edge);
                                // Both branches step the index back so the same slot is read
                                // again: removal shifts the list down, and SetConnection takes
                                // the edge out of this node's outgoing list.
                                index--;
                            } else {
                                InvertedTransitions.Add(edge);
                                edge.SetConnection(edge.Target, pathEnd);
                                index--;
                            }
                            continue;
                        }

                        // Otherwise create a pseudo node with the discovered edges
                        edges.Add(exploreData.GenericCounter + "x" + targetData.GenericCounter);
                        var tempPath = new INode[path.Length + 1];
                        Array.Copy(path, tempPath, path.Length);
                        tempPath[path.Length] = edge.Target;
                        paths.Enqueue(tempPath);
                    }
                    visitedNodes.Add(exploreData.GenericCounter);
                }

                // Account for other graph structures in the queue
                if (visitedNodes.Count < ArrangementData.Count) {
                    KeyValuePair<INode, NodeArrangementData> unvisited = ArrangementData.First(x => visitedNodes.Contains(x.Value.GenericCounter) == false);
                    paths.Enqueue(new[] {unvisited.Key});
                }
            }
        }


        /// <summary>
        ///     Longest Path Forward Assignment
        /// </summary>
        protected void AssignLayersLongestPath() {
            // Depth assignment recursive routine
            foreach (KeyValuePair<INode, NodeArrangementData> currentVertex in ArrangementData.Where(x => x.Key.OutgoingEdges.Count == 0)) {
                foreach (var predecessor in currentVertex.Key.IncomingEdges) {
                    AssignNewLayer(predecessor.Source, 0);
                }
            }

            ShrinkLayerDepth();

            // ...and convert to proper form for further processing
            int maxDepth = 0;
            foreach (KeyValuePair<INode, NodeArrangementData> key in ArrangementData) {
                maxDepth = Math.Max(maxDepth, (int) key.Value.Y + 1);
            }

            // Actual layers based on the given X and Y coordinates
            Layers = new List<INode>[maxDepth];
            for (int i = 0; i < Layers.Length; i++) {
                Layers[i] = new List<INode>();
            }
            foreach (KeyValuePair<INode, NodeArrangementData> key in ArrangementData) {
                // Flips the depth so sources end up in layer 0. With maxDepth 4, depth 3 becomes
                // layer 0 and depth 0 becomes layer 3.
                int reversedLevel = maxDepth - 1 - (int)key.Value.Y;
                key.Value.Y = reversedLevel;
                List<INode> layer = Layers[reversedLevel];
                layer.Add(key.Key);
                // The initial X is the 1-based position of the node in its layer, which seeds the
                // crossing reduction.
                key.Value.X = layer.Count;
            }
        }

        /// <summary>
        /// By performing an initial layer assignment, layer assignment may have lead to
        /// having a layer assigned which is located far above its successors.
        /// This here tries to narrow down the layer depth.
        /// </summary>
        private void ShrinkLayerDepth() {
            foreach (var pair in ArrangementData) {
                var modifiedValue = double.MaxValue;
                foreach (var pred in pair.Key.IncomingEdges) {
                    var predDepth = ArrangementData[pred.Source].Y;
                    modifiedValue = Math.Min(modifiedValue, predDepth);
                }
                // Nodes without predecessors keep their depth; MaxValue only marks that no
                // predecessor was found.
                if (Math.Abs(modifiedValue - double.MaxValue) > double.Epsilon) {
                    // Moves a node down so it sits only one layer above its shallowest
                    // predecessor. For example, depth 1 with predecessors at depths 5 and 4
                    // becomes 3.
                    pair.Value.Y = Math.Max(pair.Value.Y, modifiedValue - 1);
                }
            }
        }

        /// <summary>
        ///     Assigns new layers to the predecessors
        /// </summary>
        /// <param name="target">Element being modified</param>
        /// <param name="layer">Layer in which to assign the object</param>
        private void AssignNewLayer(INode target, int layer) {
            NodeArrangementData targetData = ArrangementData[target];
            // Only raises a node's depth. The bound of the node count stops runaway recursion,
            // since a longest path cannot have more edges than there are nodes.
            if (layer < targetData.Y || layer > _nodes.Count) {
                return;
            }

            // Depth is counted upwards from the sinks: a direct predecessor of a sink gets 1, its
            // predecessor 2, and so on. Sinks keep the default of 0.
            targetData.Y = layer + 1;
            foreach (Transition t in target.IncomingEdges) {
                AssignNewLayer(t.Source, layer + 1);
            }
        }

        /// <summary>
	    /// A "dummy node" is an invisible node added in case that a transition
	    /// crosses multiple layers.
		/// </summary>
		protected void IntroduceDummyNodes() {
            DummyNodes.Clear();
			foreach (var from in _nodes) {
				NodeArrangementData modifiedFrom = ArrangementData[from];
				foreach (var transition in from.OutgoingEdges.ToList()) {
					NodeArrangementData modifiedTo = ArrangementData[transition.Target];
					if (Math.Abs(modifiedFrom.Y - modifiedTo.Y) <= 1) {
						// Trivial case
						continue;
					}
                    AddDummiesForTransition(transition, modifiedFrom, modifiedTo);
				}
			}

		}

		private void AddDummiesForTransition(Transition original, NodeArrangementData source, NodeArrangementData target) {
			// Die ersten N-2 Element innerhalb des zu ueberspannenden Bereichs werden
			// als neue Verbindungen modelliert sowie die jeweils durchlaufenen Punkte als
			// neue Knoten
			var tmpFrom = original.Source;
			var tmpTo = original.Target;
			Transition tmpTransition = original;

			if (source.Y < target.Y) {
				// original ist nach unten gerichtet
				for (double index = source.Y + 1; index < target.Y; index++) {
					var dummyNode = new Node { Width = 0, Height = 0 };
					var modDummyNode = new NodeArrangementData { X = target.X, Y = index };
					ArrangementData.Add(dummyNode, modDummyNode);
				    DummyNodes.Add(dummyNode);
					tmpTransition.SetConnection(tmpFrom, dummyNode);
					tmpTransition = new Transition();
					tmpFrom = dummyNode;
					Layers[(int)index].Add(dummyNode);
				}
				// The last segment is a new Transition that ends at the original target.
				tmpTransition.SetConnection(tmpFrom, tmpTo);
			} else {
				// ... ist nach oben gerichtet
				for (double index = source.Y - 1; index > target.Y; index--) {
					var dummyNode = new Node { Width = 0, Height = 0 };
					var modDummyNode = new NodeArrangementData { X = source.X, Y = index };
					ArrangementData.Add(dummyNode, modDummyNode);
				    DummyNodes.Add(dummyNode);
					tmpTransition.SetConnection(tmpFrom, dummyNode);
					tmpTransition = new Transition();
					tmpFrom = dummyNode;
					Layers[(int)index].Add(dummyNode);
				}
				tmpTransition.SetConnection(tmpFrom, tmpTo);
			}
		}
		
		protected void ReduceCrossings() {
			const int rounds = 10;
			// The fixed seed makes the shuffled visiting order, and so the layout, the same on
			// every run.
			Random random = new Random(1);
			for (int i = 0 ; i < rounds; i++) {
				foreach (var node in _nodes.Union(DummyNodes).OrderBy(x => random.Next())) {
					// Neue Position des Knoten ist der Durchschnitt der Positionen der Vorgaenger und Nachfolger
					int countSucc = node.OutgoingEdges.Count;
					int countPred = node.IncomingEdges.Count;
					int countSum = countSucc + countPred;
					
					if (countSum == 0) {
						continue;
					}
					
					double ySum = 0;
					foreach (var transition in node.OutgoingEdges) {
						var data = ArrangementData[transition.Target];
						ySum += data.X;
					}
					foreach (var transition in node.IncomingEdges) {
						var data = ArrangementData[transition.Source];
						ySum += data.X;
					}
					// Each node's new X is the mean of its neighbours' X values. For example,
					// neighbours at 1, 2 and 6 give 3.
					ySum /= countSum;
					ArrangementData[node].X = ySum;
				}
				
				// Idee: Horizontale Linien für Dummy-Knoten erzwingen
				StraightenDummyEdges();
				
				// Slot-Zuordung: Setze die Elemente einer Ebene aneinander und verringere dabei die Abstände
				AssignSlots();
			}

            // A final straightening pass, because AssignSlots in the last round may have moved
            // dummies out of line again.
            StraightenDummyEdges();
		}
		

		private void StraightenDummyEdges() {
            var returnNodePoints = new HashSet<Point>();
            foreach (var node in _nodes) {
                var data = ArrangementData[node];
                returnNodePoints.Add(new Point(data.X, data.Y));
            }


			// Starts from the last dummy of each chain (the one whose successor is a real node)
			// and walks back through the predecessors. Each dummy gets the X of the node below it
			// unless a real node already occupies that grid point.
			var processedDummies = DummyNodes.Where(x => !DummyNodes.Contains(x.OutgoingEdges[0].Target));
			foreach (var dummyNode in processedDummies) {
				var currentX = ArrangementData[dummyNode.OutgoingEdges[0].Target].X;
				for (var data = dummyNode; DummyNodes.Contains(data);) {
				    var modifiedItem = ArrangementData[data];
				    if (!returnNodePoints.Contains(new Point(currentX, modifiedItem.Y))) {
				        modifiedItem.X = currentX;
				    }
					currentX = modifiedItem.X;
					data = data.IncomingEdges[0].Source;
				}
			}
		}
		
		private void AssignSlots() {
			foreach (List<INode> layer in Layers) {
				// Sortiere die Elemente einer Ebene
				List<INode> elements = layer.OrderBy(x => ArrangementData[x].X).ToList();
				layer.Clear();
				layer.AddRange(elements);
				
				// Arrangiere sie ausgehend von der Mitte
				int center = layer.Count / 2;
				// The divide result is never negative, so this branch never runs.
				if (center == -1) {
					center = layer.Count;
				}
				// Positions spread outward from the middle element. Real neighbours are kept at
				// least 2 apart; pairs that involve a dummy may be packed tighter, using dummyUp.
				double regularUp = Math.Floor(ArrangementData[layer[center]].X) + 1, dummyUp = Math.Floor(ArrangementData[layer[center]].X) + 1;
				for (int i = center; i < layer.Count; i++) {
					var current = layer[i];
					var succ = layer[Math.Min(i + 1, layer.Count - 1)];
					var neighborIsDummy = DummyNodes.Contains(current) || DummyNodes.Contains(succ);
					
					// Update current
					var modifiedCurrent = ArrangementData[current];
					modifiedCurrent.X = Math.Max(Math.Ceiling(modifiedCurrent.X), neighborIsDummy ? dummyUp : regularUp);
					
					// This position is not allowed to happen again, so get a position just a bit further right
					regularUp = Math.Max(Math.Ceiling(modifiedCurrent.X + 1), regularUp + 2);
					dummyUp = Math.Max(Math.Ceiling(modifiedCurrent.X + (neighborIsDummy ? 0 : 1)), regularUp + (neighborIsDummy ? 0 : 2));
				}
				
				regularUp = Math.Floor(ArrangementData[layer[center]].X);
				for (int i = center - 1; i > -1; i--) {
					var current = layer[i];
					var pred = layer[Math.Max(i - 1, 0)];
					var neighborIsDummy = DummyNodes.Contains(current) || DummyNodes.Contains(pred);
					
					var modifiedCurrent = ArrangementData[current];
					modifiedCurrent.X = Math.Min(Math.Floor(modifiedCurrent.X), neighborIsDummy ? dummyUp : regularUp);
					
					// This position is not allowed to happen again, so get a position just a bit further left
					regularUp = Math.Min(Math.Floor(modifiedCurrent.X - 1), regularUp - 2);
					dummyUp = Math.Min(Math.Floor(modifiedCurrent.X - (neighborIsDummy ? 0 : 1)), regularUp - (neighborIsDummy ? 0 : 2));
				}
			}
		}

		protected void ConvertDummyNodesToControlPoints() {
			// Find all dummy nodes for which the previous node was a regular node
			var startingNodes =  DummyNodes.Where(x => !DummyNodes.Contains(x.IncomingEdges[0].Source)).ToArray();
			// Now collect all nodes on its path and generate round "edges" controll points really
			foreach (var startingNode in startingNodes) {
				var runningNode = startingNode;
				var fromTransition = runningNode.IncomingEdges[0];
				var beginNode = fromTransition.Source;
				INode previousNode = beginNode;
				while (DummyNodes.Contains(runningNode)) {
					var toTransition = runningNode.OutgoingEdges[0];
					var nextNode = toTransition.Target;
					// Detaches the segment that leaves this dummy from the next node, because
					// fromTransition now connects to that node directly.
					nextNode.IncomingEdges.Remove(toTransition);
					fromTransition.SetConnection(beginNode, nextNode);

					if (_horizontal) {
						var halfMargin = _marginX * 0.5;
						bool goingLeft = previousNode.Left < runningNode.Left;

						var sideCoordinate = goingLeft
							? previousNode.Left + previousNode.Width + halfMargin
							: previousNode.Left - halfMargin;
					    if (Math.Abs(previousNode.Top - runningNode.Top) > double.Epsilon) {
							var edgecoord = goingLeft ? sideCoordinate - halfMargin : sideCoordinate;
							// If the two nodes sit on different rows, adds an extra point near the
							// previous node so the edge turns before it enters the dummy's
							// channel.
							fromTransition.AddControlPoint(new Point(edgecoord, runningNode.CenterY + (previousNode.CenterY - runningNode.CenterY) * 0.9));
						}
						var direction = goingLeft ? 1 : -1;

						fromTransition.AddControlPoint(new Point(
	                        sideCoordinate,
	                        runningNode.CenterY + (previousNode.CenterY - runningNode.CenterY) * 0.1));
						fromTransition.AddControlPoint(new Point(
	                        sideCoordinate + direction * (runningNode.Width - halfMargin),
	                        runningNode.CenterY));
						fromTransition.AddControlPoint(new Point(
	                        sideCoordinate + direction * 2 * (runningNode.Width - halfMargin),
	                        runningNode.CenterY));
					} else {
						var halfMargin = _marginY * 0.5;
						bool goingTop = previousNode.Top < runningNode.Top;

						var upperAreaCoordinate = goingTop
							? previousNode.Top + previousNode.Height + halfMargin
							: previousNode.Top - halfMargin;
					    if (Math.Abs(previousNode.Left - runningNode.Left) > double.Epsilon) {
							var edgecoord = goingTop ? upperAreaCoordinate - halfMargin : upperAreaCoordinate;
							fromTransition.AddControlPoint(new Point(runningNode.CenterX + (previousNode.CenterX - runningNode.CenterX) * 0.9, edgecoord));
						}
						var direction = goingTop ? 1 : -1;

						fromTransition.AddControlPoint(new Point(
							runningNode.CenterX + (previousNode.CenterX - runningNode.CenterX) * 0.1, 
							upperAreaCoordinate));
						fromTransition.AddControlPoint(new Point(
							runningNode.CenterX, 
							upperAreaCoordinate + direction * (runningNode.Height - halfMargin)));
						fromTransition.AddControlPoint(new Point(
							runningNode.CenterX, 
							upperAreaCoordinate + direction * 2 * (runningNode.Height - halfMargin)));
					}

					previousNode = runningNode;
					runningNode = runningNode.OutgoingEdges[0].Target;
                    // Removes the node that was just stepped to, not the dummy itself. Once the
                    // chain ends, the real end node has also been removed from ArrangementData.
                    ArrangementData.Remove(runningNode);
				}
				// Last element: Add edge so see down below

                if (previousNode != null) {
                    if (_horizontal) {
                        var middleCoordinate = (previousNode.Left < runningNode.Left
                                                    ? runningNode.Left - _marginX
                                                    : runningNode.Left + runningNode.Width + _marginX);
                        fromTransition.AddControlPoint(new Point(middleCoordinate, previousNode.CenterY));
                    } else {
                        var middleCoordinate = (previousNode.Top < runningNode.Top)
                                                    ? runningNode.Top - _marginY
                                                    : (runningNode.Top + runningNode.Height + _marginY);
                        fromTransition.AddControlPoint(new Point(previousNode.CenterX, middleCoordinate));
                    }
                }
            }

			// Clearing the set also marks all chains as consumed, so a later call does not convert
			// them again.
			DummyNodes.Clear();
		}
		
		// Cycle Removal
		protected void RestoreCycles() {
			foreach (var transition in RemovedTransitions) {
				transition.Source.OutgoingEdges.Add(transition);
				transition.Target.IncomingEdges.Add(transition);
			}
			RemovedTransitions.Clear();
			
			// Runs after layering, so a reversed edge gets its direction back but keeps the layers
			// it was placed in.
			foreach (var transition in InvertedTransitions) {
				InvertTransition(transition);
			}
			InvertedTransitions.Clear();
		}

		private static void InvertTransition(Transition transition) {
			var oldSource = transition.Source;
			var oldTarget = transition.Target;
			transition.SetConnection(oldTarget, oldSource);
		}

        protected void FlushPositions() {
            var listX = new Dictionary<int, double>();
            var listY = new Dictionary<int, double>();
            var prefixSumX = new Dictionary<int, double>();
            var prefixSumY = new Dictionary<int, double>();


            foreach (var pair in ArrangementData) {
                INode key = pair.Key;
                NodeArrangementData data = pair.Value;
                var itemHeightForX = (_horizontal) ? key.Height : key.Width;
                var itemWidthForY = (_horizontal) ? key.Width : key.Height;

                // For each X slot, keeps the largest cross-axis size of the nodes in that slot;
                // for each layer, the largest size along the layer axis.
                listX[(int)data.X] = listX.ContainsKey((int)data.X) ? Math.Max(listX[(int)data.X], itemHeightForX) : itemHeightForX;
                listY[(int)data.Y] = listY.ContainsKey((int)data.Y) ? Math.Max(listY[(int)data.Y], itemWidthForY) : itemWidthForY;
            }

            double prefixX = 0;
            foreach (var keyPair in listX.OrderBy(x => x.Key).ToArray()) {
                prefixSumX[keyPair.Key] = prefixX;
                // Slot centres come from running sums. For sizes 40 and 60 with margin 10, the
                // bands start at 0 and 50 and their centres are 25 and 85.
                prefixX += keyPair.Value + _marginX;
                listX[keyPair.Key] = prefixX - (keyPair.Value + _marginX) * 0.5;
            }

            // Calculate Prefix Region for Layers
            double prefixY = 0;
            foreach (var keyPair in listY.OrderBy(x => x.Key).ToArray()) {
                prefixSumY[keyPair.Key] = prefixY;
                prefixY += keyPair.Value + _marginY;
                listY[keyPair.Key] = prefixY - (keyPair.Value + _marginY) * 0.5;
            }

            foreach (var pair in ArrangementData) {
                INode key = pair.Key;
                var isDummy = DummyNodes.Contains(key);
                NodeArrangementData data = pair.Value;
                if (_horizontal) {
                    key.Left = listY[(int)data.Y] - (isDummy ? 0 : key.Width * 0.5);
                    key.Top = listX[(int) data.X] - (isDummy ? 0 : key.Height*0.5);
                    if (isDummy) {
                        // A dummy is stretched from the start of its band to the band centre, and
                        // its origin is not centred, so bend points can line up with its far edge.
                        key.Width = listY[(int) data.Y] - prefixSumY[(int)data.Y];
                    }
                } else {
                    key.Left = listX[(int) data.X] - (isDummy ? 0 : key.Width*0.5);
                    key.Top = listY[(int) data.Y] - (isDummy ? 0 : key.Height*0.5);
                    if (isDummy) {
                        key.Height = listY[(int) data.Y] - prefixSumY[(int)data.Y];
                    }
                }
            }
        }
	}

    public class NodeArrangementData {
        public int Index { get; set; }
        public double X { get; set; }
        public double Y { get; set; }
        public int GenericCounter { get; set; }
        public int IntMarker { get; set; }
        public bool BoolMarker { get; set; }
    }
}
