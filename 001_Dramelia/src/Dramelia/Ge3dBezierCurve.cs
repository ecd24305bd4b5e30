/*
 * Holds a quadratic or cubic Bezier curve in 3D as an array of control points plus an optional
 * array of weights, where a null weight array means the curve is non-rational. Constructors and
 * the Ellano converters fill these arrays; editing, transform and reversal methods change them in
 * place. Conversions to 2D, polyline and Ellano forms first take a skinned copy through applySkin,
 * so each control point's skin matrix is applied before the points are copied out. Binary
 * persistence writes the point count and points, then the weight count and weights, and the read
 * methods expect that same order. SubdivideBezier flattens a curve by halving it recursively and
 * appends segment end points to a graphics buffer.
 */
using Dramelia.Ellano;
using Dramelia.StPL;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;

namespace Dramelia
{
	public partial class Ge3dBezierCurve : Ge3dCurve
	{
		public Ge3dBezierCurve CopyCurve()
		{
			// Goes through the base Clone, unlike clone below, which only copies the fields.
			return (Ge3dBezierCurve)base.Clone();
		}

		public Ge3dBezierCurve clone()
		{
			// MemberwiseClone copies fields shallowly, so the returned curve shares the
			// control-point and weight arrays with this one, and edits to either show in both.
			return (Ge3dBezierCurve)base.MemberwiseClone();
		}

		public Ge3dBezierCurve(Ge3dPoint pt0, Ge3dPoint pt1, Ge3dPoint pt2, Ge3dPoint pt3, double weight1, double weight2)
		{
			this.m_controlPoints = new Ge3dPoint[]
			{
				pt0,
				pt1,
				pt2,
				pt3
			};
			// Weights within 1e-6 of 1.0 on both inner points leave m_weights null, so the curve
			// stays non-rational. For example, weight1 = 1.0000005 and weight2 = 1.0 give
			// differences of 5e-7 and 0, and no weight array is stored. The end weights are always
			// fixed at 1.0.
			double num = weight1 - 1.0;
			double num2;
			if (num < 0.0)
			{
				num2 = -num;
			}
			else
			{
				num2 = num;
			}
			double num3 = weight2 - 1.0;
			double num4;
			if (num3 < 0.0)
			{
				num4 = -num3;
			}
			else
			{
				num4 = num3;
			}
			if (num2 > 1E-06 || num4 > 1E-06)
			{
				this.m_weights = new double[]
				{
					1.0,
					weight1,
					weight2,
					1.0
				};
			}
		}

		public Ge3dBezierCurve(Ge3dPoint pt0, Ge3dPoint pt1, Ge3dPoint pt2, Ge3dPoint pt3)
		{
			this.m_controlPoints = new Ge3dPoint[]
			{
				pt0,
				pt1,
				pt2,
				pt3
			};
		}

		public Ge3dBezierCurve(Ge3dPoint pt0, Ge3dPoint pt1, Ge3dPoint pt2, double weight1)
		{
			this.m_controlPoints = new Ge3dPoint[]
			{
				pt0,
				pt1,
				pt2
			};
			// Same 1e-6 test as the cubic constructor. A middle weight of 1.0 leaves the curve
			// non-rational, while 1.5 stores {1.0, 1.5, 1.0}.
			double num = weight1 - 1.0;
			double num2;
			if (num < 0.0)
			{
				num2 = -num;
			}
			else
			{
				num2 = num;
			}
			if (num2 > 1E-06)
			{
				this.m_weights = new double[]
				{
					1.0,
					weight1,
					1.0
				};
			}
		}

		public Ge3dBezierCurve(Ge3dPoint pt0, Ge3dPoint pt1, Ge3dPoint pt2)
		{
			this.m_controlPoints = new Ge3dPoint[]
			{
				pt0,
				pt1,
				pt2
			};
		}

		public Ge3dBezierCurve(Ge3dPoint[] controlPoints, double[] weights)
		{
			// Takes the caller's arrays without copying them and does not check that the two
			// lengths match.
			this.m_controlPoints = controlPoints;
			this.m_weights = weights;
		}

		public Ge3dBezierCurve(Ge3dPoint[] controlPoints)
		{
			this.m_controlPoints = controlPoints;
		}

		public Ge3dBezierCurve()
		{
		}

