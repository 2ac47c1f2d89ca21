/*
 * Selection filters for hosts. Each is a NestedSelectionFilter whose Filter is a
 * PredicatesSelectionFilter built over a list of element predicates. The first checks group
 * membership, the framed-host filter, and that the owning group is a framing group. The second
 * checks that the element is in no group, plus the framed-host filter. The third checks that the
 * element is in no group, plus the general host-object filter.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;
using BelveTra.ElementUtils;
using BelveTra.ElementUtils.SelectionFilter;
using BelveTra.Revit.FramingExtensions4D.Classes.Analysis.Frame.Groups;
using BelveTra.Revit.FramingExtensions4D.Classes.Selection;
using BelveTra.Revit.FramingExtensions4D.Classes.Selection.FrameHost;
using System;
using System.Collections.Generic;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Analysis.Frame.Groups.Selection
{
   public class FramedHostObjectInFrameGroupFilter: NestedSelectionFilter
   {
      private ISelectionFilter _framehdHostObjectFilter = new FramedHostObjectSelectionFilter(false, null, false);
      private Predicate<Element> _isFramingGroup = (Element e) => FrameGroupUtils.IsFramingGroup(e.GetGroup());

      public FramedHostObjectInFrameGroupFilter( ): base()
      {

         // A group id other than InvalidElementId means the element belongs to a group; the
         // framing-group predicate then examines that group.
         var filters = new List<Predicate<Element>>() { e => e?.GroupId != ElementId.InvalidElementId,
                                                        e => _framehdHostObjectFilter.AllowElement(e),
                                                        _isFramingGroup };
         Filter = new PredicatesSelectionFilter(filters);
      }


   }

   /// <summary>
   /// Combines a not-in-group check with the framed-host filter.
   /// </summary>
   public class FramedHostObjectNotInGroupFilter: NestedSelectionFilter
   {
      private ISelectionFilter _framehdHostObjectFilter = new FramedHostObjectSelectionFilter(false, null, false);

      public FramedHostObjectNotInGroupFilter( ) : base()
      {

         var filters = new List<Predicate<Element>>() { e => e?.GroupId == ElementId.InvalidElementId,
                                                        e => _framehdHostObjectFilter.AllowElement(e) };
         Filter = new PredicatesSelectionFilter(filters);
      }


   }

   public class HostObjectNotInGroup: NestedSelectionFilter
   {
      private ISelectionFilter _framehdHostObjectFilter = new FramedHostObjectSelectionFilter(false, null, false);
      private ISelectionFilter _hostObjFilter = new HostObjectSelectionFilter();


      public HostObjectNotInGroup( ) : base()
      {

         // HostObjectSelectionFilter is used here instead of the framed-host filter, so acceptance
         // does not depend on FramedHostObjectSelectionFilter.
         var filters = new List<Predicate<Element>>() { e => e?.GroupId == ElementId.InvalidElementId,
                                                        e => _hostObjFilter.AllowElement(e) };
         Filter = new PredicatesSelectionFilter(filters);
      }




   }
}
