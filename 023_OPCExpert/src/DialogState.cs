/*
 * Shows the held folder dialog modally and stores its result.
 */
using System.Windows.Forms;

namespace OPCExpert
{
   public  class DialogState 
 {
  public DialogResult result;
  public FolderBrowserDialog dialog;
  public void ThreadProcShowDialog()
  {
     // Blocks until closed; dialog must be set first.
     result = dialog.ShowDialog();
  }
     
 }
}
