/*
 * Lays out the items of an ItemsControl in lines that wrap at the available size: rows when
 * horizontal, columns when vertical. Containers are created only for items whose estimated
 * rectangle overlaps the scrolled viewport. MeasureOverride walks every item index and estimates
 * each size through ContainerSizeForIndex. It realizes the visible items through a per-pass
 * ChildGenerator, stores each rectangle in containerLayouts, and then removes containers outside
 * the realized index range. ArrangeOverride only places realized children at their stored
 * rectangles, shifted by offset. The IScrollInfo members read extent, viewport and offset, and
 * every offset change invalidates measure so that the next pass realizes the newly visible items.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace CodePlex.VirtualizingWrapPanel
{
    /// <summary>
    /// 横方向・縦方向の両方に子要素を順次配置して最後まで行ったら折り返して配置するパネルの実装です。
    /// </summary>
    /// <example>
    /// <code lang="XAML" title="ListView の ItemsPanel に使用する場合の XAML 定義例">
    /// <![CDATA[
    /// <ListView ... >
    ///   <ListView.ItemsPanel>
    ///     <ItemsPanelTemplate>
    ///       <local:VirtualizingWrapPanel ItemWidth="100" ItemHeight="100"></local:ViewBoxVirtualizingWrapPanel>
    ///     </ItemsPanelTemplate>
    ///   </ListView.ItemsPanel>
    /// </ListView>
    /// ]]>
    /// </code>
    /// <code lang="C#" title="ListView の ItemsPanel に使用する場合の C# 定義例">
    /// <![CDATA[
    /// ListView listView = new ListView ();
    /// var factory = new FrameworkElementFactory (typeof (VirtualizingWrapPanel));
    /// factory.SetValue (VirtualizingWrapPanel.ItemWidthProperty, (double)100);
    /// factory.SetValue (VirtualizingWrapPanel.ItemHeightProperty, (double)100);
    /// var template = new ItemsPanelTemplate (factory);
    /// template.Seal ();
    /// list.ItemsPanel = template;
    /// ]]>
    /// </code>
    /// </example>
    public class VirtualizingWrapPanel : VirtualizingPanel, IScrollInfo
    {
        #region ItemWidth 依存関係プロパティ

        /// <summary>子要素の横幅を指定する依存関係プロパティです。</summary>
        /// <remarks>
        /// <para><see cref="FrameworkPropertyMetadata"/> には次の値が設定されています。</para>
        /// <para><see cref="FrameworkPropertyMetadata.PropertyChangedCallback"/> コールバック : <see cref="InvalidateMeasure"/></para>
        /// <para>書式 : <see cref="LengthConverter"/></para>
        /// <para>検証 : 0 &lt; ItemWidth &lt; ∞</para>
        /// </remarks>
        public static readonly DependencyProperty ItemWidthProperty =
            DependencyProperty.Register ("ItemWidth", typeof (double), typeof (VirtualizingWrapPanel),
                                         new FrameworkPropertyMetadata (double.NaN, FrameworkPropertyMetadataOptions.AffectsMeasure),
                                         new ValidateValueCallback (IsWidthHeightValid));

        /// <summary>子要素の横幅を指定するプロパティです。</summary>
        [TypeConverter (typeof (LengthConverter)), Category ("共通")]
        public double ItemWidth
        {
            get { return (double)GetValue (ItemWidthProperty); }
            set { SetValue (ItemWidthProperty, value); }
        }

        #endregion

        #region ItemHeight 依存関係プロパティ

        /// <summary>子要素の縦幅を指定する依存関係プロパティです。</summary>
        /// <remarks>
        /// <para><see cref="FrameworkPropertyMetadata"/> には次の値が設定されています。</para>
        /// <para><see cref="FrameworkPropertyMetadata.PropertyChangedCallback"/> コールバック : <see cref="InvalidateMeasure"/></para>
        /// <para>書式 : <see cref="LengthConverter"/></para>
        /// <para>検証 : 0 &lt; ItemWidth &lt; ∞</para>
        /// </remarks>
        public static readonly DependencyProperty ItemHeightProperty =
            DependencyProperty.Register ("ItemHeight", typeof (double), typeof (VirtualizingWrapPanel),
                                         new FrameworkPropertyMetadata (double.NaN, FrameworkPropertyMetadataOptions.AffectsMeasure),
                                         new ValidateValueCallback (IsWidthHeightValid));

        /// <summary>子要素の縦幅を指定するプロパティです。</summary>
        [TypeConverter (typeof (LengthConverter)), Category ("共通")]
        public double ItemHeight
        {
            get { return (double)GetValue (ItemHeightProperty); }
            set { SetValue (ItemHeightProperty, value); }
        }

        #region ItemWidth 及び ItemHeight の検証

        /// <summary>実数各プロパティの値を検証します。</summary>
        /// <remarks>
        /// <para><see cref="double.NaN"/> は <see langword="true"/> 。</para>
        /// <para>0 以上は <see langword="true"/> 。</para>
        /// <para>0 未満は <see langword="false"/> 。</para>
        /// <para>↑ に該当しないのは <see langword="false"/> 。</para>
        /// </remarks>
        private static bool IsWidthHeightValid (object value)
        {
            // NaN means the size comes from each child. Zero passes the >= test. Negative values
            // and positive infinity return false, so SetValue rejects them with an exception.
            double v = (double)value;
            return double.IsNaN (v) || (v >= 0 && !double.IsPositiveInfinity (v));
        }

        #endregion

        #endregion

        #region Orientation 依存関係プロパティ

        /// <summary>子要素の配置方向を取得または設定する依存関係プロパティです。</summary>
        /// <remarks>
        /// <para><see cref="DependencyPropertyHelper.FrameworkPropertyMetadata"/> には 次の値が設定されています。</para>
        /// <para><see cref="FrameworkPropertyMetadata.AffectsMeasure"/> ON</para>
        /// <para><see cref="FrameworkPropertyMetadata.PropertyChangedCallback"/> コールバック : <see cref="InvalidateMeasure"/></para>
        /// </remarks>
        public static readonly DependencyProperty OrientationProperty =
            WrapPanel.OrientationProperty.AddOwner (typeof (VirtualizingWrapPanel),
                                                    new FrameworkPropertyMetadata (Orientation.Horizontal,
                                                                                   FrameworkPropertyMetadataOptions.AffectsMeasure,
                                                                                   OnOrientationChanged));

        /// <summary>子要素の配置方向を取得または設定します。</summary>
        /// <remarks>
        /// <para>未設定時または無効値は <see cref="Orientation.Horizontal"/> の扱い。</para>
        /// </remarks>
        [Category ("共通")]
        public Orientation Orientation
        {
            get { return (Orientation)GetValue (OrientationProperty); }
            set { SetValue (OrientationProperty, value); }
        }

        /// <summary>
        /// Resets the scroll offset to the origin before remeasuring, so the first pass in the new
        /// orientation starts from the top-left corner of the new layout.
        /// </summary>
        private static void OnOrientationChanged (DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var panel = d as VirtualizingWrapPanel;
            panel.offset = new Point ();
            panel.InvalidateMeasure ();
        }

        #endregion

        /// <summary>
        /// 子要素の座標情報を格納するディクショナリです。
        /// </summary>
        /// <remarks>
        /// MeasureOverride で計算した結果を格納しておき、ArrangeOverride では単にこの値を基に子要素を配置します。
        /// </remarks>
        private Dictionary<int, Rect> containerLayouts = new Dictionary<int, Rect> ();

        /// <summary>子要素のそれぞれに対して最後に測定された適切なサイズを保持するのに使用されるメンバ変数です。</summary>
        private Size prevSize = new Size (16, 16);

        /// <summary>全ての子要素を並べた時の大きさを格納するメンバ変数です。</summary>
        private Size extent = new Size ();

        /// <summary>表示領域の大きさです。</summary>
        private Size viewport = new Size ();

        /// <summary>オフセットです。</summary>
        private Point offset;

        /* 以下 効率化のポイント
         * ・VirtualizingWrapPanel.InternalChildren のインスタンスを「子のコンテナ」と見て、
         * 　 MeasureOverride, ArrangeOverride, OnRender などが呼ばれる度に、
         * 　 子要素の Add/Insert/Remove/Clear ... といったメソッドを呼ぶのは止めて、
         * 　 RemoveInternalChildRange, InsertInternalChild などで、必要な時だけ編集するようにしたら、
         * 　 それなりに描画速度が速くなった。
         * 　 つまり、 MeasureOverride 毎に「子のコンテナ」の要素が入れ替わる状態になったら
         * 　 遅延生成する時と実質的に同じで意味がなかった。
         * ・親の ItemContainerGenerator.StartAt メソッドが呼ばれる回数を最小限に止めた。
         * ・StartAt で得た itemgen を childGenerator.Dispose() で破棄するのを止めた。
         *   （遅延生成の為に子要素のそれぞれに保持させる。）
         *   破棄させないようにしたのは、その方が描画速度が向上したから。
         * ・parentItemGenerator.Remove を childGenerator.CleanupChildren か
         *   ChildGenerator.Remove どちらかで呼び出していたが、
         *   一ヶ所のみで RemoveInternalChildRange を呼び出すようにした。
         */
        /// <summary>
        /// 子要素を遅延生成するためのクラスです。
        /// </summary>
        /// <remarks>
        /// <para>VirtualizingStackPanel.ItemContainerGenerator.StartAt メソッドには index 番目のアイテムを指す
        /// ItemContainerGenerator.GeneratorPosition オブジェクトを渡します。
        /// すると、offset が 0 の場合は index 番目以降の子要素の（もし生成されていれば）一部または全部を含む
        /// ItemContainerGenerator.GeneratorPosition オブジェクトを返します。
        /// index 番目の子要素が含まれるとは限らない。
        /// offset が -1 の場合は index 番目の子要素よりも前の子要素（もし生成されていれば）の一部または全部を含む
        /// ItemContainerGenerator.GeneratorPosition オブジェクトを返します。
        /// index 番目の子要素は含まれないし、index 番目): の子要素が含まれるとも限りません。
        /// offset が 1 の場合は index 番目の子要素の一部または全部を含む
        /// ItemContainerGenerator.GeneratorPosition オブジェクトを返します。
        /// こちらは必ず index 番目の子要素が含まれます。（存在しなければ生成して返します）offset に 1 を渡す場合は
        /// 生成する必要がありますから、メソッドを呼び出した後 ItemContainerGenerator.GenerateNext メソッドを使用する
        /// 必要はありません。ItemContainerGenerator.StartAtstart が呼び出しに返す
        /// ItemContainerGenerator.GeneratorPosition.Offset は 0 になります。</para>
        /// <para>ItemContainerGenerator は子要素を生成した後、たまに保持していないからといって null を返します。
        /// それを防止する為に IDisposable.Dispose を実装しています。</para>
        /// </remarks>
        private class ChildGenerator : IDisposable
        {
            /// <summary>親である VirtualizingStackPanel の参照を保持するメンバ変数です。</summary>
            private VirtualizingWrapPanel owner = null;

            /// <summary>親である VirtualizingStackPanel の ItemContainerGenerator の参照を保持するメンバ変数です。</summary>
            private IItemContainerGenerator generator = null;

            /// <summary>親である VirtualizingStackPanel の ItemContainerGenerator を保持しているメンバ変数です。</summary>
            private IDisposable generatorTracker = null;

            /// <summary>今回のパスで最初に生成された子要素のインデックスを格納するメンバ変数です。</summary>
            private int firstGeneratedIndex = 0;

            /// <summary>今回のパスで最後に生成された子要素のインデックスを格納するメンバ変数です。</summary>
            private int lastGeneratedIndex = 0;

            /// <summary>現在生成している最中の子要素のインデックスを格納するメンバ変数です。</summary>
            private int currentGenerateIndex = 0;

            /// <summary>指定した親から子要素生成用のジェネレータを初期化するコンストラクタです。</summary>
            /// <param name="owner">親となる DependencyObject を指定します。</param>
            public ChildGenerator (VirtualizingWrapPanel owner)
            {
                // Only captures the owner and its generator. Nothing is generated until the first
                // GetOrCreateChild call starts the generator at that index.
                this.owner = owner;
                this.generator = owner.ItemContainerGenerator;
            }

            /// <summary>デストラクタです。</summary>
            ~ChildGenerator ()
            {
                // Releases the generator position if the owner did not call Dispose itself.
                this.Dispose ();
            }

            /// <summary>親である VirtualizingStackPanel の ItemContainerGenerator の所有権を解放します。</summary>
            public void Dispose ()
            {
                // generatorTracker stays null when no child was requested in this pass, so there
                // is nothing to release.
                if (this.generatorTracker != null)
                    this.generatorTracker.Dispose ();
            }

            /// <summary>子要素生成処理を開始します。</summary>
            /// <param name="index">子要素インデックスを指定します。</param>
            /* 少し省ける処理がありそうだけど、このメソッドは一回しか呼ばれないから効率より見た目を重視。*/
            private void BeginGenerate (int index)
            {
                // firstGeneratedIndex and lastGeneratedIndex bound the items kept by
                // CleanupChildren. Example: items 5 to 7 are realized at child slots 0 to 2, and
                // item 8 is requested. GeneratorPositionFromIndex returns index 2, offset 1, so
                // the new container is inserted at slot 3.
                this.firstGeneratedIndex = index;
                // itemGenerator.Position と itemGenerator を取得する。
                var pos = this.generator.GeneratorPositionFromIndex (index);
                /* この currentGenerateIndex の値は GenerateNext で生成された子要素を挿入すべきインデックス値に相当します。
                 * ただし GeneratorPosition 型値の Offset プロパティが 0 の場合は GenerateNext で生成せずに
                 * 既存（動的に生成された可能性有り）の子要素を返します。
                 * その場合は currentGenerateIndex は incrementCurrentGenerateIndex メソッドで変更しません
                 * 変更すると生成された子要素が挿入されなくなりますから。*/
                this.currentGenerateIndex = pos.Offset == 0 ? pos.Index : pos.Index + 1;
                // Passing true lets GenerateNext return a container that already exists at the
                // start position instead of skipping it. The returned IDisposable keeps generation
                // open until Dispose, and GenerateNext is only valid while it is open.
                this.generatorTracker = this.generator.StartAt (pos, GeneratorDirection.Forward, true);
            }

            /// <summary>index 番目にあたる子要素を GenerateNext で動的に生成して返します。</summary>
            /// <param name="index">子要素インデックスを指定します。</param>
            /// <returns>index 番目にあたる子要素を返します。</returns>
            public UIElement GetOrCreateChild (int index)
            {
                // With no generator, the panel hosts its children directly, so the index maps
                // straight into InternalChildren. The range bookkeeping is skipped, and
                // CleanupChildren also returns early in this case.
                if (this.generator == null)
                    return this.owner.InternalChildren[index];      // 含まれてるはず。
                // The generator is started once per pass, at the first requested index. The index
                // argument is never passed to GenerateNext, which yields the item after the
                // previous one, so callers must request consecutive indices.
                if (this.generatorTracker == null)
                    this.BeginGenerate (index);                     // 動的生成の準備。
                bool isnew;
                var child = this.generator.GenerateNext (out isnew) as UIElement;
                // A new container is inserted at the tracked child slot, or appended when that
                // slot is past the end, and then prepared with the item's styles and templates. A
                // container that already existed is left where it is.
                if (isnew)
                {
                    if (this.currentGenerateIndex >= this.owner.InternalChildren.Count)
                        this.owner.AddInternalChild (child);
                    else
                        this.owner.InsertInternalChild (this.currentGenerateIndex, child);
                    this.generator.PrepareItemContainer (child);
                }
                this.lastGeneratedIndex = index;
                // Incremented for both new and reused containers, so it always names the child
                // slot right after the one just returned.
                this.currentGenerateIndex++;
                return child;
            }

            /// <summary>コールバックメソッドではなく、子要素を後始末する処理を直接呼び出します。</summary>
            public void CleanupChildren ()
            {
                if (this.generator == null)
                    return;
                // this.owner.RemoveInternalChildRange 以外に子要素を削除する処理を作りたくないから ↓ のような
                // ↓ 変なことをしている。
                var children = this.owner.InternalChildren;
                // Walks from the last child backward so that a removal does not shift the slots of
                // children not yet visited.
                for (var curIndex = children.Count - 1; curIndex >= 0; curIndex--)
                {
                    // Offset 0 names the realized child at curIndex itself, so
                    // IndexFromGeneratorPosition yields that child's item index.
                    var pos = new GeneratorPosition (curIndex, 0);
                    var itemIndex = this.generator.IndexFromGeneratorPosition (pos);
                    // Containers outside this pass's realized range are removed from both the
                    // generator and the panel. If items 5 to 12 were realized, those for items 0
                    // to 4 and from 13 on are dropped. If no child was requested, both bounds stay
                    // 0, and only a container for item 0 survives.
                    if (itemIndex < this.firstGeneratedIndex || itemIndex > this.lastGeneratedIndex)
                    {
                        this.generator.Remove (pos, 1);
                        this.owner.RemoveInternalChildRange (curIndex, 1);
                    }
                }
            }
        }

        #region VirtualizingWrapPanel メソッド

        /// <summary>子要素を配置する処理を定義するメソッドの実装です。</summary>
        /// <param name="availableSize">使用可能な大きさです。</param>
        /// <returns>実際に必要な大きさです。</returns>
        protected override Size MeasureOverride (Size availableSize)
        {
            // After this clear, ContainerSizeForIndex cannot fall back to a stored rectangle for
            // the index being measured, because that index is stored only later in the loop.
            // Unrealized items are therefore estimated from their element size or from prevSize.
            containerLayouts.Clear ();
            // 子要素の幅と高さを取得。
            var width_nan = double.IsNaN (this.ItemWidth);
            var height_nan = double.IsNaN (this.ItemHeight);
            // An unset item size lets children measure against infinity, so each reports its
            // natural size. A set ItemWidth or ItemHeight becomes the constraint.
            var ctsize = new Size (width_nan ? double.PositiveInfinity : ItemWidth,
                                  height_nan ? double.PositiveInfinity : ItemHeight);
            // Orientation について検証
            var horizontal = (this.Orientation == Orientation.Horizontal);
            // 子要素数を取得。
            var count = this.InternalChildren.Count;
            // Inside an ItemsControl, the loop runs over every item, not only the realized
            // children, so the extent covers all items even though few have containers.
            var itemsControl = ItemsControl.GetItemsOwner (this);
            if (itemsControl != null)
                count = itemsControl.Items.Count;
            // A new generator for each pass. Its first and last generated indices decide which
            // containers survive the cleanup at the end of the pass.
            var childgen = new ChildGenerator (this);
            // container の X 座標。
            double containerX = 0;
            // container の Y 座標。
            double containerY = 0;
            // この後 cursize はこの行と同じ位置の要素を重ねた時の幅と高さを表し、 
            // maxsize はこの行も含めて重ねた時の幅と高さを表します。
            Size cursize = new Size ();
            Size maxsize = new Size ();
            // Example, horizontal, available width 250, items 100x100. Item 0 goes at (0,0), and
            // item 1 fits at (100,0), so cursize becomes 200x100. Item 2 overflows (200+100>250),
            // so it wraps to (0,100), and maxsize becomes 200x100. After the loop, the extent is
            // 200 wide and 100+100=200 high.
            for (int i = 0; i < count; i++)
            {
                // container の幅と高さを取得。
                var containerSize = ContainerSizeForIndex (i);
                // This first wrap test uses an estimated size (the cached layout, the element's
                // explicit size or the previous size) only to place the rectangle for the
                // visibility test. The wrap is tested again below once the real size is
                // known.
                var newline = horizontal
                    ? cursize.Width + containerSize.Width > availableSize.Width
                    : cursize.Height + containerSize.Height > availableSize.Height;
                // When wrapping horizontally, X returns to 0 and Y moves below the current row.
                // When wrapping vertically, Y returns to 0 and X moves right of the current
                // column.
                if (newline)
                {
                    // container の X 座標を更新。
                    containerX = horizontal ? 0 : containerX + cursize.Width;
                    // container の Y 座標を更新。
                    containerY = horizontal ? containerY + cursize.Height : 0;
                }
                // UIを生成するかどうかの判定の為に自要素の矩形を生成。
                var rect = new Rect (containerX, containerY, containerSize.Width, containerSize.Height);
                // The viewport in layout coordinates: the scroll offset with the available size.
                // Only items whose estimated rectangle overlaps it get a container.
                var offrect = new Rect (offset, availableSize);
                if (rect.IntersectsWith (offrect))
                {
                    var child = childgen.GetOrCreateChild (i);
                    child.Measure (ctsize);
                    // Read again after Measure so that the stored rectangle and the line totals
                    // use the child's real DesiredSize. The position still comes from the estimate
                    // above.
                    containerSize = ContainerSizeForIndex (i);
                }
                containerLayouts[i] = new Rect (containerX, containerY, containerSize.Width, containerSize.Height);
                // The wrap test is repeated with the real size, and this result drives the line
                // totals below.
                newline = horizontal
                    ? cursize.Width + containerSize.Width > availableSize.Width
                    : cursize.Height + containerSize.Height > availableSize.Height;
                if (newline)
                {
                    // A finished line is folded into maxsize: the maximum along the line direction
                    // and the sum across it. The new line then starts with this container's size.
                    maxsize.Width = horizontal ? Math.Max (cursize.Width, maxsize.Width) : maxsize.Width + cursize.Width;
                    maxsize.Height = horizontal ? maxsize.Height + cursize.Height : Math.Max (cursize.Height, maxsize.Height);
                    cursize = containerSize;
                    // An item longer than the whole available length fills a line alone. It is
                    // added to maxsize at once and cursize is reset to empty, so the next item
                    // starts a new line after it.
                    if (horizontal ? containerSize.Width > availableSize.Width
                                   : containerSize.Height > availableSize.Height)
                    {
                        maxsize.Width = horizontal ? Math.Max (containerSize.Width, maxsize.Width) : maxsize.Width + containerSize.Width;
                        maxsize.Height = horizontal ? maxsize.Height + containerSize.Height : Math.Max (containerSize.Height, maxsize.Height);
                        cursize = new Size ();
                    }
                }
                else
                {
                    // Within a line, sizes add up along the line direction, and the largest item
                    // sets the line's thickness.
                    cursize.Width = horizontal ? cursize.Width + containerSize.Width : Math.Max (containerSize.Width, cursize.Width);
                    cursize.Height = horizontal ? Math.Max (containerSize.Height, cursize.Height) : cursize.Height + containerSize.Height;
                }
                // The next item goes right after the current line's content along the line, and
                // after all finished lines across it.
                containerX = horizontal ? cursize.Width : maxsize.Width;
                containerY = horizontal ? maxsize.Height : cursize.Height;
            }
            // Folds the last, unfinished line into the total. With zero items, maxsize stays 0x0.
            maxsize.Width = horizontal ? Math.Max (cursize.Width, maxsize.Width) : maxsize.Width + cursize.Width;
            maxsize.Height = horizontal ? maxsize.Height + cursize.Height : Math.Max (cursize.Height, maxsize.Height);
            // These are the values that the IScrollInfo properties and the offset setters read
            // until the next measure.
            extent = maxsize;
            viewport = availableSize;
            // Runs after the loop, when the first and last generated indices cover every item
            // realized in this pass.
            childgen.CleanupChildren ();
            childgen.Dispose ();
            // Makes the ScrollViewer reread extent, viewport and offset.
            if (ScrollOwner != null)
                this.ScrollOwner.InvalidateScrollInfo ();
            return maxsize;
        }

        /// <summary>子要素を実際に配置する処理を定義するメソッドの実装です。</summary>
        /// <param name="finalSize">親要素（パネル）に割り当てられた大きさです。</param>
        /// <returns>実際に使用した大きさです。</returns>
        protected override Size ArrangeOverride (Size finalSize)
        {
            foreach (UIElement child in this.InternalChildren)
            {
                var itemgen = this.ItemContainerGenerator as ItemContainerGenerator;
                // Children are matched to stored rectangles by item index: through
                // IndexFromContainer under an ItemContainerGenerator, and otherwise by position in
                // InternalChildren. A child with no stored rectangle is not arranged.
                int itemidx = itemgen != null
                    ? itemgen.IndexFromContainer (child)
                    : this.InternalChildren.IndexOf (child);
                // MeasureOverride で containerLayouts に格納した座標情報に基づいて
                // ArrangeOverride でセットします。
                if (containerLayouts.ContainsKey (itemidx))
                {
                    var rect = containerLayouts[itemidx];
                    // Rectangles are stored in layout coordinates and shifted by the negated
                    // offset. With offset.Y 250, a rectangle at (0,300) is arranged at (0,50).
                    rect.Offset (this.offset.X * -1, this.offset.Y * -1);
                    child.Arrange (rect);
                }
            }
            return finalSize;
        }

        /// <summary>
        /// Estimates an item's size without creating it. It uses, in order: a realized container's
        /// DesiredSize when its measure is valid, an element's explicit Width and Height, the
        /// stored rectangle, or the last size returned. A set ItemWidth or ItemHeight then
        /// overrides that dimension.
        /// </summary>
        private Size ContainerSizeForIndex (int index)
        {
            Func<int, Size> tmpfnc = (int idx) =>
            {
                UIElement child = null;
                var itemownr = ItemsControl.GetItemsOwner (this);
                var itemgen = this.ItemContainerGenerator as ItemContainerGenerator;
                if (itemownr == null || itemgen == null)
                {
                    if (this.InternalChildren.Count > idx)
                        child = this.InternalChildren[idx];
                }
                else
                {
                    // Items that are themselves UIElements are read from Items even when they have
                    // no container.
                    if (itemgen.ContainerFromIndex (idx) != null)
                        child = itemgen.ContainerFromIndex (idx) as UIElement;
                    else if (itemownr.Items.Count > idx)
                        child = itemownr.Items[idx] as UIElement;
                }
                if (child != null)
                {
                    if (child.IsMeasureValid)
                        return child.DesiredSize;
                    else
                    {
                        // An unset explicit Width or Height yields NaN here, unless ItemWidth or
                        // ItemHeight replaces it below.
                        if (child is FrameworkElement)
                            return new Size ((child as FrameworkElement).Width, (child as FrameworkElement).Height);
                    }
                }
                // 現時点で最適な大きさを配列に返す。
                if (containerLayouts.ContainsKey (idx))
                    return containerLayouts[idx].Size;
                else
                    return prevSize;
            };
            // tmpfnc の返す補正前の値を取得
            Size ret = tmpfnc (index);
            // 子要素の幅高さ値を補正して Size 構造体インスタンスを返す。
            if (!double.IsNaN (this.ItemWidth))
                ret.Width = ItemWidth;
            if (!double.IsNaN (this.ItemHeight))
                ret.Height = ItemHeight;
            // Stored as prevSize, so the next item with nothing better is estimated at this size.
            // After a 120x80 item, an unknown item is taken as 120x80.
            return prevSize = ret;
        }

        protected override void OnItemsChanged (object sender, ItemsChangedEventArgs args)
        {
            switch (args.Action)
            {
            case System.Collections.Specialized.NotifyCollectionChangedAction.Replace:
            case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
            case System.Collections.Specialized.NotifyCollectionChangedAction.Move:
                // For Replace, Remove and Move, the containers at the affected generator position
                // are removed from InternalChildren, so realized children stay aligned with the
                // generator. Other actions change nothing here.
                this.RemoveInternalChildRange (args.Position.Index, args.ItemUICount);
                break;
            }
        }

        #endregion

        #region システム定義のインタフェイスの実装

        #region IScrollInfo プロパティ

        /// <summary>
        /// Extent and viewport report the values stored by the last MeasureOverride. The offsets
        /// report the values last accepted by the setters.
        /// </summary>
        public double ExtentHeight { get { return this.extent.Height; } }
        public double ExtentWidth { get { return this.extent.Width; } }
        public double ViewportHeight { get { return this.viewport.Height; } }
        public double ViewportWidth { get { return this.viewport.Width; } }
        public double HorizontalOffset { get { return this.offset.X; } }
        public double VerticalOffset { get { return this.offset.Y; } }
        /// <summary>
        /// Assigned by the hosting ScrollViewer. Measure and both offset setters notify it only
        /// when it is set.
        /// </summary>
        public ScrollViewer ScrollOwner { get; set; }
        public bool CanHorizontallyScroll { get; set; }
        public bool CanVerticallyScroll { get; set; }
        #endregion

        #region IScrollInfo メソッド

        // 上方向にスクロール
        public void LineUp ()
        {
            // Line steps use the system scroll bar height or width as their distance.
            SetVerticalOffset (VerticalOffset - SystemParameters.ScrollHeight);
        }

        // 下方向にスクロール
        public void LineDown ()
        {
            SetVerticalOffset (VerticalOffset + SystemParameters.ScrollHeight);
        }

        // 左方向にスクロール
        public void LineLeft ()
        {
            SetHorizontalOffset (HorizontalOffset - SystemParameters.ScrollWidth);
        }

        // 右方向にスクロール
        public void LineRight ()
        {
            SetHorizontalOffset (HorizontalOffset + SystemParameters.ScrollWidth);
        }

        // 上方向にページスクロール
        public void PageUp ()
        {
            // Page steps move by one viewport length, as recorded by the last measure.
            SetVerticalOffset (VerticalOffset - viewport.Height);
        }

        // 下方向にページスクロール
        public void PageDown ()
        {
            SetVerticalOffset (VerticalOffset + viewport.Height);
        }

        // 左方向にページスクロール
        public void PageLeft ()
        {
            SetHorizontalOffset (HorizontalOffset - viewport.Width);
        }

        // 右方向にページスクロール
        public void PageRight ()
        {
            SetHorizontalOffset (HorizontalOffset + viewport.Width);
        }

        // 上方向にホイールスクロール
        public void MouseWheelUp ()
        {
            // One wheel notch moves WheelScrollLines line steps; with a setting of 3, that is
            // three times ScrollHeight.
            SetVerticalOffset (VerticalOffset - SystemParameters.ScrollHeight * SystemParameters.WheelScrollLines);
        }

        // 下方向にホイールスクロール
        public void MouseWheelDown ()
        {
            SetVerticalOffset (VerticalOffset + SystemParameters.ScrollHeight * SystemParameters.WheelScrollLines);
        }

        // 左方向にホイールスクロール
        public void MouseWheelLeft ()
        {
            SetHorizontalOffset (HorizontalOffset - SystemParameters.ScrollWidth * SystemParameters.WheelScrollLines);
        }

        // 右方向にホイールスクロール
        public void MouseWheelRight ()
        {
            SetHorizontalOffset (HorizontalOffset + SystemParameters.ScrollWidth * SystemParameters.WheelScrollLines);
        }

        // 指定した位置へスクロール
        public Rect MakeVisible (Visual visual, Rect rectangle)
        {
            // The visual becomes an item index: its child slot, mapped through the generator when
            // there is one. A negative index, or one with no stored rectangle, returns Rect.Empty
            // without scrolling.
            var index = this.InternalChildren.IndexOf (visual as UIElement);
            var generator = this.ItemContainerGenerator;
            if (generator != null)
            {
                var pos = new GeneratorPosition (index, 0);
                index = generator.IndexFromGeneratorPosition (pos);
            }
            if (index < 0)
                return Rect.Empty;
            // BUG2: BLANK なら除外
            if (!containerLayouts.ContainsKey (index))
                return Rect.Empty;
            var align_rect = containerLayouts[index];
            // BUG4: MakeVisible を使う場合は、スクロール後のタスクを完全に包括した状態になるように修正
            if (HorizontalOffset + ViewportWidth < align_rect.X + align_rect.Width)
                SetHorizontalOffset (align_rect.X + align_rect.Width - ViewportWidth);
            if (align_rect.X < HorizontalOffset)
                SetHorizontalOffset (align_rect.X);
            if (VerticalOffset + ViewportHeight < align_rect.Y + align_rect.Height)
                SetVerticalOffset (align_rect.Y + align_rect.Height - ViewportHeight);
            if (align_rect.Y < VerticalOffset)
                SetVerticalOffset (align_rect.Y);
            // The rectangle keeps its layout position, and its size is clipped to the viewport.
            align_rect.Width = Math.Min (ViewportWidth, align_rect.Width);
            align_rect.Height = Math.Min (ViewportHeight, align_rect.Height);
            return align_rect;
        }

        // 水平オフセットのセッター
        public void SetHorizontalOffset (double offset)
        {
            // Negative requests, and content that fits in the viewport, give 0. Otherwise the
            // offset is capped at ExtentWidth minus ViewportWidth: with extent 1000 and viewport
            // 300, a request of 900 becomes 700.
            if (offset < 0 || ViewportWidth >= ExtentWidth)
                offset = 0;
            else
            {
                // BUG1のため
                if (offset + ViewportWidth >= ExtentWidth)
                    offset = ExtentWidth - ViewportWidth;
            }
            this.offset.X = offset;
            if (ScrollOwner != null)
                this.ScrollOwner.InvalidateScrollInfo ();
            // Measure, not just arrange, is invalidated, because the newly visible items must be
            // realized before they can be placed.
            this.InvalidateMeasure ();
        }

        public void SetVerticalOffset (double offset)
        {
            // Same clamping as the horizontal setter, applied to heights. It also uses the extent
            // and viewport from the last measure.
            if (offset < 0 || ViewportHeight >= ExtentHeight)
                offset = 0;
            else
            {
                // BUG1のため
                if (offset + ViewportHeight >= ExtentHeight)
                    offset = ExtentHeight - ViewportHeight;
            }
            this.offset.Y = offset;
            if (ScrollOwner != null)
                this.ScrollOwner.InvalidateScrollInfo ();
            this.InvalidateMeasure ();
        }

        #endregion


        #endregion
    }
}
