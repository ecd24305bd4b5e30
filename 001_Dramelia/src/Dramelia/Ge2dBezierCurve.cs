/*
 * Models a 2D Bézier curve, possibly rational, as an array of control points plus an optional
 * weight array that stays null when every weight is 1. Constructors and the FromEllano factories
 * fill these arrays, and the other members read or rewrite them in place: conversion to 3D,
 * polyline and Ellano forms, reversal, transforms and grip editing. Two binary layouts persist the
 * same data, one with a version number and one as a length-prefixed block. The static
 * SubdivideBezier overloads flatten three- or four-point curves into a graphics buffer by
 * recursive halving. Defining DEBUG here keeps this file's Debug.Assert calls active in every
 * build.
 */
#define DEBUG

using System;
using System.IO;
using System.Collections.Generic;

using Dramelia.Ellano;
using Dramelia.StPL;

namespace Dramelia
{
	public class Ge2dBezierCurve : Ge2dCurve
	{
		/// <summary>
		/// Three entries give a quadratic curve and four a cubic one; several members below treat
		/// any length other than 3 as 4.
		/// </summary>
		protected Ge2dPoint[] m_controlPoints;
		
		/// <summary>
		/// Null means non-rational; when present it runs parallel to m_controlPoints, one weight
		/// per point.
		/// </summary>
		protected double[] m_weights;
		
		public new Ge2dBezierCurve CopyCurve()
		{
			return (Ge2dBezierCurve)(this.Clone());
		}

		/// <summary>
		/// MemberwiseClone copies the field references, so the returned curve shares both arrays
		/// with this one until postCopy replaces them with copies.
		/// </summary>
		public Ge2dBezierCurve clone()
		{
			return (Ge2dBezierCurve)(this.MemberwiseClone());
		}

		public Ge2dBezierCurve(
			Ge2dPoint pt0,
			Ge2dPoint pt1,
			Ge2dPoint pt2,
			Ge2dPoint pt3,
			double weight1,
			double weight2)
		{
			int uicp = 4;
			this.m_controlPoints = new Ge2dPoint[uicp];
			this.m_controlPoints[0] = pt0;
			this.m_controlPoints[1] = pt1;
			this.m_controlPoints[2] = pt2;
			this.m_controlPoints[3] = pt3;
			// Weights are stored when either inner weight differs from 1 by more than 1e-06 (as in
			// Ge3dBezierCurve); otherwise m_weights stays null and the curve is non-rational.
			if (Math.Abs(weight1 - 1.0) > 1e-06 || Math.Abs(weight2 - 1.0) > 1e-06)
			{
				this.m_weights = new double[uicp];
				this.m_weights[0] = 1.0;
				this.m_weights[1] = weight1;
				this.m_weights[2] = weight2;
				this.m_weights[3] = 1.0;
			}
		}

		public Ge2dBezierCurve(
			Ge2dPoint pt0,
			Ge2dPoint pt1,
			Ge2dPoint pt2,
			Ge2dPoint pt3)
		{
			this.m_controlPoints = new Ge2dPoint[4];
			this.m_controlPoints[0] = pt0;
			this.m_controlPoints[1] = pt1;
			this.m_controlPoints[2] = pt2;
			this.m_controlPoints[3] = pt3;
		}

		public Ge2dBezierCurve(
			Ge2dPoint pt0,
			Ge2dPoint pt1,
			Ge2dPoint pt2,
			double weight1)
		{
			int uicp = 3;
			this.m_controlPoints = new Ge2dPoint[uicp];
			this.m_controlPoints[0] = pt0;
			this.m_controlPoints[1] = pt1;
			this.m_controlPoints[2] = pt2;
			if (Math.Abs(weight1 - 1.0) > 1e-06)
			{
				this.m_weights = new double[uicp];
				this.m_weights[0] = 1.0;
				this.m_weights[1] = weight1;
				this.m_weights[2] = 1.0;
			}
		}

		public Ge2dBezierCurve(
			Ge2dPoint pt0,
			Ge2dPoint pt1,
			Ge2dPoint pt2)
		{
			this.m_controlPoints = new Ge2dPoint[3];
			this.m_controlPoints[0] = pt0;
			this.m_controlPoints[1] = pt1;
			this.m_controlPoints[2] = pt2;
		}

