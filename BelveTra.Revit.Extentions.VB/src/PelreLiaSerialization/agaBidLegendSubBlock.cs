/*
 * Holds two lists of euid wrappers around Revit element UniqueId strings: Selected and Arrayed.
 * The Add methods append ids taken from elements without checking for duplicates. SelectSelected
 * hands the Selected ids to the selection utility. GetElementSet resolves either list back into
 * elements of a given document.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System.Xml.Serialization;

namespace BelveTra.Revit.Extentions.VB.PelreLiaSerialization
{
    public class agaBidLegendSubBlock
    {
        public List<euid> Selected;
        public List<euid> Arrayed;

        public agaBidLegendSubBlock() { }
        /// <summary>
        /// Only the true form creates the lists. The Add methods and the readers need them, so an
        /// instance built with the parameterless constructor or with false throws on first use.
        /// </summary>
        public agaBidLegendSubBlock(bool init)
        {
            if (init)
            {
                Selected = new List<euid>();
                Arrayed = new List<euid>();
            }
        }

        public void AddSelected(List<Element> oElementSet)
        {
            foreach (var oElement in oElementSet)
            {
                Selected.Add(new euid(oElement.UniqueId));
            }
        }
        public void AddArrayed(ElementSet oElementSet)
        {
            foreach (var oElement in oElementSet)
            {
                Arrayed.Add(new euid(((Element)oElement).UniqueId));
            }
        }
        public void AddArrayed(List<Element> oElementSet)
        {
            foreach (var oElement in oElementSet)
            {
                Arrayed.Add(new euid(oElement.UniqueId));
            }
        }

        public void SelectSelected(UIDocument oDocument)
        {
            ElementUtils.SelectionUtils.SelectElements(oDocument, Selected.Select(x => x.UID).ToList(), true);
        }

        /// <summary>
        /// The selected flag picks the list: true reads Selected and false reads Arrayed. Ids are
        /// resolved one by one in list order.
        /// </summary>
        public ElementSet GetElementSet(Document oDocument, bool selected)
        {
            ElementSet objElementSet = new ElementSet();

            if (selected)
            {
                foreach (var item in Selected)
                {
                    objElementSet.Insert(ElementUtils.CollectorUtils.GetElement(oDocument, item.UID));
                }
            }
            else
            {
                foreach (var item in Arrayed)
                {
                    objElementSet.Insert(ElementUtils.CollectorUtils.GetElement(oDocument, item.UID));
                }
            }
            return objElementSet;
        }
    }
}
