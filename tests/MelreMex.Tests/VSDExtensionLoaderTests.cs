/*
 * VSDExtensionLoaderTests loads the extension factories from the package assembly's folder and
 * checks lookup by node id, the null result for a folder with no extension, the search over
 * absolute PATH entries, and the header a saved document carries. VSDExtensionChooserTests shows a
 * real chooser form and drives it through its named controls. It checks which buttons are enabled,
 * what Finish returns with and without a wizard page, Back to the list, and Cancel.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using com.quavanex.alsavel.codegen.Infra.Interfaces;
using com.quavanex.alsavel.codegen.Infra.Interfaces.ComponentModel;
using Xunit;

namespace com.quavanex.alsavel.codegen.Infra.Tests
{
  public class VSDExtensionLoaderTests
  {
    // The stand-in extension is copied beside the package.
    private static readonly string _extensionFolder = Path.GetDirectoryName(typeof(VSDExtensionLoader).Assembly.Location);

    private static VSDIExtensionFactory[] LoadFactories()
    {
      return new VSDExtensionLoader(_extensionFolder).ExtensionsDefinitions;
    }

    [Fact]
    public void LoaderFindsEveryFactoryOfTheExtensionByItsNodeId()
    {
      VSDExtensionLoader vLoader = new VSDExtensionLoader(_extensionFolder);

      // Two factories: exactly one of them also implements VSDIExtensionFactory2 and so has a
      // creation wizard.
      Assert.Equal(2, vLoader.ExtensionsDefinitions.Length);
      Assert.Single(vLoader.ExtensionsDefinitions.OfType<VSDIExtensionFactory2>());
      foreach (VSDIExtensionFactory vFactory in vLoader.ExtensionsDefinitions)
      {
        // Same, not Equal: lookup returns the loaded instance itself.
        Assert.Same(vFactory, vLoader.GetExtensionFromName(vFactory.GetXMLNodeId()));
      }
      Assert.Null(vLoader.GetExtensionFromName("Unknown"));
    }

    [Fact]
    public void LoaderOverAFolderWithoutTheExtensionHasNoDefinitions()
    {
      string vFolder = Path.Combine(Path.GetTempPath(), "vsdext" + Guid.NewGuid().ToString("N"));
      Directory.CreateDirectory(vFolder);
      try
      {
        // No extension means a null array, not an empty one.
        Assert.Null(new VSDExtensionLoader(vFolder).ExtensionsDefinitions);
      }
      finally
      {
        Directory.Delete(vFolder);
      }
    }

    [Fact]
    public void LoaderSearchesAbsolutePathEntriesOnly()
    {
      string vFolder = Path.Combine(Path.GetTempPath(), "vsdext" + Guid.NewGuid().ToString("N"));
      Directory.CreateDirectory(vFolder);
      string vPath = Environment.GetEnvironmentVariable("PATH");
      // PATH and the current folder belong to the whole process, so both are put back in finally.
      string vCurrent = Environment.CurrentDirectory;
      try
      {
        // The extension stands in the current folder, which only the relative entry names.
        Environment.CurrentDirectory = _extensionFolder;
        // With only an empty and a relative entry on PATH, the loader finds nothing.
        Environment.SetEnvironmentVariable("PATH", ";.");
        Assert.Null(new VSDExtensionLoader(vFolder).ExtensionsDefinitions);

        Environment.SetEnvironmentVariable("PATH", _extensionFolder);
        // The same empty folder with the absolute extension folder on PATH yields both factories.
        Assert.Equal(2, new VSDExtensionLoader(vFolder).ExtensionsDefinitions.Length);
      }
      finally
      {
        Environment.SetEnvironmentVariable("PATH", vPath);
        Environment.CurrentDirectory = vCurrent;
        Directory.Delete(vFolder);
      }
    }

    [Fact]
    public void SavedDocumentCarriesTheFactoryHeaderAndItsContent()
    {
      VSDIExtensionFactory vFactory = LoadFactories()[0];
      VSDModelObject vContent = new VSDModelObject(VSDModelObjectType.Element);
      vContent.SetAttribute("Title", "Main");

      // A round trip: the saved document is read back to check its header attributes and the
      // content nested under Content.
      VSDModelObject vRead = VSDModelObjectPersistence.Deserialize(VSDFileHandler.SaveDocument(vFactory, vContent));

      Assert.Equal(vFactory.GetXMLNodeId(), vRead.GetAttribute("ExtensionName"));
      Assert.Equal("1.0", vRead.GetAttribute("EngineVersion"));
      Assert.Equal("Main", vRead.GetProperty("Content").GetAttribute("Title"));
    }
  }

  public class VSDExtensionChooserTests : IDisposable
  {
    private VSDIExtensionFactory[] _factories = new VSDExtensionLoader(Path.GetDirectoryName(typeof(VSDExtensionLoader).Assembly.Location)).ExtensionsDefinitions;
    private VSDExtensionChooser _chooser;

    public VSDExtensionChooserTests()
    {
      _chooser = new VSDExtensionChooser(_factories);
      _chooser.Show();
      // Show creates the form's controls and DoEvents handles pending messages, so Enabled and
      // Visible read as the form shows them.
      Application.DoEvents();
    }

    public void Dispose()
    {
      _chooser.Dispose();
    }

    private T Find<T>(string iName) where T : Control
    {
      return (T)_chooser.Controls.Find(iName, true).Single();
    }

    private void Select(VSDIExtensionFactory iFactory)
    {
      ListView vList = Find<ListView>("_extensionsList");
      // Items hold their factory in Tag, and == here compares references.
      vList.Items.Cast<ListViewItem>().Single(vItem => vItem.Tag == iFactory).Selected = true;
      Application.DoEvents();
    }

    private void Click(string iButtonName)
    {
      Find<Button>(iButtonName).PerformClick();
      Application.DoEvents();
    }

    [Fact]
    public void PlainExtensionIsChosenWithFinish()
    {
      // Before any selection, the first loaded factory is the selected one.
      Assert.Same(_factories[0], _chooser.SelectedExtension);
      VSDIExtensionFactory vPlain = _factories.Single(vFactory => !(vFactory is VSDIExtensionFactory2));
      Select(vPlain);
      Assert.False(Find<Button>("_nextBtn").Enabled);

      Click("_finishBtn");

      Assert.Equal(VSDWizardResult.Finish, _chooser.WizardResult);
      Assert.Same(vPlain, _chooser.SelectedExtension);
      Assert.Null(_chooser.ExtensionWizardData);
    }

    [Fact]
    public void WizardPageGivesTheTypedNameOnFinish()
    {
      Select(_factories.OfType<VSDIExtensionFactory2>().Single());
      Assert.True(Find<Button>("_nextBtn").Enabled);
      Assert.False(Find<Button>("_finishBtn").Enabled);

      Click("_nextBtn");
      // Finish waits for a name: typing raises FinishStateChanged, and CanFinish turns true once
      // the text is not empty.
      Assert.False(Find<Button>("_finishBtn").Enabled);
      Find<TextBox>("_nameBox").Text = "MyDialog";
      Click("_finishBtn");

      Assert.Equal(VSDWizardResult.Finish, _chooser.WizardResult);
      Assert.Equal("MyDialog", _chooser.ExtensionWizardData);
    }

    [Fact]
    public void BackFromTheWizardPageShowsTheListAgain()
    {
      Select(_factories.OfType<VSDIExtensionFactory2>().Single());
      Click("_nextBtn");
      Find<TextBox>("_nameBox").Text = "MyDialog";

      Click("_previousBtn");

      Assert.True(Find<ListView>("_extensionsList").Visible);
      // The wizard page, name box included, is taken off the form.
      Assert.Empty(_chooser.Controls.Find("_nameBox", true));
      // The list's extension has a wizard again: Next, not Finish.
      Assert.True(Find<Button>("_nextBtn").Enabled);
      Assert.False(Find<Button>("_finishBtn").Enabled);
    }

    [Fact]
    public void CancelGivesCancel()
    {
      Click("buttonCancel");

      Assert.Equal(VSDWizardResult.Cancel, _chooser.WizardResult);
    }
  }
}
