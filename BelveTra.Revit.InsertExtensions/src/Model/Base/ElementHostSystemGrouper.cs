/*
 * Groups element hosts into composite hosts by proximity. Non-part hosts are clustered when their
 * real-length location lines are parallel, facing either way, and within the maximal distance of
 * some member of a group; part hosts go to a separate grouper with the same distance. Each cluster
 * becomes one ElementHostSystem, and the part groups are added after them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.Geometry;
using BelveTra.Revit.InsertExtensions.Model.Hosts;
using BelveTra.Utilities;
namespace BelveTra.Revit.InsertExtensions.Model.Base
{
	/// <summary> Group neighbour elements into groups (stacks) by proximity </summary>
	public class ElementHostSystemGrouper : IElementHostSystemGrouper
	{
		private IElementHostSystemGrouper _partGrouper = new PartHostSystemGrouper();
		/// <summary> Groups element hosts by proximity of their location lines </summary>
		/// <param name="elementHosts"> Collections of element hosts </param>
		/// <param name="maximalDistance"> Maximal distance between lines of two elements, 
		/// which are recognized as belonging to one group </param>
		public List<ElementHostSystem> GroupElementsIntoHostSystems(IEnumerable<ElementHost> elementHosts, double maximalDistance)
		{
			var neighboursGroups = new List<List<ElementHost>>();

			var notPartHosts = elementHosts.Where(x => !(x is PartHost));
			foreach (var elementHost in notPartHosts)
			{
				// A group matches the current host when any one of its members is both close
				// enough and parallel, so grouping chains through neighbours.
				var neighboursGroupsList = neighboursGroups.Where(neighboursGroup => neighboursGroup.Any(x => DistanceBetweenLines(x.RealLengthLocationLine, elementHost.RealLengthLocationLine).IsLessOrEqual(maximalDistance) &&
																	x.RealLengthLocationLine.Direction.IsVectorsEqualAnySide(elementHost.RealLengthLocationLine.Direction)))
										.ToList();

				var containingGroup = neighboursGroupsList.FirstOrDefault();
				// A host with no matching group starts a new group of its own.
				if (containingGroup == null)
				{
					containingGroup = new List<ElementHost>();
					neighboursGroups.Add(containingGroup);
				}
				else
				{
					// When the host matches several groups, it bridges them, e.g. groups A and B
					// both near host H: B's members go into A, B is dropped, and H joins A.
					foreach (var neighboursGroup in neighboursGroupsList.Skip(1))
					{
						containingGroup.AddRange(neighboursGroup);
						neighboursGroups.Remove(neighboursGroup);
					}
				}
				containingGroup.Add(elementHost);
			}

			var result = new List<ElementHostSystem>();
			foreach (var neighboursGroup in neighboursGroups)
			{
				// Every group holds at least the host that created it, so each ElementHostSystem
				// gets a non-empty collection.
				result.Add(new ElementHostSystem(neighboursGroup));
			}
			// Part hosts skip the proximity loop above and are grouped only by the part grouper.
			result.AddRange(_partGrouper.GroupElementsIntoHostSystems(elementHosts.Where(x => x is PartHost), maximalDistance));
			return result;
		}

		private static double DistanceBetweenLines(Line line1, Line line2)
		{
			var cross = line1.Direction.CrossProduct(line1.Direction);
			var length = cross.GetLength();
			if (length.IsDoublesEqual(0))
			{
				var pJ_1 = line2.GetPointProjected(line1.GetEndPoint(0));
				return line1.Distance(pJ_1);
			}
			// Each endpoint of one line is projected onto the other line, the distance from the
			// other line to each projected point is taken, and the smallest of the four is
			// returned.
			var pI_1 = line2.GetPointProjected(line1.GetEndPoint(0));
			var pI_2 = line2.GetPointProjected(line1.GetEndPoint(1));
			var pJ_2 = line1.GetPointProjected(line2.GetEndPoint(0));
			var pJ_3 = line1.GetPointProjected(line2.GetEndPoint(1));

			var value1 = Math.Min(line1.Distance(pI_1), line1.Distance(pI_2));
			var value2 = Math.Min(line2.Distance(pJ_2), line2.Distance(pJ_3));
			return Math.Min(value1, value2);
		}
	}
}
