using System.Windows.Forms;

namespace TLSWAddin
{
    /// <summary>
    /// ちらつきを抑えるためダブルバッファで描画するリストビュー
    /// </summary>
    public class DoubleBufferListView : ListView
    {
        public DoubleBufferListView()
        {
            // DoubleBuffered is protected on Control, so it can only be set from a subclass.
            DoubleBuffered = true;
        }
    }

    /// <summary>
    /// ちらつきを抑えるためダブルバッファで描画するツリービュー
    /// </summary>
    public class DoubleBufferTreeView : TreeView
    {
        public DoubleBufferTreeView()
        {
            DoubleBuffered = true;
        }
    }
}
