namespace Dramelia
{
	/// <summary>
	/// グローバルな環境パラメータのsystem.varファイル保存数値を指定するクラスです。
	/// </summary>
	public enum VTmp
	{
		/// <summary>
		/// 0:オフ 1:オン
		/// </summary>
		SnapMode = 0, 

		/// <summary>
		/// 0:オフ 1:オートカーブ数値選択 2:オートカーブ 3:オートセグメント 4:節数固定
		/// </summary>
		DraftMode = 1,

		/// <summary>
		/// 0:オフ 1:オン
		/// </summary>
		IsDeleteTextChunk = 2,

		/// <summary>
		/// 0:オフ 1:オン
		/// </summary>
		EnablePickLockLayer = 3,

		/// <summary>
		/// 0:オフ 1:オン
		/// </summary>
		EnablePickLockClass = 4,
        
        // 一時ファイルフォルダパス
        TemporaryFolder = 5,

        /// <summary>
        /// Each member's number is the key stored in system.var, so existing numbers must not be
        /// changed or reused, or saved settings will be read under the wrong meaning.
        /// </summary>
        RenderingMode = 6,

        /// <summary>
        /// 座標軸の表示をするかしないか
        /// </summary>
        DisplayAxis = 7,

        /// <summary>
        /// ピボットを表示するかしないか
        /// </summary>
        DisplayPivot = 8,

        UseSGNodeWrap = 9,

        /// <summary>
        /// GaltenixMaterialを使用するかしないか
        /// </summary>
        GaltenixMaterialConfirmMode = 10,

        UseSGSeparateGroup = 11,

        /// <summary>
        /// レンダリングエンジンのスペキュラーライトの照度を取得・設定する。
        /// </summary>
        SG_SpecularLightIntensity = 12,

        Enable2DFacePick = 13,

        /// <summary>
        /// ライブ表示を行うかどうか
        /// </summary>
        SG_EnableLive = 14,

        /// <summary>
        /// 視覚操作ボタンを表示するかどうか
        /// </summary>
        ViewControllButton = 15,

        /// <summary>
        /// 内部的に保持している拡大縮小行列を利用するかどうか
        /// </summary>
        UseZoomMatrix = 16,

        SaveFloatVertex = 17,

        /// <summary>
        /// This value is internal only, so it is kept out of the spec file even though it has a key
        /// here.
        /// </summary>
        SG_UseDefaultTexCoordinates = 18,  // Specfileには設定しない。内部変数
        SG_HeadLightRotU = 19,
        SG_HeadLightRotV = 20,

        // トゥーンレンダリング設定(ここから)
        SG_ToonRenderAntialiasLevel = 21,
        /// <summary>
        /// The toon-rendering keys run in one unbroken block from 21 to 34, and new settings go
        /// after the last key instead.
        /// </summary>
        SG_ToonRenderGradationLevel = 22,
        SG_ToonRenderBrightnessLevel = 23,
        SG_ToonRenderContrastLevel = 24,
        SG_ToonRenderEdgeWidth = 25,
        SG_ToonRenderEdgeColor = 26,
        SG_ToonRenderEdgeIntensity = 27,
        SG_ToonRenderNormalThreshold = 28,
        SG_ToonRenderDepthThreshold = 29,
        SG_ToonRenderColorThreshold = 30,
        SG_ToonRenderNormalSensitivity = 31,
        SG_ToonRenderColorSensitivity = 32,
        SG_ToonRenderDepthSensitivity = 33,
        SG_ToonRenderDiffuseScale = 34,
        // (ここまで)

        /// <summary>
        /// 描画モードを設定する
        /// </summary>
        ViewerMode = 35,

        /// <summary>
        /// GDFファイルを読み込む際に、LAYERテーブルへのセットも行う
        ///  0 = セットしない
        ///  1 = セットする
        /// </summary>
        IsLoadGdfLayer = 36,
        /// <summary>
        /// カーソルキー(←↑→↓)による平行移動の代わりに、視点の回転を使うように設定する。
        /// </summary>
        ArrowKeyIsRotate = 37,

        EnableDynamicGridSnapVector = 38,
        DynamicGridSnapMode = 39,

        // bodyデータ
        IsDisplayBufferForModel = 40,

        // カリングを使うか
        EnableCulling = 41,

        DecimateMaxNormalDeviation = 42,

        // レイヤー数値化用の3DS出力ボタン有効化
        EnableSetup3dsVertexFlag = 43,

        // メッシュ編集モードのグローバル設定
        EnableMeshEditMode = 44,

        // ポリゴンの干渉チェック
        EnableIcsDetect = 45,

        // 灯りを図面座標系で操作したときの遅延評価
        DelayCopyIlluminantLight = 46,
	}
}
