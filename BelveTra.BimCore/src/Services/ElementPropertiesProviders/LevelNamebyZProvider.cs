/*
 * Returns the name of the level that matches the elevation of an element's location point. When a
 * link instance is set, the point is first moved into host coordinates through that instance's
 * transform.
 */
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.BimCore.Models.BimElement;
using BelveTra.ElementUtils;
using BelveTra.Geometry;
using Autodesk.Revit.DB;
using System.Collections.Generic;

namespace BelveTra.BimCore.Services.ElementPropertiesProviders {
    public class LevelNamebyZProvider: IValueProvider<IBimElement, object> {
        private List<Level> _levels;
        public object Provide(IBimElement item) {
            // Levels are loaded only on the first call, from that item's host or own document.
            // Later calls reuse this cache even for elements of other documents.
            if (_levels == null) _levels = LevelUtils.GetAllLevels(item?.DocInst?.Document ?? item?.E?.Document) ?? new List<Level>();

            XYZ ip = LocationUtils.GetLocationPointPoint(item?.E);

            if (item?.DocInst != null) ip = item.DocInst.GetTransform().OfPoint(ip);

            // The cache is passed by ref, so the helper can replace the list that later calls use.
            var level = LevelUtils.GetLevelByElevation(ip.Z, true, true, ref _levels);
            return level?.Name ?? "";
        }
    }
}
