/*
 * Chooses which item-position values a WPF list offers for a custom join type, and relabels them
 * in terms that fit that join. Convert first restores each EnumerationMember's first-seen
 * description from a weak table. This is needed because the Translate methods overwrite
 * Description on the shared member objects, and an earlier conversion may have relabelled them.
 * GetValidXPositionTypes then picks one rule set from the join identity. Only-standard types are
 * delegated to CustomJoinAvailableItemPositions. Ridge-like types, stud-like or nogging types, and
 * F or L joins each remove their own positions. The ridge-like and stud or nogging paths also
 * rewrite the labels.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Model;
using static BelveTra.Revit.FramingExtensions4D.Forms.MarkupExtensions.MultilangEnumerationExtension;
using BelveTra.Revit.FramingExtensions4D.FramingJoins.JoinTypes;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Data;
using System.Windows.Markup;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.View.UserControls
{
    public class PositionByJoinTypeBindingConverter : MarkupExtension, IMultiValueConverter
    {
        /// <summary>
        /// Keyed weakly by member, so a stored description lives only as long as the member object,
        /// and the first description recorded for a member is the one reused.
        /// </summary>
        private static readonly ConditionalWeakTable<EnumerationMember, string> OriginalDescriptions = new ConditionalWeakTable<EnumerationMember, string>();
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // values[1] is cast directly, so a wrong type throws, is caught below, and the
                // unfiltered values[0] is returned.
                var identity = (CustomJoinTypeIdentity)values[1];
                var baseItems = values[0] as EnumerationMember[];
                var allPositionTypes = baseItems.ToList();
                // GetValue stores m.Description only the first time a member is seen. Afterwards
                // it hands back that stored text, undoing labels written by an earlier ridge, stud
                // or nogging pass before filtering starts again.
                foreach (var member in allPositionTypes)
                {
                    member.Description = OriginalDescriptions.GetValue(member, m => m.Description);
                }

                return GetValidXPositionTypes(identity, allPositionTypes).ToArray();
            }
            catch
            {

            }
            return values[0];
        }

        /// <summary>
        /// Mutates and returns the list passed in, except in the only-standard case, which returns
        /// whatever GetValid returns. The branches are tried in order, so an identity that is both
        /// ridge-like and stud-like gets the ridge rules.
        /// </summary>
        public static List<EnumerationMember> GetValidXPositionTypes(CustomJoinTypeIdentity identity, List<EnumerationMember> allPositionTypes)
        {
            var joinType = identity.ConnectionType;
            if (identity.IsOnlyStandardPositionValid())
            {
                return Classes.Joins.CustomFramingJoins.View.Converters.CustomJoinAvailableItemPositions.GetValid(allPositionTypes, identity);
            }
            else if (identity.IsRidgeLikeWithTwoPredefinedPositions())
            {
                // Removes seven positions, Standart among them; labels are rewritten only for the
                // members that survive this removal.
                RemoveValues(allPositionTypes, new List<JoinItemPossition>()
                {
                    JoinItemPossition.Standart,
                    JoinItemPossition.Center,
                    JoinItemPossition.CenterSide1,
                    JoinItemPossition.CenterSide2,
                    JoinItemPossition.ExternalSide2,
                    JoinItemPossition.InternalSide2,
                    JoinItemPossition.ConnectedLayerOppositeSideCenter,
                });

                if (identity.IsRidge())
                {
                    TranslateToRidgeSpecificTerms(allPositionTypes);
                }
                else
                {
                    // Non-ridge identities get the window-window labels when
                    // IsJoinedBottomTrimmerWindowWindow holds, and the bottom-trimmer labels
                    // otherwise.
                    if (identity.IsJoinedBottomTrimmerWindowWindow())
                    {
                        TranslateToJoinedOpeningBottomTrimmerWindowWindowSpecificTerms(allPositionTypes);
                    }
                    else
                    {
                        TranslateToJoinedOpeningBottomTrimmerSpecificTerms(allPositionTypes);
                    }
                }

                return allPositionTypes;
            }
            else if (identity.DrawLikeStud() || identity.IsNogging())
            {
                RemoveValues(allPositionTypes, new List<JoinItemPossition>()
                {
                    JoinItemPossition.CenterSide1,
                    JoinItemPossition.CenterSide2,
                    JoinItemPossition.InternalSide1,
                    JoinItemPossition.InternalSide2,
                    JoinItemPossition.ConnectedLayerOppositeSideCenter
                });
                // Stud labels are written first. A nogging that is not drawn like a stud then has
                // them overwritten with nogging labels, for every member whose Value parses.
                TranslateToStudSpecificTerms(allPositionTypes);
                if (identity.IsNogging() && !identity.DrawLikeStud())
                {
                    TranslateToNoggingSpecificTerms(allPositionTypes);
                }
                return allPositionTypes;
            }
            else
            {
                // IsFJoin is checked before IsLJoin, so a type matching both gets the F-join
                // removals; a type matching neither keeps every position.
                if (WallJoinTypeUtils.IsFJoin(joinType))
                {
                    List<JoinItemPossition> joinItemPossitionsForFJoin = new List<JoinItemPossition>()
                {
                    JoinItemPossition.Center,
                    JoinItemPossition.CenterSide1,
                    JoinItemPossition.CenterSide2,
                    JoinItemPossition.ExternalSide1,
                    JoinItemPossition.ExternalSide2,
                    JoinItemPossition.InternalSide2,
                    JoinItemPossition.ConnectedLayerOppositeSideCenter
                };

                    // A free L join that reaches this branch keeps
                    // ConnectedLayerOppositeSideCenter, so six positions are removed instead of
                    // seven.
                    if (WallJoinTypeUtils.IsFreeLJoin(joinType))
                    {
                        joinItemPossitionsForFJoin.Remove(JoinItemPossition.ConnectedLayerOppositeSideCenter);
                    }
                    RemoveValues(allPositionTypes, joinItemPossitionsForFJoin);
                }
                else if (WallJoinTypeUtils.IsLJoin(joinType))
                {
                    List<JoinItemPossition> joinItemPossitionsForFJoin = new List<JoinItemPossition>()
                {
                    JoinItemPossition.ExternalSide1,
                    JoinItemPossition.ConnectedLayerOppositeSideCenter
                };
                    RemoveValues(allPositionTypes, joinItemPossitionsForFJoin);
                }
                return allPositionTypes;
            }
        }

        /// <summary>
        /// Same backward removal as in the align-type converter: members are matched by parsing the
        /// text of Value as a position name, and members that don't parse stay.
        /// </summary>
        private static void RemoveValues(List<EnumerationMember> allAllignTypes, List<JoinItemPossition> removeItems)
        {
            for (int i = allAllignTypes.Count - 1; i >= 0; i--)
            {
                JoinItemPossition currentPossitionType;
                if (Enum.TryParse(allAllignTypes[i].Value.ToString(), out currentPossitionType))
                {
                    if (removeItems.Contains(currentPossitionType))
                    {
                        allAllignTypes.RemoveAt(i);
                    }
                }
            }
        }

        /// <summary>
        /// Each Translate method writes Description in place on the shared member. Members whose
        /// Value does not parse keep their current text, which Convert's restore step has already
        /// reset to the first-seen description.
        /// </summary>
        private static void TranslateToRidgeSpecificTerms(List<EnumerationMember> allAllignTypes)
        {
            for (int i = allAllignTypes.Count - 1; i >= 0; i--)
            {
                JoinItemPossition currentPossitionType;
                if (Enum.TryParse(allAllignTypes[i].Value.ToString(), out currentPossitionType))
                {
                    allAllignTypes[i].Description = currentPossitionType.GetRidgeTranslation();
                }
            }
        }

        private static void TranslateToJoinedOpeningBottomTrimmerSpecificTerms(List<EnumerationMember> allAllignTypes)
        {
            for (int i = allAllignTypes.Count - 1; i >= 0; i--)
            {
                JoinItemPossition currentPossitionType;
                if (Enum.TryParse(allAllignTypes[i].Value.ToString(), out currentPossitionType))
                {
                    allAllignTypes[i].Description = currentPossitionType.GetJoinedBottomTrimmerTranslation();
                }
            }
        }

        private static void TranslateToJoinedOpeningBottomTrimmerWindowWindowSpecificTerms(List<EnumerationMember> allAllignTypes)
        {
            for (int i = allAllignTypes.Count - 1; i >= 0; i--)
            {
                JoinItemPossition currentPossitionType;
                if (Enum.TryParse(allAllignTypes[i].Value.ToString(), out currentPossitionType))
                {
                    allAllignTypes[i].Description = currentPossitionType.GetJoinedBottomTrimmerWindowWindowTranslation();
                }
            }
        }

        private static void TranslateToStudSpecificTerms(List<EnumerationMember> allAllignTypes)
        {
            for (int i = allAllignTypes.Count - 1; i >= 0; i--)
            {
                JoinItemPossition currentPossitionType;
                if (Enum.TryParse(allAllignTypes[i].Value.ToString(), out currentPossitionType))
                {
                    allAllignTypes[i].Description = currentPossitionType.GetStudTranslation();
                }
            }
        }

        private static void TranslateToNoggingSpecificTerms(List<EnumerationMember> allAllignTypes)
        {
            for (int i = allAllignTypes.Count - 1; i >= 0; i--)
            {
                JoinItemPossition currentPossitionType;
                if (Enum.TryParse(allAllignTypes[i].Value.ToString(), out currentPossitionType))
                {
                    allAllignTypes[i].Description = currentPossitionType.GetNoggingTranslation();
                }
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException("Not implemented");
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
