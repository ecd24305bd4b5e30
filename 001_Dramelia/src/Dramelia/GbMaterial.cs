/*
 * Stores a surface's colours, shininess, opacity and optional texture, sets the OpenGL colour and
 * texture for drawing, and serializes itself in two formats. Equality has two levels: EqualsGL
 * compares diffuse, emission and opacity, and Equals adds ambient, specular, shininess and the
 * texture. The texture is the only sub-object the material holds, so copying, reference checks and
 * ID remapping all pass through to it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using Dramelia.StPL;

namespace Dramelia
{
    // 面の材質 (色、透明度、テクスチャ)
    public class GbMaterial : StObject, IEquatable<GbMaterial>
    {
        protected Color m_diffuse;
        protected Color m_ambient;
        protected Color m_specular;
        protected Color m_emission;
        protected float m_shininess;
        // 不透明度 0..1 (0 は面を描かない)
        protected float m_alpha;
        protected GbTexture m_texture;

        public GbMaterial Duplicate() { return (GbMaterial)Clone(); }
        public GbMaterial clone() { return (GbMaterial)MemberwiseClone(); }

        public GbMaterial()
        {
            // Defaults are a white diffuse, a dark grey ambient (51 of 255 per channel, 0.2),
            // black specular and emission, no shininess, full opacity and no texture; isDefault
            // compares against exactly these values.
            m_diffuse = Color.White;
            m_ambient = Color.FromArgb(51, 51, 51);
            m_specular = Color.Black;
            m_emission = Color.Black;
            m_shininess = 0.0f;
            m_alpha = 1.0f;
        }

        // The colour's alpha becomes the material's opacity.
        public GbMaterial(Color color) : this()
        {
            // The diffuse colour is stored opaque and the alpha moves to m_alpha; for example, a
            // colour with A 128 gives an alpha of 128/255, about 0.502.
            m_diffuse = Color.FromArgb(255, color);
            m_alpha = color.A / 255.0f;
        }

        // A fully transparent material: faces are not filled.
        public static GbMaterial Transparent
        {
            get { GbMaterial m = new GbMaterial(); m.m_alpha = 0.0f; return m; }
        }

        // Material of a native scene-graph shape: its diffuse colour, with the default otherwise.
        public static GbMaterial FromSG(GbModel model, nint shapePtr)
        {
            // A zero pointer yields null, and a shape whose colour can't be read gets the default
            // material.
            if (shapePtr == 0)
                return null;
            Color c;
            return SGSceneGraph.GetShapeColor(shapePtr, out c) ? new GbMaterial(c) : new GbMaterial();
        }

        public Color diffuse { get { return m_diffuse; } set { m_diffuse = value; } }
        public Color ambient { get { return m_ambient; } set { m_ambient = value; } }
        public Color specular { get { return m_specular; } set { m_specular = value; } }
        public Color emission { get { return m_emission; } set { m_emission = value; } }
        public float shininess { get { return m_shininess; } set { m_shininess = value; } }
        public float alpha { get { return m_alpha; } set { m_alpha = value; } }
        public GbTexture texture { get { return m_texture; } set { m_texture = value; } }

        // True while the colours are the defaults, i.e. the material only carries a texture.
        public bool isDefault
        {
            get
            {
                // The default copy shares this material's texture, so only the colour, opacity and
                // shininess fields decide the result.
                GbMaterial d = new GbMaterial();
                d.m_texture = m_texture;
                return EqualsGL(d) && m_ambient.ToArgb() == d.m_ambient.ToArgb()
                    && m_specular.ToArgb() == d.m_specular.ToArgb() && m_shininess == d.m_shininess;
            }
        }

        public override StObject postCopy()
        {
            base.postCopy();
            if (m_texture != null)
                m_texture = (GbTexture)m_texture.Clone();
            return this;
        }

        // Equal when the values that reach the renderer are equal.
        public bool EqualsGL(GbMaterial o)
        {
            if (ReferenceEquals(o, null))
                return false;
            // Colours compare as ARGB ints, so only the channel values count and not how the Color
            // was created.
            return m_diffuse.ToArgb() == o.m_diffuse.ToArgb() && m_emission.ToArgb() == o.m_emission.ToArgb()
                && m_alpha == o.m_alpha;
        }

        public virtual bool Equals(GbMaterial o)
        {
            if (ReferenceEquals(o, null))
                return false;
            if (ReferenceEquals(o, this))
                return true;
            if (!EqualsGL(o) || m_ambient.ToArgb() != o.m_ambient.ToArgb() || m_specular.ToArgb() != o.m_specular.ToArgb()
                || m_shininess != o.m_shininess)
                return false;
            // If both textures are absent they are equal, and if only one is present they are
            // unequal; otherwise GbTexture.Equals decides.
            if (m_texture == null || o.m_texture == null)
                return m_texture == null && o.m_texture == null;
            return m_texture.Equals(o.m_texture);
        }

        public override bool Equals(object o)
        {
            return Equals(o as GbMaterial);
        }

        public override int GetHashCode()
        {
            // Uses only diffuse, emission, alpha and whether a texture exists. Equals requires all
            // of these to match, so equal materials hash alike.
            return m_diffuse.ToArgb() ^ (m_emission.ToArgb() * 31) ^ m_alpha.GetHashCode() ^ (m_texture == null ? 0 : 0x5bd1e995);
        }

        public bool isUsed(GbObjectID objectID)
        {
            return m_texture != null && m_texture.isUsed(objectID);
        }

        public void changeReferenceID(Dictionary<GbObjectID, GbObjectID> changeMap)
        {
            if (m_texture != null)
                m_texture.changeReferenceID(changeMap);
        }

        // A texture is drawn when it has an image and the context is not picking.
        public bool isEnableTexture(GlRenderingContext rc)
        {
            // Needs the texture, its bitmap holder and the image inside it; picking passes draw no
            // textures.
            return !rc.isPicking && m_texture != null && m_texture.bitmap != null && m_texture.bitmap.bitmap != null;
        }

        public void renderOn(GlRenderingContext rc)
        {
            // Only the diffuse RGB is sent, with m_alpha as the fourth value. For example, diffuse
            // (255,128,0) with alpha 0.5 gives (1.0, about 0.502, 0, 0.5).
            GbOpenGL.glColor4f(m_diffuse.R / 255.0f, m_diffuse.G / 255.0f, m_diffuse.B / 255.0f, m_alpha);
            if (isEnableTexture(rc))
            {
                // If getGlTexture returns null, only the colour is set.
                GlTexture t = m_texture.getGlTexture(this);
                if (t != null)
                    t.renderOn(rc);
            }
        }

        public override void writeObject(ObjectWriter writer)
        {
            // Writes version 0, then the four colours as ARGB ints, shininess, alpha, a texture
            // flag and the texture. No base-class record is written, and readObject reads none, so
            // both sides stay in step.
            writer.write7BitEncodedInt(0);
            writer.write(m_diffuse.ToArgb());
            writer.write(m_ambient.ToArgb());
            writer.write(m_specular.ToArgb());
            writer.write(m_emission.ToArgb());
            writer.write(m_shininess);
            writer.write(m_alpha);
            writer.write(m_texture != null);
            if (m_texture != null)
                writer.write(m_texture, false);
        }

        public override void readObject(ObjectReader reader)
        {
            // The version number is read and ignored.
            reader.read7BitEncodedInt();
            m_diffuse = Color.FromArgb(reader.readInt32());
            m_ambient = Color.FromArgb(reader.readInt32());
            m_specular = Color.FromArgb(reader.readInt32());
            m_emission = Color.FromArgb(reader.readInt32());
            m_shininess = reader.readSingle();
            m_alpha = reader.readSingle();
            m_texture = reader.readBoolean() ? (GbTexture)reader.read() : null;
        }

        public virtual void writeToSpeed(BinaryWriter writer)
        {
            // Writes the same field sequence as writeObject, without a version number, inside a
            // block that readFromSpeed reads back in the same order.
            StObject.WriteBlock(writer, w =>
            {
                w.Write(m_diffuse.ToArgb());
                w.Write(m_ambient.ToArgb());
                w.Write(m_specular.ToArgb());
                w.Write(m_emission.ToArgb());
                w.Write(m_shininess);
                w.Write(m_alpha);
                w.Write(m_texture != null);
                if (m_texture != null)
                    m_texture.writeToSpeed(w);
            });
        }

        public virtual void readFromSpeed(BinaryReader reader, GbModel model)
        {
            StObject.ReadBlock(reader, r =>
            {
                m_diffuse = Color.FromArgb(r.ReadInt32());
                m_ambient = Color.FromArgb(r.ReadInt32());
                m_specular = Color.FromArgb(r.ReadInt32());
                m_emission = Color.FromArgb(r.ReadInt32());
                m_shininess = r.ReadSingle();
                m_alpha = r.ReadSingle();
                if (r.ReadBoolean())
                {
                    // A texture is created and read only when its flag is set.
                    m_texture = new GbTexture();
                    m_texture.readFromSpeed(r, model);
                }
            });
        }
    }
}
