/*
 * Keeps settings in a dictionary from integer keys to boxed values of a fixed set of types, with
 * typed put overloads and typed getters that fall back to zero, null or origin values. It can also
 * convert the store to and from a Lisp list of (key . value) pairs. A process-wide instance behind
 * Current serves the static Get/Put helpers; it is created lazily with a null model, so it starts
 * with default drawing colours, a line width and curve divisions, while a store tied to a model
 * starts empty.
 */
namespace Dramelia
{
	using Dramelia.StPL;
	using System.Windows.Forms;
	using System;
	using System.Collections.Generic;
	using System.Drawing;
	using Dramelia.Lisp;

	/// <summary>
	/// 各バージョンの初期値を設定するデリゲートです。
	/// </summary>
	public delegate void initializeDelegate(GbSystemVariable o);

	/// <summary>
	/// バージョンを確認するデリゲートです。
	/// </summary>
	public delegate void versionCheckDelegate(GbSystemVariable o, int readVersion, int currentVersion);

	/// <summary>
	/// バージョンを確認するデリゲートです。
	/// </summary>
	public delegate void VersionCheckDelegate(int readVersion, int currentVersion);

	// システム変数の格納庫 (キーは enum_pr0.cs の VReg / VDoc の値)
	public class GbSystemVariable : StObject
	{
		// Other names callers use for VReg keys.
		public enum flags
		{
			/// <summary>
			/// Each member equals a VReg value, so GetInt32(flags.SelectionBoundaryColor) reads the
			/// same entry as VReg.HighlightColor.
			/// </summary>
			SelectionBoundaryColor = VReg.HighlightColor,
			NonSelectColor = VReg.HighlightColor2,
			MaskHandlerWidth = VReg.HighlightLineWidth
		}

		/// <summary>
		/// VarName.CURVESEGS and ID.INDEXCTL both equal VReg.CircleDiv, so both read the same
		/// entry, which the defaults set to 72.
		/// </summary>
		public enum VarName { CURVESEGS = VReg.CircleDiv }

		public enum Vs { CIRCLEDIV = VReg.CircleDiv3D }

		public enum ID { INDEXCTL = VReg.CircleDiv }

		/// <summary>
		/// Holds one boxed value per key; a later put of another type replaces the old value, so
		/// the stored type is whatever the last put used.
		/// </summary>
		protected Dictionary<int, object> m_values = new Dictionary<int, object>();
		protected GbModel m_model;
		protected versionCheckDelegate m_versionCheckFunc;
		protected initializeDelegate m_initializeFunc;

		// The application-wide store the static accessors read and write.
		private static GbSystemVariable s_current;

		/// <summary>
		/// The first read with nothing set creates a store with a null model, which receives the
		/// defaults; assigning null makes the next read create a fresh default store.
		/// </summary>
		public static GbSystemVariable Current
		{
			get
			{
				if (s_current == null)
					s_current = new GbSystemVariable(null);
				return s_current;
			}
			set { s_current = value; }
		}

		public GbSystemVariable(GbModel model)
		{
			m_model = model;
			// Only a store without a model receives defaults; a model's store starts empty, so its
			// number getters return 0 until values are put.
			if (model == null)
				SetDefaults(this);
		}

		// Values the drawing code needs before the application sets its own: visible highlight
		// colours and a curve division of 72 segments per turn.
		private static void SetDefaults(GbSystemVariable v)
		{
			// Colours are stored as ARGB ints, so getInt32 on these keys returns the int that
			// Color.ToArgb gives.
			v.put((int)VReg.HighlightColor, Color.Red.ToArgb());
			v.put((int)VReg.GrayColor, Color.Gray.ToArgb());
			v.put((int)VReg.CursorColor, Color.Black.ToArgb());
			v.put((int)VReg.GridColor, Color.LightGray.ToArgb());
			v.put((int)VReg.GridColor2, Color.Gray.ToArgb());
			v.put((int)VReg.XAxisColor, Color.Red.ToArgb());
			v.put((int)VReg.YAxisColor, Color.Green.ToArgb());
			v.put((int)VReg.HandleColor, Color.Blue.ToArgb());
			v.put((int)VReg.RenderEdgeColor, Color.Black.ToArgb());
			v.put((int)VReg.HighlightColor2, Color.Magenta.ToArgb());
			v.put((int)VReg.HighlightLineWidth, 1);
			// CircleDiv gets 72 and CircleDiv3D gets 24; the alias enums VarName, ID and Vs read
			// these two keys.
			v.put((int)VReg.CircleDiv, 72);
			v.put((int)VReg.CircleDiv3D, 24);
			v.put((int)VReg.BackgroundColor, Color.White.ToArgb());
		}

		public GbModel model { get { return m_model; } set { m_model = value; } }

		public versionCheckDelegate versionCheckFunc { get { return m_versionCheckFunc; } set { m_versionCheckFunc = value; } }

