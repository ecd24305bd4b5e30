/*
 * Holds the result of replicating objects along a path, together with the settings and path points
 * it was built from. equals_path compares those stored values with a GbPathReplicator and the
 * curve before it, to tell whether the stored result still matches. Every move, transform,
 * rotation, scale and mirror is applied to the base composite and then to each ControlPoints
 * entry. This keeps the stored path in the same coordinates as the children. doTurn moves the
 * points only when the NoTurn flag is clear.
 */
namespace Dramelia
{
	[System.Reflection.DefaultMember("Item")]
	public class GbPathReplicated: Dramelia.GbLinkedComposite
	{
		public GbPathReplicated copy()
		{
			return (GbPathReplicated)Clone();
		}

		public GbPathReplicated clone()
		{
			return (GbPathReplicated)MemberwiseClone();
		}
	
		public GbPathReplicated()

		{
		}

		public override bool isPathReplicated()
		{
			return true;
		}
		public override Dramelia.ObjectType objectType
		{
			get { return ObjectType.PathReplicated; }
		}
		public override Dramelia.StPL.StObject postCopy()
		{
			base.postCopy();
			// The copy gets its own ControlPoints array, so later transforms on the copy do not
			// move the source's points.
			this.ControlPoints = (Ge3dPoint[])(this.ControlPoints.Clone());
			return this;
		}
		public override System.Collections.Generic.List<GbObject> explode()
		{
			// Composite children are exploded in turn and their pieces added, and a composite
			// whose explode returns null adds nothing. Every other child is added as a copy. The
			// method returns null rather than an empty list when nothing was collected.
			System.Collections.Generic.IEnumerator<Dramelia.GbObject> e = base.GetEnumerator();
			System.Collections.Generic.List<GbObject> _return = new System.Collections.Generic.List<Dramelia.GbObject>();
			try
			{
				while (e.MoveNext())
				{
					GbObject current = e.Current;
					if (current.isComposite())
					{
						System.Collections.Generic.List<GbObject> list2 = current.explode();
						if (list2 != null)
						{
							System.Collections.Generic.List<Dramelia.GbObject>.Enumerator enumerator = list2.GetEnumerator();
							while (enumerator.MoveNext())
							{
								GbObject item = enumerator.Current;
								_return.Add(item);
							}
						}
						else
						{
							continue;
						}
					}
					else
					{
						_return.Add(current.copy());
					}
				}
			}
			finally
			{
				// The enumerator is disposed even when a child's explode or copy throws.
				if (e != null)
				{
					e.Dispose();
				}
			}
			if (_return.Count == 0)
			{
				return null;
			}
			return _return;
		}

		public bool equals_path(GbPathReplicator replicator)
		{
			// Settings are compared one by one, and Step and Replication are compared exactly,
			// with no tolerance.
			if (this.Mode != replicator.mode)
			{
				return false;
			}
			if (this.Count != replicator.count)
			{
				return false;
			}
			if (this.StepRoundingType != replicator.step_rounding_type)
			{
				return false;
			}
			if (this.SkipHead != replicator.skip_head)
			{
				return false;
			}
			if (this.SkipTail != replicator.skip_tail)
			{
				return false;
			}
			if (this.Step != replicator.step)
			{
				return false;
			}
			if (this.Replication != replicator.replication)
			{
				return false;
			}
			// The source count leaves out the objects in the replicator's own replicated result:
			// for a listCount of 5 and a replicated list of 2, SourceCount must be 3.
			int _count = replicator.listCount;
			Dramelia.GbPathReplicated pathReplicated = replicator.findReplicated();
			if (pathReplicated != null)
			{
				_count = _count - pathReplicated.listCount;
			}
			if (this.SourceCount != _count)
			{
				return false;
			}
			// The path comes from the object before the replicator and must be an open curve; a
			// missing, non-curve or closed previous object never matches.
			Dramelia.GbObject prev = replicator.prev();
			if (prev != null)
			{
				if (prev.isCurve())
				{
					Dramelia.Ge3dCurve curve3D = ((Dramelia.GbGeometry)prev).curve3D;
					if (curve3D.closed == false)
					{
						// The open curve is reduced to line-segment points, and each is compared
						// within Tolerance2.Tol with the stored control point at the same index.
						Dramelia.Ge3dPoint[] _curve3D = curve3D.asLineSegments();
						int _count2 = this.ControlPoints.Length;
						// A path that gained or lost a vertex no longer matches.
						if (_count2 != _curve3D.Length) return false;
						if (_count2 == _curve3D.Length)
						{
							int i;
							for ( i = 0; i < _count2; i++)
							{
								if (!this.ControlPoints[i].Equals(ref _curve3D[i], Dramelia.Tolerance2.Tol))
								{
									return false;
								}
							}
						}
						return true;
					}
				}
			}
			return false;
		}
		public override void doTurn(Ge3dMatrix m)
		{
			base.doTurn(m);
			// With the NoTurn bit set in parametricFlag, only the base is turned and the control
			// points keep their positions.
			if ((this.parametricFlag & (byte)ParametricFlag.NoTurn) == 0)
			{
				int _return = 0;
				int _count = this.ControlPoints.Length;
				if (0 < _count)
				{
					do
					{
						this.ControlPoints[_return].transformBy(m);
						_return++;
					} while (_return < _count);
				}
			}
		}
		public override void doTurn(Ge2dMatrix m)
		{
			base.doTurn(m);
			if ((this.parametricFlag & (byte)ParametricFlag.NoTurn) == 0)
			{
				int i = 0;
				int length = this.ControlPoints.Length;
				if (0 < length)
				{
					do
					{
						this.ControlPoints[i].transformBy(m);
						i++;
					} while (i < length);
				}
			}
		}
		public override void translateBy(ref Ge3dPoint v)
		{
			base.translateBy(ref v);
			// Each control point gets the same translation as the base, and an empty array leaves
			// nothing to move. ControlPoints must not be null here or in any other transform
			// override.
			int i = 0;
			int length = this.ControlPoints.Length;
			if (0 < length)
			{
				do
				{
					this.ControlPoints[i].translateBy(ref v);
					i++;
				}
				while (i < length);
			}
		}
		public override void translateBy(ref Ge2dPoint v)
		{
			base.translateBy(ref v);
			int i = 0;
			int length = this.ControlPoints.Length;
			if (0 < length)
			{
				do
				{
					this.ControlPoints[i].translateBy(ref v);
					i++;
				}
				while (i < length);
			}
		}
		public override void transformBy(Ge3dMatrix m)
		{
			base.transformBy(m);
			int i = 0;
			int length = this.ControlPoints.Length;
			if (0 < length)
			{
				do
				{
					this.ControlPoints[i].transformBy(m);
					i++;
				}
				while (i < length);
			}
		}
		public override void transformBy(Ge2dMatrix m)
		{
			base.transformBy(m);
			int i = 0;
			int length = this.ControlPoints.Length;
			if (0 < length)
			{
				do
				{
					this.ControlPoints[i].transformBy(m);
					i++;
				}
				while (i < length);
			}
		}

