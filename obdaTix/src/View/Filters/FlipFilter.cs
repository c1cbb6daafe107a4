/*
 * Two filters that mirror a frame in place, horizontally or vertically, on gray or colour 16-bit
 * data; any other image type is left unchanged. Both treat the data as hig rows of wid consecutive
 * elements.
 */
using Stan._Image;
using System.Windows.Controls;

namespace obdaTix.View.Filters
{
    public class FlipHFilter:Filter
    {
        public FlipHFilter():base()
        {
            this.name = "Зеркало по горизонтали";
        }

        /// <summary>
        /// Отражает кадр слева направо, на месте.
        /// </summary>
        public override void ProcessFilter(IImage data, object parametr = null, int parametr1 = 0)
        {
            if (data is _Image16G g) Mirror(g.data, g.wid, g.hig);
            else if (data is _Image16C c) Mirror(c.data, c.wid, c.hig);
        }

        private static void Mirror<T>(T[] d, int wid, int hig)
        {
            // Reverses each row in place, so a row 1 2 3 4 becomes 4 3 2 1.
            for (int y = 0; y < hig; y++)
                System.Array.Reverse(d, y * wid, wid);
        }
    }

    public class FlipVFilter : Filter
    {
        public FlipVFilter():base()
        {
            this.name = "Зеркало по вертикали";
        }

        /// <summary>
        /// Отражает кадр сверху вниз, на месте.
        /// </summary>
        public override void ProcessFilter(IImage data, object parametr = null, int parametr1 = 0)
        {
            if (data is _Image16G g) Mirror(g.data, g.wid, g.hig);
            else if (data is _Image16C c) Mirror(c.data, c.wid, c.hig);
        }

        private static void Mirror<T>(T[] d, int wid, int hig)
        {
            T[] row = new T[wid];
            // Swaps rows from the ends inward through one spare row. With hig 5, rows 0 and 4
            // swap, rows 1 and 3 swap, and row 2 stays; hig 1 does nothing.
            for (int top = 0, bottom = hig - 1; top < bottom; top++, bottom--)
            {
                System.Array.Copy(d, top * wid, row, 0, wid);
                System.Array.Copy(d, bottom * wid, d, top * wid, wid);
                System.Array.Copy(row, 0, d, bottom * wid, wid);
            }
        }
    }
}
