/*
 * Keeps one side cut-out manager per opening UID for a frame and runs it in two phases. Add
 * creates the manager, using a stud family symbol picked for the opening's frame side, and applies
 * its constraints right away. PostOpeningsUpdate later adds cripple sides for each registered
 * manager. Every opening must be added before PostOpeningsUpdate, because that method only visits
 * managers already in the map.
 */
using System.Collections.Generic;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Intersect;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.SideCutOutOpening
{
    public class FramesCutOutOpeningManager
    {
        #region Prop

        private readonly TotalFrame _frame;
        private readonly FramingHost _frameHost; 
        private readonly Document _doc;
        private readonly IProfileIntersectionProvider _intersectManager;
        private readonly FamilySymbol _studFs;
        
        
        /// <summary>
        /// Keyed by OpeningUID. The first opening added with a given UID wins, and later ones with
        /// the same UID are ignored.
        /// </summary>
        private readonly Dictionary<string, SideCutOutOpeningManager> _openingsSideCutOutManagersMap = new Dictionary<string, SideCutOutOpeningManager>();

        #endregion

        #region Ctor

        public  FramesCutOutOpeningManager
            (TotalFrame frame, FramingHost frameHost,  Document doc,  IProfileIntersectionProvider intersectManager, 
            FamilySymbol studFs)
        {
            _studFs = studFs;
            _intersectManager = intersectManager;
            _doc = doc;
            _frameHost = frameHost;
            _frame = frame;


        }
        #endregion

        /// <summary>
        /// Null openings are ignored.
        /// </summary>
        public void Add(FrameOpening fOpening)
        {
            if (fOpening != null)
            {
                if (!_openingsSideCutOutManagersMap.ContainsKey(fOpening.OpeningInfo.OpeningUID))
                {
                    var symbolForStudsInsert =
                        SideCutOutOpeningManager.GetFamilySymbolOnFrameSide(fOpening, _doc, _frame);

                    var sideCutOutOpeningManager = new SideCutOutOpeningManager(fOpening, _frame, _frameHost, _doc, _intersectManager, symbolForStudsInsert);
                    
                    // The manager is stored before its constraints are applied. If applying them
                    // throws, it stays registered, and a later Add with the same UID is skipped.
                    _openingsSideCutOutManagersMap.Add(fOpening.OpeningInfo.OpeningUID, sideCutOutOpeningManager);
                    
                    sideCutOutOpeningManager.ApplyConstraintsIfSideCutOutOpening();

                }

            }
        }

        /// <summary>
        /// Every registered opening gets its cripple sides added. If one throws, the remaining
        /// managers still run.
        /// </summary>
        public void PostOpeningsUpdate()
        {
            foreach (var sideCutOutOpeningManager in _openingsSideCutOutManagersMap.Values)
            {
                // Each manager runs in its own try block, so one failure does not stop the others.
                try
                {
                    sideCutOutOpeningManager.AddCrippleSides();
                }
                catch
                {
                }
            }
        }
    }
}
