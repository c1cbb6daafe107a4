/*
 * Two private static helpers switch off, or restore, the WinForms check against cross-thread
 * control access.
 */
using System.Windows.Forms;

namespace Stan.SSystem
{
  class System
  {

    static void EnableCrossThreadCalls()
    {
      Control.CheckForIllegalCrossThreadCalls = false;
    }
    static void DisableCrossThreadCalls()
    {
      Control.CheckForIllegalCrossThreadCalls = true;
    }

  }

}
