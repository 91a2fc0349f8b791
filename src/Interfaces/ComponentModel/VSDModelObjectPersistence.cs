using System.Collections.Generic;
using System.Xml.Linq;

namespace com.quavanex.alsavel.codegen.Infra.Interfaces.ComponentModel
{
  /// <summary>
  /// Writes a model tree as XML and reads it back: a node is an element whose attributes are the
  /// node's attributes and whose child elements are its properties, named by property name.
  /// </summary>
  public static class VSDModelObjectPersistence
  {
    private const string _rootName = "VSDModel";

    public static string Serialize(VSDModelObject iRoot)
    {
      return ToElement(_rootName, iRoot).ToString();
    }

    /// <summary>
    /// The root element's own name is not kept.
    /// </summary>
    public static VSDModelObject Deserialize(string iCode)
    {
      return FromElement(XElement.Parse(iCode));
    }

    #region Private
    private static XElement ToElement(string iName, VSDModelObject iNode)
    {
      XElement vElement = new XElement(iName);
      foreach (KeyValuePair<string, string> vAttribute in iNode.Attributes)
      {
        vElement.SetAttributeValue(vAttribute.Key, vAttribute.Value);
      }
      foreach (KeyValuePair<string, VSDModelObject> vProperty in iNode.Properties)
      {
        // A property set to null is not written, so it reads back as not set.
        if (vProperty.Value != null)
          vElement.Add(ToElement(vProperty.Key, vProperty.Value));
      }
      return vElement;
    }

    private static VSDModelObject FromElement(XElement iElement)
    {
      VSDModelObject vNode = new VSDModelObject(VSDModelObjectType.Element);
      foreach (XAttribute vAttribute in iElement.Attributes())
      {
        vNode.SetAttribute(vAttribute.Name.LocalName, vAttribute.Value);
      }
      foreach (XElement vChild in iElement.Elements())
      {
        vNode.SetProperty(vChild.Name.LocalName, FromElement(vChild));
      }
      return vNode;
    }
    #endregion
  }
}
