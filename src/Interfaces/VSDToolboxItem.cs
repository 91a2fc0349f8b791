using System;
using com.quavanex.alsavel.codegen.Infra.Tools;

namespace com.quavanex.alsavel.codegen.Infra.Interfaces
{
  /// <summary>
  /// An item that a design view puts into a toolbox tab.
  /// </summary>
  public class VSDToolboxItem
  {
    public string Name { get; set; }
    public string Description { get; set; }

    /// <summary>
    /// The toolbox tab.
    /// </summary>
    public string Category { get; set; }

    /// <summary>
    /// The bitmap handle of the icon.
    /// </summary>
    public IntPtr IconPtr { get; set; }
    public uint TranparentColor { get; set; }

    /// <summary>
    /// Handed back to the view when the item is chosen.
    /// </summary>
    public VSDDataObject Data { get; set; }
  }
}