		public initializeDelegate initializeFunc { get { return m_initializeFunc; } set { m_initializeFunc = value; } }

		public IEnumerable<int> keys { get { return m_values.Keys; } }

		public bool contains(int key) { return m_values.ContainsKey(key); }

		public void remove(int key) { m_values.Remove(key); }

		public override StObject postCopy()
		{
			base.postCopy();
			// Replaces m_values with a new dictionary that holds the same keys, with Bitmaps
			// cloned and other values carried over, so later puts on this object leave the store
			// it was copied from untouched.
			Dictionary<int, object> values = new Dictionary<int, object>(m_values.Count);
			foreach (KeyValuePair<int, object> kv in m_values)
				values[kv.Key] = kv.Value is Bitmap ? ((Bitmap)kv.Value).Clone() : kv.Value;
			m_values = values;
			return this;
		}

		// put
		public void put(int key, Ge3dPoint value) { m_values[key] = value; }
		public void put(int key, Ge2dPoint value) { m_values[key] = value; }
		public void put(int key, Bitmap value) { m_values[key] = value; }
		public void put(int key, string value) { m_values[key] = value; }
		public void put(int key, bool value) { m_values[key] = value; }
		public void put(int key, char value) { m_values[key] = value; }
		public void put(int key, double value) { m_values[key] = value; }
		public void put(int key, float value) { m_values[key] = value; }
		public void put(int key, long value) { m_values[key] = value; }
		public void put(int key, int value) { m_values[key] = value; }
		public void put(int key, short value) { m_values[key] = value; }
		public void put(int key, byte value) { m_values[key] = value; }

		// get: a missing key gives the type's zero; numbers convert between types.
		public object get(int key)
		{
			// A missing key gives null; the typed getters below turn that into a zero, null or
			// origin result.
			object v;
			return m_values.TryGetValue(key, out v) ? v : null;
		}

		private T number<T>(int key) where T : struct
		{
			object v = get(key);
			// Points and bitmaps have no numeric form, so they read as zero, like a missing key;
			// getInt32 on a key holding a Ge2dPoint gives 0.
			if (v == null || v is Ge2dPoint || v is Ge3dPoint || v is Bitmap)
				return default(T);
			// An empty string counts as unset rather than being passed to Convert, which would
			// reject it.
			if (v is string && string.IsNullOrEmpty((string)v))
				return default(T);
			// Converts between the stored and requested types with invariant culture, so a stored
			// double 2.7 read by getInt32 gives 3, a string "12" gives 12, and an int 0 read by
			// getBoolean gives false. Non-numeric text, an out-of-range value or an unsupported
			// pair of types makes Convert throw.
			return (T)Convert.ChangeType(v, typeof(T), System.Globalization.CultureInfo.InvariantCulture);
		}

		public byte getByte(int key) { return number<byte>(key); }
		public short getInt16(int key) { return number<short>(key); }
		public int getInt32(int key) { return number<int>(key); }
		public long getInt64(int key) { return number<long>(key); }
		public float getSingle(int key) { return number<float>(key); }
		public double getDouble(int key) { return number<double>(key); }
		public char getChar(int key) { return number<char>(key); }
		public bool getBoolean(int key) { return number<bool>(key); }
		/// <summary>
		/// A missing key gives null, not an empty string, and numbers are formatted with invariant
		/// culture, so 1.5 becomes "1.5" under any locale.
		/// </summary>
		public string getString(int key) { object v = get(key); return v == null ? null : Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture); }
		public Bitmap getBitmap(int key) { return get(key) as Bitmap; }
		/// <summary>
		/// Missing keys and values of another type both give the origin.
		/// </summary>
		public Ge2dPoint get2dPoint(int key) { object v = get(key); return v is Ge2dPoint ? (Ge2dPoint)v : new Ge2dPoint(0, 0); }
		public Ge3dPoint get3dPoint(int key) { object v = get(key); return v is Ge3dPoint ? (Ge3dPoint)v : new Ge3dPoint(0, 0, 0); }

		// Lisp form: a list of (key . value) pairs, one per variable.
		public LispList toLispList()
		{
			LispObject list = LispNil.NullList;
			List<int> keys = new List<int>(m_values.Keys);
			// Keys are walked from largest to smallest and each pair is prepended, so the list
			// comes out in ascending key order: keys 9, 2 and 5 give ((2 . a) (5 . b) (9 . c)).
			keys.Sort();
			for (int i = keys.Count - 1; i >= 0; i--)
			{
				LispObject v = ToLisp(m_values[keys[i]]);
				// Values that ToLisp cannot map are left out of the list.
				if (v != null)
					list = new LispCons(new LispCons(new LispInteger(keys[i]), v), list);
			}
			return (LispList)list;
		}

