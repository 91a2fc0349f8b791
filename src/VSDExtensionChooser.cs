/*
 * Lets the user pick one extension factory from a large-icon list and, when the chosen factory is
 * a VSDIExtensionFactory2 that supplies a wizard, step through that wizard's pages in the same
 * content panel. Selection changes, button clicks and the wizard's state events keep Next and
 * Finish enabled in step with the current page. Callers read WizardResult, SelectedExtension,
 * UseExtendedMode and ExtensionWizardData after the form closes; any handler exception goes to
 * ThrowFailure, which reports it, sets Cancel and closes.
 */
using System ;
using System.Windows.Forms;
using System.Drawing;

using Microsoft.VisualStudio.Shell.Interop ;
using com.quavanex.alsavel.codegen.Infra.Interfaces ;

namespace com.quavanex.alsavel.codegen.Infra
{
  //==================================================
  // Extension chooser
  // Allows the user to choose the extention he want to use
  // Asks the user for a name in whic module to add
  //==================================================
  internal class VSDExtensionChooser : VSDDialog, VSDIMessaging
  {
    #region Public Interface

      /// <summary>
      /// True when the chosen factory is a VSDIExtensionFactory2 whose GetWizard returned a wizard;
      /// recomputed on each selection change.
      /// </summary>
      public bool           UseExtendedMode {
      get {
        return _useExtendedMode ;
      }
    }
    public VSDWizardResult   WizardResult {
      get {
        return _wizardResult ;
      }
    }
    public VSDIExtensionFactory SelectedExtension {
      get {
        return _selectedExtension ;
      }
    }
    /// <summary>
    /// Object returned by the wizard's FinishClicked; stays null in plain mode, and a null from the
    /// wizard turns Finish into a failure.
    /// </summary>
    public object           ExtensionWizardData {
      get {
        return _extensionWizardData ;
      }
    }
    #endregion Public Interface

    #region Private Attributes
    private VSDIExtensionFactory[]      _extensionsDef         = null ;
    private bool                        _useExtendedMode       = false ;
    /// <summary>
    /// Closing the form by any path other than Finish, Cancel or a failure leaves this at Previous.
    /// </summary>
    private VSDWizardResult             _wizardResult          = VSDWizardResult.Previous ;
    private VSDIExtensionFactory        _selectedExtension     = null ;
    private VSDIExtensionWizard         _extensionWizard       = null ;
    private Object                      _extensionWizardData   = null ;
    private VSDServiceProvider          _serviceProvider       = null ;

    private System.Windows.Forms.ListView _extensionsList;
    private System.Windows.Forms.Button buttonCancel;
    private System.Windows.Forms.Button _finishBtn;
    private System.Windows.Forms.Button _nextBtn;
    private System.Windows.Forms.Button _previousBtn;
    private System.Windows.Forms.Panel _wizardContentPanel;
    #endregion Private Attributes

    #region Constructor
    /// <summary>
    /// iExtensionFactories must not be null, since InitExtensionsDef reads its Length; with an
    /// empty array both Next and Finish end up disabled once the form is shown.
    /// </summary>
    public VSDExtensionChooser(VSDIExtensionFactory[] iExtensionFactories)
    {
      _extensionsDef = iExtensionFactories;
      InitializeComponent();
      Text = VSDGlobalResourceHandler.GetMessage("VSDPlatformMsg", "CreationWizardTitle");

      // This provider is handed to each GetWizard call, giving the wizard this dialog as
      // VSDIMessaging, so it can end the dialog through ThrowFailure or ThrowError, plus the
      // package's custo switcher service.
      _serviceProvider = new VSDServiceProvider();
      _serviceProvider.AddService(typeof(VSDIMessaging), this);
      _serviceProvider.AddService(typeof(VSDICustoSwitcherService), VSDPackage.CustoSwitcherService);

      _selectedExtension = null;
      _extensionWizard = null;
      _extensionWizardData = null;

      this.Shown += new System.EventHandler(DocumentChooser_Shown);
      _extensionsList.SelectedIndexChanged += new System.EventHandler(extensionsList_SelectedIndexChanged);
      InitExtensionsDef();
      // Selecting the first item in InitExtensionsDef already ran the selection handler; Next is
      // forced off here and DocumentChooser_Shown recomputes both buttons when the form appears.
      _nextBtn.Enabled = false;
      _wizardResult = VSDWizardResult.Previous;
    }
    #endregion Constructor

