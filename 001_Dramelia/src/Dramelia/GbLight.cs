/*
 * Holds the state every light source shares: color, on/off, shadow flag, raw intensity, and a
 * link, by object ID, to an illuminant block whose joint factor scales the intensity. Subclasses
 * override the type predicates, position, direction and attenuation type, for which the base
 * answers false, Zero and QUADRATIC. The shadow flag and intensity getters return effective
 * values, while copyTo, both serializers and setAttenuation work on the raw fields. There are two
 * persistence paths. writeObject/readObject stream the illuminant as a whole object, while
 * writeToSpeed/readFromSpeed store a length-bounded block holding only the illuminant's ID number,
 * which the model turns back into an ID.
 */
using System;
using System.Drawing;
using Dramelia.StPL;
using System.IO;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Dramelia
{
	/// <summary>
	/// 光源の仮想クラス
	/// </summary>
	public abstract class GbLight : GbObject
	{
		/// <summary>
		/// Delegates to the inherited Clone() and casts the result; clone() below copies fields
		/// directly instead.
		/// </summary>
		public GbLight copy()
		{
			return (GbLight) Clone();
		}

		public GbLight clone()
		{
			// Shallow field copy: the copy shares m_illuminantID with this light, and postCopy,
			// which would clear that link, is not run here.
			return (GbLight) this.MemberwiseClone();
		}

		protected GbLight()
		{
			// tDone becomes true only after every field is set, so the finally block can tell a
			// completed constructor from one that threw.
			bool tDone = false;
			try
			{
				// Defaults: lit, casting shadows, white, intensity 1.0 and no illuminant attached.
				m_isEnable = true;
				m_isEnableShadow = true;
				m_illuminantID = null;
				Color _var_ = Color.White;
				m_color = _var_;
				m_intensity = 1.0;
				tDone = true;
			}
			finally
			{
				if (!tDone)
				{
					// Runs only when a step above threw, releasing the base's resources before the
					// exception leaves the constructor.
					base.Dispose(true);
				}
			}
		}

		/// <summary>
		/// 光源の色を設定/取得する
		/// </summary>
		/// <value name="ColorValue">色</value>
		public Color color
		{
			get
			{
				return m_color;
			}
			set
			{
				m_color = value;
				return;
			}
		}

		/// <summary>
		/// 光源の点灯/消灯を設定/取得する
		/// </summary>
		/// <value name="EnabledValue">点灯ならtrue
		/// 消灯ならfalse</value>
		public bool enabled
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return m_isEnable;
			}
			[param: MarshalAs(UnmanagedType.U1)]
			set
			{
				m_isEnable = value;
				return;
			}
		}

		/// <summary>
		/// 影を出力するか設定/取得する
		/// </summary>
		/// <value name="EnableShadowValue">影を出力
		/// 影を出さずに陰影付け</value>
		public bool isEnableShadow
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				// Ambient lights and the headlight never report shadows, whatever value is stored.
				if (!(isAmbientLight()) && !(isHeadLight()))
				{
					return m_isEnableShadow;
				}
				return false;
			}
			[param: MarshalAs(UnmanagedType.U1)]
			set
			{
				if (!(isAmbientLight()) && !(isHeadLight()))
				{
					m_isEnableShadow = value;
					return;
				}
				// For those two kinds the requested value is dropped and false is stored, so
				// turning the flag on has no effect.
				m_isEnableShadow = false;
				return;
			}
		}

		/// <summary>
		/// 減衰率を設定/取得する
		/// </summary>
		/// <value name="IntensityValue">強さ
		/// ０以上の実数</value>
		public double intensity
		{
			get
			{
				// When the ID resolves to a GbIlluminant, the stored value is scaled by its joint
				// factor; for example, m_intensity 2.0 with a factor of 0.5 returns 1.0.
				if (illuminant != null)
				{
					return (illuminant.computeJointLightFactor() * m_intensity);
				}
				return m_intensity;
			}
			set
			{
				// Stores the raw value, so a later get may return something different while an
				// illuminant is attached.
				m_intensity = value;
				return;
			}
		}

		public double distance
		{
			get
			{
				// Reads the scaled intensity while the setter writes the raw m_intensity; distance
				// and intensity share one backing field.
				return intensity;
			}
			set
			{
				m_intensity = value;
				return;
			}
		}

		public virtual AttenuationType attenuationType
		{
			get
			{
				// Base lights always report quadratic attenuation and ignore writes; a subclass
				// must override both accessors to change this.
				return AttenuationType.QUADRATIC;
			}
			set
			{
			}
		}

		/// <summary>
		/// 点光源の位置を返す
		/// </summary>
		/// <returns>位置</returns>
		public virtual Ge3dPoint position
		{
			get
			{
				// Base value for lights without a position; the setter discards its argument.
				return Ge3dPoint.Zero;
			}
			set
			{
			}
		}

		/// <summary>
		/// 指向性光源の方向を返す
		/// </summary>
		/// <returns>方向ベクトル</returns>
		public virtual Ge3dPoint direction
		{
			get
			{
				// Base value for lights without a direction; the setter discards its argument.
				return Ge3dPoint.Zero;
			}
			set
			{
			}
		}

		/// <summary>
		/// ブロック取り付け位置
		/// </summary>
		/// <value>
		/// ブロック取り付け位置
		/// </value>
		public GbIlluminant illuminant
		{
			get
			{
				if (m_illuminantID == null)
				{
					return null;
				}
				// Returns null when the ID's target is not a GbIlluminant.
				return m_illuminantID.Target as GbIlluminant;
			}
			set
			{
				if (value == null)
				{
					m_illuminantID = null;
				}
				else
				{
					// Only the ID is kept, not the object, so every later lookup goes through the
					// ID's Target.
					m_illuminantID = value.m_objectID;
				}
				return;
			}
		}

		/// <summary>
		/// 複製後の処理
		/// </summary>
		public override StObject postCopy()
		{
			base.postCopy();
			// A copied light starts detached from any illuminant instead of sharing the source's
			// block.
			m_illuminantID = null;
			return this;
		}

		/// <summary>
		/// 指定した光源に設定を複写する
		/// </summary>
		/// <param name="o">光源</param>
		public virtual void copyTo(GbLight o)
		{
			// Copies only the four plain settings; the illuminant link, the name and any subclass
			// fields on o are left untouched.
			o.m_color = m_color;
			o.m_isEnable = m_isEnable;
			o.m_isEnableShadow = m_isEnableShadow;
			o.m_intensity = m_intensity;
		}

		/// <summary>
		/// ヘッドライトかどうかを判定する
		/// </summary>
		/// <returns>ヘッドライトならtrue
		/// そうでなければfalse
		/// </returns>
		[return: MarshalAs(UnmanagedType.U1)]
		public bool isHeadLight()
		{
			// Exact, case-sensitive comparison; the name alone decides headlight handling in the
			// shadow flag and in setAttenuation.
			if ((m_name != null) && string.Equals(m_name, "headLight"))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// 光源であるかどうかを判定する
		/// </summary>
		/// <returns>常にtrueを返却する</returns>
		[return: MarshalAs(UnmanagedType.U1)]
		public override bool isLight()
		{
			return true;
		}

		/// <summary>
		/// 全方向への光源であるかどうかを判定する
		/// </summary>
		/// <returns>全方向への光源であるならtrue
		/// そうでなければfalse
		/// </returns>
		[return: MarshalAs(UnmanagedType.U1)]
		public virtual bool isAmbientLight()
		{
			return false;
		}

		/// <summary>
		/// 点光源であるかどうかを判定する
		/// </summary>
		/// <returns>点光源であるならtrue
		/// そうでなければfalse
		/// </returns>
		[return: MarshalAs(UnmanagedType.U1)]
		public virtual bool isPointLight()
		{
			return false;
		}

		/// <summary>
		/// 平行光源であるかどうかを判定する
		/// </summary>
		/// <returns>平行光源であるならtrue
		/// そうでなければfalse
		/// </returns>
		[return: MarshalAs(UnmanagedType.U1)]
		public virtual bool isParallelLight()
		{
			return false;
		}

		/// <summary>
		/// スポットライトであるかどうかを判定する
		/// </summary>
		/// <returns>スポットライトであるならtrue
		/// そうでなければfalse
		/// </returns>
		[return: MarshalAs(UnmanagedType.U1)]
		public virtual bool isSpotLight()
		{
			return false;
		}

		/// <summary>
		/// 空環境であるかどうかを判定する
		/// </summary>
		/// <returns>空環境であるならtrue
		/// そうでなければfalse
		/// </returns>
		[return: MarshalAs(UnmanagedType.U1)]
		public virtual bool isSkyLight()
		{
			return false;
		}

		/// <summary>
		/// オブジェクトが等しいか判定する
		/// </summary>
		/// <param name="o">対象オブジェクト</param>
		/// <returns>等しければtrue
		/// そうでなければfalse
		/// </returns>
		[return: MarshalAs(UnmanagedType.U1)]
		public override bool Equals(object o)
		{
			// Equality ignores location: the name, the illuminant link and the position are not
			// compared unless a subclass adds them.
			return EqualsExceptLocation(o);
		}

		/// <summary>
		/// オブジェクトが等しいか判定する
		/// </summary>
		/// <param name="o">対象オブジェクト</param>
		/// <returns>等しければtrue
		/// そうでなければfalse
		/// </returns>
		[return: MarshalAs(UnmanagedType.U1)]
		public virtual bool EqualsExceptLocation(object o)
		{
			GbLight t = o as GbLight;
			if (object.ReferenceEquals(t, null))
			{
				return false;
			}
			// Colors compare by packed ARGB value, so a named color and an unnamed one with the
			// same channels still match.
			if (m_color.ToArgb() != t.m_color.ToArgb())
			{
				return false;
			}
			if (m_isEnable != t.m_isEnable)
			{
				return false;
			}
			// The properties are used here, not the fields, so both values are compared as
			// effective values: two headlights always match on shadow, and intensity includes each
			// side's joint factor.
			if (isEnableShadow != t.isEnableShadow)
			{
				return false;
			}
			if (attenuationType != t.attenuationType)
			{
				return false;
			}
			if (intensity != t.intensity)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// 指定したオブジェクトIDを利用しているかのチェック
		/// </summary>
		/// <param name="objectID">参照チェック対象オブジェクトID</param>
		/// <returns>trueのとき、参照チェック対象オブジェクトIDを利用している</returns>
		[return: MarshalAs(UnmanagedType.U1)]
		public override bool isUsed(GbObjectID objectID)
		{
			// True only when the illuminant reference matches objectID by GbObjectID's ==
			// comparison.
			return m_illuminantID == objectID;
		}

		/// <summary>
		/// 参照するオブジェクトのIDを変更する
		/// </summary>
		/// <param name="changeMap">変更情報Map</param>
		public override void changeReferenceID(Dictionary<GbObjectID, GbObjectID> changeMap)
		{
			base.changeReferenceID(changeMap);
			// Remaps only while the illuminant resolves, which also keeps a null ID out of
			// ContainsKey; an ID that is missing from the map is kept as it is.
			if ((illuminant != null) && changeMap.ContainsKey(m_illuminantID))
			{
				m_illuminantID = changeMap[m_illuminantID];
			}
		}

		/// <summary>
		/// 光源を描画する
		/// </summary>
		/// <param name="rc">描画コンテキスト</param>
		/// <param name="buffer">バッファ</param>
		public override void renderOn(GlRenderingContext rc, GbGraphicsWork buffer)
		{
		}

		/// <summary>
		/// ファイルに出力する
		/// </summary>
		/// <param name="writer">出力先</param>
		public override void writeObject(ObjectWriter writer)
		{
			base.writeObject(writer);
			// Format version 0, which readObject reads and discards; the fields that follow must
			// stay in the same order in which readObject reads them.
			writer.write7BitEncodedInt(0);
			// Raw fields are written here, not the effective shadow flag or the scaled intensity.
			writer.write(m_isEnable);
			writer.write(m_isEnableShadow);
			writer.write(m_color.ToArgb());
			writer.write(m_intensity);
			// A boolean flag comes before the optional illuminant so the reader knows whether an
			// object follows.
			if (illuminant == null)
			{
				writer.write((bool) false);
			}
			else
			{
				StObject tStObject;
				writer.write((bool) true);
				tStObject = illuminant;
				writer.write((IArchivable) tStObject, true);
			}
			return;
		}

		/// <summary>
		/// ファイルから読み込む
		/// </summary>
		/// <param name="reader">読み込み元</param>
		public override void readObject(ObjectReader reader)
		{
			Color _var_;
			GbObject t;
			
			base.readObject(reader);
			// Consumes the version number without checking it.
			reader.read7BitEncodedInt();
			m_isEnable = reader.readBoolean();
			m_isEnableShadow = reader.readBoolean();
			_var_ = Color.FromArgb(reader.readInt32());
			m_color = _var_;
			m_intensity = reader.readDouble();
			if (reader.readBoolean())
			{
				// The illuminant is read as a full object and only its ID is kept; when the flag
				// is false, m_illuminantID keeps its current value.
				t = reader.read();
				m_illuminantID = t.m_objectID;
			}
			return;
		}

		/// <summary>
		/// 指定したストリームにこのオブジェクトを書き込む
		/// </summary>
		/// <param name="writer">バイナリデータの書き込み先を表す文字列</param>
		public override void writeToSpeed(BinaryWriter writer)
		{
			int tInt;
			
			base.writeToSpeed(writer);
			// Fields go into a private buffer first so WriteToBlock can emit them as one block; 96
			// is only the starting capacity.
			using (MemoryStream tMemoryStream = new MemoryStream(96))
			{
				using (BinaryWriter tBinaryWriter = new BinaryWriter(tMemoryStream, StSystem.Encoding))
				{
					tBinaryWriter.Write(m_isEnable);
					tBinaryWriter.Write(m_isEnableShadow);
					tBinaryWriter.Write(m_color.ToArgb());
					tBinaryWriter.Write(m_intensity);
					if (m_illuminantID != null)
					{
						tBinaryWriter.Write((bool) true);
						// Only the ID's number is stored; readFromSpeed turns it back into an ID
						// through the model.
						tInt = m_illuminantID.m_number;
						StObject.Write7BitEncodedInt(tBinaryWriter, tInt);
					}
					else
					{
						tBinaryWriter.Write((bool) false);
					}
					StObject.WriteToBlock(tBinaryWriter, writer);
				}
			}
			return;
		}

		/// <summary>
		/// 指定したストリームを読み込んで、このオブジェクトに反映する
		/// </summary>
		/// <param name="reader">バイナリデータの読み込み先を表す文字列</param>
		/// <param name="model">読み込み対象のGbModel
		/// ポインタで保存しているものをリストアする時に使用する</param>
		public override void readFromSpeed(BinaryReader reader, GbModel model)
		{
			int tLength;
			int tInt;
			Color _var_;
			
			base.readFromSpeed(reader, model);
			// Length of the block written by writeToSpeed; all reads below stay inside those
			// bytes, so the outer reader stays aligned even when the block is shorter than
			// expected.
			tLength = StObject.Read7BitEncodedInt(reader);
			using (MemoryStream tMemoryStream = new MemoryStream(reader.ReadBytes(tLength)))
			{
				using (BinaryReader tBinaryReader = new BinaryReader(tMemoryStream, StSystem.Encoding))
				{
					// If the block ends early, reading stops at that point and the fields not yet
					// read keep their previous values.
					try
					{
						m_isEnable = tBinaryReader.ReadBoolean();
						m_isEnableShadow = tBinaryReader.ReadBoolean();
						_var_ = Color.FromArgb(tBinaryReader.ReadInt32());
						m_color = _var_;
						m_intensity = tBinaryReader.ReadDouble();
						if (tBinaryReader.ReadBoolean())
						{
							tInt = StObject.Read7BitEncodedInt(tBinaryReader);
							// A number of -1 or a null model leaves m_illuminantID unchanged.
							if ((tInt != -1) && (model != null))
							{
								m_illuminantID = model.newObjectID(tInt);
							}
						}
					}
					catch (EndOfStreamException)
					{
					}
				}
			}
			return;
		}

		/// <summary>
		/// 値の設定
		/// </summary>
		/// <param name="index0to7">インデックス</param>
		protected void setAttenuation(uint index0to7)
		{
			uint tUInt;
			float tFloat = 1.0f;
			float tFloat2 = 0.0f;
			double tDouble;
			
			// Uses the raw intensity, without the illuminant's joint factor.
			tDouble = m_intensity;
			// Example: intensity 2.0 on a quadratic light gives tFloat 0 and tFloat2 0.25, while
			// an intensity of 0 or less, or the headlight, keeps tFloat 1 and tFloat2 0.
			if ((tDouble > (double) 0.0) && !isHeadLight())
			{
				tFloat = (float) 0.0;
				if (attenuationType == AttenuationType.QUADRATIC)
				{
					tFloat2 = (float) (((double) 1.0) / (tDouble * tDouble));
				}
				else
				{
					// Non-quadratic lights get tFloat 1 and tFloat2 0, the same as the defaults.
					tFloat = (float) 1.0;
				}
			}
			// index0to7 is offset by 16384 before three values are passed to Module1.a, the first
			// of them always 0.
			tUInt = (index0to7 + ((uint) 16384));
			Module1.a(tUInt, (uint) 4616, (float) 0.0);
			Module1.a(tUInt, (uint) 4617, tFloat2);
			Module1.a(tUInt, (uint) 4615, tFloat);
			return;
		}

		/// <summary>
		/// Static, so this array and m_GeometryLightsInit below are shared by every light instance.
		/// </summary>
		protected static GbObjectID[] m_GeometryLights = null;

		/// <summary>
		/// 減衰の種類
		/// </summary>
		public enum AttenuationType
		{
			/// <summary>
			/// 減衰をなしにする
			/// </summary>
			NOATTENUATION,
			/// <summary>
			/// 二次減衰にする
			/// </summary>
			QUADRATIC,
		}

		/// <summary>
		/// 光源の色
		/// </summary>
		protected Color m_color;

		/// <summary>
		/// 点灯/消灯の情報
		/// </summary>
		protected bool m_isEnable;

		/// <summary>
		/// 影の描画
		/// </summary>
		protected bool m_isEnableShadow;

		/// <summary>
		/// 光量
		/// </summary>
		protected double m_intensity;

		/// <summary>
		/// ブロック取り付け位置ID
		/// </summary>
		protected GbObjectID m_illuminantID;

		/// <summary>
		/// 光源を設定してあるかどうか
		/// </summary>
		protected static bool m_GeometryLightsInit;
	}
}
