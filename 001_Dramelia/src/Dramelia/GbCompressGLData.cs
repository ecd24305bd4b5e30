/*
 * Holds intermediate data for turning polygons into indexed arrays. GbCompressRenderingContext
 * collects distinct points, normals, texture coordinates, materials and textures in lists, and
 * each add method returns the list index. GbCompressPolygon records a material index, a texture
 * index and three GbCompressPoint index triples. Dictionaries keyed by value give each distinct
 * value a single index.
 */
using System;
using System.Collections.Generic;

namespace Dramelia
{
    #region struct
    /// <summary>
    /// An index triple into the context's points, normals and texCoords lists; -1 marks an index
    /// that has not been set.
    /// </summary>
    public struct GbCompressPoint : IEquatable<GbCompressPoint>
    {
        public int pointNo;
        public int normalNo;
        public int texCoordNo;

        /// <summary>
        /// Needed because a default struct has all three indices at 0, which would read as valid
        /// references to the first entries.
        /// </summary>
        public void initialize()
        {
            pointNo     = -1;
            normalNo    = -1;
            texCoordNo  = -1;
        }

        public static bool operator ==(GbCompressPoint o1, GbCompressPoint o2)
        {
            return o1.Equals(o2);
        }
        public static bool operator !=(GbCompressPoint o1, GbCompressPoint o2)
        {
            return !o1.Equals(o2);
        }
        public bool Equals(GbCompressPoint o)
        {
            return ((pointNo == o.pointNo) && (normalNo == o.normalNo) && (texCoordNo == o.texCoordNo));
        }
        public override int GetHashCode()
        {
            // Example: pointNo 1, normalNo 2 and texCoordNo 3 give 3 ^ 10 ^ 21 = 28. Equal triples
            // always hash alike, because Equals compares all three fields.
            return (texCoordNo * 7) ^ (normalNo * 5) ^ (pointNo * 3);
        }
    }
    #endregion

    #region class
    public class GbCompressPolygon
    {
        public int materialNo;
        public int textureNo;
        public GbCompressPoint[] points;

        public GbCompressPolygon()
        {
            materialNo  = -1;
            textureNo   = -1;
            // The three elements start with every index at 0 until initialize is called on each
            // one.
            points      = new GbCompressPoint[3];
        }
    }

    public class GbCompressRenderingContext
    {
        public Dictionary<Ge3dPoint, int> pointsMap;
        public Dictionary<Ge3dPoint, int> normalsMap;
        public Dictionary<Ge2dPoint, int> texCoordsMap;
        public Dictionary<GbMaterial, int> materialMap;
        public Dictionary<int, int> textureMap;

        public List<Ge3dPoint> points;
        public List<Ge3dPoint> normals;
        public List<Ge2dPoint> texCoords;
        public List<GbMaterial> materials;
        public List<GbTexture> textures;
        public List<GbCompressPolygon> polys;

        /// <summary>
        /// These capacities only presize the collections; they set no limit on how many entries can
        /// be added.
        /// </summary>
        public GbCompressRenderingContext()
        {
            pointsMap   = new Dictionary<Ge3dPoint, int>(10000);
            normalsMap  = new Dictionary<Ge3dPoint, int>(10000);
            texCoordsMap = new Dictionary<Ge2dPoint, int>(10000);
            
            materialMap = new Dictionary<GbMaterial, int>(500);
            textureMap  = new Dictionary<int, int>(500);
            

            points      = new List<Ge3dPoint>(10000);
            normals     = new List<Ge3dPoint>(10000);
            texCoords   = new List<Ge2dPoint>(10000);
            
            materials   = new List<GbMaterial>(500);
            textures    = new List<GbTexture>(500);
            
            polys       = new List<GbCompressPolygon>(10000);
        }
        
        /// <summary>
        /// Returns the stored index for an equal point; otherwise it appends the point and returns
        /// its new index. Adding A, B, A returns 0, 1, 0. addNormal, addTextureCoord and
        /// addMaterial follow the same pattern.
        /// </summary>
        public int addPoint(ref Ge3dPoint point)
        {
            int no = -1;
            if (pointsMap.TryGetValue(point, out no)) 
            {
            }
            else
            {
                no = points.Count;
                points.Add(point);
                pointsMap.Add(point, no);
            }
            return no;
        }
        public int addNormal(ref Ge3dPoint point)
        {
            int no = -1;
            if (normalsMap.TryGetValue(point, out no))
            {
            }
            else
            {
                no = normals.Count;
                normals.Add(point);
                normalsMap.Add(point, no);
            }
            return no;
        }
        public int addTextureCoord(ref Ge2dPoint point)
        {
            int no = -1;
            if (texCoordsMap.TryGetValue(point, out no))
            {
            }
            else
            {
                no = texCoords.Count;
                texCoords.Add(point);
                texCoordsMap.Add(point, no);
            }
            return no;
        }
        public int addMaterial(GbMaterial material)
        {
            int no = -1;
            if (materialMap.TryGetValue(material, out no))
            {
            }
            else
            {
                no = materials.Count;
                materials.Add(material);
                materialMap.Add(material, no);
            }
            return no;
        }
        public int addTexture(GbTexture texture)
        {
            int no = -1;
            // Textures are keyed by their bitmap's object number. Textures sharing one bitmap all
            // get the index of the first one added, and later texture objects are not stored.
            if (textureMap.TryGetValue(texture.bitmap.m_objectID.m_number, out no))
            {
            }
            else
            {
                no = textures.Count;
                textures.Add(texture);
                textureMap.Add(texture.bitmap.m_objectID.m_number, no);
            }
            return no;
        }
        public void addPolygon(GbCompressPolygon poly)
        {
            polys.Add(poly);
        }
    }
    #endregion
}
