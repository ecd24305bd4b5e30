/*
 * GbAnimate holds an ordered list of GbAnimateElement objects and keeps it in two serialized
 * forms. One form is a versioned object stream (writeObject/readObject). The other is a compact
 * "speed" form written as one size-prefixed block (writeToSpeed/readFromSpeed). The copy
 * constructor and postCopy rebuild each element, so two animations do not share one element list.
 */
using System;
using System.Collections.Generic;

namespace Dramelia
{
	public class GbAnimate : GbObject
	{
		public GbAnimate copy()
		{ return (GbAnimate)this.Clone(); }
		public GbAnimate clone()
		{ return (GbAnimate)this.MemberwiseClone(); }

		/// <summary>
		/// The copy gets a new list with each element rebuilt by GbAnimateElement's copy
		/// constructor, so edits to one list do not reach the other.
		/// </summary>
		public GbAnimate(GbAnimate src)
		{
			m_name = src.m_name;
			m_elements = new List<GbAnimateElement>();
			for (var i = 0; i < src.m_elements.Count; i++)
				m_elements.Add(new GbAnimateElement(src.m_elements[i]));
		}

		public GbAnimate()
		{ m_elements = new List<GbAnimateElement>(); }

		public override ObjectType objectType
		{ get { return ObjectType.Animate; } }

		protected List<GbAnimateElement> m_elements;
		public List<GbAnimateElement> elements
		{
			get
			{ return m_elements; }
			set
			{ m_elements = value; }
		}

		/// <summary>
		/// A memberwise clone shares m_elements with its source; replacing it with a list of
		/// rebuilt elements separates the two.
		/// </summary>
		public override StPL.StObject postCopy()
		{
			base.postCopy();
			var e = new List<GbAnimateElement>();
			for (var i = 0; i < m_elements.Count; i++)
				e.Add(new GbAnimateElement(m_elements[i]));
			m_elements = e;
			return this;
		}
		
		public override void writeObject(StPL.ObjectWriter writer)
		{
			base.writeObject(writer);

			// Version
			writer.write7BitEncodedInt(0);

			// The stream layout is version 0, then the element count, then each element.
			var count = m_elements.Count;
			writer.write7BitEncodedInt(count);
			for (var i = 0; i < count; i++)
				writer.write(m_elements[i]);	// implicit
		}

		public override void readObject(StPL.ObjectReader reader)
		{
			base.readObject(reader);
			
			// Version
			var version = reader.read7BitEncodedInt();

			// ... Read members ...
			var count = reader.read7BitEncodedInt();
			m_elements = new List<GbAnimateElement>();
			// Entries that are not a GbAnimateElement are skipped, so the list can end up shorter
			// than count.
			for (var i = count; i > 0; i--)
			{
				var e = reader.read() as GbAnimateElement;
				if (e != null)
					m_elements.Add(e);
			}
		}

		public override void writeToSpeed(System.IO.BinaryWriter writer)
		{
			base.writeToSpeed(writer);
			using (var mem_stream = new System.IO.MemoryStream(96))
			using (var speedwriter = new System.IO.BinaryWriter(mem_stream, StPL.StSystem.Encoding))
			{
				// The elements go into a memory buffer first so WriteToBlock can emit them as one
				// block after a 7-bit size, which readFromSpeed expects.
				var count = m_elements.Count;
				StPL.StObject.Write7BitEncodedInt(speedwriter, count);
				for (var i = 0; i < count; i++)
					m_elements[i].writeToSpeed(speedwriter);

				StPL.StObject.WriteToBlock(speedwriter, writer);
			}
		}

		public override void readFromSpeed(System.IO.BinaryReader reader, GbModel model)
		{
			base.readFromSpeed(reader, model);
			var speedsize = StPL.StObject.Read7BitEncodedInt(reader);
			// Reading the whole block up front leaves the outer reader just past it, even if
			// parsing inside stops early.
			using (var mem_stream = new System.IO.MemoryStream(reader.ReadBytes(speedsize)))
			using (var speedreader = new System.IO.BinaryReader(mem_stream, StPL.StSystem.Encoding))
			{
				// A truncated block ends the read quietly and keeps the elements read so far.
				try
				{
					var count = StPL.StObject.Read7BitEncodedInt(speedreader);
					// With a count of zero, the existing list is kept rather than cleared.
					if (count > 0)
					{
						m_elements = new List<GbAnimateElement>();
						for (var i = 0; i < count; i++)
						{
							var e = new GbAnimateElement();
							e.readFromSpeed(speedreader, model);
							m_elements.Add(e);
						}
					}
				}
				catch (System.IO.EndOfStreamException)
				{}
			}
		}
	}
}
