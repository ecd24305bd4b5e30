/*
 * Wraps a Ge3dPolyline as a 3D polyline curve object, linking the geometry and wrapper both ways,
 * and widens the parametric check by the stored parametric type.
 */
namespace Dramelia;

public class Gb3dPolyline : GbCurve
{
	public new Gb3dPolyline copy()
	{
		return (Gb3dPolyline)Clone();
	}

	public new Gb3dPolyline clone()
	{
		return (Gb3dPolyline)MemberwiseClone();
	}

	public Gb3dPolyline(Ge3dPolyline geom)
	{
		try
		{
			m_geometry = geom;
			// Back-link from geometry to wrapper; on failure the base is disposed and the
			// exception rethrown.
			geom.obj = this;
		}
		catch
		{
			base.Dispose(true);
			throw;
		}
	}

	public Gb3dPolyline()
	{
	}

	public override bool isPolyline()
	{
		return true;
	}

	public override ObjectType objectType => ObjectType.Polyline3D;

	public override bool parametric(GbParametricParam param)
	{
		// True when the direction differs from the type's own axis; that axis, or any other type,
		// falls to the base rule.
		return m_parametricType switch
		{
			ParametricType.X when param.direction != Direction.XDir => true,
			ParametricType.Y when param.direction != Direction.YDir => true,
			ParametricType.Z when param.direction != Direction.ZDir => true,
			_ => base.parametric(param),
		};
	}
}
