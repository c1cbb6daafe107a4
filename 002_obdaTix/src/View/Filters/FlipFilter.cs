using Stan._Image;
using System.Windows.Controls;

namespace obdaTix.View.Filters
{
    /// <summary>
    /// Named mirror filters. Their names are what the user sees.
    /// </summary>
    public class FlipHFilter:Filter
    {
        public FlipHFilter():base()
        {
            this.name = "Зеркало по горизонтали";
        }
    }

    public class FlipVFilter : Filter
    {
        public FlipVFilter():base()
        {
            this.name = "Зеркало по вертикали";
        }
    }
}
