using SolidWorks.Interop.sldworks;

namespace TLSWAddin
{
    /// <summary>
    /// ツールバーを管理する
    /// </summary>
    public partial class DocView
    {
        private ISldWorks iSwApp;
        private SwAddin userAddin;
        private ModelView mView;
        private DocumentEventHandler parent;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="addin">アドインクラスのオブジェクト</param>
        /// <param name="mv">ドキュメントのビュークラスのオブジェクト</param>
        /// <param name="doc">ドキュメント基幹クラスのオブジェクト</param>
        public DocView(SwAddin addin, IModelView mv, DocumentEventHandler doc)
        {
            // One instance exists per ModelView; DocumentEventHandler keys these objects by view
            // in openModelViews.
            userAddin = addin;
            mView = (ModelView)mv;
            iSwApp = userAddin.SwApp;
            parent = doc;
        }
        /// <summary>
        /// ドキュメントの破棄
        /// </summary>
        /// <param name="destroyType">破棄の状態</param>
        /// <returns>常に 0 を返す</returns>
        public int OnDestroy(int destroyType)
        {
            // Both view notifications do nothing and always return 0.
            return 0;
        }
        /// <summary>
        /// ドキュメントの再描画
        /// </summary>
        /// <param name="repaintType">再描画の状態</param>
        /// <returns>常に 0 を返す</returns>
        public int OnRepaint(int repaintType)
        {
            return 0;
        }
    }
}
