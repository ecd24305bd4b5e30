using System;
using System.Collections.Generic;
namespace Dramelia
{

	/// <summary>
	/// レイキャスト用.
	/// </summary>
	public class Ge3dInside
	{
		/// <summary>
		/// Only the static Test method is exposed, so no instances are created.
		/// </summary>
		private Ge3dInside() { }

		/// <summary>
		/// 閉曲線 group の内部に点 pt0 があるかを判定.
		/// 2d 版の Ge2dInside.cs を 3d に対応.
		/// 평면 2 차원 계산 Ge2dInside.cs 를 3 차원 공간 버젼으로 변경. 
		/// </summary>
		/// <param name="pt0"> 점. </param>
		/// <param name="group"> 폐곡선군. 닫힌 3 차원 곡선군. </param>
		/// <returns>
		/// 1 - 内部,
		/// 0 - 外部.
		/// 2 - 誤差にかかる.
		/// </returns>
		public static int Test(Ge3dPoint pt0, List<Ge3dCurve> group)
		{
			// Returns 1 inside, 0 outside, 2 when the point is on a curve within Tolerance2.Tol;
			// an empty group is outside.
			int num = group.Count;
			if (num < 1)
			{
				return 0;
			}

			int ret;
			Ge3dBox box = new Ge3dBox();
			// 포함테스트를 하기 전에  대략적 바운딩 테스트. 
			// BoundingBox Inside Check.
			foreach (Ge3dCurve ii in group)
			{
				ii.boundingBox(box, null);
			}
			// The box is the union of every curve's bounds, so a point outside it cannot be inside
			// any curve.
			if (!box.containsOrTouches(ref pt0))
			{
				return 0;
			}

			// 3차원 폐곡선을 복사하고, 폴리라인화 한다.
			List<Ge3dPolyline> allWires = new List<Ge3dPolyline>(num);
			foreach (Ge3dCurve crv in group)
			{
				// The curve is cloned before conversion, so asPolyline never works on the caller's
				// curve.
				Ge3dCurve dum = (Ge3dCurve)(crv.Clone());
				allWires.Add(dum.asPolyline());
			}
			if (allWires.Count < 1)
			{
				return 0;
			}

			// 포함점이 폐곡선에 걸리는지 아닌지를 조사.
			foreach (Ge3dPolyline crv in allWires)
			{
				// The on-curve check comes before slicing, so a point on a wire returns 2 and is
				// never given to the 2D test.
				if (crv.onPlane(pt0, Tolerance2.Tol) > 0)
				{
					return 2;
				}
			}

			// 포함여부 판정시, 직선을 사용하는 관계로, 폐곡선을 2차 평면에 투영했을 때,
			// 직선과 만나게 될 떄는 경우 제각기 다르다.
			// 그러므로 폐곡선을 지나기 직전에 폐곡선을 교점 전에서 분할함.  
			Ge3dMatrix AX = new Ge3dMatrix();
			AX.t = pt0; // 2차원 판정평면을 포함점을 지나도록 이동. Move plane parallel.
			Ge3dPlane pl = new Ge3dPlane(AX); // Inside judg plane.

			List<Ge3dPolyline> wires = new List<Ge3dPolyline>(num);
			foreach (Ge3dPolyline crv in allWires)
			{
				List<Ge3dPolyline> xy = (new Ge3dPolygonDivider(crv, pl)).doDivide1Result();
				if (xy == null)
				{
					continue;
				}
				foreach (Ge3dPolyline brv in xy)
				{
					wires.Add(brv);
				}
			}

			// 2차원 평면에 폐곡선을 투시하고, 2차원으로 교점을 구한다.
			List<Ge3dLine> SurfaceLine = null;
			SurfaceLine = GeFunction.OnSurfaceLines(wires, pl);
			if (SurfaceLine == null)
			{
				return 0;
			}

			// 포함점
			Ge2dPoint T = new Ge2dPoint(ref pt0);

			// 교점을 폴리곤화한다.
			List<Ge2dCurve> pcs = new List<Ge2dCurve>(SurfaceLine.Count);
			foreach (Ge3dLine S in SurfaceLine)
			{
				pcs.Add(S.as2dCurve());
			}
			List<Ge2dPolyline> srf = Ge2dMakePolygon.Min(pcs);
			if (srf == null)
			{
				return 0;
			}

			srf = GeFunction.NormalizePolyPolygon(srf);

			// 내부판정.
			foreach (Ge2dPolyline crv in srf)
			{
				ret = Ge2dInside.Test(T, crv);
				// The first polygon that reports inside or on-edge decides the result; 0 only
				// after all polygons fail.
				if (ret > 0)
				{
					return ret;
				}
			}

			return 0;
		}

	}
}