		/// <summary>
		/// These replication settings are compared in equals_path with the matching
		/// GbPathReplicator fields.
		/// </summary>
		internal int Mode;
		internal int Count;
		internal int StepRoundingType;
		internal bool SkipHead;
		internal bool SkipTail;
		internal double Step;
		internal double Replication;
		/// <summary>
		/// Compared in equals_path with the replicator's listCount minus the listCount of its
		/// replicated result.
		/// </summary>
		internal int SourceCount;
		/// <summary>
		/// Path points compared with the previous curve's line segments in equals_path, and moved
		/// by every transform override along with the children.
		/// </summary>
		internal Dramelia.Ge3dPoint[] ControlPoints;
		public override void rotateBy(double angle)
		{
			base.rotateBy(angle);
			// A rotation matrix is built from the angle and applied to each control point after
			// the base rotates.
			Dramelia.Ge3dMatrix m = Ge3dMatrix.Rotate(angle);
			int i = 0;
			int length = this.ControlPoints.Length;
			if (0 < length)
			{
				do
				{
					this.ControlPoints[i].transformBy(m);
					i++;
				}
				while (i < length);
			}
		}
		public override void scaleBy(Ge3dMatrix m)
		{
			base.scaleBy(m);
			int i = 0;
			int length = this.ControlPoints.Length;
			if (0 < length)
			{
				do
				{
					this.ControlPoints[i].transformBy(m);
					i++;
				}
				while (i < length);
			}
		}
		public override void scaleBy(ref Ge3dPoint p)
		{
			base.scaleBy(ref p);
			// The scale factors in p become a matrix, which is applied to each control point after
			// the base scales.
			Dramelia.Ge3dMatrix m = Ge3dMatrix.Scale(ref p);
			int i = 0;
			int length = this.ControlPoints.Length;
			if (0 < length)
			{
				do
				{
					this.ControlPoints[i].transformBy(m);
					i++;
				}
				while (i < length);
			}
		}
		public override void scaleBy(ref Ge2dPoint p)
		{
			base.scaleBy(ref p);
			Dramelia.Ge2dMatrix m = Ge2dMatrix.Scale(ref p);
			int i = 0;
			int length = this.ControlPoints.Length;
			if (0 < length)
			{
				do
				{
					this.ControlPoints[i].transformBy(m);
					i++;
				}
				while (i < length);
			}
		}
		public override void mirrorBy(Ge3dMatrix m)
		{
			base.mirrorBy(m);
			int i = 0;
			int length = this.ControlPoints.Length;
			if (0 < length)
			{
				do
				{
					this.ControlPoints[i].transformBy(m);
					i++;
				}
				while (i < length);
			}
		}
	}

}
