using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A* search across hex tiles weighted by terrain cost. On success it holds the rounded total cost,
/// the tiles after the start in walking order, and the destination.
/// </summary>
public class MovePath
{
	public int moveTotal;
	public List<SearchNode> searchNodes; 
	public List<PathNode> nodes; 
	public Tile destTile;

	public MovePath ()
	{
	}

	/// <summary>
	/// Returns null if the end tile is impassable, if start equals end, or if no route is found
	/// within 1000 expansions.
	/// </summary>
	public static MovePath find(Tile start, Tile end, bool isWaterOnly=false, bool isForAnimal=false)
	{
		MovePath mp = new MovePath();
		if (mp.findPrivate(start, end, isWaterOnly, isForAnimal)) {
			return mp;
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
		SearchNode lowFNode = null;

		movement = end.getTerrainMovement(isWaterOnly, isForAnimal);
		if (movement == 0) {
			return false;
		}
		if (start == end || destTile == end) {
			return false;
		}

		searchNodes.Clear();
		lowFNode = addToOpenedList(start, 0, null, end);

		while (true)
		{
			// Directions 1 to 6 are the six hex neighbours.
			for (dir=1; dir<7; ++dir)
			{
				adjTile = lowFNode.tile.adjacentTile(dir);
				if (adjTile != null)
				{
					movement = adjTile.getTerrainMovement(isWaterOnly, isForAnimal);
					if (movement > 0 || adjTile == end)
					{
						node = nodeInList(adjTile);
						if (node == null)
						{
							addToOpenedList(adjTile, movement, lowFNode, end);
						}
						else if (node.type == NodeType.OPENED && lowFNode.g + movement < node.g) {
							// Added again with the cheaper route, so the open list stays sorted.
							searchNodes.Remove(node);
							addToOpenedList(adjTile, movement, lowFNode, end);
						}
					}
				}
			}
			
			closeSearchNode(lowFNode);
			// This reads the property, not the local. Open nodes are kept sorted by g + h ahead of
			// the closed ones, so the first open node has the lowest estimate.
			lowFNode = this.lowFNode;
			failsafe ++;
			// After 1000 expansions the search stops and counts as no route.
			if (failsafe > 1000) {
				lowFNode = null;
			}
			if (lowFNode == null) {
				break;
			}
			if (lowFNode.tile == end) {
				break;
			}
		}

		if (lowFNode == null) {
			return false;
		}
		
		moveTotal = Common.roundToInt(lowFNode.g);
		PathNode newNode = null;
		while (lowFNode != null)
		{
			// The start tile is left out, and inserting at the front puts the tiles in order from
			// next step to end.
			if (lowFNode.tile != start) {
				newNode = new PathNode(lowFNode.tile, lowFNode.g);
				nodes.Insert(0, newNode);
			}

			lowFNode = lowFNode.parent;
			if (lowFNode == null)
			{
				// The walk back reaches the root last, so the last path node is the end tile.
				newNode = nodes[nodes.Count - 1];
				destTile = newNode.tile;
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
	
	private SearchNode addToOpenedList(Tile atile, float terrainMovement, 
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
		h = (Tile.hexDistanceBetweenPoints(atile.tileCoord, endTile.tileCoord, true) / 276f);

		SearchNode newNode = new SearchNode(atile, parentNode, g, h, NodeType.OPENED);
		
		SearchNode tNode;
		// The new node goes before the first open node with an equal or larger g + h, so open
		// nodes stay in ascending order.
		for (int i=0; i<searchNodes.Count; i++) {
			tNode = searchNodes[i];
			if (tNode.type == NodeType.OPENED) {
				if (tNode.g + tNode.h >= g + h) {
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
	
	private void closeSearchNode(SearchNode node)
	{
		// Moving a closed node to the back keeps every open node ahead of the closed ones.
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
