/*
 * Snapshot of a group's placement, captured at construction: its origin point, its host objects,
 * and each host's normal keyed by integer id. RecalculateDelta later compares the stored origin
 * with a rebuilt group.
 */
using Autodesk.Revit.DB;
using BelveTra.ElementUtils;
using BelveTra.Geometry;
using System.Collections.Generic;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Analysis.Frame.Groups.GroupUpdater
{
   public class GroupLocationInfoInfo
   {
      public GroupLocationInfoInfo(Group g)
      {
         Origin = g.GetLocationPointPoint();
         InitHostNormalMap(g);
      }

      public XYZ Origin { get; set; }
      public Dictionary<int, XYZ> HostToNormalMap { get; set; }

      public List<Element> HostsInGroup { get; set; }

      public Transform TranslationTransformOriginalToRecreatedGroup { get; set; }

      private void InitHostNormalMap(Group g)
      {
         HostToNormalMap = new Dictionary<int, XYZ>();
         HostsInGroup = FrameGroupUtils.GetHostObjectsInGroup(g);
         foreach(var host in HostsInGroup)
         {
            HostToNormalMap.Add(host.Id.IntegerValue, (host as HostObject).GetHostObjectNormal());
         }
      }

      public void RecalculateDelta(Group recreatedGroup)
      {
         // Pure translation by the origin difference: for example, a stored origin (1,2,0) and a
         // recreated origin (4,2,0) give a move of (3,0,0).
         TranslationTransformOriginalToRecreatedGroup = Transform.CreateTranslation(recreatedGroup.GetLocationPointPoint() - Origin);
      }
   }
}
