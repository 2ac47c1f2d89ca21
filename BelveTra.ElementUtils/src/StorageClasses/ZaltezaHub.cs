/*
 * Tracks a structural Hub node: its origin point, an optional reference point, a node number and
 * the elements attached to it. The Hub constructor reads the origin from the hub once, so
 * assigning a different Hub later does not update Point. AddElement goes through ContainsElement,
 * which compares elements by integer id, so the same element is added at most once; both methods
 * report failures as false instead of throwing.
 */
namespace BelveTra.ElementUtils.StorageClasses
{
    using Autodesk.Revit.DB;
    using Autodesk.Revit.DB.Structure;
    using System.Collections.Generic;
    using System.Linq;

    public class AgaHub
    {
        #region Fields

        private Autodesk.Revit.DB.ReferencePoint _referencePoint;
        private Hub _hub;
        private XYZ _point;
        private List<Element> _elementsInHub = new List<Element>();
        /// <summary>
        /// Starts at -1 until a number is assigned through NodeNumber.
        /// </summary>
        private int _nodeNumber = -1;

        #endregion Fields

        #region ctors

        public AgaHub()
        { }

        /// <summary>
        /// Runs the Hub constructor first, then replaces the default empty list with the supplied
        /// one, so the hub keeps that same list object rather than a copy.
        /// </summary>
        public AgaHub(Hub hub, List<Element> elementsInHub) : this(hub)
        {
            _elementsInHub = elementsInHub;
        }

        public AgaHub(Hub hub)
        {
            _hub = hub;
            _point = hub.GetOrigin();
        }

        #endregion ctors

        #region Properties

        public ReferencePoint NodeReferencePoint
        {
            get { return _referencePoint; }
            set
            {
                _referencePoint = value;
            }
        }

        public Hub Hub
        {
            get
            {
                return _hub;
            }
            set
            {
                _hub = value;
            }
        }

        public XYZ Point
        {
            get
            {
                return _point;
            }
            set
            {
                _point = value;
            }
        }

        public List<Element> ElementsInHub
        {
            get
            {
                return _elementsInHub;
            }
            set
            {
                _elementsInHub = value;
            }
        }

        public int NodeNumber
        {
            get
            {
                return _nodeNumber;
            }
            set
            {
                _nodeNumber = value;
            }
        }

        #endregion Properties

        #region Methods

        public bool AddElement(Element element)
        {
            bool rc = false;

            try
            {
                if (!this.ContainsElement(element))
                {
                    this._elementsInHub.Add(element);
                    rc = true;
                }
            }
            catch { }

            return rc;
        }

        public bool ContainsElement(Element element)
        {
            bool rc = false;

            try
            {
                // Matches on Id.IntegerValue, so two Element objects for id 512 count as the same
                // element even when they are different references.
                Element findElement = this._elementsInHub.Where(eI => eI.Id.IntegerValue == element.Id.IntegerValue).FirstOrDefault();

                if (findElement != null)
                    rc = true;
            }
            catch { }

            return rc;
        }

        #endregion Methods
    }
}
