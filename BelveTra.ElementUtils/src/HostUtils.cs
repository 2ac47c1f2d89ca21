/*
 * Resolves host relationships in a Revit document in both directions: from a hosted element up to
 * its host, and from a host down to its inserts, hosted elements, slab edges and sweeps. The
 * host-to-hosted searches that take only a host query the document by bounding-box intersection
 * with the host's extent. Each candidate is then tested against the host id through Host,
 * HOST_ID_PARAM, the rebar host id, the part host, shared edge geometry or a caller-supplied
 * resolver. GetHostedElements expands each match into its lowest-level sub-components and recurses
 * on them, so items hosted by hosted items are also gathered. Exceptions are mostly swallowed, and
 * the caller gets null, an empty list or a partial list instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using BelveTra.Geometry;
using BelveTra.ElementUtils.PartUtilities;
using BelveTra.ElementUtils.GeometryUtils;

namespace BelveTra.ElementUtils
{
	public static class HostUtils
	{
		/// <summary>
		/// Returns the instance's Host. A null instance, or an exception while reading Host, gives
		/// null.
		/// </summary>
		public static Element GetHost(FamilyInstance familyInstance)
		{
			try
			{
				if (familyInstance != null)
				{
					return familyInstance.Host;
				}
			}
			catch (Exception) { }

			return null;
		}

		/// <summary>
		/// Dispatches on runtime type. An Opening reads its own Host and a FamilyInstance goes
		/// through the overload above. Any other element, including null, yields null.
		/// </summary>
		public static Element GetHost(Element openingOrInstance)
		{
			try
			{
				if (openingOrInstance is Opening)
				{
					return (openingOrInstance as Opening).Host;
				}
				else if (openingOrInstance is FamilyInstance)
				{
					return GetHost(openingOrInstance as FamilyInstance);
				}
			}
			catch (Exception) { }

			return null;
		}

		/// <summary>
		/// Reads the family's FAMILY_HOSTING_BEHAVIOR integer with -1 as the fallback. A negative
		/// value, or any exception (a null symbol included), leaves the result at None.
		/// Non-negative values are cast straight to the enum.
		/// </summary>
		public static FamilyHostingBehavior GetFamilyHostingBehavior(this FamilySymbol familySymbol)
		{
			FamilyHostingBehavior fhb = FamilyHostingBehavior.None;
			try
			{
				int val = ParameterUtilsAc.GetParameterValueAsInteger(familySymbol.Family, BuiltInParameter.FAMILY_HOSTING_BEHAVIOR, -1);
				if (val >= 0)
				{
					fhb = (FamilyHostingBehavior) val;
				}
			}
			catch (Exception) { }

			return fhb;
		}

		/// <summary>
		/// Same lookup as the extension above, but starting from the Family itself.
		/// </summary>
		public static FamilyHostingBehavior GetFamilyHostingBehavior(Family family)
		{
			FamilyHostingBehavior fhb = FamilyHostingBehavior.None;
			try
			{
				int val = ParameterUtilsAc.GetParameterValueAsInteger(family, BuiltInParameter.FAMILY_HOSTING_BEHAVIOR, -1);
				if (val >= 0)
				{
					fhb = (FamilyHostingBehavior) val;
				}
			}
			catch (Exception) { }

			return fhb;
		}

		/// <summary>
		/// The FindInserts flags request rectangular openings, shadows, embedded walls and shared
		/// embedded inserts. A call that passes only the host binds to this overload rather than
		/// the one with the optional flag. Any element that is not a HostObject gives an empty
		/// list.
		/// </summary>
		public static List<Element> GetInserts(this Element hostElement)
		{
			List<Element> retInserts = new List<Element>();

			if (hostElement is HostObject)
			{
				HostObject ho = hostElement as HostObject;
				IList<ElementId> inserts = new List<ElementId>();
				inserts = ho.FindInserts(true, true, true, true);

				foreach (ElementId id in inserts)
				{
					// Ids that do not resolve to an element are dropped, so the result can be
					// shorter than the id list.
					Element el = CollectorUtils.GetElement(ho.Document, id);
					if (el != null)
					{
						retInserts.Add(el);
					}
				}
			}

			return retInserts;
		}

		/// <summary>
		/// Same as above, except that the includeShadows argument controls whether shadow inserts
		/// are reported.
		/// </summary>
		public static List<Element> GetInserts(this Element hostElement, bool includeShadows = true)
		{
			List<Element> retInserts = new List<Element>();

			if (hostElement is HostObject)
			{
				HostObject ho = hostElement as HostObject;
				IList<ElementId> inserts = new List<ElementId>();
				inserts = ho.FindInserts(true, includeShadows, true, true);

				foreach (ElementId id in inserts)
				{
					Element el = CollectorUtils.GetElement(ho.Document, id);
					if (el != null)
					{
						retInserts.Add(el);
					}
				}
			}

			return retInserts;
		}

		/// <summary>
		/// Asks FindInserts for shadows only: openings, embedded walls and shared embedded inserts
		/// are all excluded.
		/// </summary>
		public static List<Element> GetShadowInserts(this Element hostElement)
		{
			List<Element> retInserts = new List<Element>();

			if (hostElement is HostObject)
			{
				HostObject ho = hostElement as HostObject;
				IList<ElementId> inserts = new List<ElementId>();
				inserts = ho.FindInserts(false, true, false, false);

				foreach (ElementId id in inserts)
				{
					Element el = CollectorUtils.GetElement(ho.Document, id);
					if (el != null)
					{
						retInserts.Add(el);
					}
				}
			}

			return retInserts;
		}

		/// <summary>
		/// Prefers the element that owns the face the instance is placed on. It falls back to Host
		/// when there is no face reference or its id is invalid. A null instance throws inside the
		/// try and yields null.
		/// </summary>
		public static Element GetHostFromHostFace(FamilyInstance familyInstance)
		{
			try
			{
				if ((familyInstance.HostFace != null) && (familyInstance.HostFace.ElementId != ElementId.InvalidElementId))
				{
					return CollectorUtils.GetElement(familyInstance.Document, familyInstance.HostFace.ElementId);
				}
				else
				{
					return familyInstance.Host;
				}
			}
			catch (Exception) { }
			
			return null;
		}

		/// <summary>
		/// Candidates are curve-driven family instances (not types) whose bounding boxes intersect
		/// the host's box. Each is kept only if its Host id equals the host's id. The method
		/// returns null rather than an empty list when the host has no outline, and an exception
		/// returns whatever was collected so far.
		/// </summary>
		public static List<FamilyInstance> GetHostedFamilyInstanceElementsSimple(this Element hostElement)
		{
			var retList = new List<FamilyInstance>();
			try
			{
				var outline = BoundingBoxUtils.GetOutline(hostElement.get_BoundingBox(null));
				if (outline == null)
				{
					return null;
				}

				// --- Filters ---
				var bbFilter = new BoundingBoxIntersectsFilter(outline);
				var collector = new FilteredElementCollector(hostElement.Document)
					.OfClass(typeof(FamilyInstance))
					.WhereElementIsCurveDriven()
					.WhereElementIsNotElementType();
				collector.WherePasses(bbFilter);
				
				foreach (Element el in collector)
				{
					try
					{
						FamilyInstance fi = el as FamilyInstance;
						if (fi?.Host != null && fi.Host.Id == hostElement.Id)
						{
							retList.Add(fi);
						}
					}
					catch { }
				}
			}
			catch { }

			return retList;
		}
		
		/// <summary>
		/// Searches a preloaded allElements list instead of querying the document, matching each
		/// element against any member of hostElements. Rebar matches by GetHostId and family
		/// instances by Host. Parts match by part host, and only when unsplit. Slab edges need
		/// shared edge geometry with a Floor in the list, and everything else goes through
		/// getHostElementCS. Duplicates are not removed.
		/// </summary>
		public static List<Element> GetHostedElements<T>(this List<T> hostElements, 
			Func<Element, Element> getHostElementCS, bool skipParts, bool skipWindowsDoors, IList<Element> allElements) 
			where T : Element
		{
			List<Element> retList = new List<Element>();
			try
			{
				// Walking backwards only changes the order of the result. This method never
				// modifies allElements.
				for (int i = allElements.Count - 1; i >= 0; i--)
				{
					Element el = allElements[i];
					try
					{
						if (skipWindowsDoors && (el.Category != null 
							&& (el.Category.Id.IntegerValue == (int) BuiltInCategory.OST_Doors 
							|| el.Category.Id.IntegerValue == (int) BuiltInCategory.OST_Windows)))
						{
							continue;
						}
						
						if (el is Rebar)
						{
							Rebar rebar = el as Rebar;

							ElementId hostId = rebar.GetHostId();

							if (hostElements.Any(h => h.Id == hostId))  // if rebar is hosted for host element - add it
							{
								// Rebar sub-components are added but not searched further, unlike
								// family instances and other elements.
								SubComponentsUtils.GetAllLowestLevelSubcomonents(rebar, ref retList, true);
							}
						}
						else if (el is FamilyInstance) // find all family instances that are hosted here or inner inserts
						{
							FamilyInstance fi = el as FamilyInstance;
							if (fi.Host != null)
							{
								if (hostElements.Any(h => h.Id == fi.Host.Id))
								{
									List<Element> subCompnents = new List<Element>();
									SubComponentsUtils.GetAllLowestLevelSubcomonents(fi, ref subCompnents, true);
									retList.AddRange(subCompnents);
									
									// The matched instance's sub-components become the new host
									// set for a second pass over the same allElements. For
									// example, a door hosted by a wall contributes its
									// sub-components, and anything hosted by those sub-components
									// is appended next.
									retList.AddRange(GetHostedElements(subCompnents, getHostElementCS, skipParts, skipWindowsDoors, allElements));
								}
							}
						}
						else
						{
							// Openings never count as hosted elements in this search.
							if (el == null || el is Opening)
							{
								continue;
							}

							bool addHostedElement = true;
							Element host = null;

							if (el.Category?.Id.IntegerValue == (int) BuiltInCategory.OST_Parts)
							{		
								if (skipParts)
								{
									continue;
								}
								
								Part p = el as Part;
								// A part that has been split further is skipped. Only unsplit
								// parts are traced to their host.
								addHostedElement = !PartUtilities.PartUtilities.IsPartSplitted(p);
								if (addHostedElement)
								{
									host = PartUtilities.PartUtilities.GetPartsHost(p);
								}
							}
							else if (el is SlabEdge)
							{
								// Only a Floor in hostElements can claim a slab edge. The first
								// floor that shares an edge curve with it becomes its host.
								var floor = hostElements.Find(x => x is Floor && IsSlabEdgeHostebByElement(el, x));
								if (floor != null)
								{
									host = floor;
								}
							}
							else
							{
								host = getHostElementCS(el);
							}

							if ((host != null) && hostElements.Any(h => h.Id == host.Id))
							{
								if (addHostedElement)
								{
									List<Element> allElSubcomponents = new List<Element>();
									SubComponentsUtils.GetAllLowestLevelSubcomonents(el, ref allElSubcomponents, true);

									retList.AddRange(allElSubcomponents);

									retList.AddRange(GetHostedElements(allElSubcomponents, getHostElementCS, skipParts, skipWindowsDoors, allElements));
								}
							}
						}
					}
					catch
					{ }
				}
			}
			catch { }

			return retList;
		}
		
		/// <summary>
		/// Document-based variant for a single host. Candidates are all non-type elements except
		/// cameras whose boxes intersect the host's box, widened by a tolerance of 0.1 in internal
		/// units. Each sub-component found triggers a fresh bounding-box query of its own, and a
		/// null result from such a query is replaced by an empty list. The method returns null when
		/// the host has no outline.
		/// </summary>
		public static List<Element> GetHostedElements(this Element hostElement,
			Func<Element, Element> getHostElementCS, bool skipParts, bool skipWindowsDoors)
		{
			// Despite its name, this list collects every kind of hosted element, not only rebar.
			var rebars = new List<Element>();

			try
			{
				var outline = BoundingBoxUtils.GetOutline(hostElement.get_BoundingBox(null));
				if (outline == null)
				{
					return null;
				}

				// --- Filters ---
				var bbFilter = new BoundingBoxIntersectsFilter(outline, tolerance: 0.1);
				var collector = new FilteredElementCollector(hostElement.Document)
					.WhereElementIsNotElementType()
					.WherePasses(new ElementCategoryFilter(BuiltInCategory.OST_Cameras, true));
				
				// Passing true to ElementCategoryFilter inverts it, so when the host is itself a
				// part, all parts are excluded from the candidates.
				if (CategoryUtils.IsElementOfCategory(hostElement, BuiltInCategory.OST_Parts))
				{
					collector.WherePasses(new ElementCategoryFilter(BuiltInCategory.OST_Parts, true));
				}
				
				collector.WherePasses(bbFilter);

				foreach (Element el in collector)
				{
					try
					{
						if (skipWindowsDoors && (el.Category != null
							&& (el.Category.Id.IntegerValue == (int)BuiltInCategory.OST_Doors
							|| el.Category.Id.IntegerValue == (int)BuiltInCategory.OST_Windows)))
						{
							continue;
						}

						if (el is Rebar)
						{
							Rebar rebar = el as Rebar;

							// Unlike the list overload, only a direct match on this host's id
							// counts here.
							if (rebar.GetHostId() == hostElement.Id)  // if rebar is hosted for host element - add it
							{
								SubComponentsUtils.GetAllLowestLevelSubcomonents(rebar, ref rebars, true);
							}
						}
						else if (el is FamilyInstance) // find all family instances that are hosted here or inner inserts
						{
							FamilyInstance fi = el as FamilyInstance;
							if (fi.Host != null && fi.Host.Id == hostElement.Id)
							{
								var subCompnents = new List<Element>();
								SubComponentsUtils.GetAllLowestLevelSubcomonents(fi, ref subCompnents, true);
								rebars.AddRange(subCompnents);

								subCompnents.ForEach(x => rebars.AddRange(GetHostedElements(x, getHostElementCS, skipParts, skipWindowsDoors) ?? new List<Element>()));
							}
						}
						else
						{
							if (el == null || el is Opening)
							{
								continue;
							}

							bool addHostedElement = true;
							Element host = null;

							if (el.Category?.Id?.IntegerValue == (int)BuiltInCategory.OST_Parts)
							{
								if (skipParts)
								{
									continue;
								}

								Part p = el as Part;
								addHostedElement = !PartUtilities.PartUtilities.IsPartSplitted(p);
								if (addHostedElement)
								{
									host = PartUtilities.PartUtilities.GetPartsHost(p);
								}
							}
							else if (el is SlabEdge)
							{
								// Here any host type can own a slab edge, as long as the two share
								// an edge curve. There is no Floor requirement as in the list
								// overload.
								if (IsSlabEdgeHostebByElement(el, hostElement))
								{
									host = hostElement;
								}
							}
							else
							{
								host = getHostElementCS(el);
							}

							if ((host != null && host.Id == hostElement.Id) && addHostedElement)
							{
								var subCompnents = new List<Element>();
								SubComponentsUtils.GetAllLowestLevelSubcomonents(el, ref subCompnents, true);
								rebars.AddRange(subCompnents);

								subCompnents.ForEach(x => rebars.AddRange(GetHostedElements(x, getHostElementCS, skipParts, skipWindowsDoors) ?? new List<Element>()));
							}
						}
					}
					catch
					{
					}
				}
			}
			catch { }

			return rebars;
		}

		/// <summary>
		/// Convenience overload that always skips doors and windows.
		/// </summary>
		public static List<Element> GetHostedElements(this Element hostElement, 
			Func<Element, Element> getHostElementCS, bool skipParts = false)
		{
			return GetHostedElements(hostElement, getHostElementCS, skipParts, true);
		}
		
		/// <summary>
		/// Same defaults as above, but searches the supplied element list instead of querying the
		/// document.
		/// </summary>
		public static List<Element> GetHostedElements(this Element hostElement, List<Element> allElements,
			Func<Element, Element> getHostElementCS, bool skipParts = false)
		{
			return GetHostedElements(new List<Element> { hostElement }, getHostElementCS, skipParts, true, allElements);
		}
		
		#region SlabEdge
		/// <summary>
		/// Collects slab edges whose boxes fall within 0.1 of el's box and that share at least one
		/// edge curve with el. Returns null when el has no outline.
		/// </summary>
		private static List<Element> GetSlabEdgesFromElement(Element el)
		{
			List<Element> retList = new List<Element>();
			try
			{
				var outline = BoundingBoxUtils.GetOutline(el.get_BoundingBox(null));
				if (outline == null)
				{
					return null;
				}

				// --- Filters ---
				var bbFilter = new BoundingBoxIntersectsFilter(outline, tolerance: 0.1);
				var collector = new FilteredElementCollector(el.Document)
					.WhereElementIsNotElementType()
					.OfClass(typeof(SlabEdge));

				collector.WherePasses(bbFilter);
				foreach (Element slabEdge in collector)
				{
					if (IsSlabEdgeHostebByElement(slabEdge, el))
					{
						retList.Add(slabEdge);
					}
				}
			}
			catch { }

			return retList;
		}
		
		/// <summary>
		/// Compares every edge curve of the slab edge with every edge curve of el at a 0.0001
		/// tolerance, and one equal pair is enough. For example, 12 slab-edge curves against 40
		/// floor curves means up to 480 comparisons. An element never hosts itself, and null inputs
		/// or exceptions give false.
		/// </summary>
		private static bool IsSlabEdgeHostebByElement(Element slabEdge, Element el)
		{
			try
			{
				if ((slabEdge != null) && (el != null) && (slabEdge.Id != el.Id))
				{
					var slabEdgeEdges = EdgeExtensionUtils.GetEdgesAsCurves(slabEdge, false);
					var elCurves = EdgeExtensionUtils.GetEdgesAsCurves(el, false);
					
					return slabEdgeEdges.Any(x => elCurves.Any(y => CurveUtils.IsCurvesEqual(x, y, 0.0001)));
				}
			}
			catch { }

			return false;
		}
		#endregion SlabEdge
		
		/// <summary>
		/// Reads the host's geometry as seen in view v and keeps the symbols of geometry instances
		/// in the Cornices category. Because symbols are types, one type can appear several times
		/// in the list. A null geometry throws inside the try and yields an empty list.
		/// </summary>
		public static List<Element> GetSweeps(HostObject host, View v)
		{
			List<Element> retList = new List<Element>();

			try
			{
				Options opt = new Options();
				opt.View = v;
				GeometryElement ge = host.get_Geometry(opt);
				var instances = ge.Where(x => x is GeometryInstance);
				foreach (GeometryInstance gi in instances)
				{
					if (gi.Symbol != null && gi.Symbol.Category.Id.IntegerValue == (int) BuiltInCategory.OST_Cornices)
					{
						retList.Add(gi.Symbol);
					}
				}
			}
			catch { }

			return retList;
		}

		/// <summary>
		/// Adds the category of every element whose host, as resolved by GetElementHostSimple, is
		/// this element, keyed by category name. A repeated name makes Dictionary.Add throw. That
		/// exception is swallowed, so the first category stored under a name is kept.
		/// </summary>
		public static void FindWhatCategoriesElementHosts(Element element, ref Dictionary<string, Category> hostedCategories)
		{
			BoundingBoxXYZ boundingbox = element.get_BoundingBox(null);
			if (boundingbox != null)
			{
				// Forcing Enabled to true is what lets the check below pass for a box that was
				// disabled.
				if (!boundingbox.Enabled)
				{
					boundingbox.Enabled = true;
				}

				if (boundingbox.Enabled)
				{
					Outline outline = null;
					try
					{
						outline = new Outline(boundingbox.Min, boundingbox.Max);
					}
					catch
					{
					}
					// This filter has no tolerance, unlike the 0.1 used by GetHostedElements and
					// the slab-edge search.
					BoundingBoxIntersectsFilter bbFilter = new BoundingBoxIntersectsFilter(outline);
					FilteredElementCollector collector = new FilteredElementCollector(element.Document);
					IList<Element> foundElements = collector.WherePasses(bbFilter).ToElements();
					ElementId elementId = element.Id;

					foreach (Element e in foundElements)
					{
						if (IsElementHostedByOtherElement(e, elementId))
						{
							if (e.Category != null)
							{
								try
								{
									hostedCategories.Add(e.Category.Name, e.Category);
								}
								catch { }
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// List variant of the method above. It deduplicates by category id rather than by name and
		/// keeps whatever the list already held.
		/// </summary>
		public static void FindWhatCategoriesElementHosts(Element element, ref List<Category> hostedCategories)
		{
			BoundingBoxXYZ boundingbox = element.get_BoundingBox(null);
			if (boundingbox != null)
			{
				if (!boundingbox.Enabled)
				{
					boundingbox.Enabled = true;
				}

				if (boundingbox.Enabled)
				{
					Outline outline = null;
					try
					{
						outline = new Outline(boundingbox.Min, boundingbox.Max);
					}
					catch
					{
					}
					BoundingBoxIntersectsFilter bbFilter = new BoundingBoxIntersectsFilter(outline);
					FilteredElementCollector collector = new FilteredElementCollector(element.Document);
					IList<Element> foundElements = collector.WherePasses(bbFilter).ToElements();
					ElementId elementId = element.Id;

					foreach (Element e in foundElements)
					{
						if (IsElementHostedByOtherElement(e, elementId))
						{
							if (e.Category != null)
							{
								try
								{
									if (!hostedCategories.Any(x => x.Id == e.Category.Id))
										hostedCategories.Add(e.Category);
								}
								catch { }
							}
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Returns the elements whose host resolves to this element. It queries doc, not
		/// element.Document, so the caller must pass the document the element lives in. An
		/// exception returns whatever was collected up to that point.
		/// </summary>
		public static List<Element> FindElementsHostetByElement(this Element element, Document doc)
		{
			var retList = new List<Element>();
			try
			{
				BoundingBoxXYZ boundingbox = element.get_BoundingBox(null);
				if (boundingbox != null)
				{
					if (!boundingbox.Enabled)
					{
						boundingbox.Enabled = true;
					}

					if (boundingbox.Enabled)
					{
						Outline outline = null;
						try
						{
							outline = new Outline(boundingbox.Min, boundingbox.Max);
						}
						catch
						{
						}
						BoundingBoxIntersectsFilter bbFilter = new BoundingBoxIntersectsFilter(outline);
						FilteredElementCollector collector = new FilteredElementCollector(doc);
						IList<Element> foundElements = collector.WherePasses(bbFilter).ToElements();
						ElementId elementId = element.Id;

						foreach (Element e in foundElements)
						{
							if (IsElementHostedByOtherElement(e, elementId))
							{
								retList.Add(e);
							}
						}
						
						return retList;
					}
				}
			}
			catch { }

			return retList;
		}

		/// <summary>
		/// An element with no resolvable host never matches.
		/// </summary>
		private static bool IsElementHostedByOtherElement(Element element, ElementId neededHostId)
		{
			Element el = GetElementHostSimple(element);

			return (el != null) ? (el.Id == neededHostId) : false;                
		}
		
		/// <summary>
		/// Resolution order: HOST_ID_PARAM is tried first, and only if it resolves to an element.
		/// Then, by type: a family instance's Host, or else its SuperComponent when that is also a
		/// family instance; an opening's Host; a divided surface's Host; a rebar host through
		/// RebarUtils. For example, a nested instance with no Host returns its parent instance.
		/// Every other case, and any exception, returns null.
		/// </summary>
		public static Element GetElementHostSimple(Element element)
		{
			try
			{
				Element retElem = null;
				Parameter param = ParameterUtilsAc.GetParameter(element, BuiltInParameter.HOST_ID_PARAM);
				if (param != null)
				{
					retElem = CollectorUtils.GetElement(element.Document, param.AsElementId());

					if (retElem != null)
					{
						return retElem;
					}
				}

				try
				{
					if (element is FamilyInstance)
					{
						FamilyInstance fi = element as FamilyInstance;
						if (fi.Host != null)
						{
							return fi.Host;
						}
						else if (fi.SuperComponent != null)
						{
							Element host = fi.SuperComponent;
							if (host is FamilyInstance)
							{
								return host;
							}
						}
					}
					else if (element is Opening)
					{
						Opening opening = element as Opening;
						if (opening.Host != null)
						{
							return opening.Host;
						}
					}
					else if (element is DividedSurface)
					{
						DividedSurface divSurface = element as DividedSurface;
						if (divSurface.Host != null)
						{
							return divSurface.Host;
						}
					}
					else if (element is Rebar)
					{
						Rebar rebar = element as Rebar;
						Element rebarHost = RebarUtils.GetHost(rebar);

						if (rebarHost != null)
						{
							return rebarHost;
						}
					}
				}
				catch { }

			}
			catch { }

			return null;
		}
    }
}
