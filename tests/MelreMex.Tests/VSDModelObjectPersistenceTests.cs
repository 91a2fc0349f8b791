/*
 * Checks that a VSDModelObject tree survives a Serialize then Deserialize round trip: attributes,
 * nested properties and special characters come back intact, unknown names read as null, and
 * setting a name twice keeps only the last value.
 */
using com.quavanex.alsavel.codegen.Infra.Interfaces.ComponentModel;
using Xunit;

namespace com.quavanex.alsavel.codegen.Infra.Tests
{
  public class VSDModelObjectPersistenceTests
  {
    [Fact]
    public void TreeIsWrittenAndReadBackAsTheSameTree()
    {
      VSDModelObject vRoot = new VSDModelObject(VSDModelObjectType.Element);
      vRoot.SetAttribute("ExtensionName", "IDD");
      VSDModelObject vContent = new VSDModelObject(VSDModelObjectType.Element);
      // The value holds <, & and quotes, so the round trip also proves that they are escaped on
      // writing and restored on reading.
      vContent.SetAttribute("Title", "a < b & \"c\"");
      VSDModelObject vChild = new VSDModelObject(VSDModelObjectType.Element);
      vChild.SetAttribute("Id", "7");
      vContent.SetProperty("Child", vChild);
      vRoot.SetProperty("Content", vContent);

      string vXml = VSDModelObjectPersistence.Serialize(vRoot);
      VSDModelObject vRead = VSDModelObjectPersistence.Deserialize(vXml);

      Assert.Equal("IDD", vRead.GetAttribute("ExtensionName"));
      Assert.Null(vRead.GetAttribute("Missing"));
      Assert.Null(vRead.GetProperty("Missing"));
      Assert.Equal("a < b & \"c\"", vRead.GetProperty("Content").GetAttribute("Title"));
      Assert.Equal("7", vRead.GetProperty("Content").GetProperty("Child").GetAttribute("Id"));
      // Serializing the read tree must give the same text, so the round trip neither loses nor
      // adds anything.
      Assert.Equal(vXml, VSDModelObjectPersistence.Serialize(vRead));
    }

    [Fact]
    public void SettingANameAgainReplacesItsValue()
    {
      VSDModelObject vNode = new VSDModelObject(VSDModelObjectType.Element);
      vNode.SetAttribute("A", "1");
      vNode.SetAttribute("B", "2");
      // Setting A again must replace its value instead of adding a second A, and B, set in
      // between, must keep its value.
      vNode.SetAttribute("A", "3");

      VSDModelObject vRead = VSDModelObjectPersistence.Deserialize(VSDModelObjectPersistence.Serialize(vNode));

      Assert.Equal("3", vRead.GetAttribute("A"));
      Assert.Equal("2", vRead.GetAttribute("B"));
    }
  }
}
