/*
 * Places independent tags beside dimensions so that they read as text notes, and records where
 * each one sits. For each dimension, CreateTagAsTextNote asks the position strategy for a line
 * direction, an origin and an underline start, shifts the origin by the configured offset, and
 * passes the data to CreateTextNote. CreateTextNote picks the element to tag and calls CreateTag.
 * CreateTag creates the tag, slides it along the line by half its length, can lift it above the
 * line, and appends a TextNoteExtendedInfo to CreatedTextNotes, which grows across calls.
 */
using BelveTra.CollectionExtensions;
using BelveTra.ElementUtils;
using BelveTra.Geometry;
using BelveTra.Utilities;
using BelveTra.WorkshopDrawings.TextNote;
using BelveTra.WorkshopDrawings.TextNote.Persistance;
using BelveTra.WorkshopDrawings.TextNote.TextNotePossition;
using BelveTra.WorkshopDrawings.Model;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.WorkshopDrawings.Tag.TagAsTextNote
{
	public class TagAsTextNoteManager
	{
		/// <summary>
		/// CreateTag adds an entry for each tag it places, and nothing here clears the list, so it
		/// is read after a batch of calls.
		/// </summary>
		public List<TextNoteExtendedInfo> CreatedTextNotes = new List<TextNoteExtendedInfo>();
		private readonly int _ruleCategory;
		private readonly int _ruleGroupId;
		private readonly View _view;
		public readonly ITextNotePossitionStrategy _tagPositionStrategy;
		private FourBoundingPlanes _boundingPlanes;
		private TextNoteGeneralSettingsBase _settings;
		/// <summary>
		/// Maps an element to a group id, which is compared with the rule group id when the element
		/// to tag is picked.
		/// </summary>
		private readonly Func<Element, int> _getGroupId;

		public TagAsTextNoteManager(FourBoundingPlanes boundingPlanes, View view, TextNoteGeneralSettingsBase settings, ITextNotePossitionStrategy tagPositionStrategy, int ruleCategory, int ruleGroupId, Func<Element, int> getGroupId)
		{
			_settings = settings;
			_boundingPlanes = boundingPlanes;
			_view = view;
			_ruleGroupId = ruleGroupId;
			_ruleCategory = ruleCategory;
			_tagPositionStrategy = tagPositionStrategy;
			_getGroupId = getGroupId;
		}

		public IndependentTag CreateTagAsTextNote(Dimension dimension, PositionType simplifiedPosition, FamilySymbol tagSymbol)
		{
			// Horizontal means the dimension line is not parallel to the view's up direction, so
			// any line that is not vertical counts as horizontal.
			bool isHorizontal = IsHorizontal(dimension);

			XYZ textNoteLineDirection = _tagPositionStrategy.GetTextNoteLineDirection(simplifiedPosition);

			XYZ verticalDirectionForTextOriginal = _view.UpDirection;
			if (!isHorizontal)
			{
				verticalDirectionForTextOriginal = _view.RightDirection.Negate();
			}

			XYZ textNoteOrigin = _tagPositionStrategy.GetTextNotePositionOrigin(dimension, simplifiedPosition);

			double ofsetMultplier = 0;
			if (_settings != null)
			{
				ofsetMultplier = _settings.Offset;
				if (!ofsetMultplier.IsZero())
				{
					// The offset setting is multiplied by the view scale: with Offset 2 at scale
					// 50, the origin moves 100 units along the note line direction.
					XYZ offset = textNoteLineDirection * (ofsetMultplier * _view.Scale);
					textNoteOrigin += offset;
				}
			}

			double rotation = 0;
			if (!isHorizontal)
			{
				// Vertical dimensions get a quarter turn, 90 degrees written as PI/2 radians.
				rotation = 90 * (Math.PI / 180);
			}

			TextNoteCreationData creationData = new TextNoteCreationData
			{
				Possition = textNoteOrigin,
				TextNodeUnderlineStartPossition = _tagPositionStrategy.TextNodeUnderlineStartPossition(dimension, simplifiedPosition),
				TextNodeUnderlineDirection = textNoteLineDirection,
				Offset = 0,
				Text = string.Empty,
				SimplifiedPosition = simplifiedPosition,
				Alignment = _tagPositionStrategy.GetTextNoteTextAlignment(simplifiedPosition),
				Rotation = rotation
			};

			return CreateTextNote(creationData, _view, tagSymbol, verticalDirectionForTextOriginal, dimension);
		}

		public IndependentTag CreateTextNote(TextNoteCreationData creationData, View view, FamilySymbol tagType, XYZ verticalDirectionForTextOriginal, Dimension dim)
		{
			// Orientation uses the same horizontal test as the caller, so the tag turns with the
			// dimension.
			TagOrientation tagOrientation = TagOrientation.Vertical;
			if (IsHorizontal(dim))
			{
				tagOrientation = TagOrientation.Horizontal;
			}

			// Tags are added by category and without a leader, at the offset origin taken from the
			// creation data.
			return CreateTag(view.Document, view, TagMode.TM_ADDBY_CATEGORY, false, tagOrientation, tagType, GetElementToEvaluate(dim, _ruleCategory, _ruleGroupId), creationData.Possition, dim, creationData);
		}


		private IndependentTag CreateTag(Document doc, View currentView,
			TagMode tagMode, bool useLeader, TagOrientation tagOrientation, FamilySymbol tagSymbol, Element element, XYZ point, Dimension dim, TextNoteCreationData creationData)
		{
			IndependentTag tag = null;
			// Without a point or an element no tag is made and null is returned.
			if (point != null && element != null)
			{
				try
				{
					tag = IndependentTagUtils.CreateTag(doc, currentView, element, useLeader, tagMode, tagOrientation, point);
					if (useLeader)
					{
						tag.TagHeadPosition = point + currentView.RightDirection.Negate() * 1;
					};
					if (tagSymbol != null)
					{
						tag.ChangeTypeId(tagSymbol.Id);
					}

					if (tag != null)
					{
						var boundingBox = tag.get_BoundingBox(currentView);
						// Tag length is the larger of the bounding box extents along view up and
						// view right, so it measures the run of the text whichever way the tag is
						// turned.
						double tagLength = DoubleUtilities.GetMax(new double[] { PointUtils.GetDistance(boundingBox.Min, boundingBox.Max, currentView.UpDirection), PointUtils.GetDistance(boundingBox.Min, boundingBox.Max, currentView.RightDirection) });
						XYZ direction = _tagPositionStrategy.GetTextNoteLineDirection(creationData.SimplifiedPosition);
						// The tag moves half its length along the note line direction; the
						// bounding box read before the move is still used afterwards, since only
						// its extents are needed.
						TransformationUtils.MoveElement(tag, direction * (tagLength / 2), true);

						double underlineGap = creationData.Possition.DistanceTo(creationData.TextNodeUnderlineStartPossition);
						// The recorded width is the tag length, plus the creation offset (0 from
						// CreateTagAsTextNote), plus the gap from origin to underline start
						// divided by the view scale: a tag 0.5 long with a gap of 10 at scale 50
						// gives 0.5 + 0 + 0.2 = 0.7.
						CreatedTextNotes.Add(new TextNoteExtendedInfo(null, creationData.TextNodeUnderlineStartPossition, creationData.TextNodeUnderlineDirection, tagLength + creationData.Offset + (underlineGap / _view.Scale), creationData.SimplifiedPosition, dim?.DimensionType?.Name, null));

						if (_settings.TextNotePositionType == TextNotePosition.AboveLine)
						{
							// Text height is the smaller bounding box extent, and the tag is
							// lifted by half of it, along view up for horizontal tags and along
							// the negated view right for vertical ones, which is up for the turned
							// text.
							double textHeight = DoubleUtilities.GetMin(new double[] { PointUtils.GetDistance(boundingBox.Min, boundingBox.Max, currentView.UpDirection), PointUtils.GetDistance(boundingBox.Min, boundingBox.Max, currentView.RightDirection) });

							XYZ textUpDirection = currentView.RightDirection.Negate();
							if (tagOrientation == TagOrientation.Horizontal)
							{
								textUpDirection = currentView.UpDirection;
							}
							TransformationUtils.MoveElement(tag, textUpDirection * (textHeight / 2), true);
						}
					}
				}
				catch
				{
				}
			}
			// If a step throws after the tag is created, the tag is still returned, possibly not
			// moved or not recorded.
			return tag;
		}

		private Element GetElementToEvaluate(Dimension dim, int ruleCategoryId, int ruleGroupId)
		{
			// Both rule ids at -1 mean no rule, and the choice is made among the dimension's inner
			// elements with the first and last references dropped; otherwise every element the
			// dimension references, deduplicated by id, is a candidate.
			if (ruleCategoryId == -1 && ruleGroupId == -1)
			{
				var elementsInDimension = GetElementsInDimensionForCountPurposes(dim);
				return GetElementToEvaluate(elementsInDimension, ruleCategoryId, ruleGroupId);
			}
			else
			{
				return GetElementToEvaluate(ElementUtils.DimensionUtils.GetElements(dim).DistinctByExt(x => x.Id).ToList(), ruleCategoryId, ruleGroupId);
			}
		}

		private Element GetElementToEvaluate(List<Element> elementsInDimension, int ruleCategoryId, int ruleGroupId)
		{
			Element owner = elementsInDimension.FirstOrDefault();
			// Before any rule is applied, a single candidate is returned at once, an empty list
			// gives null, two candidates give the first, and three or more give the second.
			if (elementsInDimension.Count == 1)
			{
				return owner;
			}
			if (elementsInDimension.Count > 2)
			{
				owner = elementsInDimension[1];
			}
			// With a rule, the filtered list replaces that pick: no match gives null, one or two
			// matches give the first, three give the second, and four or more give the third. If
			// the filter throws, the earlier pick stands.
			if (ruleCategoryId != -1 || ruleGroupId != -1)
			{
				try
				{
					// An element of the rule's category, or of its group, as the text note
					// formula's element is picked.
					var selectedElemnt = elementsInDimension.FindAll(x => x.Category?.Id?.IntegerValue == ruleCategoryId || _getGroupId(x) == ruleGroupId);
					if (selectedElemnt != null)
					{
						owner = selectedElemnt.FirstOrDefault();
						if (selectedElemnt.Count > 2)
						{
							owner = selectedElemnt[1];
						}
						if (selectedElemnt.Count > 3)
						{
							owner = selectedElemnt[2];
						}
					}
				}
				catch
				{ }
			}
			return owner;
		}

		private static XYZ GetPointForTag(Element element)
		{
			try
			{
				if (element != null)
				{
					XYZ middle = element.GelLocationMiddlePoint();
					if (middle != null)
					{
						return middle;
					}

					if (element.Location != null || (element.Category != null && element.Category.Id.IntegerValue == -2000269))
					{
						XYZ midPoint = element.GetBoundingBoxMidPoint();
						if (midPoint != null)
						{
							return midPoint;
						}
						return element.GelLocationMiddlePoint();
					}
				}
			}
			catch
			{ }
			return null;
		}

		private bool IsHorizontal(Dimension dimension)
		{
			// The dimension curve must be a Line, because any other curve makes the cast null and
			// the Direction read throws.
			var dimLineVector = (dimension.Curve as Line).Direction;
			return !_view.UpDirection.IsVectorsEqualAnySide(dimLineVector);
		}

		public static List<Element> GetElementsInDimensionForCountPurposes(Dimension dim)
		{
			return GetElementsInDimensionForCountPurposes(dim, null);
		}

		public static List<Element> GetElementsInDimensionForCountPurposes(Dimension dim, Element mainElement)
		{
			var elementsInDimension = ElementUtils.DimensionUtils.GetElements(dim);

			// With exactly two elements and a main element, every reference to the main element is
			// removed and the other is left.
			if (elementsInDimension.Count == 2
				&& mainElement != null)
			{
				elementsInDimension.RemoveAll(x => x.Id == mainElement.Id);
			}
			else
			{
				//Remove the first one if we have more than 1 element
				if (elementsInDimension.Count > 1)
				{
					// Otherwise the first and then the last reference are dropped while more than
					// one remains: five references keep the middle three, two keep only the
					// second, and one is kept.
					elementsInDimension.RemoveAt(0);
				}
				//Remove the last one if we still have more than 1 element
				if (elementsInDimension.Count > 1)
				{
					elementsInDimension.RemoveAt(elementsInDimension.Count - 1);
				}
			}
			return elementsInDimension.DistinctByExt(x => x.Id).ToList();
		}
	}
}
