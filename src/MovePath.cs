/*
 * Finds a lowest-cost route between two hex tiles with an A* search. find runs findPrivate on a
 * new MovePath and returns it, or null when there is no route. searchNodes holds both open and
 * closed nodes, with the open ones kept in ascending g + h order. Each step checks the six
 * neighbours of the current node, closes it, and moves on to the first open node. When the end
 * tile is reached, the parent links are walked back to build nodes, moveTotal and destTile.
 */
using System.Collections.Generic;
using UnityEngine;

public class MovePath
{
	public int moveTotal;
	public List<SearchNode> searchNodes; 
	/// <summary>
	/// Path steps in order from the first tile after start up to the end tile, each holding its
	/// cumulative cost.
	/// </summary>
	public List<PathNode> nodes; 
	public Tile destTile;

	public MovePath ()
	{
	}

	public static MovePath find(Tile start, Tile end, bool isWaterOnly=false, bool isForAnimal=false)
	{
		MovePath path = new MovePath();
		if (path.findPrivate(start, end, isWaterOnly, isForAnimal)) {
			return path;
		}
		return null;
	}
	
	private bool findPrivate(Tile start, Tile end, bool isWaterOnly, bool isForAnimal)
	{
		if (searchNodes == null) {
			searchNodes = new List<SearchNode>();
			nodes = new List<PathNode>();
		}

		int dir = 0;
		Tile adjTile = null;
		float movement;
		int failsafe = 0;
		SearchNode node;
		SearchNode currentNode = null;

		// A destination with zero movement cost counts as impassable, so no search is run.
		movement = end.getTerrainMovement(isWaterOnly, isForAnimal);
		if (movement == 0) {
			return false;
		}
		// destTile is null on a fresh MovePath, so with find this only rejects start == end.
		if (start == end || destTile == end) {
			return false;
		}

		searchNodes.Clear();
		currentNode = addToOpenedList(start, 0, null, end);

		while (true)
		{
			for (dir=1; dir<7; ++dir)
			{
				adjTile = currentNode.tile.adjacentTile(dir);
				if (adjTile != null)
				{
					movement = adjTile.getTerrainMovement(isWaterOnly, isForAnimal);
					// The end tile is accepted whatever its own movement value. Closed nodes are
					// never reopened.
					if (movement > 0 || adjTile == end)
					{
						node = nodeInList(adjTile);
						if (node == null)
						{
							addToOpenedList(adjTile, movement, currentNode, end);
						}
						else if (node.type == NodeType.OPENED && currentNode.g + movement < node.g) {
							// Added again with the cheaper route, so the open list stays sorted.
							searchNodes.Remove(node);
							addToOpenedList(adjTile, movement, currentNode, end);
						}
					}
				}
			}
			
			closeSearchNode(currentNode);
			// Open nodes are kept sorted by g + h ahead of the closed ones, so the first open node
			// has the lowest estimate.
			currentNode = lowFNode;
			failsafe ++;
			// The search gives up after 1001 expansions and reports that no path was found.
			if (failsafe > 1000) {
				currentNode = null;
			}
			if (currentNode == null) {
				break;
			}
			if (currentNode.tile == end) {
				break;
			}
		}

		if (currentNode == null) {
			return false;
		}
		
		// Example: costs of 1.5 and 2 along the way give a g of 3.5, which rounds to a moveTotal
		// of 4.
		moveTotal = Common.roundToInt(currentNode.g);
		while (currentNode != null)
		{
			// The start tile is left out, so nodes holds only the tiles to move through.
			if (currentNode.tile != start) {
				nodes.Insert(0, new PathNode(currentNode.tile, currentNode.g));
			}

			currentNode = currentNode.parent;
			if (currentNode == null)
			{
				// The loop exits after the start node, by which point nodes ends with the end
				// tile.
				destTile = nodes[nodes.Count - 1].tile;
			}
		}
		return true;
	}
	
	private SearchNode nodeInList(Tile tile) 
	{
		foreach (SearchNode node in searchNodes)
		{
			if (node.tile == tile) {
				return node;
			}
		}
		return null;
	}
	
	private SearchNode lowFNode 
	{
		get {
			foreach (SearchNode node in searchNodes)
			{
				if (node.type == NodeType.OPENED) {
					return node;
				}
			}
			return null;
		}
	}
	
	/// <summary>
	/// g is the parent's g plus this tile's cost (parent g 3 plus movement 1.5 gives 4.5); the
	/// start node has g 0.
	/// </summary>
	private SearchNode addToOpenedList(Tile tile, float terrainMovement, 
		                                       SearchNode parentNode, Tile endTile)
	{
		float g;
		float h;
		bool added = false;
		
		if (parentNode == null) {
			g = 0;
		} else {
			g = parentNode.g + terrainMovement;
		}
		// use absolute distance  (1 tile = 276 hex distance)
		h = (Tile.hexDistanceBetweenPoints(tile.tileCoord, endTile.tileCoord, true) / 276f);

		SearchNode newNode = new SearchNode(tile, parentNode, g, h, NodeType.OPENED);
		
		SearchNode otherNode;
		for (int i=0; i<searchNodes.Count; i++) {
			otherNode = searchNodes[i];
			if (otherNode.type == NodeType.OPENED) {
				// Only open nodes are compared, and the new node goes before the first one whose g
				// + h is equal or higher. If there is none, it is appended at the end.
				if (otherNode.g + otherNode.h >= g + h) {
					searchNodes.Insert(i, newNode);
					added = true;
					break;
				}
			}
		}
		
		if (!added) {
			searchNodes.Add(newNode);
		}
		
		return newNode;
		
	}
	
	/// <summary>
	/// Moving the node to the end keeps it out of the way of the open nodes that lowFNode scans
	/// from the front.
	/// </summary>
	private void closeSearchNode(SearchNode node)
	{
		node.type = NodeType.CLOSED;
		searchNodes.Remove(node);
		searchNodes.Add(node);
	}
}

public class SearchNode
{
	public Tile tile;
	public float g;
	public float h;
	public SearchNode parent;
	public NodeType type;

	public SearchNode(Tile atile, SearchNode parentNode, float gVal, float hVal, NodeType nodeType)
	{
		tile = atile;
		g = gVal;
		h = hVal;
		parent = parentNode;
		type = nodeType;
	}
}

public class PathNode
{
	public Tile tile;
	public float g;

	public PathNode (Tile tile, float g)
	{
		this.tile = tile;
		this.g = g;
	}
}
