using System;
using System.Windows.Forms;

namespace com.quavanex.alsavel.codegen.Infra.Interfaces
{
  /// <summary>
  /// The pages an extension shows inside the creation dialog.
  /// </summary>
  public interface VSDIExtensionWizard
  {
    /// <summary>
    /// Puts the current page into the panel.
    /// </summary>
    void GetWizardContent(Panel iPanel);
    bool CanGoNext { get; }
    bool CanFinish { get; }
    event EventHandler NextStateChanged;
    event EventHandler FinishStateChanged;
    void NextClicked();

    /// <summary>
    /// True when the dialog goes back to its list of extensions.
    /// </summary>
    bool BackClicked();

    /// <summary>
    /// The data the wizard gathered.
    /// </summary>
    object FinishClicked();
    void CancelClicked();
  }
}
