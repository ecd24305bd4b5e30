/*
 * Process-wide tolerance values kept in static fields behind public setters, so a change affects
 * every reader at once. Accy is a compile-time constant and cannot be changed.
 */
namespace Dramelia
{
	public struct Tolerance2
	{
		public const double Accy=1e-6;
		static double Tol_=1e-2;
		static double ATol_=1.7453292519943296e-3; // DegreesToRadians(0.1)
		static double CTol_=1.74e-4;
		static double PTol_=1e-8; // PTol_ should be smaller than or equal to Accy.
		
		public static double Tol {
			get {
				return Tol_;
			}
			set {
				Tol_ = value;
			}
		}
		public static double ATol {
			get {
				return ATol_;
			}
			set {
				ATol_ = value;
			}
		}
		public static double CTol {
			get {
				return CTol_;
			}
			set {
				CTol_ = value;
			}
		}
		public static double PTol {
			get {
				return PTol_;
			}
			set {
				PTol_ = value;
			}
		}
	}
}
