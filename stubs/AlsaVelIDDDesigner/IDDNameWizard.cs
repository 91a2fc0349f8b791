// Stand-in for the IDD designer extension AlsaVelIDDDesigner.dll, an outside product that cannot
// be had here. It holds only what the package calls.
using System;
using System.Windows.Forms;
using com.quavanex.alsavel.codegen.Infra.Interfaces;

namespace AlsaVelIDDDesigner
{
  /// <summary>
  /// One page with a name field: there is no next page, and Finish is allowed once a name is typed.
  /// </summary>
  internal class IDDNameWizard : VSDIExtensionWizard
  {
    private TextBox _nameBox = new TextBox();

    public IDDNameWizard()
    {
      _nameBox.Name = "_nameBox";
      _nameBox.Dock = DockStyle.Top;
      _nameBox.TextChanged += new EventHandler(_nameBox_TextChanged);
    }

    private void _nameBox_TextChanged(object sender, EventArgs e)
    {
      if (FinishStateChanged != null)
        FinishStateChanged(this, EventArgs.Empty);
    }

    public void GetWizardContent(Panel iPanel)
    {
      Label vLabel = new Label();
      vLabel.Text = "Name:";
      vLabel.Dock = DockStyle.Top;
      iPanel.Controls.Add(_nameBox);
      iPanel.Controls.Add(vLabel);
    }

    public bool CanGoNext
    {
      get { return false; }
    }

    public bool CanFinish
    {
      get { return _nameBox.Text.Length > 0; }
    }

    public event EventHandler NextStateChanged;
    public event EventHandler FinishStateChanged;

    public void NextClicked()
    {
    }

    /// <summary>
    /// True: the chooser shows its list again.
    /// </summary>
    public bool BackClicked()
    {
      return true;
    }

    public object FinishClicked()
    {
      return _nameBox.Text;
    }

    public void CancelClicked()
    {
    }
  }
}
