/*
 * Records what is needed to rebuild a group after ungrouping: original member ids, type and type
 * name, other instances of the type, FrameGroupInfo, a location snapshot and the integer id. All
 * values are read from the live group in the constructor, and the setters let callers replace them
 * afterwards.
 */
using Autodesk.Revit.DB;
using BelveTra.ElementUtils;
using BelveTra.Revit.FramingExtensions4D.Classes.Analysis.Frame.Groups.Create.Persistance;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Analysis.Frame.Groups.GroupUpdater
{

   public class GroupState
   {
      private Group _group;
      private List<Group> _sameGroupTypeGroups;
      private List<ElementId> _originalElementsInGroup = new List<ElementId>();
      private string _originalGroupTypeName;

      public FrameGroupInfo GroupInfo { get; set; }
      public bool WasOriginalMainGroup { get; set; }

      public int OriginalGroupId { get; set; }

      public GroupState(Group group)
      {
         _group = group;
         // Member ids are copied into a new list, so they remain available after UngroupMembers.
         _originalElementsInGroup = group.GetMemberIds().ToList();
         // The instance itself is excluded by id, leaving only the other placements of its type.
         _sameGroupTypeGroups = group.GetGroupTypeGroups(false).Where(x => x.Id != group.Id).ToList();
         _originalGroupTypeName = group.GroupType.Name;
         OriginalGroupType = group.GroupType;
         GroupInfo = new FrameGroupInfoProvider().Provide(group);
         // When the provider returns no info, WasOriginalMainGroup stays false.
         if(GroupInfo != null)
         {
            WasOriginalMainGroup = GroupInfo.IsOriginalGroup(group);
         }

         Location = new GroupLocationInfoInfo(group);
         OriginalGroupId = group.Id.IntegerValue;
      }

      public List<ElementId> OriginalElementsInGroup
      {
         get => _originalElementsInGroup;
         set => _originalElementsInGroup = value;
      }

      public string OriginalGroupTypeName
      {
         get => _originalGroupTypeName;
         set => _originalGroupTypeName = value;
      }

      public GroupType OriginalGroupType { get; set; }

      public List<Group> SameGroupTypeGroups
      {
         get => _sameGroupTypeGroups;
         set => _sameGroupTypeGroups = value;
      }

      public Group Group
      {
         get => _group;
         set => _group = value;
      }

      public GroupLocationInfoInfo Location { get; set; }
   }

}
