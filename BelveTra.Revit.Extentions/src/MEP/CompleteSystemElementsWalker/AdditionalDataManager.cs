using System.Collections.Generic;
using System.Data;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelveTra.Revit.Extentions.MEP.SystemElementsWalker;
using BelveTra.Revit.Extentions.Utilities;

namespace BelveTra.Revit.Extentions.MEP.CompleteSystemElementsWalker
{
    /// <summary>
    /// Data of a walked system beyond the tree itself: the sprinklers fed through each node, the
    /// sprinkler classification of pipes and fittings (SystemManager), the range numbers, and the
    /// design points, with the shared parameter that the design point marking writes on the pipe
    /// fittings, created before it writes.
    /// </summary>
    public class AdditionalDataManager
    {
        /// <summary>The sprinkler count above which a fitting is a design point (the older walker's value).</summary>
        public static int FireRatingMaxValue => SystemElementsWalker.SystemElementsWalkerManager.FireRatingMaxValue;

        private SystemTreeElement _root;
        private readonly UIApplication _uiApp;
        // Fixtures fed through each element of the tree, keyed by the element id's integer value as
        // text, as SystemManager's classification reads them.
        private Dictionary<string, PipeFixtureInformation> _elementsPipeFixtureInformation = new Dictionary<string, PipeFixtureInformation>();
        private SystemTreeSpecificElements _systemTreeSpecificElements = new SystemTreeSpecificElements();

        /// <summary>The walked tree with the data collected on it.</summary>
        public SystemTreeElement GetSystemRoot => _root;

        /// <summary>The elements that the last design point marking set, for the selection.</summary>
        public List<Element> setElements;

        /// <summary>The design point rules (columns SprinklerCount, JunctionType, MaxSprinklerCount) that the walker hands on.</summary>
        public DataTable DesignPointRulesSetDT { get; set; }

        /// <summary>The sprinkler count at which a node is a design point: the walker's rules set it, else the older walker's value.</summary>
        public int MaxSprinklerCount = FireRatingMaxValue;

        public AdditionalDataManager(SystemTreeElement root, UIApplication uiApp)
        {
            _root = root;
            _uiApp = uiApp;
        }

        /// <summary>
        /// Binds the Yes/No design point parameter to the pipe fittings of the document, unless it
        /// is bound already (the walk's other parameters are named in no file); silent keeps a
        /// parameter bound with another type from being reported.
        /// </summary>
        public void CreateSharedParameters(bool onlyDesignPoint, bool silent)
        {
            Document doc = _uiApp.ActiveUIDocument.Document;
            CategorySet categories = new CategorySet();
            categories.Insert(doc.Settings.Categories.get_Item(BuiltInCategory.OST_PipeFitting));
            var definitions = new Dictionary<string, SharedParameters.Definition>
            {
                { SystemGlobalParameters.DesignPoint_ParameterName, new SharedParameters.Definition(SystemGlobalParameters.DesignPoint_ParameterName, SpecTypeId.Boolean.YesNo, categories, true) }
            };
            SharedParameters.CreateSharedParametersNew(doc, SharedParameters.tools4RevitSharedFile, null, definitions, false, !silent, false, true);
        }

        /// <summary>Fixture counts, sprinkler classification and range numbers of a tree built without invisible points.</summary>
        public void CollectAdditionalData()
        {
            CountFixtures(_root);
            SystemManager.CollectAdditionalInformation(ref _root, _elementsPipeFixtureInformation, ref _systemTreeSpecificElements);
            SystemManager.CountRangeNumber(ref _root, true, _elementsPipeFixtureInformation);
        }

        /// <summary>Fixture counts, sprinkler classification and range numbers of a tree with invisible points.</summary>
        public void CollectAdditionalDataForSystemWithInvisiblePoints()
        {
            CollectAdditionalDataForSystemOnlyForPipeTypes();
            SystemManager.CountRangeNumber(ref _root, true, _elementsPipeFixtureInformation);
        }

