using System;
using System.Collections.Generic;
namespace CyneNex {
	
	/**<summary>A data-wise linked list of nodes. Go from end to start by following previousSteps. The end is the destination.</summary>*/
	public class Path<Node> : IEnumerable<Node> where Node : class {
		/**<summary>The end of the path.</summary>*/
		public Node lastStep {get; private set;}
		/**<summary>The previous node in the track (or null if this is the first node).</summary>*/
		public Path<Node> previousSteps {get; private set;}
		/**<summary>The cost of this track so far.</summary>*/
		public float totalCost {get; private set;}
		/**<inheritdoc/>*/
		public IEnumerator<Node> GetEnumerator() {
			// Enumerates from the destination back to the start, following previousSteps until
			// null.
			for (var p = this; p != null; p = p.previousSteps) {
				yield return p.lastStep;
			}
		}
		/**<inheritdoc/>*/
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
			return this.GetEnumerator();
		}
		/**<inheritdoc/>*/
		public override string ToString() {
			// Prints in start-to-end order, since the recursion reaches the first node before
			// appending the later ones.
			return (previousSteps != null ? previousSteps.ToString()+","+ lastStep : lastStep + "");
		}
		/**<summary>Reset the instance to point at a start node with no end node or cost.</summary>*/
		public void AssignStart(Node start) {
			lastStep = start;
			previousSteps = null;
			totalCost = 0;
		}
		/**<summary>Assign ALL THE THINGS</summary>*/
		public void AssignEverything(Node lastStep, Path<Node> previousSteps, float totalCost) {
			this.lastStep = lastStep;
			this.previousSteps = previousSteps;
			this.totalCost = totalCost;
		}
	}
	
	/**<summary>A PriorityQueue is like a queue, except Enqueue and Dequeue should return sorted items without needing to resort.</summary>*/
	internal class PriorityQueue<P, V> where P : IComparable {
		/**<summary>The actual sorted list used within.</summary>*/
		private SortedList<P, Queue<V>> list = new SortedList<P,Queue<V>>();
		/**<summary>This should be the only Enqueue implementation (everything else should go through this; we're using P for priortity so we can't assume value will always be IComparable.</summary>*/
		public void Enqueue(P priority, V value) {
			Queue<V> inList;
			if (!list.TryGetValue(priority, out inList)) {
				inList = QueuePool<V>.GetQueue();
				// Each priority gets its own FIFO queue, so equal-cost entries come out in
				// insertion order.
				list.Add(priority, inList);
			}
			inList.Enqueue(value);
		}
		/**<summary>Removes and returns the first element, in whatever priority order that means.</summary>*/
		public V Dequeue() {
			//Get the first queue in our list of priorities.
			P key = list.Keys[0];
			Queue<V> queue = list[key];
			V toReturn = queue.Dequeue();
			//If we're out of entries, remove it entirely.
			if (queue.Count == 0) {
				// The emptied queue goes back to the pool before its key is removed, so it is not
				// lost.
				list[key].ReturnToQueuePool();
				list.Remove(key);
			}
			return toReturn;
		}
		/**<summary>Check if the queue is currently empty.</summary>*/
		public bool IsEmpty { get { return list.Count == 0; } }
		/**<summary>Clears the queue of all its elements, returning them to the pool.</summary>*/
		internal void Clear() {
			foreach (var queue in list.Values) {
				queue.ReturnToQueuePool();
			}
			list.Clear();
		}
	}
	
	/**<summary>A way to find paths between nodes, with parameters that allow for dynamic rulesets. One instance can find a path after another as long as it's finished with what its doing.</summary>
	<remarks>ParameterEnum may be any enum, but an int is convertible with this constraint, so it would be a good idea to make sure it's an enum and not an int.</remarks>
	*/
	public class Pathfinder<Node, ParameterEnum>
		where Node : class, IHasNeighbours<Node>
		where ParameterEnum : struct, IConvertible
	{
		//-- These fields are supplied by the constructor.
		/**<summary>INPUT: (previous, current, next), OUTPUT: the cost of the step.</summary>*/
		private Func<Node, Node, Node, float> CalculateDistance;
		/**<summary>INPUT: (current, destination), OUTPUT: the estimated remaining cost to the destination.</summary>*/
		private Func<Node, Node, float> EstimateToDestination;
		/**<summary>INPUT: (lastStepOfCurrentPath, potentialNextStep, pathfindingParameters), OUTPUT: whether or not this node is available (ie connected) for travel given these parameters.</summary>*/
		private Func<Node, Node, ParameterEnum, bool> IsPathable;
		
		//-- These are the pooled/recycled resources used by the instance per pathing.
		/**<summary>A pooler to manage Paths between needing to make many.</summary>*/
		private PathManager<Node> pathPool;
		/**<summary>A priority queue sorted by cost-to-node.</summary>*/
		private PriorityQueue<float, Path<Node>> queue;
		/**<summary>Pooled list of already-checked Nodes for this pathfind.</summary>*/
		private HashSet<Node> closed;
		
		public Pathfinder(
			Func<Node, Node, Node, float> CalculateDistance, 
			Func<Node, Node, float> EstimateToDestination, 
			Func<Node, Node, ParameterEnum, bool> IsPathable
			) 
		{
			this.CalculateDistance = CalculateDistance;
			this.EstimateToDestination = EstimateToDestination;
			this.IsPathable = IsPathable;
			this.pathPool = new PathManager<Node>();
			this.queue = new PriorityQueue<float, Path<Node>>();
			this.closed = new HashSet<Node>();
		}
		
		/**<summary>Returns the shortest path from the start node to the ending node, if it exists. The path includes both those nodes.</summary>*/
		public Stack<Node> FindPath(
			Node start, 
			Node destination, 
			ParameterEnum parameters, 
			int maxDistance,
			bool printToLog=false) 
		{
			//Container for the final answer.
			Path<Node> final = null;
			//Start off the search.
			queue.Enqueue(0, pathPool.StartPath(start));
			// The start node is closed up front; other nodes are closed when dequeued, so the
			// cheapest route found to each node is the one kept.
			closed.Add(start);
			//Start looking.
			while (!queue.IsEmpty) {
				Path<Node> path = queue.Dequeue();
				if (path.previousSteps != null && !closed.Add(path.lastStep)) { continue; }
				//If we're done, well that's the path we want.
				if (path.lastStep.Equals(destination)) {
					final = path;
					break;
				}
				//Otherwise, we haven't been at this node before, 
				foreach (var step in path.lastStep.neighbours) {
					if (!closed.Contains(step) && IsPathable(path.lastStep, step, parameters)) {
						//Yes, the priority queue has floats/IComparable for keys, but we also need the exact cost for later to keep comparing.
						float stepCost = CalculateDistance(path.previousSteps == null ? default(Node) : path.previousSteps.lastStep, path.lastStep, step);
						var newPath = pathPool.AddStepToPath(path, step, stepCost);
						//Include estimate to destination in "score" for sorting.
						float scoreVal = newPath.totalCost + EstimateToDestination(step, destination);
						//Only do this if we haven't been too far already.
						if (scoreVal <= maxDistance) {
							queue.Enqueue(scoreVal, newPath);
						}
					}
				}
			}
			//Finish up; BUILD THE PATH BACKWARDS so the first node is the end node.
			Stack<Node> returnList = null;
			if (final != null) { returnList = ConvertToStack(final); }
			//Prep for next search.
			closed.Clear();
			pathPool.Clear();
			queue.Clear();
			//Don't forget to return the final path!
			return returnList;
		}
		
		/**<summary>Considering I cannot assume performance improvements from using a stack, the actual return type for pathfinding has been changed to a stack, and this method manages that.</summary>*/
		private Stack<Node> ConvertToStack(Path<Node> path) {
			//Convert for return.
			var toReturn = new Stack<Node>();
			foreach (var node in path) {
				// The path enumerates end first, so pushing leaves the start node on top of the
				// stack.
				toReturn.Push(node);
			}
			return toReturn;
		}
	}
	
	
	/**<summary>A helper object for the Pathfinder that pools all typed Paths so we don't have to allocate every time we advance in a pathfind. Yay memory management.</summary>*/
	public class PathManager<Node> where Node : class {
		/**<summary>The actual pool of paths that are free to reuse.</summary>*/
		private Stack<Path<Node>> pathsToReuse = new Stack<Path<Node>>(100);
		/**<summary>All paths ever created by this path manager.</summary>*/
		private List<Path<Node>> allPaths = new List<Path<Node>>(100);
		/**<summary>Get a path object from the pool, or create a new one if we're out.</summary>*/
		private Path<Node> GetInstance() {
			Path<Node> toReturn;
			if (pathsToReuse.Count > 0) {
				toReturn = pathsToReuse.Pop();
			} else {
				toReturn = new Path<Node>();
				allPaths.Add(toReturn);
			}
			return toReturn;
		}
		/**<summary>Create a new path that's the concatenation of an existingPath and a new node.</summary>*/
		internal Path<Node> AddStepToPath(Path<Node> existingPath, Node extraStep, float stepCost) {
			// Paths share their earlier steps via previousSteps, so adding a step costs one pooled
			// object rather than a copy.
			Path<Node> toReturn = GetInstance();
			toReturn.AssignEverything(extraStep, existingPath, existingPath.totalCost + stepCost);
			return toReturn;
		}
		/**<summary>Reset for a start node.</summary>*/
		internal Path<Node> StartPath(Node start) {
			Path<Node> toReturn = GetInstance();
			toReturn.AssignStart(start);
			return toReturn;
		}
		/**<summary>Reset each instance so they may be reused.</summary>*/
		public void Clear() {
			//Prep for next search.
			pathsToReuse.Clear();
			//Restock the stack, which should basically match the high water mark to save on allocations.
			foreach (var path in allPaths) {
				pathsToReuse.Push(path);
			}
		}
	}
}
