/*
 * Draws a small black triangle near the right edge of an adorned element to show its sort
 * direction, pointing up for ascending and down for descending. Nothing is drawn when the element
 * is narrower than 20 units.
 */
using System.Windows.Media;
using System.Windows.Documents;
using System.Windows;
using System.ComponentModel;

namespace ObmeLix.UI
{
    // ソートの向きを示す矢印
    public class SortAdorner : Adorner
    {
        // ソート方向
        public ListSortDirection Direction { get; private set; }

        // 昇順矢印
        private static Geometry ascGeometry =
                Geometry.Parse("M 0 4 L 3.5 0 L 7 4 Z");

        // 降順矢印
        private static Geometry descGeometry =
                Geometry.Parse("M 0 0 L 3.5 4 L 7 0 Z");

        // コンストラクタ
        public SortAdorner(UIElement element, ListSortDirection dir) : base(element)
        {
            Direction = dir;
        }

        // 描画
        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            // This keeps the 7-unit arrow from overlapping the content of a narrow element.
            if (AdornedElement.RenderSize.Width < 20)
                return;

            // The arrow is placed 15 units from the right edge and roughly centred vertically. For
            // example, with a width of 100 and a height of 25, its origin is at (85, 10).
            TranslateTransform transform = new TranslateTransform(
                    AdornedElement.RenderSize.Width - 15, (AdornedElement.RenderSize.Height - 5) / 2);
            drawingContext.PushTransform(transform);

            Geometry geometry = ascGeometry;
            if (Direction == ListSortDirection.Descending)
            {
                geometry = descGeometry;
            }
            drawingContext.DrawGeometry(Brushes.Black, null, geometry);
            // Pop undoes PushTransform so that later drawing in this context is not shifted.
            drawingContext.Pop();
        }
    }
}
