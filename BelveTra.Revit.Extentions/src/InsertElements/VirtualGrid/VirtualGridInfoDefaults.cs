/*
 * Holds the default settings for a virtual grid: throw, X and Y spacing, rounding step, wall
 * clearance, diffuser elevation and maximum X/Y counts. One set is kept for space-based grids and
 * another for wall-based grids, each in its own XML file in application data. The Get methods read
 * a file and, if that yields nothing, build defaults from the document's display unit system. The
 * Set methods write a set back to the same file.
 */
namespace BelveTra.Revit.Extentions.InsertElements.VirtualGrid {
    public class VirtualGridInfoDefaults {

        /// <summary>
        /// Public and mutable: changing either file name redirects both the Get and the Set method
        /// for that kind of grid.
        /// </summary>
        public static string spaceXmlFileName = "VirtualGridDefaults.xml";
        public static string wallXmlFileName = "VirtualGridDefaultsWall.xml";
        //--- Fields -------------------------------
        private double _throw = 0;
        private double _distance_X = 10;
        private double _distance_Y = 10;
        private double _distances_Round_To = 0.1666666666666;
        private double _min_Distance_From_Wall = 0;
        private double _diffuser_Elevation = 9;
        /// <summary>
        /// No constructor branch reassigns the count limits, so every instance starts with the
        /// global limit whatever the unit system.
        /// </summary>
        private int _maximumCountX = GlobalParametersVG.VirtualGridMaxXYCount;
        private int _maximumCountY = GlobalParametersVG.VirtualGridMaxXYCount;

        //--- Properties ---------------------------
        public double Throw {
            get {
                return _throw;
            }
            set {
                _throw = value;
            }
        }
        public double Distance_X {
            get {
                return _distance_X;
            }
            set {
                _distance_X = value;
            }
        }
        public double Distance_Y {
            get {
                return _distance_Y;
            }
            set {
                _distance_Y = value;
            }
        }
        public double Distances_Round_To {
            get {
                return _distances_Round_To;
            }
            set {
                _distances_Round_To = value;
            }
        }
        public double Min_Distance_From_Wall {
            get {
                return _min_Distance_From_Wall;
            }
            set {
                _min_Distance_From_Wall = value;
            }
        }
        public double Diffuser_Elevation {
            get {
                return _diffuser_Elevation;
            }
            set {
                _diffuser_Elevation = value;
            }
        }
        public int MaximumCountX {
            get {
                return _maximumCountX;
            }
            set {
                _maximumCountX = value;
            }
        }
        public int MaximumCountY {
            get {
                return _maximumCountY;
            }
            set {
                _maximumCountY = value;
            }
        }


        //--- ctor ---------

        public VirtualGridInfoDefaults() {
        }

        /// <summary>
        /// With a null doc, nothing runs and the field initializers stand. Otherwise the unit
        /// system picks one of four preset groups: metric or imperial, each split into space-based
        /// and wall-based. Throw and Min_Distance_From_Wall are 0 in all four groups, and
        /// Diffuser_Elevation is 0 only for wall-based grids. A call with no arguments binds to the
        /// parameterless constructor, because C# prefers the candidate that needs no default
        /// arguments.
        /// </summary>
        public VirtualGridInfoDefaults(Autodesk.Revit.DB.Document doc = null, bool wallBased = false) {
            if (doc != null) {
                if (doc.DisplayUnitSystem == Autodesk.Revit.DB.DisplayUnit.METRIC) {
                    if (!wallBased) {
                        Throw = 0;
                        Distance_X = 13.123359580039999;
                        Distance_Y = 9.84251968503;

                        Distances_Round_To = 0.1640419947505;

                        Min_Distance_From_Wall = 0;
                        Diffuser_Elevation = 8.202099737525;
                    } else {
                        Throw = 0;
                        Distance_X = 3.2808398950099997;
                        Distance_Y = 3.2808398950099997;
                        Distances_Round_To = 0.1640419947505;
                        Min_Distance_From_Wall = 0;
                        Diffuser_Elevation = 0;
                    }
                } else if (doc.DisplayUnitSystem == Autodesk.Revit.DB.DisplayUnit.IMPERIAL) {
                    if (!wallBased) {
                        Throw = 0;
                        Distance_X = 10;
                        Distance_Y = 10;
                        Distances_Round_To = 0.1666666666666;
                        Min_Distance_From_Wall = 0;
                        Diffuser_Elevation = 9;
                    } else {
                        Throw = 0;
                        Distance_X = 3;
                        Distance_Y = 3;
                        Distances_Round_To = 0.1666666666666;
                        Min_Distance_From_Wall = 0;
                        Diffuser_Elevation = 0;
                    }
                }
            }
        }

        
        /// <summary>
        /// A missing file, an exception, or content that is not a VirtualGridInfoDefaults all leave
        /// defaults null. The method then returns unit-based space defaults. A stored file always
        /// wins over the document's units.
        /// </summary>
        public static VirtualGridInfoDefaults GetVirtualGridDefaultsSpace(Autodesk.Revit.DB.Document doc = null) {
            VirtualGridInfoDefaults defaults = null;

            try {
                defaults = BelveTra.Utilities.AppDomainUtils.ApplicationData.DeserializeXml(typeof(VirtualGridInfoDefaults), spaceXmlFileName) as VirtualGridInfoDefaults;
            } catch {
            }

            if (defaults != null) return defaults;

            return new VirtualGridInfoDefaults(doc);
        }
        
        public static VirtualGridInfoDefaults GetVirtualGridDefaultsWall(Autodesk.Revit.DB.Document doc = null) {
            VirtualGridInfoDefaults defaults = null;

            try {
                defaults = BelveTra.Utilities.AppDomainUtils.ApplicationData.DeserializeXml(typeof(VirtualGridInfoDefaults), wallXmlFileName) as VirtualGridInfoDefaults;
            } catch {
            }

            if (defaults != null) return defaults;

            // Passes true so that the wall-based presets are chosen.
            return new VirtualGridInfoDefaults(doc,true);
        }

        /// <summary>
        /// A null argument is ignored. Serialization errors are swallowed, so a failed save is
        /// silent, and the next Get returns the old file or the computed defaults.
        /// </summary>
        public static void SetVirtualGridDefaultsSpace(VirtualGridInfoDefaults defaultSetings) {
            if (defaultSetings != null) {
                try {
                    BelveTra.Utilities.AppDomainUtils.ApplicationData.SerializeXml(defaultSetings, spaceXmlFileName);
                } catch {
                }
            }
        }
        /// <summary>
        /// Same behaviour as the space setter, but writes to the wall file that
        /// GetVirtualGridDefaultsWall reads.
        /// </summary>
        public static void SetVirtualGridDefaultsWall(VirtualGridInfoDefaults defaultSetings) {
            if (defaultSetings != null) {
                try {
                    BelveTra.Utilities.AppDomainUtils.ApplicationData.SerializeXml(defaultSetings, wallXmlFileName);
                } catch {
                }
            }
        }
    }
}