		/// <summary>
		/// Stores the caller's arrays by reference, so later changes to them through either side
		/// are seen by both.
		/// </summary>
		public Ge2dBezierCurve(
			Ge2dPoint[] controlPoints,
			double[] weights)
		{
			this.m_controlPoints = controlPoints;
			this.m_weights = weights;
		}

		public Ge2dBezierCurve(
			Ge2dPoint[] controlPoints)
		{
			this.m_controlPoints = controlPoints;
		}

		/// <summary>
		/// Leaves m_controlPoints null; it must be assigned, e.g. through controlPoints or
		/// readFrom, before members that index it are used.
		/// </summary>
		public Ge2dBezierCurve()
		{
		}

		/// <summary>
		/// A uicp of 3 yields a quadratic curve and any other value a cubic one read from indices 0
		/// to 3. Only the inner weights are passed on, and the end weights become 1; a three-point
		/// curve with weights [1, 1.0000001, 1] comes back non-rational because 1.0000001 is within
		/// 1e-06 of 1.
		/// </summary>
		public static Ge2dBezierCurve FromEllano(EllanoRationalBezierCurve curve)
		{
			if (curve.uicp == 3)
			{
				Ge2dPoint pt = new Ge2dPoint(curve.controlPoints[0]);
				Ge2dPoint pt2 = new Ge2dPoint(curve.controlPoints[1]);
				Ge2dPoint pt3 = new Ge2dPoint(curve.controlPoints[2]);
				return new Ge2dBezierCurve(pt, pt2, pt3, curve.weights[1]);
			}
			Ge2dPoint ge2dPoint = new Ge2dPoint(curve.controlPoints[0]);
			Ge2dPoint ge2dPoint2 = new Ge2dPoint(curve.controlPoints[1]);
			Ge2dPoint ge2dPoint3 = new Ge2dPoint(curve.controlPoints[2]);
			Ge2dPoint ge2dPoint4 = new Ge2dPoint(curve.controlPoints[3]);
			return new Ge2dBezierCurve(ge2dPoint, ge2dPoint2, ge2dPoint3, ge2dPoint4, curve.weights[1], curve.weights[2]);
		}

		public static Ge2dBezierCurve FromEllano(EllanoBezierCurve curve)
		{
			if (curve.uicp == 3)
			{
				Ge2dPoint pt = new Ge2dPoint(curve.controlPoints[0]);
				Ge2dPoint pt2 = new Ge2dPoint(curve.controlPoints[1]);
				Ge2dPoint pt3 = new Ge2dPoint(curve.controlPoints[2]);
				return new Ge2dBezierCurve(pt, pt2, pt3);
			}
			Ge2dPoint ge2dPoint = new Ge2dPoint(curve.controlPoints[0]);
			Ge2dPoint ge2dPoint2 = new Ge2dPoint(curve.controlPoints[1]);
			Ge2dPoint ge2dPoint3 = new Ge2dPoint(curve.controlPoints[2]);
			Ge2dPoint ge2dPoint4 = new Ge2dPoint(curve.controlPoints[3]);
			return new Ge2dBezierCurve(ge2dPoint, ge2dPoint2, ge2dPoint3, ge2dPoint4);
		}

		public override GeometryType geometryType
		{
			get
			{
				return GeometryType.BezierCurve2D;
			}
		}
		public override bool isBezierCurve()
		{
			return true;
		}

		public virtual bool isRational()
		{
			return this.m_weights != null;
		}

		public override Ge2dPoint startPoint
		{
			get
			{
				return this.m_controlPoints[0];
			}
			set
			{
				this.m_controlPoints[0] = value;
			}
		}

		public override Ge2dPoint endPoint
		{
			get
			{
				return this.m_controlPoints[this.m_controlPoints.Length - 1];
			}
			set
			{
				this.m_controlPoints[this.m_controlPoints.Length - 1] = value;
			}
		}

		public override Ge2dPoint middlePoint
		{
			get
			{
				return this.coordinatesAt(0.5);
			}
			set
			{
			}
		}

		public int ControlPointCount
		{
			get
			{
				return this.m_controlPoints.Length;
			}
		}

		/// <summary>
		/// Three control points give degree 2, four give degree 3.
		/// </summary>
		public int degree
		{
			get
			{
				return this.m_controlPoints.Length - 1;
			}
		}