        /// <summary>Fixture counts and the pipe and fitting types of a range pipe's tree; its ranges are not numbered.</summary>
        public void CollectAdditionalDataForSystemOnlyForPipeTypes()
        {
            CountFixtures(_root);
            SystemManager.CollectAdditionalInformationForSystemWithInvisiblePoints(ref _root, _elementsPipeFixtureInformation, ref _systemTreeSpecificElements);
        }

        /// <summary>
        /// Marks the design points of the tree (see MarkDesignPoints); setParameterValues writes the
        /// design point parameter of the pipe fittings (1 on a design point, else 0), collectElements
        /// gathers the marked elements in setElements.
        /// </summary>
        public void SetDesignPoints(bool setParameterValues, bool collectElements)
        {
            List<string> keys = new List<string>();
            setElements = new List<Element>();
            MarkDesignPoints(_root, setParameterValues, collectElements, false, ref keys);
        }

        /// <summary>Marks the design points of a tree with invisible points; keys gets the GUID of each marked node.</summary>
        public void SetDesignPointsForTreeWithInvisiblePoints(SystemTreeElement root, ref List<string> keys)
        {
            setElements = new List<Element>();
            MarkDesignPoints(root, true, true, false, ref keys);
        }

        /// <summary>
        /// A pipe fitting or invisible point fed by at least MaxSprinklerCount sprinklers is a design
        /// point when it is fed by exactly that many or none of its children is; the nodes below a
        /// design point are not marked.
        /// </summary>
        private void MarkDesignPoints(SystemTreeElement e, bool setParameterValues, bool collectElements, bool below, ref List<string> keys)
        {
            bool candidate = e.InvisiblePoint || (e.Element != null && e.Element.Category != null && e.Element.Category.Id.IntegerValue == (int)BuiltInCategory.OST_PipeFitting);
            int sk = e.PipeFixtureInformation?.SK ?? 0;
            e.DesignPoint = !below && candidate && sk >= MaxSprinklerCount
                && (sk == MaxSprinklerCount || !e.Childs.Exists(c => c.PipeFixtureInformation != null && c.PipeFixtureInformation.SK >= MaxSprinklerCount));
            if (e.DesignPoint)
            {
                keys.Add(e.GUID);
                if (collectElements && e.Element != null)
                {
                    setElements.Add(e.Element);
                }
            }
            if (setParameterValues && candidate && e.Element != null)
            {
                SystemGlobalParameters.SetDesignParameterForElement(e.Element, e.DesignPoint ? 1 : 0);
            }
            foreach (SystemTreeElement child in e.Childs)
            {
                MarkDesignPoints(child, setParameterValues, collectElements, below || e.DesignPoint, ref keys);
            }
        }

        /// <summary>Sets on each node the sprinklers and plumbing fixtures below it and returns them.</summary>
        private PipeFixtureInformation CountFixtures(SystemTreeElement e)
        {
            PipeFixtureInformation pipeFixtureInformation = new PipeFixtureInformation();
            e.PipeFixtureInformation = pipeFixtureInformation;
            // An element met twice (a pipe with taps stands again under its last invisible point)
            // keeps its first, upstream count: it is keyed before its children are counted.
            if (e.Element != null && !_elementsPipeFixtureInformation.ContainsKey(e.Element.Id.IntegerValue.ToString()))
            {
                _elementsPipeFixtureInformation.Add(e.Element.Id.IntegerValue.ToString(), pipeFixtureInformation);
            }
            foreach (SystemTreeElement child in e.Childs)
            {
                PipeFixtureInformation childInformation = CountFixtures(child);
                pipeFixtureInformation.SK += childInformation.SK;
                pipeFixtureInformation.FixturIdList.AddRange(childInformation.FixturIdList);
                if (child.Element != null && child.Element.Category != null
                    && (child.Element.Category.Id.IntegerValue == (int)BuiltInCategory.OST_Sprinklers || child.Element.Category.Id.IntegerValue == (int)BuiltInCategory.OST_PlumbingFixtures))
                {
                    pipeFixtureInformation.SK += 1;
                    pipeFixtureInformation.FixturIdList.Add(child.Element.Id.IntegerValue);
                }
            }
            return pipeFixtureInformation;
        }
    }
}
