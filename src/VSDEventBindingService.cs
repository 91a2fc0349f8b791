/*
 * Supplies a designer IEventBindingService whose members all answer with constants: each lookup
 * returns null, each ShowCode overload returns false, and CreateUniqueMethodName returns the same
 * literal.
 */
using System.Collections;
using System.ComponentModel.Design;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms.Design;
using System.Windows.Forms;

using EnvDTE;
using Microsoft.VisualStudio.TextManager.Interop;

namespace com.quavanex.alsavel.codegen.Infra
{
  public class VSDEventBindingService : IEventBindingService
  {
    public VSDEventBindingService()
    {
    }
    
    /// <summary>
    /// The result does not depend on the component or the event, so every request gets the
    /// identical name.
    /// </summary>
    public string CreateUniqueMethodName(IComponent component, EventDescriptor e)
    {
      return "toto";
    }
  
    public ICollection	GetCompatibleMethods(EventDescriptor e)
    {
      return null ;
    }
  
    public EventDescriptor GetEvent(PropertyDescriptor property)
    {
      return (null) ;
    }
    
    public PropertyDescriptorCollection	GetEventProperties(EventDescriptorCollection events)
    {
      return (null) ;
    }
    
    public PropertyDescriptor	GetEventProperty(EventDescriptor e)
    {
      return(null) ;
    }
    
    public bool	ShowCode(IComponent component, EventDescriptor e)
    {
      return(false) ;
    }
    
    /// <summary>
    /// False tells the designer host that no code view was shown.
    /// </summary>
    public bool	ShowCode(int lineNumber)
    { 
      return (false) ;
    }
    
    public bool	ShowCode()
    {
      return(false) ;
    }
  }
}