		public Ge2dPoint get_controlPoint(int i)
		{
			return this.m_controlPoints[i];
		}

		public void set_controlPoint(int i, Ge2dPoint v)
		{
			this.m_controlPoints[i] = v;
		}

		public Ge2dPoint[] controlPoints
		{
			get
			{
				return this.m_controlPoints;
			}
			set
			{
				this.m_controlPoints = value;
			}
		}

		public int controlPointSize()
		{
			return this.m_controlPoints.Length;
		}

		/// <summary>
		/// Lets callers treat every curve as weighted: a non-rational curve reports 1.0 for any
		/// index, and the index is checked only when weights exist.
		/// </summary>
		[System.Runtime.CompilerServices.IndexerName("weight")]
		public double this[int i]
		{
			get
			{
				double result;
				if (this.m_weights == null)
				{
					result = 1.0;
				}
				else
				{
					result = this.m_weights[i];
				}
				return result;
			}
		}

		public double[] weights
		{
			get
			{
				return this.m_weights;
			}
			set
			{
				this.m_weights = value;
			}
		}
		/// <summary>
		/// Builds a new point array and clones the weights, so the 3D curve shares neither array
		/// with this one.
		/// </summary>
		public override Ge3dCurve as3dCurve()
		{
			int num = this.m_controlPoints.Length;
			Ge3dPoint[] array = new Ge3dPoint[num];
			double[] array2 = null;
			for (int i = 0; i < num; i++)
			{
				array[i] = (Ge3dPoint)this.m_controlPoints[i];
			}
			double[] weights = this.m_weights;
			if (weights != null)
			{
				array2 = (double[])weights.Clone();
			}
			return new Ge3dBezierCurve(array, array2);
		}

		/// <summary>
		/// The inner control points are tagged Bezier and the end points Normal; a curve with more
		/// than four points contributes only its first four.
		/// </summary>
		public override Ge2dPolyline asPolyline()
		{
			double[] array = null;
			VertexType[] array2;
			Ge2dPoint[] array3;
			if (this.m_controlPoints.Length == 3)
			{
				array3 = new Ge2dPoint[] { this.m_controlPoints[0], this.m_controlPoints[1], this.m_controlPoints[2] };
				array2 = new VertexType[] { VertexType.Normal, VertexType.Bezier, VertexType.Normal };
				double[] weights = this.m_weights;
				if (weights != null)
				{
					array = new double[] { weights[0], this.m_weights[1], this.m_weights[2] };
				}
			}
			else
			{
				array3 = new Ge2dPoint[] { this.m_controlPoints[0], this.m_controlPoints[1], this.m_controlPoints[2], this.m_controlPoints[3] };
				array2 = new VertexType[] { VertexType.Normal, VertexType.Bezier, VertexType.Bezier, VertexType.Normal };
				double[] weights2 = this.m_weights;
				if (weights2 != null)
				{
					array = new double[] { weights2[0], this.m_weights[1], this.m_weights[2], this.m_weights[3] };
				}
			}
			return new Ge2dPolyline(array3, array2, array);
		}

		/// <summary>
		/// The Ellano type is picked by isRational, so a curve whose weights were all near 1 at
		/// construction becomes the plain Bézier type.
		/// </summary>
		public override Dramelia.Ellano.EllanoCurve asEllanoCurve()
		{
			List<EllanoPoint> list = new List<EllanoPoint>(this.m_controlPoints.Length);
			Ge2dPoint[] array = this.m_controlPoints;
			for (int i = 0; i < array.Length; i++)
			{
				Ge2dPoint point = array[i];
				list.Add((EllanoPoint)point);
			}
			if (this.isRational())
			{
				return new Ellano2dRationalBezierCurve(list, this.m_weights);
			}
			return new Ellano2dBezierCurve(list);
		}

		public override Ge2dMatrix localToWorldMatrix()
		{
			return new Ge2dPolyline(this.m_controlPoints).localToWorldMatrix();
		}

