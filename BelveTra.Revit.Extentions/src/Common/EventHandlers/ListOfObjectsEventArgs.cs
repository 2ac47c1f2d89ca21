/*
 * Event data holding a list of objects, stored by reference exactly as passed in.
 */
using System;
using System.Collections.Generic;

namespace BelveTra.Revit.Extentions.Common.EventHandlers
{
  public class ListOfObjectsEventArgs : EventArgs
  {
    public List<object> Objects;

    public ListOfObjectsEventArgs( List<object> Objects)
    {
      this.Objects = Objects;
    }
  }
}
