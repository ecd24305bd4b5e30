/*
 * Groups child objects under one composite. It adds a smooth flag and a per-group object set that
 * is reset to null after every change to the child list, every copy and every cache deletion.
 * Setting a texture clears the materials of non-image child entities. _drawingMaterial chooses the
 * material to draw with, in a fixed order of fallbacks: the group's own or master-surface
 * material, then a material shared by children, then an ancestor's, then one built from the brush
 * or pen colour. Both serialization formats store the smooth flag after the base data, and the
 * speed format wraps it in a length-prefixed block.
 */
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using Dramelia.StPL;

namespace Dramelia
{
    /// <summary>
    /// Makes "Item" the default member for callers that resolve default members through reflection.
    /// </summary>
    [DefaultMember("Item")]
    public class GbGroup : GbLinkedComposite
    {
        /// <summary>
        /// Stored and serialized only; nothing in this class reads it for drawing.
        /// </summary>
        private bool m_smooth;
        /// <summary>
        /// Only ever set to null here: by each child-list mutator, by postCopy and by
        /// deleteRenderingCache.
        /// </summary>
        private HashSet<GbObject> m_cachedObjects;
        private void deleteRenderingCache2() { m_cachedObjects = null; } // the group's own cache only, children keep theirs
        /// <summary>
        /// Goes through Clone; compare clone below, which is a plain shallow copy.
        /// </summary>
        public new GbGroup copy()
        {
            return (GbGroup)Clone();
        }

        /// <summary>
        /// MemberwiseClone copies field references, so the child list and m_cachedObjects are
        /// shared with the original until something replaces them.
        /// </summary>
        public new GbGroup clone()
        {
            return (GbGroup)MemberwiseClone();
        }

        public GbGroup()
        {
        }

        /// <summary>
        /// MarshalAs U1 marshals the bool as one byte for interop callers; the other U1 attributes
        /// below do the same.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public override bool isGroup()
        {
            return true;
        }

        public override ObjectType objectType
        {
            get
            {
                return ObjectType.Group;
            }
        }

        public override GbTexture texture
        {
            set
            {
                base.texture = value;
                // Only direct children are visited, so entities inside a nested composite keep
                // their materials.
                using (var enumerator = GetEnumerator())
                {
                    while (enumerator.MoveNext())
                    {
                        // Images keep their material, and so do children that are not GbEntity at
                        // all.
                        if (enumerator.Current is GbEntity && !(enumerator.Current is GbImage))
                            ((GbEntity)enumerator.Current).material = null;
                    }
                }
            }
        }

