/*
 * Exposes _ImageDataI32 under the non-generic name _ImageData, adding a public parameterless
 * constructor.
 */
using System;
using System.Drawing.Imaging;

namespace Stan._Image
{
    [Serializable]
    public class _ImageData: _ImageDataI32
    {
        /// <summary>
        /// The base constructor sets nothing, so data stays null and the sizes stay zero until a
        /// caller fills them.
        /// </summary>
        public _ImageData() { }
    }
}
