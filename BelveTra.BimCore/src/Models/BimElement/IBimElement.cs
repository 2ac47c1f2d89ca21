/*
 * Contract for a wrapped Revit element exposing its instance, element, family, document, UGUID and
 * values indexed by ParamInfo.
 */
using BelveTra.BimCore.Models.Parameters;
using Autodesk.Revit.DB;
using System;

namespace BelveTra.BimCore.Models.BimElement
{
	public interface IBimElement : IEquatable<IBimElement>
	{
		Instance DocInst { get; set; }
		Element E { get; set; }
		Family F { get; }
		Document Doc { get; }
		string UGUID { get; }
		object this[ParamInfo p] { get; set; }
    }
}