		/// <summary>
		/// Builds reversed copies of both arrays in one pass, keeping each weight with its point:
		/// [P0, P1, P2] with [1, w, 1] becomes [P2, P1, P0] with [1, w, 1].
		/// </summary>
		public override void reversed(bool withSkins)
		{
			Ge2dPoint[] array = this.m_controlPoints;
			if (array != null)
			{
				int num = array.Length;
				Ge2dPoint[] array2 = new Ge2dPoint[num];
				double[] array3 = null;
				if (this.m_weights != null)
				{
					array3 = new double[num];
				}
				int num2 = 0;
				int i;
				for (i = num - 1; i >= 0; i--)
				{
					array2[num2] = this.m_controlPoints[i];
					if (array3 != null)
					{
						array3[num2] = this.m_weights[i];
					}
					num2++;
				}
				this.m_controlPoints = array2;
				this.m_weights = array3;
				if (withSkins)
				{
					// Skins are reversed only after the point arrays are replaced, and only when
					// the caller asks for it.
					this.reversedSkins(0);
				}
			}
		}

		/// <summary>
		/// Reverses as many skin entries as there are control points, starting at offset, and
		/// returns that count; it returns 0 when no object or skin list is attached.
		/// </summary>
		public override int reversedSkins(int offset)
		{
			GbObject obj = this.m_obj;
			if (obj != null && obj.skins != null)
			{
				int num = this.m_controlPoints.Length;
				this.m_obj.skins.Reverse(offset, num);
				return num;
			}
			return 0;
		}

		/// <summary>
		/// Returns the live array, so edits made to the returned points change the curve directly.
		/// </summary>
		public override Ge2dPoint[] getGripPoints()
		{
			return this.m_controlPoints;
		}

		public override void setGripPoints(Ge2dPoint[] points, int[] flags)
		{
			this.m_controlPoints = points;
		}

