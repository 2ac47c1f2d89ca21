/*
 * Repositions another instance of a group type after the original instance has been rebuilt.
 * ApplyDelta starts from the translation stored on the original state's Location, which
 * RecalculateDelta must already have set. It then adds a rotation and, when needed, a reflection,
 * both derived from a host of the other instance paired with a host from the original snapshot.
 * GetCommonHost finds that pair by profile comparison. Computed ProfileComparerData is cached per
 * group id and host id, so repeated calls on one synchronizer reuse it.
 */
using Autodesk.Revit.DB;
using BelveTra.ElementUtils;
using BelveTra.Geometry;
using BelveTra.GeometryAnalyzer.ValueObjects;
using System;
using System.Collections.Generic;
using System.Linq;
using BelveTra.Revit.FramingExtensions4D.Classes.Analysis.Frame.ProfileComparison;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Analysis.Frame.Groups.GroupUpdater
{
   public class GroupChangeTypeOriginSynch
   {

      private readonly GroupState _originalGroupState;
      /// <summary>
      /// Keys are integer ids of groups, then of hosts; the original group's entry is created in
      /// the constructor, the others on first use.
      /// </summary>
      private readonly Dictionary<int, Dictionary<int, ProfileComparerData>> cache = new Dictionary<int, Dictionary<int, ProfileComparerData>>();

      public GroupChangeTypeOriginSynch(GroupState originalGroupState)
      {
         _originalGroupState = originalGroupState;
         cache.Add(_originalGroupState.OriginalGroupId, new Dictionary<int, ProfileComparerData>());
      }



      public void ApplyDelta(Group otherGroupInst)
      {
         GroupLocationInfoInfo originalGroupBeforeChangeLocation = _originalGroupState.Location;
         GroupLocationInfoInfo resultLocation = new GroupLocationInfoInfo(otherGroupInst);


         var  host = GetCommonHost(otherGroupInst, originalGroupBeforeChangeLocation, out var isMirrored);
         LocationPoint newInstLocation = otherGroupInst.GetLocationPoint();
         var translateTransformWithRotation = originalGroupBeforeChangeLocation.TranslationTransformOriginalToRecreatedGroup;

         if(host != null)
         {
            FrameVectorBase originalHostVector = new FrameVectorBase(host.Item1);
            FrameVectorBase newHostVector = new FrameVectorBase(host.Item2);

            // The rotation axis is the host's bottom-to-top vector in wall mode and the global Z
            // axis otherwise.
            var wallNormal = originalHostVector.BottomToTop;
            if(!GLOBAL_STATE.IsWall())
            {
               wallNormal = XYZ.BasisZ;
            }
            var angleToRotate = AngleUtils.GetAngleOnPlane(originalHostVector.LeftToRight, newHostVector.LeftToRight, wallNormal, false, false, false);

            if(!AngleUtils.Is0Or360(angleToRotate))
            {
               // Multiply applies the right-hand transform first, so the translation runs before
               // this rotation about the instance's own location point.
               var rotateTransform2 = Transform.CreateRotationAtPoint(wallNormal, angleToRotate, newInstLocation.Point);
               translateTransformWithRotation = rotateTransform2.Multiply(translateTransformWithRotation);
            }



            if(isMirrored)
            {
               var im = Transform.CreateReflection(Plane.CreateByNormalAndOrigin(newHostVector.LeftToRight, XYZ.Zero));
               var im2 = Transform.CreateReflection(Plane.CreateByNormalAndOrigin(newHostVector.LeftToRight, newInstLocation.Point));
               // Reflection across the plane through the instance point whose normal is the new
               // host's left-to-right vector, applied after translation and rotation.
               translateTransformWithRotation = im2.Multiply(translateTransformWithRotation);
            }
         }

         // Example with no host match: original origin (0,0,0) and recreated origin (3,0,0) give
         // the translation (3,0,0), so an instance at (10,0,0) moves to (13,0,0). Setting Point
         // moves the group instance.
         var tranformedLocation = translateTransformWithRotation.OfPoint(newInstLocation.Point);
         newInstLocation.Point = tranformedLocation;
      }

      /// <summary>
      /// Returns the first (original parent host, new parent host) pair that matches, with
      /// isMirrored telling whether it matched as a mirror; returns null when nothing matches or an
      /// exception occurs.
      /// </summary>
      private Tuple<HostObject, HostObject> GetCommonHost(Group otherGroupInst, GroupLocationInfoInfo originalGroupBeforeChangeLocation, out bool isMirrored)
      {
         isMirrored = false;
         try
         {
            var resultMirrored = new List<Tuple<Tuple<HostObject, HostObject>, bool>>();
            var resultEqual = new List<Tuple<Tuple<HostObject, HostObject>, bool>>();
            foreach(var otherNewInstHost in FrameGroupUtils.GetHostObjectsInGroup(otherGroupInst))
            {
               if(!cache.ContainsKey(otherGroupInst.Id.IntegerValue))
               {
                  cache.Add(otherGroupInst.Id.IntegerValue, new Dictionary<int, ProfileComparerData>());
               }

               if(!cache[otherGroupInst.Id.IntegerValue].TryGetValue(otherNewInstHost.Id.IntegerValue, out var newInstHostData))
               {
                  newInstHostData = UnmirroredFinder.GetProfileComparerData(otherNewInstHost);
                  cache[otherGroupInst.Id.IntegerValue][otherNewInstHost.Id.IntegerValue] = newInstHostData;
               }

               foreach(var originalHost in originalGroupBeforeChangeLocation.HostsInGroup)
               {
                  if(!cache[_originalGroupState.OriginalGroupId].TryGetValue(originalHost.Id.IntegerValue, out var originalHostData))
                  {
                     originalHostData = UnmirroredFinder.GetProfileComparerData(originalHost);
                     cache[_originalGroupState.OriginalGroupId][originalHost.Id.IntegerValue] = originalHostData;
                  }

                  // A mirrored pair is returned at once with isMirrored true, except outside wall
                  // mode when the profiles are also equal: that pair is only remembered as
                  // unmirrored, and the inner loop stops for this host.
                  if(UnmirroredFinder.IsMirrored(originalHostData, newInstHostData, otherGroupInst.Document))
                  {
                     if(!GLOBAL_STATE.IsWall() &&
                       ProfileComparer.IsProfilesEqual(originalHostData, newInstHostData, new FrameHostComaringOptions()))
                     {

                        resultEqual.Add(new Tuple<Tuple<HostObject, HostObject>, bool>(
                                           new Tuple<HostObject, HostObject>(originalHostData.Host.ParentHost, newInstHostData.Host.ParentHost), false));
                     }
                     else
                     {
                        isMirrored = true;
                        return new Tuple<HostObject, HostObject>(originalHostData.Host.ParentHost, newInstHostData.Host.ParentHost);
                     }

                     break;
                  }
                  // A non-mirrored pair with equal profiles is returned immediately, ahead of any
                  // remembered candidates.
                  if(ProfileComparer.IsProfilesEqual(originalHostData, newInstHostData, new FrameHostComaringOptions()))
                  {
                     return (new Tuple<HostObject, HostObject>(originalHostData.Host.ParentHost, newInstHostData.Host.ParentHost));
                  }
               }
            }

            // Remembered pairs are used only when no direct match was found; the first one
            // recorded is taken.
            if(resultEqual.Any())
            {
               isMirrored = false;
               return resultEqual.FirstOrDefault().Item1;
            }
         }
         catch
         {
         }
         return null;
      }

   }
}
