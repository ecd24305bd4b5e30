// Stand-in for GlRenderingContext, the OpenGL rendering context of the host (pixel format,
// WGL context, frame buffers, GL state stack). There is no GL here: the context keeps the state
// the library reads back (presentation, lighting, depth test, cull face, motion parameters),
// hands drawing to the objects and to the SGSceneGraph stand-in, and has no frame buffer (reads
// give a null bitmap, writes are dropped).
using System;
using System.Drawing;

namespace Dramelia
{
    public class GlRenderingContext : GbAbstractContext, IDisposable
    {
        public static float nurbsSamplingTolerance = 50f;
        private PresentationType m_presentation;
        private bool m_lighting;
        private bool m_depthTest = true;
        public bool enableCullFace;
        public int motionParam;
        public int motionNumber;
        public bool isCurrent;

        public GlRenderingContext(GbView view)
        {
            m_view = view;
            if (view != null) m_projection = view.projection;
        }

        public PresentationType presentation
        {
            get { return m_presentation; }
            set { m_presentation = value; }
        }

        /// <summary>The scene graph of the viewed model.</summary>
        public SGSceneGraph sceneGraph
        {
            get { return m_view != null && m_view.model != null ? m_view.model.sceneGraph : null; }
        }

        public void setCurrent() { isCurrent = true; }
        public void zeroCurrent() { isCurrent = false; }
        public void flush(bool swap) { }
        public void writeBackBuffer(IntPtr bits) { }
        public void writeBackBuffer(Bitmap image) { }

        /// <summary>No frame buffer: no bitmap (zero) and no pixels.</summary>
        public IntPtr readFrontBuffer(ref IntPtr bits) { bits = IntPtr.Zero; return IntPtr.Zero; }
        public IntPtr readImage(ref IntPtr bits) { bits = IntPtr.Zero; return IntPtr.Zero; }

        public void enableLighting() { m_lighting = true; }
        public void disableLighting() { m_lighting = false; }
        public bool isLighting { get { return m_lighting; } }

        /// <summary>Turns lighting off and returns whether it was on, for popDisableLighting.</summary>
        public bool pushDisableLighting() { bool old = m_lighting; m_lighting = false; return old; }
        public void popDisableLighting(bool enable) { m_lighting = enable; }

        public bool pushDisableDepthBuffer() { bool old = m_depthTest; m_depthTest = false; return old; }
        public void popDisableDepthBuffer(bool enable) { m_depthTest = enable; }

        /// <summary>
        /// Renders the current group (GbModel.renderOn), as GbGraphicsContext.DrawComposite does
        /// outside 2D: a layer renders every showing object of its parent, another composite itself.
        /// The scene graph then keeps only what this draw added.
        /// </summary>
        public void renderComposite(GbGraphicsWork work, GbComposite composite)
        {
            if (!composite.isLayer()) composite.renderOn(this, work);
            else
                foreach (GbObject obj in composite.m_parent)
                    if (obj.isShowing(m_projection)) obj.renderOn(this, work);
            sceneGraph.EndModelDraw();
        }

        /// <summary>The same walk for the edges, drawn with one pen.</summary>
        public void renderCompositeEdge(GbGraphicsWork work, GbComposite composite, GraphicsPen pen, bool enableBreak)
        {
            if (!composite.isLayer()) { composite.renderEdge(this, work, pen, enableBreak); return; }
            foreach (GbObject obj in composite.m_parent)
                if (obj.isShowing(m_projection)) obj.renderEdge(this, work, pen, enableBreak);
        }

        /// <summary>The same walk for the edges, each object with its own pen.</summary>
        public void renderCompositeEdge(GbGraphicsWork work, GbComposite composite, bool enableBreak)
        {
            if (!composite.isLayer()) { composite.renderEdge(this, work, enableBreak); return; }
            foreach (GbObject obj in composite.m_parent)
                if (obj.isShowing(m_projection)) obj.renderEdge(this, work, enableBreak);
        }

        public static void DisableLineWidth() { StGl.LineWidth(1f); }
        public static void DisableBlend() { }
        public static void PushMatrix() { StGl.PushMatrix(); }
        public static void PopMatrix() { StGl.PopMatrix(); }

        public static void RenderLine(Ge3dPoint p1, Ge3dPoint p2)
        {
            StGl.Begin(Constant.GL_LINE_STRIP);
            StGl.Vertex3d(p1.x, p1.y, p1.z);
            StGl.Vertex3d(p2.x, p2.y, p2.z);
            StGl.End();
        }

        /// <summary>GLU NURBS rendering of a surface: no GLU here.</summary>
        public static void RenderNurbsSurface(Ge3dNurbsSurface surface, int displayMode, Ge2dPoint[] texCoords, Dramelia.StPL.IBlockClosure block) { }

        public void Dispose() { isCurrent = false; GC.SuppressFinalize(this); }
    }
}