    #region GUI Management
    //==================================================
    // Callbacks
    //==================================================
    private void extensionsList_SelectedIndexChanged(object sender, EventArgs e)
    {
      try
      {
        if (_extensionsList.SelectedIndices == null || _extensionsList.SelectedIndices.Count <= 0)
        {
          _selectedExtension = null;
          _finishBtn.Enabled = false;
          _nextBtn.Enabled = false;
          return;
        }
        _selectedExtension = (VSDIExtensionFactory)_extensionsList.SelectedItems[0].Tag;

        VSDIExtensionFactory2 selectedExtensionExt = _selectedExtension as VSDIExtensionFactory2;
        _useExtendedMode = false;
        if (selectedExtensionExt != null)
        {
          // This wizard is only a probe for extended mode and is discarded; _nextBtn_Click asks
          // the factory again for the instance it uses.
          VSDIExtensionWizard extensionWizard = selectedExtensionExt.GetWizard(_serviceProvider);
          if (extensionWizard != null)
          {
            _useExtendedMode = true;
          }
        }
        if (_useExtendedMode)
        {
          _finishBtn.Enabled = false;
          _nextBtn.Enabled = true;
        }
        else
        {
          _finishBtn.Enabled = true;
          _nextBtn.Enabled = false;
        }
      }
      catch (Exception ex)
      {
        ThrowFailure(ex);
      }
    }
    private void DocumentChooser_Shown(object sender, EventArgs e)
    {
      // Reruns the selection logic once the form is visible, so the buttons match the item
      // preselected in InitExtensionsDef.
      extensionsList_SelectedIndexChanged(sender, e);
    }
    //==================================================
    // Private methods
    //==================================================
    private void InitExtensionsDef()
    {
      // Let's nope that it's fail safe
      if (_extensionsDef.Length <= 0) return;

      // Cannot fail
      ImageList imageList = new ImageList();
      imageList.ImageSize = new Size(64, 64);
      imageList.ColorDepth = ColorDepth.Depth24Bit;

      // iImage follows the image count, so the n-th item shows the n-th icon; Tag keeps the
      // factory that the selection handler reads back.
      int iImage = 0;
      foreach (VSDIExtensionFactory extension in _extensionsDef)
      {
        imageList.Images.Add(extension.Icon);
        ListViewItem newItem = new ListViewItem(extension.ExtensionName, iImage);

        newItem.Tag = extension;
        _extensionsList.Items.Add(newItem);
        iImage++;
      }
      _extensionsList.LargeImageList = imageList;
      _extensionsList.View = View.LargeIcon;
      _extensionsList.MultiSelect = false;
      _extensionsList.Items[0].Selected = true;
    }
    private void _previousBtn_Click(object sender, EventArgs e)
    {
      try
      {
        // On the chooser page Previous closes the dialog with the Previous result; inside a
        // wizard, BackClicked returning true makes the dialog drop the wizard and put the list
        // back.
        if (_extensionWizard == null)
        {
          _wizardResult = VSDWizardResult.Previous;
          Close();
        }
        else if (_extensionWizard.BackClicked())
        {
          _wizardContentPanel.Controls.Clear();
          _extensionWizard = null;
          _wizardContentPanel.Controls.Add(_extensionsList);
          // Next and Finish follow the list's selection again, no longer the wizard page.
          extensionsList_SelectedIndexChanged(sender, e);
        }
      }
      catch (Exception ex)
      {
        ThrowFailure(ex);
      }
    }
    private void _nextBtn_Click(object sender, EventArgs e)
    {
      try
      {
        // The first Next click creates the wizard and swaps it into the panel; later clicks go to
        // the wizard's NextClicked, which handles its own pages.
        if (_extensionWizard == null && _selectedExtension != null)
        {
          VSDIExtensionFactory2 extensionEx = _selectedExtension as VSDIExtensionFactory2;
          _extensionWizard = extensionEx.GetWizard(_serviceProvider);

          _wizardContentPanel.Controls.Clear();
          // The wizard fills the cleared panel with its own controls; the list stays out of the
          // panel until Previous restores it.
          _extensionWizard.GetWizardContent(_wizardContentPanel);

          _nextBtn.Enabled = _extensionWizard.CanGoNext;
          _finishBtn.Enabled = _extensionWizard.CanFinish;

          _extensionWizard.NextStateChanged += new System.EventHandler(_extensionWizard_NextStateChanged);
          _extensionWizard.FinishStateChanged += new System.EventHandler(_extensionWizard_FinishStateChanged);
        }
        else
        {
          _extensionWizard.NextClicked();
        }
      }
      catch (Exception ex)
      {
        ThrowFailure(ex);
      }
    }

    private void _finishBtn_Click(object sender, EventArgs e)
    {
      try
      {
        // Set before the wizard is asked; if its FinishClicked throws or returns null,
        // ThrowFailure replaces Finish with Cancel.
        _wizardResult = VSDWizardResult.Finish;
        if (_extensionWizard != null)
        {
          _extensionWizardData = _extensionWizard.FinishClicked();
          if (_extensionWizardData == null) throw new VSDErrorException(VSDGlobalResourceHandler.GetMessage("VSDPlatformMsg", "InvalidModuleResources"));
        }
        Close();
      }
      catch (Exception ex)
      {
        ThrowFailure(ex);
      }
    }
    private void buttonCancel_Click(object sender, EventArgs e)
    {
      try
      {
        // Returning nothing
        if (_extensionWizard != null) _extensionWizard.CancelClicked();
        _wizardResult = VSDWizardResult.Cancel;
        Close();
      }
      catch (Exception ex)
      {
        ThrowFailure(ex);
      }
    }
    private void _extensionWizard_FinishStateChanged(object sender, EventArgs e)
    {
      _finishBtn.Enabled = _extensionWizard.CanFinish;
    }

