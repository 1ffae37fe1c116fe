/*
 * Part-document handler: the base constructor reads the file's status first, then the same model
 * is kept cast to PartDoc, a cast that fails for a model that is not a part.
 */
using SolidWorks.Interop.sldworks;

namespace TLSWAddin
{
    /// <summary>
    /// パーツのドキュメント処理を管理する
    /// </summary>
    public partial class PartEventHandler : DocumentEventHandler
    {
        SolidWorks.Interop.sldworks.PartDoc doc;

        /// <summary>コンストラクタ</summary>
        /// <param name="modDoc">ドキュメントクラスのオブジェクト</param>
        /// <param name="addin">アドインのオブジェクト</param>
        public PartEventHandler(SolidWorks.Interop.sldworks.ModelDoc2 modDoc, SwAddin addin)
            : base(modDoc, addin)
        {
            doc = (SolidWorks.Interop.sldworks.PartDoc)document;
        }
    }
}
