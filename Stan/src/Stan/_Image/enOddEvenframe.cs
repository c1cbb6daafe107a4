using System.Drawing.Imaging;
using Microsoft.Win32.SafeHandles;

namespace Stan._Image
{
  /// <summary>
  /// Нечетный или четный кадр
  /// </summary>
  public enum enOddEvenframe { enSingleFrame, enOdd, enEven};

  /// <summary>
  /// Implementers report whether they hold colour data.
  /// </summary>
  public interface IImage
  {
    bool isColorImage();
  }
}
