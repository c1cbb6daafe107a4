/*
 * Names five gradient modes: two vertical, two horizontal, one diagonal.
 */
using System.Windows.Forms;

namespace Stan.Controls
{
public enum GradientMode { Vertical, VerticalCenter, Horizontal, HorizontalCenter, Diagonal }

}
