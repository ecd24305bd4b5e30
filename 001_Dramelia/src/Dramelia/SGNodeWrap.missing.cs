using System;

namespace Dramelia
{
	public partial class SGNodeWrap
	{
		/// <summary>
		/// Puts the node's faces into the model's scene graph as one mesh owned by this wrapper.
		/// </summary>
		private unsafe void setSGMesh(GbModel model, Ge3dIndexedFaceSet node, GbMaterial material)
		{
			if (model == null || model.sceneGraph == null || node == null)
				return;
			SGMeshHelperWrap helper = SGMeshHelperWrap.Create();
			try
			{
				if (node.setSGTriangles(null, model.graphicsWork, material, helper))
				{
					SgMesh* mesh = model.sceneGraph.CreateSGMesh(null, material, helper, false);
					if (mesh != null)
						model.sceneGraph.AddMesh(this, mesh);
				}
			}
			finally
			{
				if (helper != null)
					((IDisposable)helper).Dispose();
			}
		}

		/// <summary>
		/// Puts every face outline of the node into the scene graph as lines drawn with pen.
		/// </summary>
		private unsafe void setSGLines(GbModel model, Ge3dIndexedFaceSet node, GraphicsPen pen)
		{
			if (model == null || model.sceneGraph == null || node == null || node.points == null || node.indexPoints == null)
				return;
			SGSceneGraph.SetLineBufferSize(0uL);
			Ge3dPoint[] pts = node.points;
			bool any = false;
			foreach (int[] idx in node.indexPoints)
			{
				for (int i = 0; i < idx.Length && idx.Length > 1; i++)
				{
					SGSceneGraph.AddLineBuffer(ref pts[idx[i]], ref pts[idx[(i + 1) % idx.Length]]);
					any = true;
				}
			}
			if (!any)
				return;
			SgMesh* lines = model.sceneGraph.CreateSGLines(pen);
			if (lines != null)
				model.sceneGraph.AddLine(this, lines);
		}
	}
}
