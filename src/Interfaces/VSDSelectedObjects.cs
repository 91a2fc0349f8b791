using System.Collections;

namespace com.quavanex.alsavel.codegen.Infra.Interfaces
{
  /// <summary>
  /// A selection for the properties window: the objects selected and those that can be.
  /// </summary>
  public class VSDSelectedObjects
  {
    public ICollection SelectedObjects { get; set; }
    public ICollection SelectableObjects { get; set; }
  }
}
