using UnityEngine;

/// <summary>
/// A mutable reference type. Equals compares fields, but == is not overloaded and compares
/// references.
/// </summary>
[System.Serializable]
public class Vector2int
{
	public int x;
	public int y;
	
	public Vector2int()
	{
		this.x = 0;
		this.y = 0;
	}
	
	/// <summary>
	/// A null source copies as zero.
	/// </summary>
	public Vector2int(Vector2int inVec)
	{
		if (inVec == null) {
			this.x = 0;
			this.y = 0;
		} else {
			this.x = inVec.x;
			this.y = inVec.y;
		}
	}
	
	public Vector2int(int x, int y)
	{
		this.x = x;
		this.y = y;
	}
	
	public static Vector2int zero {
		get {
			return new Vector2int(0, 0);
		}
	}
	
	public static Vector2int one {
		get {
			return new Vector2int(1, 1);
		}
	}
	
	public static Vector2int operator+(Vector2int v1, Vector2int v2) {
		return new Vector2int(v1.x + v2.x, v1.y + v2.y);
	}
	
	public static Vector2int operator-(Vector2int v1, Vector2int v2) {
		return new Vector2int(v1.x - v2.x, v1.y - v2.y);
	}
	
	public override bool Equals(System.Object obj)
	{
		// If parameter is null return false.
		if (obj == null) {
			return false;
		}
		
		// If parameter cannot be cast to Vector2int return false.
		Vector2int p = obj as Vector2int;
		if (p == null) {
			return false;
		}
		
		// Return true if the fields match:
		return (x == p.x) && (y == p.y);
	}
	
	public bool Equals(Vector2int p)
	{
		// If parameter is null return false:
		if (p == null) {
			return false;
		}
		
		// Return true if the fields match:
		return (x == p.x) && (y == p.y);
	}
	
	public override int GetHashCode()
	{
		// Symmetric coordinates collide, e.g. (1,2) and (2,1) both give 3, and any (n,n) gives 0.
		return x ^ y;
	}
	
	/// <summary>
	/// Straight-line distance, not hex steps. For example (0,0) to (3,4) is 5.
	/// </summary>
	public float distanceTo(Vector2int other)
	{
		Vector2 here = new Vector2(x, y);
		Vector2 there = new Vector2(other.x, other.y);
		return Vector2.Distance(here, there);
	}

	public override string ToString ()
	{
		return "(" + x + ", " + y +")";
	}
}