		public static Ge3dBezierCurve FromEllano(EllanoRationalBezierCurve curve)
		{
			// A count of 3 gives a quadratic curve, and any other count is read as four points.
			// Only the inner weights are carried over, and the end weights become 1.0 in the
			// constructor.
			if (curve.uicp == 3)
			{
				Ge3dPoint pt = new Ge3dPoint(curve.controlPoints[0]);
				Ge3dPoint pt2 = new Ge3dPoint(curve.controlPoints[1]);
				Ge3dPoint pt3 = new Ge3dPoint(curve.controlPoints[2]);
				return new Ge3dBezierCurve(pt, pt2, pt3, curve.weights[1]);
			}
			Ge3dPoint pt4 = new Ge3dPoint(curve.controlPoints[0]);
			Ge3dPoint pt5 = new Ge3dPoint(curve.controlPoints[1]);
			Ge3dPoint pt6 = new Ge3dPoint(curve.controlPoints[2]);
			Ge3dPoint pt7 = new Ge3dPoint(curve.controlPoints[3]);
			return new Ge3dBezierCurve(pt4, pt5, pt6, pt7, curve.weights[1], curve.weights[2]);
		}

		public static Ge3dBezierCurve FromEllano(EllanoBezierCurve curve)
		{
			if (curve.uicp == 3)
			{
				Ge3dPoint pt = new Ge3dPoint(curve.controlPoints[0]);
				Ge3dPoint pt2 = new Ge3dPoint(curve.controlPoints[1]);
				Ge3dPoint pt3 = new Ge3dPoint(curve.controlPoints[2]);
				return new Ge3dBezierCurve(pt, pt2, pt3);
			}
			Ge3dPoint pt4 = new Ge3dPoint(curve.controlPoints[0]);
			Ge3dPoint pt5 = new Ge3dPoint(curve.controlPoints[1]);
			Ge3dPoint pt6 = new Ge3dPoint(curve.controlPoints[2]);
			Ge3dPoint pt7 = new Ge3dPoint(curve.controlPoints[3]);
			return new Ge3dBezierCurve(pt4, pt5, pt6, pt7);
		}

		public override GeometryType geometryType
		{
			get
			{
				return GeometryType.BezierCurve3D;
			}
		}

		public override bool isBezierCurve()
		{
			return true;
		}

		public virtual bool isRational()
		{
			bool result;
			// True whenever a weight array exists, even when every entry in it is 1.0, as happens
			// when one is assigned through the weights setter.
			if (this.m_weights != null)
			{
				result = true;
			}
			else
			{
				result = false;
			}
			return result;
		}

		public override Ge3dPoint startPoint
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

		public override Ge3dPoint endPoint
		{
			get
			{
				Ge3dPoint[] controlPoints = this.m_controlPoints;
				return controlPoints[controlPoints.Length - 1];
			}
			set
			{
				Ge3dPoint[] controlPoints = this.m_controlPoints;
				controlPoints[controlPoints.Length - 1] = value;
			}
		}

