using System;
using com.quavanex.alsavel.codegen.Infra.Interfaces;
using com.quavanex.alsavel.codegen.Infra.Interfaces.ComponentModel ;
using Microsoft.VisualStudio.Shell.Interop;


namespace com.quavanex.alsavel.codegen.Infra
{
  //==================================================
  // Class to handle the load/save file and unload/quit
  //==================================================

  internal class VSDFileHandler
  {

    #region Static SEF Management

    //  Major version of the Engine
    public const int EngineMajorVersion = 1;
    //  Minor version of the Engine
    public const int EngineMinorVersion = 0;

    #endregion Static SEF Management

    #region Public Interface
    public VSDIExtensionDocument Document
    {
      get
      {
        return _document;
      }
    }
    #endregion Public Interface

    #region Private Attributes
    VSDIExtensionDocument _document;
    VSDEditorController _parentController;
    VSDTextBuffer _textBuffer;
    #endregion Private Attributes

    #region Constructor
    public VSDFileHandler(VSDEditorController iParentController)
    {
      _parentController = iParentController;
    }
    #endregion Constructor
    /// <summary>
    /// Returns false on empty text; otherwise loads the document and rewrites the buffer in the
    /// normalized saved form.
    /// </summary>
    public bool Load(VSDTextBuffer iTextBuffer)
    {
      _textBuffer = iTextBuffer;
      string content = _textBuffer.GetText();

      /* If no content, we return failure */
      if (content == "") return false;

      LoadContent(content);

      // Ensure the serialization is valid (not missing attributes)
      string newContent = Save() ;
       // If content is not the same, update
      if (newContent != content) {
        _textBuffer.ReplaceText(newContent);
      }
      return true;
    }
    private void LoadContent(string code)
    {
      VSDModelObject deserializedObject = VSDModelObjectPersistence.Deserialize(code);
      UpdateVersion(deserializedObject);

      // get the extender type
      string extenderTypeStr = deserializedObject.GetAttribute("ExtensionName");
      if (null == extenderTypeStr)
      {
        throw new VSDErrorException(VSDGlobalResourceHandler.GetMessage("VSDPlatformMsg", "DSGenFileWithoutExtension"));
      }

      // Treatment of the content
      VSDModelObject contentNode = deserializedObject.GetProperty("Content");

      // Get the matching factory
      VSDIExtensionFactory factory = VSDEditorFactory.ExtensionLoader.GetExtensionFromName(extenderTypeStr);

      // No loaded extension matches the file's ExtensionName.
      if (null == factory)
      {
        throw new VSDErrorException(VSDGlobalResourceHandler.GetMessage("VSDPlatformMsg", "DSGenFileWithoutExtension"));
      }
      _document = factory.OpenInstance(contentNode, _parentController);
    }
    /// <summary>
    /// Reuses the document opened by Load, so Load must succeed before this is called.
    /// </summary>
    public void ReloadContent(string code, VSDReloadCause iReloadCause)
    {
      VSDModelObject deserializedObject = VSDModelObjectPersistence.Deserialize(code);

      // Treatment of the content
      VSDModelObject contentNode = deserializedObject.GetProperty("Content");
      // Reactivation of the model
      _document.Reload(contentNode, iReloadCause);
    }

    /// <summary>
    /// Reads "major.minor" and falls back to 1.0 when the attribute is missing or malformed; "2.x"
    /// keeps 1.0 because both parts must parse. The parsed values are not used beyond this method.
    /// </summary>
    public void UpdateVersion(VSDModelObject ioNode)
    {
      // get version number
      string engineVersionStr = ioNode.GetAttribute("EngineVersion");

      // no version number given
      int majorVersion = 1;
      int minorVersion = 0;
      if (null != engineVersionStr)
      {
        string[] strings = engineVersionStr.Split('.');
        if (null != strings && 2 == strings.Length)
        {
          int result;
          if (Int32.TryParse(strings[0], out result))
          {
            if (Int32.TryParse(strings[1], out result))
            {
              majorVersion = Int32.Parse(strings[0]);
              minorVersion = Int32.Parse(strings[1]);
            }
          }
        }
      }
    }



    #region Saving
    public string Save()
    {
      VSDModelObject contentNode = _document.Save();
      return SaveDocument(_document.GetFactory(), contentNode);
    }

    /// <summary>
    /// Writes the header every document carries: ExtensionName from the factory, EngineVersion
    /// "1.0", and the content under Content.
    /// </summary>
    public static string SaveDocument(VSDIExtensionFactory iFactory, VSDModelObject iContentNode)
    {
      // Creation of the root xml node
      VSDModelObject rootNode = new VSDModelObject(VSDModelObjectType.Element);

      // Setting extender type
      rootNode.SetAttribute("ExtensionName", iFactory.GetXMLNodeId());

      // Setting version
      string engineVersionStr = EngineMajorVersion + "." + EngineMinorVersion;

      // Setting version
      rootNode.SetAttribute("EngineVersion", engineVersionStr);

      // Plugging content node beneath to root node
      rootNode.SetProperty("Content", iContentNode);
      string code = VSDModelObjectPersistence.Serialize(rootNode);

      return code;
    }

    #endregion Saving
  }
}