		/// <summary>
		/// Updates points in place through ref and stops at the first point the parameter object
		/// rejects, leaving earlier points already changed.
		/// </summary>
		public override bool parametric(GbParametricParam param)
		{
			int num = this.m_controlPoints.Length;
			for (int i = 0; i < num; i++)
			{
				if (!param.parametricPoint(ref this.m_controlPoints[i]))
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Each control point is transformed in place through ref; the weights are left as they
		/// are.
		/// </summary>
		public override void transformBy(Ge3dMatrix m)
		{
			int num = this.m_controlPoints.Length;
			for (int i = 0; i < num; i++)
			{
				m.applyToPoint(ref this.m_controlPoints[i]);
			}
		}

		public override void transformBy(Ge2dMatrix m)
		{
			int num = this.m_controlPoints.Length;
			for (int i = 0; i < num; i++)
			{
				m.applyToPoint(ref this.m_controlPoints[i]);
			}
		}

		/// <summary>
		/// Runs after a shallow copy and swaps in copies of both arrays so the copy and its source
		/// stop sharing them.
		/// </summary>
		public override StObject postCopy()
		{
			base.postCopy();
			this.m_controlPoints = (Ge2dPoint[])this.m_controlPoints.Clone();
			double[] weights = this.m_weights;
			if (weights != null)
			{
				this.m_weights = (double[])weights.Clone();
			}
			return this;
		}

		/// <summary>
		/// Layout: version 0, a 7-bit count and the points, then a 7-bit count and the weights as
		/// doubles; a null array is written as count 0, the same as an empty one.
		/// </summary>
		public override void writeTo(BinaryWriter writer)
		{
			StObject.WriteVersionNumber(writer, 0);
			Ge2dPoint[] array = this.m_controlPoints;
			if (array == null)
			{
				StObject.Write7BitEncodedInt(writer, 0);
			}
			else
			{
				int num = array.Length;
				StObject.Write7BitEncodedInt(writer, num);
				for (int i = 0; i < num; i++)
				{
					this.m_controlPoints[i].writeTo(writer);
				}
			}
			double[] weights = this.m_weights;
			if (weights == null)
			{
				StObject.Write7BitEncodedInt(writer, 0);
			}
			else
			{
				int num2 = weights.Length;
				StObject.Write7BitEncodedInt(writer, num2);
				for (int j = 0; j < num2; j++)
				{
					writer.Write(this.m_weights[j]);
				}
			}
		}

		/// <summary>
		/// A zero count leaves the field as it was rather than setting it to null, so a
		/// non-rational record read into a curve that already has weights keeps those old weights.
		/// </summary>
		public override void readFrom(BinaryReader reader)
		{
			StObject.ReadVersionNumber(reader);
			int num = StObject.Read7BitEncodedInt(reader);
			if (num > 0)
			{
				List<Ge2dPoint> points = new List<Ge2dPoint>();
				for (int i = 0; i < num; i++)
				{
					Ge2dPoint point = new Ge2dPoint();
					point.readFrom(reader);
					points.Add(point);
				}
				this.m_controlPoints = points.ToArray();
			}
			int num2 = StObject.Read7BitEncodedInt(reader);
			if (num2 > 0)
			{
				List<double> weights = new List<double>();
				for (int j = 0; j < num2; j++)
				{
					weights.Add(reader.ReadDouble());
				}
				this.m_weights = weights.ToArray();
			}
		}

		/// <summary>
		/// Writes the same data as writeTo without a version number into a private buffer, which
		/// WriteToBlock then copies out; readFromSpeed reads a 7-bit block size before the content.
		/// </summary>
		public override void writeToSpeed(BinaryWriter writer)
		{
			BinaryWriter binaryWriter = null;
			MemoryStream memoryStream = null;

			try
			{
				memoryStream = new MemoryStream(96);
				binaryWriter = new BinaryWriter(memoryStream, StSystem.Encoding);
				Ge2dPoint[] array = this.m_controlPoints;
				if (array == null)
				{
					StObject.Write7BitEncodedInt(binaryWriter, 0);
				}
				else
				{
					int num = array.Length;
					StObject.Write7BitEncodedInt(binaryWriter, num);
					for (int i = 0; i < num; i++)
					{
						this.m_controlPoints[i].writeToSpeed(binaryWriter);
					}
				}
				double[] weights = this.m_weights;
				if (weights == null)
				{
					StObject.Write7BitEncodedInt(binaryWriter, 0);
				}
				else
				{
					int num2 = weights.Length;
					StObject.Write7BitEncodedInt(binaryWriter, num2);
					for (int j = 0; j < num2; j++)
					{
						binaryWriter.Write(this.m_weights[j]);
					}
				}
				StObject.WriteToBlock(binaryWriter, writer);
			}
			finally
			{
				if (binaryWriter != null)
				{
					binaryWriter.Dispose();
				}
				if (memoryStream != null)
				{
					memoryStream.Dispose();
				}
			}
		}

		public override void readFromSpeed(BinaryReader reader, GbModel model)
		{
			BinaryReader binaryReader = null;
			MemoryStream memoryStream = null;
			// When the stream can seek, the block size is cut to the bytes left, so a size of 200
			// with 120 bytes remaining reads only 120.
			int blockSize = StObject.Read7BitEncodedInt(reader);
			Stream baseStream = reader.BaseStream;
			if (baseStream != null && baseStream.CanSeek)
			{
				long remaining = Math.Max(0L, baseStream.Length - baseStream.Position);
				if (blockSize > remaining)
				{
					blockSize = (int)remaining;
				}
			}
			// Reading the whole block into its own buffer moves the outer reader to the end of the
			// block however much of it the parsing below consumes.
			MemoryStream memoryStream2 = new MemoryStream(reader.ReadBytes(blockSize));

			try
			{
				memoryStream = memoryStream2;
				BinaryReader binaryReader2 = new BinaryReader(memoryStream, StSystem.Encoding);

				try
				{
					binaryReader = binaryReader2;
					
					try
					{
						// A block that ends early raises EndOfStreamException, which is caught so
						// the fields read before that point keep their new values and the rest
						// keep their old ones.
						int num = StObject.Read7BitEncodedInt(binaryReader);
						if (num > 0)
						{
							List<Ge2dPoint> points = new List<Ge2dPoint>();
							for (int i = 0; i < num; i++)
							{
								Ge2dPoint point = new Ge2dPoint();
								point.readFromSpeed(binaryReader, model);
								points.Add(point);
							}
							this.m_controlPoints = points.ToArray();
						}
						int num2 = StObject.Read7BitEncodedInt(binaryReader);
						if (num2 > 0)
						{
							List<double> weights = new List<double>();
							for (int j = 0; j < num2; j++)
							{
								weights.Add(binaryReader.ReadDouble());
							}
							this.m_weights = weights.ToArray();
						}
					}
					catch (EndOfStreamException)
					{
					}
				}
				finally
				{
					binaryReader.Dispose();
				}
			}
			finally
			{
				memoryStream2.Dispose();
			}
		}

		/// <summary>
		/// Halves the curve at t = 0.5 until its inner control points lie within tol of the chord,
		/// appending only each flat piece's end point so neighbouring pieces don't repeat a shared
		/// point; the curve's first point is never added here. maxDiv is halved per level and a
		/// value under 2 forces a stop, so maxDiv 8 runs 8, 4, 2, 1 and appends at most 8 points.
		/// </summary>
		public static void SubdivideBezier(int uicp, Ge2dPoint[] pt, double[] wt, GbGraphicsWork buffer, double tol, int maxDiv)
		{
			bool flat;
			if (maxDiv < 2)
			{
				flat = true;
			}
			else if (uicp == 3)
			{
				double num = new Ge2dLine(ref pt[0], ref pt[2]).distance(ref pt[1]);
				// A NaN distance counts as flat, which ends the recursion instead of splitting
				// again.
				flat = double.IsNaN(num) || num <= tol;
			}
			else
			{
				System.Diagnostics.Debug.Assert(uicp == 4);
				Ge2dLine ge2dLine = new Ge2dLine(ref pt[0], ref pt[3]);
				double num2 = ge2dLine.distance(ref pt[1]);
				double num3 = ge2dLine.distance(ref pt[2]);
				// Only the first inner point's distance is tested for NaN; both distances must be
				// within tol for the piece to count as flat.
				flat = double.IsNaN(num2) || (num2 <= tol && num3 <= tol);
			}

			if (flat)
			{
				// Both locks are taken in the same order in both overloads before the shared
				// buffer is written.
				using (new Lock(StObject.GlobalLocker))
				{
					using (new Lock(StObject.GlobalLocker2))
					{
						buffer.addPoint(ref pt[uicp - 1], VertexType.Curve);
					}
				}
				return;
			}

			Ge2dPoint[] array = new Ge2dPoint[uicp];
			Ge2dPoint[] array2 = new Ge2dPoint[uicp];
			double[] array3 = new double[uicp];
			double[] array4 = new double[uicp];
			// The two output pairs receive the halves' points and weights; the first pair is
			// processed before the second, so its points reach the buffer first.
			Module1.SubdivideBezierControlPoints(uicp, 0.5, pt, wt, array, array3, array2, array4);
			int num4 = maxDiv / 2;
			Ge2dBezierCurve.SubdivideBezier(uicp, array, array3, buffer, tol, num4);
			Ge2dBezierCurve.SubdivideBezier(uicp, array2, array4, buffer, tol, num4);
		}

		/// <summary>
		/// Same flatness test and split as the overload above, but with no division limit, so the
		/// recursion depth depends only on tol and the curve's shape.
		/// </summary>
		public static void SubdivideBezier(int uicp, Ge2dPoint[] pt, double[] wt, GbGraphicsWork buffer, double tol)
		{
			bool flat;
			if (uicp == 3)
			{
				double num = new Ge2dLine(ref pt[0], ref pt[2]).distance(ref pt[1]);
				flat = double.IsNaN(num) || num <= tol;
			}
			else
			{
				System.Diagnostics.Debug.Assert(uicp == 4);
				Ge2dLine ge2dLine = new Ge2dLine(ref pt[0], ref pt[3]);
				double num2 = ge2dLine.distance(ref pt[1]);
				double num3 = ge2dLine.distance(ref pt[2]);
				flat = double.IsNaN(num2) || (num2 <= tol && num3 <= tol);
			}

			if (flat)
			{
				using (new Lock(StObject.GlobalLocker))
				{
					using (new Lock(StObject.GlobalLocker2))
					{
						buffer.addPoint(ref pt[uicp - 1], VertexType.Curve);
					}
				}
				return;
			}

			Ge2dPoint[] array = new Ge2dPoint[uicp];
			Ge2dPoint[] array2 = new Ge2dPoint[uicp];
			double[] array3 = new double[uicp];
			double[] array4 = new double[uicp];
			Module1.SubdivideBezierControlPoints(uicp, 0.5, pt, wt, array, array3, array2, array4);
			Ge2dBezierCurve.SubdivideBezier(uicp, array, array3, buffer, tol);
			Ge2dBezierCurve.SubdivideBezier(uicp, array2, array4, buffer, tol);
		}
	}
}