		public override Ge3dPoint middlePoint
		{
			get
			{
				// Evaluates at parameter 0.5, which on a rational or unevenly spaced curve need
				// not be the midpoint by length.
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

		public int degree
		{
			get
			{
				// One less than the point count: three points give degree 2, and four give degree
				// 3.
				return this.m_controlPoints.Length - 1;
			}
		}

		public Ge3dPoint get_controlPoint(int i)
		{
			return this.m_controlPoints[i];
		}

		public void set_controlPoint(int i, Ge3dPoint v)
		{
			this.m_controlPoints[i] = v;
		}

		public Ge3dPoint[] controlPoints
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

		[IndexerName("weight")]
		public double this[int i]
		{
			get
			{
				double[] weights = this.m_weights;
				double result;
				// A non-rational curve reports a weight of 1.0 for every index, without checking
				// bounds.
				if (weights == null)
				{
					result = 1.0;
				}
				else
				{
					result = weights[i];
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

		public override Ge2dCurve as2dCurve()
		{
			int num = this.m_controlPoints.Length;
			Ge2dPoint[] array = new Ge2dPoint[num];
			double[] weights = null;
			// The 2D points come from the skinned copy, but the weights are cloned from this
			// curve, because skinning does not change them.
			Ge3dBezierCurve ge3dBezierCurve = (Ge3dBezierCurve)this.applySkin();
			int i = 0;
			if (0 < num)
			{
				do
				{
					array[i].set(ref ge3dBezierCurve.m_controlPoints[i]);
					i++;
				}
				while (i < num);
			}
			double[] array2 = this.m_weights;
			if (array2 != null)
			{
				weights = (double[])array2.Clone();
			}
			return new Ge2dBezierCurve(array, weights);
		}

		public override Ge3dPolyline asPolyline()
		{
			double[] array = null;
			Ge3dBezierCurve ge3dBezierCurve = (Ge3dBezierCurve)this.applySkin();
			Ge3dPoint[] data;
			VertexType[] kind;
			// Any count other than 3 takes the cubic branch and reads index 3, so the curve must
			// have three or four control points. The end points are marked Normal and the inner
			// points Bezier, so the polyline keeps the curve's shape.
			if (this.m_controlPoints.Length == 3)
			{
				data = new Ge3dPoint[]
				{
					ge3dBezierCurve.m_controlPoints[0],
					ge3dBezierCurve.m_controlPoints[1],
					ge3dBezierCurve.m_controlPoints[2]
				};
				kind = new VertexType[]
				{
					VertexType.Normal,
					VertexType.Bezier,
					VertexType.Normal
				};
				double[] array2 = this.m_weights;
				if (array2 != null)
				{
					array = new double[]
					{
						array2[0],
						this.m_weights[1],
						this.m_weights[2]
					};
				}
			}
			else
			{
				data = new Ge3dPoint[]
				{
					ge3dBezierCurve.m_controlPoints[0],
					ge3dBezierCurve.m_controlPoints[1],
					ge3dBezierCurve.m_controlPoints[2],
					ge3dBezierCurve.m_controlPoints[3]
				};
				kind = new VertexType[]
				{
					VertexType.Normal,
					VertexType.Bezier,
					VertexType.Bezier,
					VertexType.Normal
				};
				double[] array3 = this.m_weights;
				if (array3 != null)
				{
					array = new double[]
					{
						array3[0],
						this.m_weights[1],
						this.m_weights[2],
						this.m_weights[3]
					};
				}
			}
			return new Ge3dPolyline(data, kind, array);
		}

		public override EllanoCurve asEllanoCurve()
		{
			// The points come from the skinned copy, while the loop bound uses this curve's own
			// count, which is the same length.
			Ge3dBezierCurve ge3dBezierCurve = (Ge3dBezierCurve)this.applySkin();
			List<EllanoPoint> list = new List<EllanoPoint>(this.m_controlPoints.Length);
			int i = 0;
			if (0 < this.m_controlPoints.Length)
			{
				do
				{
					list.Add((EllanoPoint)ge3dBezierCurve.m_controlPoints[i]);
					i++;
				}
				while (i < this.m_controlPoints.Length);
			}
			if (this.isRational())
			{
				return new Ellano3dRationalBezierCurve(list, this.m_weights);
			}
			return new Ellano3dBezierCurve(list);
		}

		public override void setZ(double z)
		{
			Ge3dPoint[] controlPoints = this.m_controlPoints;
			int num = controlPoints.Length;
			int i = 0;
			if (0 < num)
			{
				do
				{
					// Flattens the curve onto the plane at height z by setting each control
					// point's z in place.
					controlPoints[i].z = z;
					i++;
				}
				while (i < num);
			}
		}

		public override Ge3dMatrix localToWorldMatrix()
		{
			// Builds a polyline over the same control points and uses its frame.
			return new Ge3dPolyline(this.m_controlPoints).localToWorldMatrix();
		}

		public override void reversed(bool withSkins)
		{
			Ge3dPoint[] controlPoints = this.m_controlPoints;
			if (controlPoints != null)
			{
				int num = controlPoints.Length;
				// Builds new arrays rather than swapping in place, so the old arrays stay
				// untouched. The weights follow the points so that each weight stays with its own
				// point; for example, weights {1, 2, 3} become {3, 2, 1}.
				Ge3dPoint[] array = new Ge3dPoint[num];
				double[] array2 = null;
				if (this.m_weights != null)
				{
					array2 = new double[num];
				}
				int num2 = 0;
				int num3 = num - 1;
				if (num3 >= 0)
				{
					for (;;)
					{
						array[num2] = this.m_controlPoints[num3];
						if (array2 != null)
						{
							array2[num2] = this.m_weights[num3];
						}
						num3--;
						num2++;
						if (num3 < 0)
						{
							break;
						}
					}
				}
				this.m_controlPoints = array;
				this.m_weights = array2;
				if (withSkins)
				{
					// Skins are indexed per control point from offset 0, so they are reversed over
					// the same range to stay aligned with the reordered points.
					this.reversedSkins(0);
				}
			}
		}

		public override int reversedSkins(int offset)
		{
			GbObject obj = this.m_obj;
			int result;
			// Returns how many skin entries were reversed, so a caller that lays out several
			// curves can advance its offset. For example, 4 points at offset 0 reverse skins[0..3]
			// and return 4.
			if (obj != null && obj.skins != null)
			{
				int num = this.m_controlPoints.Length;
				this.m_obj.skins.Reverse(offset, num);
				result = num;
			}
			else
			{
				result = 0;
			}
			return result;
		}

		public override Ge3dPoint[] getGripPoints()
		{
			// Works on a copy, so the curve itself is not moved. Each point gets its skin matrix
			// wrapped as transpose(B)*S*B when a block matrix B exists, and then the joint matrix.
			Ge3dPoint[] array = (Ge3dPoint[])this.m_controlPoints.Clone();
			Ge3dMatrix jointMatrix = this.getJointMatrix(null);
			Ge3dMatrix blockMatrix = this.getBlockMatrix();
			Ge3dMatrix ge3dMatrix = null;
			if (blockMatrix != null)
			{
				ge3dMatrix = blockMatrix.transposedCopy();
			}
			int i = 0;
			if (0 < this.m_controlPoints.Length)
			{
				do
				{
					Ge3dMatrix skinMatrix = this.getSkinMatrix(i);
					if (skinMatrix != null)
					{
						if (blockMatrix != null)
						{
							skinMatrix = ge3dMatrix * skinMatrix * blockMatrix;
						}
						skinMatrix.applyToPoint(ref array[i]);
					}
					if (jointMatrix != null)
					{
						jointMatrix.applyToPoint(ref array[i]);
					}
					i++;
				}
				while (i < this.m_controlPoints.Length);
			}
			return array;
		}

		public override void setGripPoints(Ge3dPoint[] points, int[] flags)
		{
			// Undoes getGripPoints in reverse order: the transposed joint matrix first, then the
			// transposed block-wrapped skin matrix. The points array is changed in place and must
			// not be longer than the control-point array.
			Ge3dMatrix jointMatrix = this.getJointMatrix(null);
			if (jointMatrix != null)
			{
				jointMatrix.transpose();
			}
			Ge3dMatrix blockMatrix = this.getBlockMatrix();
			Ge3dMatrix ge3dMatrix = null;
			if (blockMatrix != null)
			{
				ge3dMatrix = blockMatrix.transposedCopy();
			}
			int i = 0;
			if (0 < points.Length)
			{
				do
				{
					if (jointMatrix != null)
					{
						jointMatrix.applyToPoint(ref points[i]);
					}
					Ge3dMatrix skinMatrix = this.getSkinMatrix(i);
					if (skinMatrix != null)
					{
						if (blockMatrix != null)
						{
							skinMatrix = ge3dMatrix * skinMatrix * blockMatrix;
						}
						skinMatrix.transpose();
						skinMatrix.applyToPoint(ref points[i]);
					}
					this.m_controlPoints[i] = points[i];
					i++;
				}
				while (i < points.Length);
			}
		}

		public override bool parametric(GbParametricParam param)
		{
			int num = this.m_controlPoints.Length;
			int i = 0;
			if (0 < num)
			{
				do
				{
					// Stops at the first point that fails, and the points before it stay changed.
					if (!param.parametricPoint(ref this.m_controlPoints[i]))
					{
						return false;
					}
					i++;
				}
				while (i < num);
			}
			return true;
		}

		public override void transformBy(Ge3dMatrix m)
		{
			int num = this.m_controlPoints.Length;
			int i = 0;
			if (0 < num)
			{
				do
				{
					m.applyToPoint(ref this.m_controlPoints[i]);
					i++;
				}
				while (i < num);
			}
		}

		public override void transformBy(Ge2dMatrix m)
		{
			int num = this.m_controlPoints.Length;
			int i = 0;
			if (0 < num)
			{
				do
				{
					m.applyToPoint(ref this.m_controlPoints[i]);
					i++;
				}
				while (i < num);
			}
		}

		public override GeEntity applySkin()
		{
			// Returns a new curve and leaves this one unchanged. Control points without a skin
			// matrix are copied as they are.
			Ge3dBezierCurve ge3dBezierCurve = (Ge3dBezierCurve)this.Clone();
			int num = this.m_controlPoints.Length;
			Ge3dMatrix blockMatrix = this.getBlockMatrix();
			Ge3dMatrix ge3dMatrix = null;
			if (blockMatrix != null)
			{
				ge3dMatrix = blockMatrix.transposedCopy();
			}
			int i = 0;
			if (0 < num)
			{
				do
				{
					Ge3dMatrix skinMatrix = this.getSkinMatrix(i);
					if (skinMatrix != null)
					{
						if (blockMatrix != null)
						{
							skinMatrix = ge3dMatrix * skinMatrix * blockMatrix;
						}
						skinMatrix.applyToPoint(ref ge3dBezierCurve.m_controlPoints[i]);
					}
					i++;
				}
				while (i < num);
			}
			return ge3dBezierCurve;
		}

		public override GeEntity unapplySkin()
		{
			// The inverse of applySkin: each block-wrapped skin matrix is transposed before it is
			// applied.
			Ge3dBezierCurve ge3dBezierCurve = (Ge3dBezierCurve)this.Clone();
			int num = this.m_controlPoints.Length;
			Ge3dMatrix blockMatrix = this.getBlockMatrix();
			Ge3dMatrix ge3dMatrix = null;
			if (blockMatrix != null)
			{
				ge3dMatrix = blockMatrix.transposedCopy();
			}
			int i = 0;
			if (0 < num)
			{
				do
				{
					Ge3dMatrix ge3dMatrix2 = this.getSkinMatrix(i);
					if (ge3dMatrix2 != null)
					{
						if (blockMatrix != null)
						{
							ge3dMatrix2 = ge3dMatrix * ge3dMatrix2 * blockMatrix;
						}
						ge3dMatrix2.transpose();
						ge3dMatrix2.applyToPoint(ref ge3dBezierCurve.m_controlPoints[i]);
					}
					i++;
				}
				while (i < num);
			}
			return ge3dBezierCurve;
		}

		public override StObject postCopy()
		{
			// Runs after a shallow copy and gives the copy its own point and weight arrays, so
			// later edits do not reach the source curve.
			base.postCopy();
			this.m_controlPoints = (Ge3dPoint[])this.m_controlPoints.Clone();
			double[] weights = this.m_weights;
			if (weights != null)
			{
				this.m_weights = (double[])weights.Clone();
			}
			return this;
		}

		public override void writeTo(BinaryWriter writer)
		{
			// Writes layout version 0. A null array is written as count 0, and readFrom treats a
			// count of 0 by leaving its field as it was.
			StObject.WriteVersionNumber(writer, 0);
			Ge3dPoint[] controlPoints = this.m_controlPoints;
			if (controlPoints == null)
			{
				StObject.Write7BitEncodedInt(writer, 0);
			}
			else
			{
				int num = controlPoints.Length;
				StObject.Write7BitEncodedInt(writer, num);
				int i = 0;
				if (0 < num)
				{
					do
					{
						this.m_controlPoints[i].writeTo(writer);
						i++;
					}
					while (i < num);
				}
			}
			double[] weights = this.m_weights;
			if (weights == null)
			{
				StObject.Write7BitEncodedInt(writer, 0);
			}
			else
			{
				int num = weights.Length;
				StObject.Write7BitEncodedInt(writer, num);
				int i = 0;
				if (0 < num)
				{
					do
					{
						writer.Write(this.m_weights[i]);
						i++;
					}
					while (i < num);
				}
			}
		}

		public override void readFrom(BinaryReader reader)
		{
			// The version number is read and not used. CheckedCount throws EndOfStreamException
			// before allocating when the stream cannot hold the stated count; for example, 1000
			// weights at 8 bytes each need 8000 bytes, so with only 100 remaining it throws.
			StObject.ReadVersionNumber(reader);
			int num = Ge3dBezierCurve.CheckedCount(reader, StObject.Read7BitEncodedInt(reader), 1);
			if (num > 0)
			{
				this.m_controlPoints = new Ge3dPoint[num];
				int i = 0;
				if (0 < num)
				{
					do
					{
						this.m_controlPoints[i].readFrom(reader);
						i++;
					}
					while (i < num);
				}
			}
			int num2 = Ge3dBezierCurve.CheckedCount(reader, StObject.Read7BitEncodedInt(reader), 8);
			if (num2 > 0)
			{
				this.m_weights = new double[num2];
				int i = 0;
				if (0 < num2)
				{
					do
					{
						this.m_weights[i] = reader.ReadDouble();
						i++;
					}
					while (i < num2);
				}
			}
		}

		public override void writeToSpeed(BinaryWriter writer)
		{
			// Serializes into a memory buffer first, so the whole record can be written as one
			// block. readFromSpeed reads that block back as a length followed by that many bytes.
			using (MemoryStream memoryStream = new MemoryStream(96))
			{
				using (BinaryWriter binaryWriter = new BinaryWriter(memoryStream, StSystem.Encoding))
				{
					Ge3dPoint[] controlPoints = this.m_controlPoints;
					if (controlPoints == null)
					{
						StObject.Write7BitEncodedInt(binaryWriter, 0);
					}
					else
					{
						int num = controlPoints.Length;
						StObject.Write7BitEncodedInt(binaryWriter, num);
						int i = 0;
						if (0 < num)
						{
							do
							{
								this.m_controlPoints[i].writeToSpeed(binaryWriter);
								i++;
							}
							while (i < num);
						}
					}
					double[] weights = this.m_weights;
					if (weights == null)
					{
						StObject.Write7BitEncodedInt(binaryWriter, 0);
					}
					else
					{
						int num = weights.Length;
						StObject.Write7BitEncodedInt(binaryWriter, num);
						int i = 0;
						if (0 < num)
						{
							do
							{
								binaryWriter.Write(this.m_weights[i]);
								i++;
							}
							while (i < num);
						}
					}
					StObject.WriteToBlock(binaryWriter, writer);
				}
			}
		}

		public override void readFromSpeed(BinaryReader reader, GbModel model)
		{
			// The block length is clamped to the bytes that remain, so a truncated stream yields a
			// short buffer rather than an oversized read.
			using (MemoryStream memoryStream = new MemoryStream(reader.ReadBytes(Ge3dBezierCurve.ClampedLength(reader, (int)StObject.Read7BitEncodedInt(reader))))) using (BinaryReader binaryReader = new BinaryReader(memoryStream, StSystem.Encoding))
			{
				try
				{
					int num = Ge3dBezierCurve.CheckedCount(binaryReader, StObject.Read7BitEncodedInt(binaryReader), 1);
					if (num > 0)
					{
						this.m_controlPoints = new Ge3dPoint[num];
						int i = 0;
						while (i < num)
						{
							this.m_controlPoints[i].readFromSpeed(binaryReader, model);
							i++;
						}
					}
					num = Ge3dBezierCurve.CheckedCount(binaryReader, StObject.Read7BitEncodedInt(binaryReader), 8);
					if (num > 0)
					{
						this.m_weights = new double[num];
						int i = 0;
						while (i < num)
						{
							this.m_weights[i] = binaryReader.ReadDouble();
							i++;
						}
					}
				}
				catch (EndOfStreamException)
				{
				}
			}
		}

		public static void SubdivideBezier(int uicp, Ge3dPoint[] pt, double[] wt, GbGraphicsWork buffer, double tol, int maxDiv)
		{
			// maxDiv halves at each level, and recursion stops once it drops below 2. For example,
			// 16 goes to 8, 4, 2, then 1, so at most 16 end points are added.
			if (maxDiv < 2)
			{
				using (new Lock(StObject.GlobalLocker))
				{
					using (new Lock(StObject.GlobalLocker2))
					{
						// Only the segment end is added, and the start is assumed to be in the
						// buffer already from the caller or the previous piece. Both global locks
						// are taken in the same order at each place they are used.
						buffer.addPoint(ref pt[uicp - 1], VertexType.SegmentEnd);
					}
					return;
				}
			}
			bool flag;
			if (uicp == 3)
			{
				// The flatness test is the distance of each inner control point from the chord
				// line joining the end points. A NaN distance also counts as flat, which ends the
				// recursion.
				double num = new Ge3dLine(ref pt[0], ref pt[2]).distance(ref pt[1]);
				flag = (double.IsNaN(num) || num <= tol);
			}
			else
			{
				bool flag2 = uicp == 4;
				Debug.Assert(flag2);
				Ge3dLine ge3dLine = new Ge3dLine(ref pt[0], ref pt[3]);
				double num = ge3dLine.distance(ref pt[1]);
				double num2 = ge3dLine.distance(ref pt[2]);
				flag = (double.IsNaN(num) || double.IsNaN(num) || (num <= tol && num2 <= tol));
			}
			if (flag)
			{
				using (new Lock(StObject.GlobalLocker))
				{
					using (new Lock(StObject.GlobalLocker2))
					{
						buffer.addPoint(ref pt[uicp - 1], VertexType.SegmentEnd);
					}
					return;
				}
			}
			Ge3dPoint[] array = new Ge3dPoint[uicp];
			Ge3dPoint[] array2 = new Ge3dPoint[uicp];
			double[] w = new double[uicp];
			double[] w2 = new double[uicp];
			// Splits the curve at parameter 0.5 into two curves of the same size. The array2/w
			// half is recursed first, so its points are added first.
			Module1.SubdivideBezierControlPoints(uicp, 0.5, pt, wt, array2, w, array, w2);
			int maxDiv2 = maxDiv / 2;
			Ge3dBezierCurve.SubdivideBezier(uicp, array2, w, buffer, tol, maxDiv2);
			Ge3dBezierCurve.SubdivideBezier(uicp, array, w2, buffer, tol, maxDiv2);
		}

		/// <summary>
		/// The same as the overload above but without a depth limit: recursion continues until each
		/// piece passes the tolerance test.
		/// </summary>
		public static void SubdivideBezier(int uicp, Ge3dPoint[] pt, double[] wt, GbGraphicsWork buffer, double tol)
		{
			bool flag;
			if (uicp == 3)
			{
				double num = new Ge3dLine(ref pt[0], ref pt[2]).distance(ref pt[1]);
				flag = (double.IsNaN(num) || num <= tol);
			}
			else
			{
				bool flag2 = uicp == 4;
				Debug.Assert(flag2);
				Ge3dLine ge3dLine = new Ge3dLine(ref pt[0], ref pt[3]);
				double num = ge3dLine.distance(ref pt[1]);
				double num2 = ge3dLine.distance(ref pt[2]);
				flag = (double.IsNaN(num) || double.IsNaN(num) || (num <= tol && num2 <= tol));
			}
			if (flag)
			{
				using (new Lock(StObject.GlobalLocker))
				{
					using (new Lock(StObject.GlobalLocker2))
					{
						buffer.addPoint(ref pt[uicp - 1], VertexType.SegmentEnd);
					}
					return;
				}
			}
			Ge3dPoint[] array = new Ge3dPoint[uicp];
			Ge3dPoint[] array2 = new Ge3dPoint[uicp];
			double[] w = new double[uicp];
			double[] w2 = new double[uicp];
			Module1.SubdivideBezierControlPoints(uicp, 0.5, pt, wt, array2, w, array, w2);
			Ge3dBezierCurve.SubdivideBezier(uicp, array2, w, buffer, tol);
			Ge3dBezierCurve.SubdivideBezier(uicp, array, w2, buffer, tol);
		}

		private static int CheckedCount(BinaryReader reader, int count, int minElementSize)
		{
			Stream stream = reader.BaseStream;
			// The check runs only on seekable streams and uses long arithmetic, so a large count
			// cannot overflow the product. A count of zero or less is returned unchanged.
			if (count > 0 && stream.CanSeek && (long)count * minElementSize > stream.Length - stream.Position)
			{
				throw new EndOfStreamException();
			}
			return count;
		}

		private static int ClampedLength(BinaryReader reader, int length)
		{
			Stream stream = reader.BaseStream;
			if (length > 0 && stream.CanSeek)
			{
				// Math.Max keeps the remaining length from going negative when the position is
				// past the end. For example, length 200 with 120 bytes left returns 120.
				long remaining = Math.Max(0L, stream.Length - stream.Position);
				if (length > remaining)
				{
					return (int)remaining;
				}
			}
			return length;
		}

		/// <summary>
		/// Constructors give three or four points, while the array constructors and setter accept
		/// any length. The conversions and grip methods index these points directly.
		/// </summary>
		protected Ge3dPoint[] m_controlPoints;

		/// <summary>
		/// Null means non-rational. When present, it holds one weight per control point, in the
		/// same order as the points.
		/// </summary>
		protected double[] m_weights;
	}
}
