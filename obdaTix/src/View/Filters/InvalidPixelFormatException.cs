/*
 * Exception that shows a message box naming the unsupported pixel format as soon as it is
 * constructed.
 */
using System;
using System.Windows;

namespace obdaTix.View.Filters
{
    public class InvalidPixelFormatException : Exception
    {
        public InvalidPixelFormatException( System.Drawing.Imaging.PixelFormat invalid) : base() {
            MessageBox.Show("Непонятный PixelFormat " + invalid.ToString(), "Операция прекращена");
        }    
    }
}
