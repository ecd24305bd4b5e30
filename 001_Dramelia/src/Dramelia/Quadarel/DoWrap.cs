/*
 * Wraps an unmanaged triangle-wrapping library for managed callers. execute stores the progress
 * callbacks in static fields and records the pixel width, thickness and writer. It passes the face
 * sets to execute_ only when at least one body face set is given. release frees the unmanaged
 * voxel and octree blocks held in the pointer fields, and Dispose reaches release through
 * Dispose_. setQuit cancels a run by raising the static flag read through IsQuit and locking
 * wrapStatus at WrapQuit, while bitmaps handed to unmanaged code stay in a static GCHandle table
 * until FreeGcHandle empties it.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Diagnostics;
using Dramelia.StPL;

namespace Dramelia.Quadarel
{
  public partial class DoWrap : IDisposable
  {
    /// <summary>
    /// Shared by every DoWrap instance. Each bitmap maps to one GCHandle, so repeated AddGcHandle
    /// calls for the same bitmap return the same pointer, and FreeGcHandle from any instance frees
    /// them all.
    /// </summary>
    private static readonly Dictionary<GbBitmap, GCHandle> gcHandleDic = new Dictionary<GbBitmap, GCHandle>();

    /// <summary>
    /// These are static, so each execute call on any instance overwrites the callbacks of an
    /// earlier call, and they stay set after execute returns.
    /// </summary>
    public static ProgressFunc CreatSetOfThickTrianglesCallback = null;
    public static ProgressFunc ConvertOctreeCallback = null;
    public static ProgressFunc WrappingTrianglesCallback = null;
    public static ProgressFunc OutputTrianglesCallback = null;
    public static OutputVoxelBoxesFunc OutputVoxelBoxesCallback = null;

    public static int CallbackMode;

    private double m_dPixelWidth;
    private double m_dThickness;
    private WrapStatus m_iWrapStatus;
    private bool m_bIsEnableTexture;
    private bool m_bIsEnableMeasure;
    /// <summary>
    /// Unmanaged blocks held by this instance. release frees each non-null one and sets it to null,
    /// so a second release or Dispose frees nothing twice.
    /// </summary>
    private unsafe LayoutBlock136* m_voxel;
    private unsafe LayoutBlock136* m_octtree;
    private unsafe NativeOctree* m_octtreeExistArea;
    private unsafe NativeOctree* m_octtreeNoExistArea;
    private unsafe NativeOctree* m_octtreeNoExistArea2;
    private readonly WrapMeasure measure;
    /// <summary>
    /// Static, so setQuit on one instance raises it for every instance; execute clears it at the
    /// start of each run.
    /// </summary>
    private static bool m_quit;

    public ObjectWriter writer = null;
    public int m_nTotalTriangles = 0;
    public int m_nTotalTriangles2 = 0;

    #region function
    private void Dispose_()
    {
      release();
    }

    #endregion

    #region PublicMethods
    /// <summary>
    /// Starts with pixel width and thickness 1.0, no error status, texture and measurement off, and
    /// every unmanaged pointer null, so release can run before any wrapping.
    /// </summary>
    public unsafe DoWrap()
    {
      //QUADAREL オリジナル ラッピングのセパレーション

      pixelWidth = 1.0F;
      thickness = 1.0F;
      wrapStatus = WrapStatus.WrapErr_None;
      isEnableTexture = false; 
      isEnableMeasure = false;

      m_voxel = null;
      m_octtree = null;
      m_octtreeExistArea = null;
      m_octtreeNoExistArea = null;
      m_octtreeNoExistArea2 = null;
      measure = new WrapMeasure();
    }

    /// <summary>
    /// Measurement starts only if isEnableMeasure is already true when this is called, so set that
    /// property first.
    /// </summary>
    public virtual void initialize()
    {
      if (isEnableMeasure)
      {
        measure.start();
      }
    }

    public virtual unsafe void release()
    {      
      // Frees every handle in the static table, including those added through other instances.
      FreeGcHandle();

      if (m_voxel != null)
      {
        Module1.release_Quadarel_TrianglesVoxel(m_voxel);
        m_voxel = null;
      }

      if (m_octtree != null)
      {
        Module1.release_Quadarel_TrianglesVoxel(m_octtree);
        m_octtree = null;
      }

      if (m_octtreeExistArea != null)
      {
        Module1.release_Quadarel_Octree(m_octtreeExistArea);
        m_octtreeExistArea = null;
      }

      if (m_octtreeNoExistArea != null)
      {
        Module1.release_Quadarel_Octree(m_octtreeNoExistArea);
        m_octtreeNoExistArea = null;
      }

      if (m_octtreeNoExistArea2 != null)
      {
        Module1.release_Quadarel_Octree(m_octtreeNoExistArea2);
        m_octtreeNoExistArea2 = null;
      }
    }
    #endregion

    #region Naming interface (internal)
    public double pixelWidth
    {
      get
      {
        return m_dPixelWidth;
      }
      set
      {
        m_dPixelWidth = value;
      }
    }

    public double thickness
    {
      get
      {
        return m_dThickness;
      }
      set
      {
        m_dThickness = value;
      }
    }

    public WrapStatus wrapStatus
    {
      get
      {
        return m_iWrapStatus;
      }
      // Once the status is WrapQuit this setter ignores every later value. For example, assigning
      // WrapErr_None after a cancel still leaves WrapQuit.
      set
      {
        //中止状態の時は戻さない
        if (m_iWrapStatus != WrapStatus.WrapQuit)
        {
          m_iWrapStatus = value;
        }
      }
    }

    public bool isEnableTexture
    {
      get
      {
        return m_bIsEnableTexture;
      }
      set
      {
        m_bIsEnableTexture = value;
      }
    }

    public bool isEnableMeasure
    {
      get
      {
        return m_bIsEnableMeasure;
      }
      set
      {
        m_bIsEnableMeasure = value;
      }
    }

    public static bool IsQuit
    {
      get { return m_quit; }
    }

    #endregion

    /// <summary>
    /// Returns null for the Hole and Shell variants of MakeTriangles and ConvertToOctree and for
    /// unknown values, after Debug.Assert fails in debug builds, so callers must allow for null.
    /// </summary>
    public string wrapStatusToString(WrapStatus wrapStatus)
    {
      string str = null;
      switch (wrapStatus)
      {
        case WrapStatus.WrapErr_None:
          str = "成功";
          break;
        case WrapStatus.WrapErr_MakeTriangles:
          str = "三角形リストの作成失敗";
          break;
        case WrapStatus.WrapErr_MakeTrianglesHole:
          Debug.Assert(false);
          break;
        case WrapStatus.WrapErr_MakeTrianglesShell:
          Debug.Assert(false);
          break;
        case WrapStatus.WrapErr_CreatSetOfTriangles:
          str = "QUADAREL ライブラリの形式の「三角形の集合」作成が失敗";
          break;
        case WrapStatus.WrapErr_CreatSetOfTrianglesHole:
          str = "QUADAREL ライブラリの形式の「三角形の集合（穴）」作成が失敗";
          break;
        case WrapStatus.WrapErr_CreatSetOfTrianglesShell:
          str = "QUADAREL ライブラリの形式の「三角形の集合（薄肉）」作成が失敗";
          break;
        case WrapStatus.WrapErr_ConvertToOctree:
          str = "三角形の集合の成す形状を再現するオクツリーを生成が失敗";
          break;
        case WrapStatus.WrapErr_ConvertToOctreeHole:
          Debug.Assert(false);
          break;
        case WrapStatus.WrapErr_ConvertToOctreeShell:
          Debug.Assert(false);
          break;
        case WrapStatus.WrapErr_TurnInnerWhitePixelsBlack:
          str = "外からは見えない内側の不要な三角形部分を削除する（削除＝黒くする）が失敗";
          break;
        case WrapStatus.WrapErr_TurnInnerWhitePixelsBlackHole:
          str = "外からは見えない内側の不要な三角形部分を削除する（削除＝黒くする）（穴）が失敗";
          break;
        case WrapStatus.WrapErr_TurnInnerWhitePixelsBlackHole2:
          str = "外からは見えない内側の不要な三角形部分を削除する（削除＝黒くする）（穴2）が失敗";
          break;
        case WrapStatus.WrapErr_TurnInnerWhitePixelsBlackShell:
          str = "外からは見えない内側の不要な三角形部分を削除する（削除＝黒くする）（薄肉）が失敗";
          break;
        case WrapStatus.WrapErr_TurnInnerWhitePixelsWhite:
          str = "外側の殻と内側の殻の間にあるピクセルを全て有効（白）にするが失敗";
          break;
        case WrapStatus.WrapErr_TurnInnerWhitePixelsWhiteHole:
          str = "外側の殻と内側の殻の間にあるピクセルを全て有効（白）にする（穴）が失敗";
          break;
        case WrapStatus.WrapErr_SubtractHoleFromBody:
          str = "quadarelTri_subtractHoleFromBody が失敗";
          break;
        case WrapStatus.WrapErr_MakeWrappingTriangles:
          str = "領域オクツリーを再現する三角形群を作成するが失敗";
          break;
        case WrapStatus.WrapErr_CountWrappingTriangles:
          str = "領域オクツリーを再現する三角形群のシェルの数が不足";
          break;
        case WrapStatus.WrapErr_OutputTrianglesException:
          str = "ラッピング処理した三角形を出力が失敗";
          break;
        case WrapStatus.WrapErr_WrapOutOfMemory:
          str = "ラッピング処理中にメモリ不足で失敗";
          break;
        case WrapStatus.WrapErr_WrapOtherOperation:
          str = "ラッピング処理未定義エラー";
          break;
        case WrapStatus.WrapQuit:
          str = "中止";
          break;
        default:
          //処理できない渡され方がされている
          Debug.Assert(false);
          break;
      }

      return str;
    }

    /// <summary>
    /// Sets both the static flag polled through IsQuit and this instance's status; the status check
    /// only skips a write the setter would ignore anyway.
    /// </summary>
    public void setQuit()
    {
      //全体を強制終了
      m_quit = true;

      //次のラッピング処理ステータスを設定
      if (wrapStatus != WrapStatus.WrapQuit)
      {
        wrapStatus = WrapStatus.WrapQuit;
      }
    }

    public int getWrapStatus()
    {
      return (int)wrapStatus;
    }

    public ulong usedMemory()
    {
      // ulong.MaxValue marks that measurement is off, so callers must test for it before treating
      // the result as a real amount.
      ulong memory = 0;
      if (isEnableMeasure)
      {
        memory = measure.usedMemory();
      }
      else
      {
        //計測が無効の時は、使用メモリを取得しない
        memory = ulong.MaxValue;
      }

      return memory;
    }

    /// <summary>
    /// The handle is a normal, not pinned, GCHandle. The returned pointer is the handle value,
    /// which GCHandle.FromIntPtr can turn back into the bitmap, not the bitmap's own address, and
    /// it keeps the bitmap alive until FreeGcHandle.
    /// </summary>
    public static unsafe void* AddGcHandle(GbBitmap handle)
    {
      //すでに含まれているかをチェック
      GCHandle gcHandle;

      if (!gcHandleDic.TryGetValue(handle, out gcHandle))
      {
        // 含まれていないときは、追加

        // fixedによる固定をするとpinvokeでのコールは
        // handleのアドレスそのまま渡されるので、
        // GCHandleを使用して固定アドレスを作る
        gcHandle = GCHandle.Alloc(handle);
        gcHandleDic[handle] = gcHandle;
      }

      return GCHandle.ToIntPtr(gcHandle).ToPointer();

    }

    public static unsafe void FreeGcHandle()
    {
      // Clear follows so each handle is freed once; pointers returned by AddGcHandle before this
      // become invalid.
      foreach (var item in gcHandleDic)
      {
        // 解放
        item.Value.Free();
      }

      // 片付けて終わり
      gcHandleDic.Clear();
    }

    //************************************************************************

    public unsafe bool execute(ProgressFunc creatSetOfThickTrianglesCallback, ProgressFunc convertOctreeCallback,
                      ProgressFunc wrappingTrianglesCallback, ProgressFunc outputTrianglesCallback,
                      OutputVoxelBoxesFunc outputVoxelBoxesCallback,
                      double pixelWidth, double thickness,
                      bool enableShelled, double minInnerThick,
                      List<Gb3dIndexedFaceSet> faceSetArray,
                      List<Gb3dIndexedFaceSet> shellsArray,
                      List<Gb3dIndexedFaceSet> holesArray,
                      ObjectWriter writer)
    {
      // Clearing the flag first stops a cancel from an earlier run from stopping this one;
      // wrapStatus is not reset here, so a status held at WrapQuit by the setter remains.
      m_quit = false; //初期化

      CreatSetOfThickTrianglesCallback = creatSetOfThickTrianglesCallback;
      ConvertOctreeCallback = convertOctreeCallback;
      WrappingTrianglesCallback = wrappingTrianglesCallback;
      OutputTrianglesCallback = outputTrianglesCallback;
      OutputVoxelBoxesCallback = outputVoxelBoxesCallback;

      m_dPixelWidth = pixelWidth;
      m_dThickness = thickness;
      this.writer = writer;

      bool ret = false;
      // An empty body list returns false without running anything, while a null list throws;
      // shellsArray and holesArray are passed on without checks.
      if (faceSetArray.Count > 0)
      {
        if (execute_(faceSetArray, shellsArray, holesArray)) ret = true;
      }

      return ret;
    }

    #region IDisposable メンバ

    /// <summary>
    /// このコンポーネントが使用しているリソースをすべて解放します。
    /// </summary>
    /// 
    protected virtual void Dispose(bool disposing)
    {
      // Only explicit disposal frees the unmanaged blocks; with disposing false nothing is
      // released.
      if (disposing)
      {
        Dispose_();
      }
    }

    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }
    #endregion
  }
}
