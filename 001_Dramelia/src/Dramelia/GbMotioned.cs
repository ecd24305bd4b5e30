/*
 * Groups entities in a linked composite flagged as Motioned, adds lists of them in order and
 * flattens nested composites into copies.
 */
using System.Collections.Generic;

namespace Dramelia {
	/// <summary>
	/// 形状群管理オブジェクト
	/// </summary>
	[System.Reflection.DefaultMember("Item")]
	public class GbMotioned : GbLinkedComposite {
		public GbMotioned copy() {
			return (GbMotioned)Clone();
		}

		public GbMotioned clone() {
			return (GbMotioned)MemberwiseClone();
		}

		public GbMotioned() {
		}

		public override bool isMotioned() {
			return true;
		}

		/// <summary>
		/// オブジェクト種類
		/// </summary>
		public override ObjectType objectType {
			get {
				return ObjectType.Motioned;
			}
		}

		/// <summary>
		/// A null list is ignored; entries are added one by one through base.add in list order.
		/// </summary>
		public void addArray(List<GbEntity> entities) {
			if(entities != null) {
				int MAXVALUE = entities.Count;
				for(int i = 0; (i < MAXVALUE); i++) {
					base.add(entities[i]);
				}
			}
		}

		/// <summary>
		/// Recurses into composite children and copies leaves; returns null, not an empty list,
		/// when nothing results.
		/// </summary>
		public override List<GbObject> explode() {
			List<GbObject> list = new List<GbObject>();
			foreach(GbObject obj in this) {
				if(obj.isComposite()) {
					List<GbObject> clst = obj.explode();
					if(clst != null) {
						foreach(GbObject cobj in clst) {
							list.Add(cobj);
						}
					}
				} else {
					list.Add(obj.copy());
				}
			}
			return ((list.Count != 0) ? list : null);
		}
	}
}