    private void _extensionWizard_NextStateChanged(object sender, EventArgs e)
    {
      _nextBtn.Enabled = _extensionWizard.CanGoNext;
    }

    /// <summary>
    /// Public as part of VSDIMessaging, so a wizard reached through the service provider can also
    /// report an exception and end the dialog with Cancel.
    /// </summary>
    public void ThrowFailure(Exception ex)
    {
      VSDMessaging.ShowFailureMessage(ex);
      _wizardResult = VSDWizardResult.Cancel;
      Close();
    }

    public void ThrowError(string iMessage)
    {
      VSDMessaging.ShowErrorMessage(iMessage);
      _wizardResult = VSDWizardResult.Cancel;
      Close();
    }
    #endregion GUI Management

    /// <summary>
    /// Code generation with whidget designer component
    /// </summary>
    private void InitializeComponent()
    {
      this._extensionsList = new System.Windows.Forms.ListView();
      this.buttonCancel = new System.Windows.Forms.Button();
      this._finishBtn = new System.Windows.Forms.Button();
      this._nextBtn = new System.Windows.Forms.Button();
      this._previousBtn = new System.Windows.Forms.Button();
      this._wizardContentPanel = new System.Windows.Forms.Panel();
      this._wizardContentPanel.SuspendLayout();
      this.SuspendLayout();
      // 
      // _extensionsList
      // 
      this._extensionsList.Dock = System.Windows.Forms.DockStyle.Fill;
      this._extensionsList.HideSelection = false;
      this._extensionsList.Location = new System.Drawing.Point(0, 0);
      this._extensionsList.MultiSelect = false;
      this._extensionsList.Name = "_extensionsList";
      this._extensionsList.Size = new System.Drawing.Size(499, 188);
      this._extensionsList.TabIndex = 0;
      this._extensionsList.UseCompatibleStateImageBehavior = false;
      // 
      // buttonCancel
      // 
      this.buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
      this.buttonCancel.Location = new System.Drawing.Point(414, 195);
      this.buttonCancel.Name = "buttonCancel";
      this.buttonCancel.Size = new System.Drawing.Size(75, 23);
      this.buttonCancel.TabIndex = 2;
      this.buttonCancel.Text = "Cancel";
      this.buttonCancel.UseVisualStyleBackColor = true;
      this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
      // 
      // _finishBtn
      // 
      this._finishBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
      this._finishBtn.Location = new System.Drawing.Point(333, 195);
      this._finishBtn.Name = "_finishBtn";
      this._finishBtn.Size = new System.Drawing.Size(75, 23);
      this._finishBtn.TabIndex = 2;
      this._finishBtn.Text = "Finish";
      this._finishBtn.UseVisualStyleBackColor = true;
      this._finishBtn.Click += new System.EventHandler(this._finishBtn_Click);
      // 
      // _nextBtn
      // 
      this._nextBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
      this._nextBtn.Location = new System.Drawing.Point(252, 195);
      this._nextBtn.Name = "_nextBtn";
      this._nextBtn.Size = new System.Drawing.Size(75, 23);
      this._nextBtn.TabIndex = 2;
      this._nextBtn.Text = "Next >";
      this._nextBtn.UseVisualStyleBackColor = true;
      this._nextBtn.Click += new System.EventHandler(this._nextBtn_Click);
      // 
      // _previousBtn
      // 
      this._previousBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
      this._previousBtn.Location = new System.Drawing.Point(171, 195);
      this._previousBtn.Name = "_previousBtn";
      this._previousBtn.Size = new System.Drawing.Size(75, 23);
      this._previousBtn.TabIndex = 2;
      this._previousBtn.Text = "< Previous";
      this._previousBtn.UseVisualStyleBackColor = true;
      this._previousBtn.Click += new System.EventHandler(this._previousBtn_Click);
      // 
      // _wizardContentPanel
      // 
      this._wizardContentPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                  | System.Windows.Forms.AnchorStyles.Left)
                  | System.Windows.Forms.AnchorStyles.Right)));
      this._wizardContentPanel.Controls.Add(this._extensionsList);
      this._wizardContentPanel.Location = new System.Drawing.Point(1, 1);
      this._wizardContentPanel.Name = "_wizardContentPanel";
      this._wizardContentPanel.Size = new System.Drawing.Size(499, 188);
      this._wizardContentPanel.TabIndex = 3;
      // 
      // VSDExtensionChooser
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.CancelButton = this.buttonCancel;
      this.ClientSize = new System.Drawing.Size(501, 226);
      this.Controls.Add(this._wizardContentPanel);
      this.Controls.Add(this._previousBtn);
      this.Controls.Add(this._nextBtn);
      this.Controls.Add(this._finishBtn);
      this.Controls.Add(this.buttonCancel);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "VSDExtensionChooser";
      this.ShowIcon = false;
      this.Text = "";
      this._wizardContentPanel.ResumeLayout(false);
      this.ResumeLayout(false);

    }
  }
}
