/*
 * Builds a tree node for one geometry. The constructor takes the geometry's local-to-world frame
 * and negates all three axes when its w axis points along the view direction. Children are added
 * to a list created on first use, and AddTransparentTextures registers this geometry and its
 * direct children but not deeper ones.
 */
using System.Collections.Generic;
using Dramelia;

class SceneNode
{
    public GbGeometry Geometry;
    public Ge3dMatrix Transform;
    public List<SceneNode> Children;
    public GbProjection Projection;
    public SceneNode(GbGeometry geometry, GbProjection projection)
    {
        this.Geometry = geometry;
        this.Projection = projection;
        // When there are no points or no qualifying triangle, the matrix is null and the facing
        // test below is skipped.
        Transform = geometry.geometry3D.localToWorldMatrix();
        if (Transform == null) return;
        Ge3dPoint eye;
        if (projection.isPerspective())
        {
            eye = projection.m_eyePoint;
            // In perspective the direction runs from the eye to the frame origin; otherwise it is
            // the eye-to-sight direction for every node.
            eye = (Transform.t - eye).unitVector();
        }
        else
        {
            Ge3dPoint sight = projection.m_sightPoint;
            eye = projection.m_eyePoint;
            eye = (sight - eye).unitVector();
        }
        // The 1e-06 threshold leaves frames whose w axis is nearly perpendicular to the view
        // unflipped.
        if (eye.dotProduct(ref Transform.w) > 1e-06)
        {
            Transform.u.mul(-1);
            Transform.v.mul(-1);
            Transform.w.mul(-1);
        }
    }
    public void AddChild(SceneNode d)
    {
        if (Children == null) Children = new List<SceneNode>(1);
        Children.Add(d);
    }
    public int ChildCount()
    {
        return (Children == null) ? 0 : Children.Count;
    }
    public void AddTransparentTextures(GlRenderBlockClosure rbc)
    {
        rbc.addTextureTransparentArray(Geometry);
        int i;
        for (i = 0; i < ChildCount(); ++i)
        {
            SceneNode d = Children[i];
            rbc.addTextureTransparentArray(d.Geometry);
        }
    }
}
