using Stan._Image;

namespace obdaTix.View.Filters
{
    /// <summary>
    /// Digital gain: every sample, every channel of a colour frame, is multiplied by parametr1
    /// and clamped at maxValue. The name is what the user sees.
    /// </summary>
    public class GainFilter:Filter
    {
        public GainFilter():base()
        {
            this.name = "Цифровое усиление";
        }

        public override void ProcessFilter(IImage data, object parametr = null, int parametr1 = 0)
        {
            if (data is _Image16G g)
                for (int i = 0; i < g.Len; i++)
                    g.data[i] = Gain(g.data[i], parametr1);
            else if (data is _Image16C c)
                for (int i = 0; i < c.Len; i++)
                {
                    c.data[i].red = Gain(c.data[i].red, parametr1);
                    c.data[i].green = Gain(c.data[i].green, parametr1);
                    c.data[i].blue = Gain(c.data[i].blue, parametr1);
                }
        }

        private static ushort Gain(ushort value, int gain)
        {
            return (ushort)System.Math.Min(maxValue, value * gain);
        }
    }
}
