/*
 * Holds a 2D vertex's position, kind and bulge, and counts two vertices equal when positions match
 * within Tolerance2.Tol, kinds match and bulges differ by at most 1E-06.
 */
using Dramelia;

internal class Vertex2
{
	public Ge2dPoint Position;

	public VertexType Kind;

	public double Bulge;

	public Vertex2(Ge2dPoint point, VertexType type, double bulge)
	{
		Position = point;
		Kind = type;
		Bulge = bulge;
	}

	public Vertex2(Ge2dPoint point, VertexType type)
	{
		Position = point;
		Kind = type;
		// Constructors taking no bulge default it to 1.0.
		Bulge = 1.0;
	}

	public Vertex2(Ge2dPoint point, double bulge)
	{
		Position = point;
		Kind = VertexType.Normal;
		Bulge = bulge;
	}

	public Vertex2(Ge2dPoint point)
	{
		Position = point;
		Kind = VertexType.Normal;
		Bulge = 1.0;
	}

	public static bool IsEquivalent(Vertex2 p1, Vertex2 p2)
	{
		if (!p1.Position.Equals(ref p2.Position, Tolerance2.Tol))
		{
			return false;
		}
		if (p1.Kind != p2.Kind)
		{
			return false;
		}
		// Absolute bulge difference worked out by hand; for example 1.0 against 1.0000005 gives
		// 5E-07, so still equal.
		double num = p1.Bulge - p2.Bulge;
		double num2;
		if (!(num < 0.0))
		{
			num2 = num;
		}
		else
		{
			double num3 = 0.0 - num;
			num2 = num3;
		}
		if (num2 > 1E-06)
		{
			return false;
		}
		return true;
	}

	public static bool IsNotEquivalent(Vertex2 p1, Vertex2 p2)
	{
		return !IsEquivalent(p1, p2);
	}

	public override bool Equals(object o)
	{
		Vertex2 vertex = o as Vertex2;
		// A null or non-Vertex2 argument compares unequal.
		if ((object)vertex == null)
		{
			return false;
		}
		return IsEquivalent(this, vertex);
	}
}
