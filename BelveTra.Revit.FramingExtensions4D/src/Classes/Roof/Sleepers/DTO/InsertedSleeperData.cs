/*
 * Holds one placed sleeper with its layout curve LC and host split model, read by the persistence
 * and parameter providers.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.Roof.Sleepers.Persistance;
using BelveTra.SplitExtentions.Models;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Roof.Sleepers.DTO {

    public class InsertedSleeperData
    {
        public Curve LC { get; set; }

        public FamilyInstance Sleeper { get; set; }

        public HostSplitM HostModel { get; set; }



        /// <summary>
        /// Invalid when the sleeper, its symbol or its family is null.
        /// </summary>
        public FamilyPlacementType PlacementType => Sleeper?.Symbol?.Family?.FamilyPlacementType ?? FamilyPlacementType.Invalid;


        public int SleeperIndex { get; set; } = 1;
    }
}