		// Takes the pairs of the list (only the given keys when keys is not null).
		public void fromLispList(LispList list, ICollection<int> keys)
		{
			if (list == null)
				return;
			foreach (LispObject o in list)
			{
				// Skips elements that are not pairs or whose head is not a number, and keys
				// outside a non-null keys filter; an empty filter therefore takes nothing.
				LispCons pair = o as LispCons;
				LispNumber key = pair == null ? null : pair.head as LispNumber;
				if (key == null || (keys != null && !keys.Contains(key.intValue())))
					continue;
				// Pairs whose value has no supported type are skipped, and keys absent from the
				// list keep their current values, so this merges into the store rather than
				// replacing it.
				object v = FromLisp(pair.tail);
				if (v != null)
					m_values[key.intValue()] = v;
			}
		}

		/// <summary>
		/// Maps each stored type to its Lisp counterpart in this order of checks; short values
		/// become LispInteger, and any other type gives null so that callers can drop it.
		/// </summary>
		private static LispObject ToLisp(object v)
		{
			if (v is int) return new LispInteger((int)v);
			if (v is long) return new LispLong((long)v);
			if (v is short) return new LispInteger((short)v);
			if (v is byte) return new LispByte((byte)v);
			if (v is double) return new LispDouble((double)v);
			if (v is float) return new LispFloat((float)v);
			if (v is bool) return LispBoolean.From((bool)v);
			if (v is char) return new LispChar((char)v);
			if (v is string) return new LispString((string)v);
			if (v is Ge2dPoint) { Ge2dPoint p = (Ge2dPoint)v; return new Lisp2dPoint(p.x, p.y); }
			if (v is Ge3dPoint) return new Lisp3dPoint((Ge3dPoint)v);
			if (v is Bitmap) { LispBitmap b = new LispBitmap(); b.bitmap = (Bitmap)v; return b; }
			return null;
		}

		/// <summary>
		/// Reverses ToLisp when a list is read back; an unrecognised Lisp object gives null, which
		/// fromLispList skips.
		/// </summary>
		private static object FromLisp(LispObject o)
		{
			if (o is LispInteger) return ((LispInteger)o).value;
			if (o is LispLong) return ((LispLong)o).value;
			if (o is LispByte) return ((LispByte)o).value;
			if (o is LispDouble) return ((LispDouble)o).value;
			if (o is LispFloat) return ((LispFloat)o).value;
			if (o is LispBoolean) return ((LispBoolean)o).value;
			if (o is LispChar) return ((LispChar)o).value;
			if (o is LispString) return (string)(LispString)o;
			if (o is Lisp2dPoint) return (Ge2dPoint)(Lisp2dPoint)o;
			if (o is Lisp3dPoint) return (Ge3dPoint)(Lisp3dPoint)o;
			if (o is LispBitmap) return ((LispBitmap)o).bitmap;
			return null;
		}

		// Static access to the current store.
		public static int GetInt32(int key) { return Current.getInt32(key); }
		/// <summary>
		/// The enum overloads cast to int first, so each alias name resolves to its VReg key.
		/// </summary>
		public static int GetInt32(flags key) { return Current.getInt32((int)key); }
		public static int GetInt32(VarName key) { return Current.getInt32((int)key); }
		public static int GetInt32(Vs key) { return Current.getInt32((int)key); }
		public static int GetInt32(ID key) { return Current.getInt32((int)key); }
		public static int GetInt32(SystemVariableInt key) { return Current.getInt32((int)key); }
		public static short GetInt16(int key) { return Current.getInt16(key); }
		public static long GetInt64(int key) { return Current.getInt64(key); }
		public static byte GetByte(int key) { return Current.getByte(key); }
		public static bool GetBoolean(int key) { return Current.getBoolean(key); }
		public static double GetDouble(int key) { return Current.getDouble(key); }
		public static float GetSingle(int key) { return Current.getSingle(key); }
		public static char GetChar(int key) { return Current.getChar(key); }
		public static string GetString(int key) { return Current.getString(key); }
		public static Bitmap GetBitmap(int key) { return Current.getBitmap(key); }
		public static Ge2dPoint Get2dPoint(int key) { return Current.get2dPoint(key); }
		public static Ge3dPoint Get3dPoint(int key) { return Current.get3dPoint(key); }

		/// <summary>
		/// There are no short, byte or char overloads here; such arguments bind to Put(int, int)
		/// and are stored as int.
		/// </summary>
		public static void Put(int key, int value) { Current.put(key, value); }
		public static void Put(int key, double value) { Current.put(key, value); }
		public static void Put(int key, bool value) { Current.put(key, value); }
		public static void Put(int key, string value) { Current.put(key, value); }
		public static void Put(int key, long value) { Current.put(key, value); }
		public static void Put(int key, float value) { Current.put(key, value); }
		public static void Put(int key, Ge3dPoint value) { Current.put(key, value); }
		public static void Put(int key, Ge2dPoint value) { Current.put(key, value); }
		public static void Put(int key, Bitmap value) { Current.put(key, value); }
	}
}
