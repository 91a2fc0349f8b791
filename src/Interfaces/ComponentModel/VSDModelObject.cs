using System.Collections.Generic;

namespace com.quavanex.alsavel.codegen.Infra.Interfaces.ComponentModel
{
  /// <summary>
  /// A node of a design file's model: named attributes and named child properties, kept in the
  /// order they were first set.
  /// </summary>
  public class VSDModelObject
  {
    #region Fields
    private List<KeyValuePair<string, string>> _attributes = new List<KeyValuePair<string, string>>();
    private List<KeyValuePair<string, VSDModelObject>> _properties = new List<KeyValuePair<string, VSDModelObject>>();
    #endregion

    public VSDModelObject(VSDModelObjectType iType)
    {
      ObjectType = iType;
    }

    internal VSDModelObjectType ObjectType { get; private set; }

    internal List<KeyValuePair<string, string>> Attributes
    {
      get { return _attributes; }
    }

    internal List<KeyValuePair<string, VSDModelObject>> Properties
    {
      get { return _properties; }
    }

    #region Public Methods
    /// <summary>
    /// Null when the attribute is not set.
    /// </summary>
    public string GetAttribute(string iName)
    {
      return Find(_attributes, iName);
    }

    public void SetAttribute(string iName, string iValue)
    {
      Set(_attributes, iName, iValue);
    }

    /// <summary>
    /// Null when the property is not set.
    /// </summary>
    public VSDModelObject GetProperty(string iName)
    {
      return Find(_properties, iName);
    }

    public void SetProperty(string iName, VSDModelObject iValue)
    {
      Set(_properties, iName, iValue);
    }
    #endregion

    #region Private
    private static T Find<T>(List<KeyValuePair<string, T>> iList, string iName) where T : class
    {
      foreach (KeyValuePair<string, T> vPair in iList)
      {
        if (vPair.Key == iName)
          return vPair.Value;
      }
      return null;
    }

    /// <summary>
    /// A name set again keeps its place and takes the new value.
    /// </summary>
    private static void Set<T>(List<KeyValuePair<string, T>> ioList, string iName, T iValue)
    {
      for (int vIndex = 0; vIndex < ioList.Count; vIndex++)
      {
        if (ioList[vIndex].Key == iName)
        {
          ioList[vIndex] = new KeyValuePair<string, T>(iName, iValue);
          return;
        }
      }
      ioList.Add(new KeyValuePair<string, T>(iName, iValue));
    }
    #endregion
  }
}
