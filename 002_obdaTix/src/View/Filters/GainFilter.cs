using Stan._Image;

namespace obdaTix.View.Filters
{
    /// <summary>
    /// Named filter with no processing of its own here. The name is what the user sees.
    /// </summary>
    public class GainFilter:Filter
    {
        public GainFilter():base()
        {
            this.name = "Цифровое усиление";
        }
    }
}