        public bool smooth
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return m_smooth;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                m_smooth = value;
            }
        }

        public override StObject postCopy()
        {
            base.postCopy();
            // Drops the cache reference so a copy never works on the original's set.
            m_cachedObjects = null;
            return this;
        }

        // Flattened as GbRepeat.explode does: nested composites explode in place, leaves are copied.
        public override List<GbObject> explode()
        {
            return GbRepeat.Explode(this);
        }

        public override void add(GbObject o)
        {
            // Each mutator calls the base first and clears the cache afterwards.
            base.add(o);
            deleteRenderingCache2();
        }

        [return: MarshalAs(UnmanagedType.U1)]
        internal override bool remove(GbObject o)
        {
            // The cache is cleared even when base.remove returns false and nothing was removed.
            bool flag = base.remove(o);
            deleteRenderingCache2();
            return flag;
        }

        public override void insert(int index, GbObject p)
        {
            base.insert(index, p);
            deleteRenderingCache2();
        }

        public override void insert(GbObject o, GbObject p)
        {
            base.insert(o, p);
            deleteRenderingCache2();
        }

        public override void insert(GbObject p)
        {
            base.insert(p);
            deleteRenderingCache2();
        }

        public override void removeAll()
        {
            base.removeAll();
            deleteRenderingCache2();
        }

        /// <summary>
        /// Resolves the drawing material in stages and stops at the first non-null result: own or
        /// master-surface material, a repeated child material, the nearest ancestor that yields
        /// one, and finally a colour material. It returns null when every stage fails.
        /// </summary>
        public override GbMaterial _drawingMaterial(GbAbstractContext rc)
        {
            GbMaterial material = m_material;
            // With a master surface, its material replaces the group's own. If the master surface
            // has no material, the own material is dropped as well.
            if (masterSurface != null)
            {
                if (masterSurface.material != null)
                {
                    var material2 = (GbMaterial)masterSurface.material.Clone();
                    // The master material is cloned, so copying this group's texture placement
                    // onto it leaves the master surface unchanged.
                    if (material2.texture != null && material != null && material.texture != null)
                    {
                        var ge3dMatrix = (Ge3dMatrix)material.texture.position.Clone();
                        material2.texture.position = ge3dMatrix;
                        material2.texture.rotateRad = material.texture.rotateRad;
                        material2.texture.tempLockCoords = material.texture.tempLockCoords;
                    }
                    material = material2;
                }
                else
                {
                    material = null;
                }
            }
            if (material == null)
            {
                var list = new List<GbMaterial>(childCount);
                using (var enumerator = GetEnumerator())
                {
                    while (enumerator.MoveNext())
                    {
                        var s = enumerator.Current;
                        // Only plain geometry counts here; indexed face sets and meshes are
                        // skipped.
                        if (s.isGeometry() && !s.isIndexedFaceSet() && !s.isMesh())
                        {
                            GbMaterial material3 = ((GbEntity)s).material;
                            // Transparent textures are excluded from the vote.
                            if (material3 != null && (material3.texture == null || !material3.texture.isTransparent))
                            {
                                bool found = false;
                                // A material wins only when it equals one seen earlier. For child
                                // materials A, B, A the result is A, found at the third child. For
                                // A, B, C nothing repeats and the ancestor search runs.
                                foreach (GbMaterial toCompare in list)
                                {
                                    if (material3.Equals(toCompare))
                                    {
                                        material = material3;
                                        found = true;
                                        break;
                                    }
                                }
                                if (found)
                                {
                                    // Leaves the child loop; the inner break only left the
                                    // foreach.
                                    break;
                                }
                                list.Add(material3);
                            }
                        }
                    }
                }
                if (material == null)
                {
                    // Walks up the parent chain and stops at the first ancestor that gives a
                    // non-null material.
                    for (GbComposite gbComposite = m_parent; gbComposite != null; gbComposite = gbComposite.m_parent)
                    {
                        if (gbComposite.masterSurface != null)
                        {
                            GbMaterial gbMaterial;
                            if (gbComposite.material != null)
                            {
                                gbMaterial = (GbMaterial)gbComposite.material.Clone();
                            }
                            else
                            {
                                // Whatever lands in material here is overwritten in both branches
                                // below; gbMaterial only supplies the texture placement.
                                gbMaterial = null;
                            }
                            material = gbMaterial;
                            if (gbComposite.masterSurface.material != null)
                            {
                                var gbMaterial2 = (GbMaterial)gbComposite.masterSurface.material.Clone();
                                if (gbMaterial2.texture != null && gbMaterial != null && gbMaterial.texture != null)
                                {
                                    var ge3dMatrix2 = (Ge3dMatrix)gbMaterial.texture.position.Clone();
                                    gbMaterial2.texture.position = ge3dMatrix2;
                                    gbMaterial2.texture.rotateRad = gbMaterial.texture.rotateRad;
                                    gbMaterial2.texture.tempLockCoords = gbMaterial.texture.tempLockCoords;
                                }
                                material = gbMaterial2;
                            }
                            else
                            {
                                // The ancestor's own material is ignored for this result only;
                                // its stored material stays as it is.
                                material = null;
                            }
                        }
                        else
                        {
                            // An ancestor without a master surface has its material returned as
                            // is, not cloned, unlike the other branches.
                            material = gbComposite.material;
                        }
                        if (material != null)
                        {
                            break;
                        }
                    }
                }
            }
            if (material == null)
            {
                Color color = _drawingBrushColor(rc);
                // A fully transparent brush falls through to the pen colour. If the pen is also
                // transparent, the result stays null.
                if (color.A != 0)
                {
                    // The comparison is on the ARGB value, so only opaque black becomes white.
                    // Black with alpha 128 stays black.
                    if (color.ToArgb() == Color.Black.ToArgb())
                    {
                        color = Color.White;
                    }
                    material = new GbMaterial(color);
                }
                else
                {
                    color = _drawingPenColor(rc);
                    if (color.A != 0)
                    {
                        if (color.ToArgb() == Color.Black.ToArgb())
                        {
                            color = Color.White;
                        }
                        material = new GbMaterial(color);
                    }
                }
            }
            return material;
        }

        public override void deleteRenderingCache()
        {
            base.deleteRenderingCache();
            m_cachedObjects = null;
        }

        public override void writeObject(ObjectWriter writer)
        {
            base.writeObject(writer);
            // Version number, currently 0; readObject reads it and ignores it.
            writer.write7BitEncodedInt(0);
            writer.write(m_smooth);
        }

        public override void readObject(ObjectReader reader)
        {
            base.readObject(reader);
            reader.read7BitEncodedInt();
            m_smooth = reader.readBoolean();
        }

        public override void writeToSpeed(BinaryWriter writer)
        {
            base.writeToSpeed(writer);
            // 8 is only the starting capacity of the temporary block stream.
            using (MemoryStream memoryStream = new MemoryStream(8))
            {
                using (BinaryWriter binaryWriter2 = new BinaryWriter(memoryStream, StSystem.Encoding))
                {
                    binaryWriter2.Write(m_smooth);
                    StObject.WriteToBlock(binaryWriter2, writer);
                }
            }
        }

        public override void readFromSpeed(BinaryReader reader, GbModel model)
        {
            base.readFromSpeed(reader, model);
            int num = StObject.Read7BitEncodedInt(reader);
            // The whole block is consumed from the outer reader first. Extra bytes written by a
            // longer block are therefore skipped, and a shorter block cannot read past its end.
            using (MemoryStream memoryStream = new MemoryStream(reader.ReadBytes(num)))
            {
                using (BinaryReader binaryReader2 = new BinaryReader(memoryStream, StSystem.Encoding))
                {
                    try
                    {
                        m_smooth = binaryReader2.ReadBoolean();
                    }
                    catch (EndOfStreamException)
                    {
                    }
                }
            }
        }
    }
}
