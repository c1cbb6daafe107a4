namespace Stan._Image
{
    /// <summary>
    /// Цветной пиксель: каналы красный, зелёный, синий по ushort, именно в этом порядке
    /// (_Image16C копирует его как три ushort подряд).
    /// </summary>
    public struct RGBPixel
    {
        public ushort red;
        public ushort green;
        public ushort blue;
    }
}
