/*
 * Decides which bays along a row of intersections receive a nogging and marks each added nogging
 * as start-side or end-side. CheckBayCount first applies a repeat-every-N filter, then, when bay
 * settings are active, keeps or drops the first and last bays at the configured side. An
 * L-connection position is resolved against the frame through BayCountUtils before it is used. The
 * remaining virtual members pass data through or do nothing, so subclasses can override them to
 * change how intersections and noggings are handled.
 */
using System.Collections.Generic;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Noggings;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Nogging.Bays {
	public class BayCountManager {

		protected readonly TotalFrame _frame;
		protected readonly NoggingInfo _noggingInfo;
		/// <summary>
		/// Number of intersections on the row, so the row holds one bay fewer; IsValidByBayPosition
		/// uses this to find the bays at the end side.
		/// </summary>
		protected readonly int _intersectedSegmentsCount;

		public BayCountManager(TotalFrame frame, NoggingInfo noggingInfo, int intersectedSegmentsCount) {
			_frame = frame;
			_noggingInfo = noggingInfo;
			_intersectedSegmentsCount = intersectedSegmentsCount;
		}

		/// <summary>
		/// i is a zero-based bay index; returns whether a nogging belongs in that bay.
		/// </summary>
		public virtual bool CheckBayCount(int i) {
			bool isValid = true;
			// Example: every 3 bays with StartBaysFromIndex 1 keeps i = 0, 3, 6, since (i+1) % 3
			// == 1.
			if (_noggingInfo.EveryNumberOfBays > 1) {
				int startNumber = _noggingInfo.StartBaysFromIndex;
				isValid = (i + 1) % _noggingInfo.EveryNumberOfBays == startNumber;
			}

			if (_noggingInfo.BaySettingsAreActive()) {
				BaysPossitionType bayPossition = _noggingInfo.BayPossition;
				if (bayPossition.IsLConnection()) {
					bayPossition = BayCountUtils.GetLBayPosition(_frame, bayPossition);
					// A position that stays an L-connection after resolution skips the repeat
					// filter, and the result depends only on ExceptFirstAndLast.
					if (bayPossition.IsLConnection()){
						if(_noggingInfo.ExceptFirstAndLast) {
							return true;
						}
						return false;
					}
				}

				return isValid && IsValidByBayPosition(i, bayPossition);
			}

			return isValid;
		}

		private BaysPossitionType GetSimpleBayPosition() {
			BaysPossitionType bayType = _noggingInfo.BayPossition;
			if (bayType.IsLConnection()) {
				bayType = BayCountUtils.GetLBayPosition(_frame, bayType);
			}
			return bayType;
		}

		private bool IsValidByBayPosition(int i, BaysPossitionType bayPosition) {
			// One-based start index turned into a zero-based offset, clamped at 0.
			int numberOfBays = GetStartAddingBaysFromIndex();
			// Example: 10 intersections, NumberOfBays 2, offset 0 gives count 7, so the start
			// range is bays 0–1 and the end range is bays 7–8, the last two of bays 0–8.
			int count = _intersectedSegmentsCount - 1 - _noggingInfo.NumberOfBays;
			bool isValid = true;
			if (bayPosition == BaysPossitionType.BothSides) {
				if (_noggingInfo.ForFirstAndLast) {
					if (!IsValidBay(numberOfBays, _noggingInfo.NumberOfBays + numberOfBays, i)) {
						if (!IsValidBay(count - numberOfBays, count - numberOfBays + _noggingInfo.NumberOfBays, i)) {
							isValid = false;
						}
					}
				}

				// Runs after ForFirstAndLast and can only clear the result, so with both flags set
				// it decides for the bays inside the ranges.
				if (_noggingInfo.ExceptFirstAndLast) {
					if (IsValidBay(numberOfBays, _noggingInfo.NumberOfBays + numberOfBays, i) ||
						IsValidBay(count - numberOfBays, count - numberOfBays + _noggingInfo.NumberOfBays, i)) {
						isValid = false;
					}
				}
			}

			if (bayPosition == BaysPossitionType.StartSide) {
				if (_noggingInfo.ForFirstAndLast) {
					if (!IsValidBay(numberOfBays, _noggingInfo.NumberOfBays + numberOfBays, i)) {
						isValid = false;
					}
				}
				
				if (_noggingInfo.ExceptFirstAndLast) {
					if (IsValidBay(numberOfBays, _noggingInfo.NumberOfBays + numberOfBays, i)) {
						isValid = false;
					}
				}
			}

			if (bayPosition == BaysPossitionType.EndSide) {
				if (_noggingInfo.ForFirstAndLast) {
					if (!IsValidBay(count - numberOfBays, count - numberOfBays + _noggingInfo.NumberOfBays, i)) {
						isValid = false;
					}
				}

				if (_noggingInfo.ExceptFirstAndLast) {
				if (IsValidBay(count - numberOfBays, count - numberOfBays + _noggingInfo.NumberOfBays, i)) {
						isValid = false;
					}
				}
			}

			return isValid;
		}

		private int GetStartAddingBaysFromIndex() {
			int numberOfBays = _noggingInfo.StartBaysFromIndex - 1;
			if (numberOfBays < 0) {
				numberOfBays = 0;
			}

			return numberOfBays;
		}

		/// <summary>
		/// Half-open range: validTo itself is excluded.
		/// </summary>
		private bool IsValidBay(int validFrom, int validTo, int checkAgainst) {
			return validFrom <= checkAgainst && checkAgainst < validTo;
		}

		/// <summary>
		/// Pass-through hooks; subclasses may substitute the intersections or react to segment
		/// outcomes.
		/// </summary>
		public virtual CurveAndSegmentInfo GetCurrent(CurveAndSegmentInfo currentIntersection) {
			return currentIntersection;
		}

		public virtual CurveAndSegmentInfo GetNext(CurveAndSegmentInfo nextIntersection) {
			return nextIntersection;
		}

		public virtual void CurrentAndNextFormsValidSegment() { }
		public virtual void CurrentAndNextFormsInvalidSegment() { }
		public virtual void CurrentAndNextFormsInvalidSegmentMinLength() { }
		public virtual void CurrentAndNextFormsInvalidSegmentMinLength(HorizontalFrameSegment newNogging) { }

		public virtual void AddNogging(List<HorizontalFrameSegment> neededNoggings, HorizontalFrameSegment newNogging) {
			neededNoggings.Add(newNogging);
			SetStartOrEnd(newNogging);
		}

		/// <summary>
		/// With bay settings inactive, both flags are cleared; with them active, at most one of
		/// START and END is true.
		/// </summary>
		protected void SetStartOrEnd(HorizontalFrameSegment newNogging) {
			if (newNogging != null) {
				if (_noggingInfo.BaySettingsAreActive()) {
					BaysPossitionType bayType = GetSimpleBayPosition();
					newNogging.SetSetting(GLOBAL_PARAMETERS.START, bayType == BaysPossitionType.StartSide);
					newNogging.SetSetting(GLOBAL_PARAMETERS.END, bayType == BaysPossitionType.EndSide);
				} else {
					newNogging.SetSetting(GLOBAL_PARAMETERS.START, false);
					newNogging.SetSetting(GLOBAL_PARAMETERS.END, false);
				}
			}
		}

        /// <summary>
        /// Called once a row is processed; the base version returns the list unchanged.
        /// </summary>
        public virtual List<HorizontalFrameSegment> OnOneRowOfIntersectionsProcessed(List<HorizontalFrameSegment> neededNoggings) {
			return neededNoggings;
        }
    }
}
