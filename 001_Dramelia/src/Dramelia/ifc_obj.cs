/*
 * Interfaces for geometry objects. IGe2dEntity and IGe3dEntity offer the same operations in 2D and
 * 3D types: bounds, a local-to-world matrix, exploding into curves, grip points and a sample
 * point. IGeGeometry reports which kind of geometry an object is, and ITransformable moves,
 * rotates and scales it by matrix or point.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Dramelia.StPL;
namespace Dramelia
{
	public interface IGe2dEntity
	{
		void boundingBox(Ge3dBox box, GbProjection projection);
		void boundingBox(Ge2dBox box);
		Ge2dMatrix localToWorldMatrix();
		List<Ge2dCurve> explode();
		Ge2dPoint[] getGripPoints();
		void setGripPoints(Ge2dPoint[] points, int[] flags);
		Ge2dPoint getSamplePoint();
	}

	public interface IGe3dEntity
	{
		void boundingBox(Ge3dBox box, GbProjection projection);
		void boundingBox(Ge2dBox box);
		Ge3dMatrix localToWorldMatrix();
		List<Ge3dCurve> explode();
		Ge3dPoint[] getGripPoints();
		void setGripPoints(Ge3dPoint[] points, int[] flags);
		Ge3dPoint getSamplePoint();
	}

	public interface IGeGeometry : IPrintable
	{
		/// <summary>
		/// MarshalAs U1 marshals each bool result as a single byte when it crosses to unmanaged
		/// code.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		bool is2d();

		[return: MarshalAs(UnmanagedType.U1)]
		bool is3d();

		[return: MarshalAs(UnmanagedType.U1)]
		bool isPoint();

		[return: MarshalAs(UnmanagedType.U1)]
		bool isCurve();

		[return: MarshalAs(UnmanagedType.U1)]
		bool isSurface();

		[return: MarshalAs(UnmanagedType.U1)]
		bool isGeometry();

		[return: MarshalAs(UnmanagedType.U1)]
		bool isTopology();
	}

	public interface ITransformable
	{
		void transformBy(Ge3dMatrix m);
		void transformBy(Ge2dMatrix m);
		void rotateBy(double angle);
		/// <summary>
		/// The point is passed by ref, so an implementation can change the caller's variable
		/// itself.
		/// </summary>
		void scaleBy(ref Ge3dPoint p);
		void scaleBy(ref Ge2dPoint p);
		void translateBy(ref Ge3dPoint p);
		void translateBy(ref Ge2dPoint p);
	}
}
