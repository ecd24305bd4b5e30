/*
 * Holds a list of GbSkinBind entries and folds them into one matrix by combining the joint matrix
 * of each bind whose joint target is a parented GbAbstractJoint. postCopy deep-copies the list,
 * and isUsed and changeReferenceID pass reference queries and remaps on to each bind. There are
 * two stored forms. The object-database form writes sparse index and bind pairs so null slots come
 * back in place. The length-prefixed speed block writes only binds whose joint resolves to a
 * parented target. Both readers skip entries they cannot place instead of failing.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using Dramelia.StPL;
using Dramelia.SG;

namespace Dramelia
{
    //! skinning 情報の一つの結びつきを保持するクラス
    /**
     *
     *  @see GbSkinBind
     *  @see GbObject
     */
    public class GbSkin: StObject
    {
        //! コピーを作ります
        public GbSkin Duplicate()
        {
            return (GbSkin)this.Clone();
        }

        //! クローンを作ります
        public GbSkin clone()
        {
            // Shallow copy: the result shares this object's m_binds list instance, so adding or
            // removing binds through either object shows in both.
            return (GbSkin)this.MemberwiseClone();
        }

#region Properties
        /// <summary>
        /// May be null, and may hold null slots; every method below checks for both before touching
        /// a bind.
        /// </summary>
        protected List<GbSkinBind> m_binds;
        public List<GbSkinBind> binds { get { return this.m_binds; } set { this.m_binds = value; } }
#endregion

        // StObject overrides

        public override StObject postCopy()
        {
            if (this.m_binds != null)
            {
                // Gives the copy its own list holding clones of each bind, with nulls kept at the
                // same positions so indices match the source list.
                List<GbSkinBind> newBinds = new List<GbSkinBind>(this.m_binds.Count);
                for (int i=0; i<this.m_binds.Count; ++i)
                {
                    if (this.m_binds[i] != null)
                    {
                        newBinds.Add((GbSkinBind)this.m_binds[i].Clone());
                    }
                    else
                    {
                        newBinds.Add(null);
                    }
                }
                this.m_binds = newBinds;
            }
            return (StObject)this;
        }

        // Behaviors

        //! 列に含まれるすべてのスキニングによって行列を結合します
        public Ge3dMatrix getMatrix(double factor)
        {
            // Stays null when nothing qualifies, for example with an empty list or when every
            // joint is unparented, so callers must handle a null result.
            Ge3dMatrix matrix = null;
            if (this.m_binds != null)
            {
                // m_binds には削除される前のデータが残る可能性があり、JointIDもnullになっている可能性があるので注意
                foreach (GbSkinBind bind in this.m_binds)
                {
                    if (bind != null)
                    {
                        GbObjectID jointID = bind.jointID;
                        if (jointID != null && jointID.Target != null && jointID.Target.m_parent != null)
                        {
                            GbAbstractJoint joint = jointID.Target as GbAbstractJoint;
                            if (joint != null)
                            {
                                // The bind weight is scaled by factor; a weight of 0.5 with factor
                                // 2.0 asks for the joint matrix at 1.0.
                                Ge3dMatrix matrix2 = joint.getJointMatrix(null, null, bind.weight * factor);
                                if (matrix == null)
                                {
                                    // The first qualifying matrix becomes the accumulator itself
                                    // and later ones are combined into it with product, so the
                                    // returned object is the one getJointMatrix gave for the first
                                    // bind.
                                    matrix = matrix2;
                                }
                                else
                                {
                                    matrix.product(matrix2);
                                }
                            }
                        }
                    }
                }
            }

            return matrix;
        }

        //! 列に含まれるすべてのスキニングによって行列を結合します
        public Ge3dMatrix getMatrix()
        {
            // A factor of 1.0 uses each bind's weight unchanged.
            return this.getMatrix(1.0);
        }

        //! 列に objID が参照されているか調べます
        [return: MarshalAs(UnmanagedType.U1)]
        public bool isUsed(GbObjectID objectID)
        {
            // Returns true at the first non-null bind that reports the ID; a null list or a list
            // of only nulls gives false.
            if (this.m_binds != null)
            {
                for (int v = 0; v < this.m_binds.Count; ++v)
                {
                    if (this.m_binds[v] != null && this.m_binds[v].isUsed(objectID))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        //! 参照が変更されたことを通知します
        public void changeReferenceID(Dictionary<GbObjectID, GbObjectID> changeMap)
        {
            if (this.m_binds != null)
            {
                // Null slots are left as they are, so list positions do not move during a remap.
                for (int v = 0; v < this.m_binds.Count; ++v)
                {
                    if (this.m_binds[v] != null)
                    {
                        this.m_binds[v].changeReferenceID(changeMap);
                    }
                }
            }
        }

        // データベースの実装

        public override void writeObject(ObjectWriter writer)
        {
            // Leading version field, which readObject reads and discards. The layout is version,
            // slot count, non-null count, then index and bind pairs; [A, null, B] writes 0, 3, 2,
            // 0, A, 2, B.
            writer.write7BitEncodedInt(0);
            if (this.m_binds != null && this.m_binds.Count > 0)
            {
                int n = this.m_binds.Count;
                writer.write7BitEncodedInt(n);
                int n2 = 0;
                for (int i = 0; i < n; ++i)
                {
                    if (this.m_binds[i] != null)
                    {
                        ++n2;
                    }
                }
                writer.write7BitEncodedInt(n2);
                for (int j=0; j<n; ++j)
                {
                    if (this.m_binds[j] != null)
                    {
                        writer.write7BitEncodedInt(j);
                        writer.write(this.m_binds[j]);
                    }
                }
            }
            else
            {
                // A null or empty list writes a slot count of 0, and readObject then leaves its
                // m_binds as it was.
                writer.write7BitEncodedInt(0);
            }
        }

        public override void readObject(ObjectReader reader)
        {
            reader.read7BitEncodedInt();
            int n = reader.read7BitEncodedInt();
            if (n > 0)
            {
                // Prefilled with nulls so the indexed writes below land in the right slots and
                // unfilled slots stay null.
                this.m_binds = new List<GbSkinBind>(n);
                for (int i = 0; i < n; ++i)
                {
                    this.m_binds.Add(null);
                }
                int n2 = reader.read7BitEncodedInt();
                for (int j = 0; j < n2; ++j)
                {
                    int n3 = reader.read7BitEncodedInt();
                    // The bind is read before the index is checked so the stream stays aligned
                    // even when the entry is skipped.
                    GbSkinBind newBind = (GbSkinBind)reader.read();
                    if (n3 < 0 || n3 >= n)
                    {
                        continue;
                    }
                    // Binds whose joint does not resolve to a target leave their slot null.
                    if (newBind.jointID != null && newBind.jointID.Target != null)
                    {
                        this.m_binds[n3] = newBind;
                    }
                }
            }
        }

        public virtual void writeToSpeed(BinaryWriter writer)
        {
            // Serialized into a memory buffer first so WriteToBlock can emit it as one block;
            // readFromSpeed reads a 7-bit length and then that many bytes.
            using (MemoryStream ms = new MemoryStream(96))
            {
                using (BinaryWriter writer2 = new BinaryWriter(ms, StSystem.Encoding))
                {
                    if (this.m_binds != null)
                    {
                        int n = 0;
                        for (int i = 0; i < this.m_binds.Count; ++i)
                        {
                            // The counting pass uses the same condition as the writing pass, so
                            // the written count equals the number of binds that follow. Unlike
                            // writeObject, unparented or unresolved binds and null slots are
                            // dropped here.
                            if (this.m_binds[i] != null && this.m_binds[i].jointID != null && this.m_binds[i].jointID.Target != null && this.m_binds[i].jointID.Target.m_parent != null)
                            {
                                ++n;
                            }
                        }
                        StObject.Write7BitEncodedInt(writer2, n);
                        for (int j = 0; j < this.m_binds.Count; ++j)
                        {
                            if (this.m_binds[j] != null && this.m_binds[j].jointID != null && this.m_binds[j].jointID.Target != null && this.m_binds[j].jointID.Target.m_parent != null)
                            {
                                this.m_binds[j].writeToSpeed(writer2);
                            }
                        }
                    }
                    else
                    {
                        StObject.Write7BitEncodedInt(writer2, 0);
                    }

                    StObject.WriteToBlock(writer2, writer);
                }
            }
        }

        public virtual void readFromSpeed(BinaryReader reader, GbModel model)
        {
            // A negative block length is rejected outright.
            int dataLength = StObject.Read7BitEncodedInt(reader);
            if (dataLength < 0)
            {
                throw new InvalidDataException();
            }
            Stream baseStream = reader.BaseStream;
            if (baseStream != null && baseStream.CanSeek)
            {
                // On seekable streams the length is clamped to the bytes left, so a length of 100
                // with 40 bytes remaining reads 40.
                long remaining = Math.Max(0L, baseStream.Length - baseStream.Position);
                if (dataLength > remaining)
                {
                    dataLength = (int)remaining;
                }
            }

            using (MemoryStream ms = new MemoryStream(reader.ReadBytes(dataLength)))
            {
                using (BinaryReader reader2 = new BinaryReader(ms, StSystem.Encoding))
                {
                    try
                    {
                        int n = StObject.Read7BitEncodedInt(reader2);
                        if (n > 0)
                        {
                            // The capacity is capped by the bytes left in the block, so a large
                            // count read from the block cannot request an outsized allocation.
                            this.m_binds = new List<GbSkinBind>((int)Math.Min((long)n, ms.Length - ms.Position));
                            for (int i = 0; i < n; ++i)
                            {
                                GbSkinBind bind = new GbSkinBind();
                                bind.readFromSpeed(reader2, model);
                                // Binds without a jointID are dropped, so the list can come out
                                // shorter than the count n.
                                if (bind.jointID != null)
                                {
                                    // m_binds was assigned before this loop, so if the block ends
                                    // early the binds read so far are kept; the catch below ends
                                    // reading quietly.
                                    this.m_binds.Add(bind);
                                }
                            }
                        }
                    }
                    catch (EndOfStreamException)
                    {
                        // 無視する
                    }
                }
            }
        }
    } // End of GbSkin
} // End of namespace
