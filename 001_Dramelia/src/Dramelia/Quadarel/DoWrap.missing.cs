using System;
using System.Collections.Generic;

namespace Dramelia.Quadarel
{
  public partial class DoWrap
  {
    /// <summary>
    /// Runs the wrap on the QUADAREL library: thick-triangle voxels of body, shells and holes, the
    /// body region with its enclosed cells filled, holes cut, shell walls added, then the wrapping
    /// triangles written to writer (count as 7-bit int, then three points per triangle). A failed
    /// step sets its WrapStatus; a quit from a callback leaves WrapQuit.
    /// </summary>
    private unsafe bool execute_(List<Gb3dIndexedFaceSet> faceSetArray, List<Gb3dIndexedFaceSet> shellsArray, List<Gb3dIndexedFaceSet> holesArray)
    {
      release();
      m_nTotalTriangles = 0;
      sbyte status = 0;
      fg* body = null;
      fg* shells = null;
      fg* holes = null;
      try
      {
        body = Module1.CreateFaceSetPointer(faceSetArray, isEnableTexture, false);
        if (shellsArray != null && shellsArray.Count > 0)
        {
          shells = Module1.CreateFaceSetPointer(shellsArray, isEnableTexture, true);
        }
        if (holesArray != null && holesArray.Count > 0)
        {
          holes = Module1.CreateFaceSetPointer(holesArray, isEnableTexture, false);
        }

        m_voxel = Module1.create_Quadarel_TrianglesVoxel(body, shells, holes, pixelWidth, thickness, &Module1.InvokeThickTrianglesCallback, &status);
        if (m_voxel == null) return fail(status, WrapStatus.WrapErr_CreatSetOfTriangles);

        m_octtreeExistArea = Module1.convert_Quadarel_Octree(m_voxel, 0, &Module1.InvokeOctreeCallback, &status);
        if (m_octtreeExistArea == null) return fail(status, WrapStatus.WrapErr_ConvertToOctree);
        if (!Module1.turnInnerWhitePixelsBlack_Quadarel(m_octtreeExistArea, &Module1.InvokeOctreeCallback, &status))
          return fail(status, WrapStatus.WrapErr_TurnInnerWhitePixelsBlack);

        if (holes != null)
        {
          // The holes' region is filled like the body's, then taken out of it.
          m_octtreeNoExistArea = Module1.convert_Quadarel_Octree(m_voxel, 2, &Module1.InvokeOctreeCallback, &status);
          if (m_octtreeNoExistArea == null) return fail(status, WrapStatus.WrapErr_ConvertToOctree);
          if (!Module1.turnInnerWhitePixelsBlack_Quadarel(m_octtreeNoExistArea, &Module1.InvokeOctreeCallback, &status))
            return fail(status, WrapStatus.WrapErr_TurnInnerWhitePixelsBlackHole);
          if (!Module1.subtractHoleFromBody_Quadarel(m_octtreeExistArea, m_octtreeNoExistArea))
            return fail(status, WrapStatus.WrapErr_SubtractHoleFromBody);
        }

        if (shells != null)
        {
          // Shells keep only their thick walls: they are not filled.
          m_octtreeNoExistArea2 = Module1.convert_Quadarel_Octree(m_voxel, 1, &Module1.InvokeOctreeCallback, &status);
          if (m_octtreeNoExistArea2 == null) return fail(status, WrapStatus.WrapErr_ConvertToOctree);
          if (!Module1.unite_Quadarel_Octree(m_octtreeExistArea, m_octtreeNoExistArea2))
            return fail(status, WrapStatus.WrapErr_TurnInnerWhitePixelsBlackShell);
        }

        int count = Module1.makeWrappingTriangles_Quadarel(m_octtreeExistArea, &Module1.HandleUnusedCallback, null, &Module1.InvokeWrappingCallback, &status);
        if (count < 0) return fail(status, WrapStatus.WrapErr_MakeWrappingTriangles);
        if (count == 0) return fail(status, WrapStatus.WrapErr_CountWrappingTriangles);

        try
        {
          double* corners = stackalloc double[9];
          if (writer != null) writer.write7BitEncodedInt(count);
          for (int i = 0; i < count; i++)
          {
            Module1.get_Quadarel_Triangle(m_octtreeExistArea, i, corners);
            if (writer != null)
            {
              for (int k = 0; k < 9; k += 3)
              {
                new Ge3dPoint(corners[k], corners[k + 1], corners[k + 2]).writeObject(writer);
              }
            }
            m_nTotalTriangles++;
            if (OutputTrianglesCallback != null && ((i + 1) % 1024 == 0 || i + 1 == count))
            {
              OutputTrianglesCallback(100.0 * (i + 1) / count, CallbackMode);
              if (IsQuit) return fail(22, WrapStatus.WrapQuit);
            }
          }
        }
        catch (OutOfMemoryException)
        {
          throw;
        }
        catch (Exception)
        {
          return fail(status, WrapStatus.WrapErr_OutputTrianglesException);
        }

        wrapStatus = WrapStatus.WrapErr_None;
        return true;
      }
      catch (OutOfMemoryException)
      {
        return fail(0, WrapStatus.WrapErr_WrapOutOfMemory);
      }
      catch (Exception)
      {
        return fail(0, WrapStatus.WrapErr_WrapOtherOperation);
      }
      finally
      {
        Module1.release_Quadarel_Triangles(body);
        Module1.release_Quadarel_Triangles(shells);
        Module1.release_Quadarel_Triangles(holes);
        if (isEnableMeasure)
        {
          measure.stop();
        }
      }
    }

    /// <summary>A status written by the library (quit 22, out of memory 20) wins over the step's code.</summary>
    private bool fail(sbyte status, WrapStatus step)
    {
      wrapStatus = status != 0 ? (WrapStatus)status : step;
      return false;
    }
  }
}
