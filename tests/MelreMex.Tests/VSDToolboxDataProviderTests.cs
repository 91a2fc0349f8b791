/*
 * Checks that VSDToolboxDataProvider accepts an OleDataObject holding a VSDDataObject stored under
 * its own type, reports the item's Name as both its text and its ID, and answers S_FALSE for a
 * data object without that entry.
 */
using com.quavanex.alsavel.codegen.Infra.Interfaces;
using com.quavanex.alsavel.codegen.Infra.Tools;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Xunit;

namespace com.quavanex.alsavel.codegen.Infra.Tests
{
  public class VSDToolboxDataProviderTests
  {
    [Fact]
    public void ItemsStoredAsTheControllerStoresThemAreKnownByTheProvider()
    {
      VSDToolboxItem vItem = new VSDToolboxItem { Name = "Button", Data = new VSDDataObject() };
      // Tag links the data object back to its item, the only place where the name "Button" is
      // held.
      vItem.Data.Tag = vItem;
      // As VSDToolboxController.InsertToolboxElements stores an item.
      OleDataObject vData = new OleDataObject();
      vData.SetData(typeof(VSDDataObject), vItem.Data);
      VSDToolboxDataProvider vProvider = new VSDToolboxDataProvider();
      // GetItemInfo fills the caller's array, and one slot is enough for a single item.
      TBXITEMINFO[] vInfo = new TBXITEMINFO[1];
      string vId;

      Assert.Equal(VSConstants.S_OK, vProvider.IsSupported(vData));
      Assert.Equal(VSConstants.S_OK, vProvider.GetItemInfo(vData, vInfo));
      Assert.Equal("Button", vInfo[0].bstrText);
      vProvider.GetItemID(vData, out vId);
      Assert.Equal("Button", vId);
      // An empty OleDataObject has no VSDDataObject entry, so it is not supported.
      Assert.Equal(VSConstants.S_FALSE, vProvider.IsSupported(new OleDataObject()));
    }
  }
}
