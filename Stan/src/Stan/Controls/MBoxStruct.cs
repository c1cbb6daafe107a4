/*
 * Pairs a MessageBox object, built from the given text, title, parent and number, with the time it
 * was created and that number.
 */
using System;
using System.Windows.Forms;

namespace Stan.Controls
{
  public struct MBoxStruct
  {
    public MessageBox mb;
    public DateTime messBoxStart;
    public int num;

    public MBoxStruct(string text, string title, Form parent, int number = -1)
    {
      messBoxStart = DateTime.Now;
      mb = new MessageBox(text, title, parent, number);
      this.num = number;
    }

    /// <summary>
    /// As a struct, only this copy's mb becomes null; other copies of the value still refer to the
    /// closed box.
    /// </summary>
    public void Close()
    {
      mb.Close();
      mb = null;
    }

    public void SetLocation(int num)
    {
      if (num != -1)
      {
        mb.SetLocation(num);
        SetNum(num);
      }
    }

    public void SetNum(int num)
    {
      this.num = num;
    }

  }
}
