using System.Windows.Forms;

namespace com.quavanex.alsavel.codegen.Infra.Interfaces
{
  /// <summary>
  /// Base of the package's dialogs.
  /// </summary>
  public class VSDDialog : Form
  {
  }
}
