/*
 * Lists the kinds of insert an element can be, each tagged with a label uid and a flag for whether
 * it appears in labeling.
 */
using BelveTra.GeometryAnalyzer.Utils.Attributes;
using BelveTra.GeometryAnalyzer.Utils.Attributes.NamedValue;

namespace BelveTra.GeometryAnalyzer.DataClasses
{
    public enum InsertCategory
    {
        [LabelUid("WindowIUid")]
        [ShowInLabelingAttribute(true)]
        Window,

        [LabelUid("DorrIUid")]
        [ShowInLabelingAttribute(true)]
        Door,

        [LabelUid("GenericIUid")]
        [ShowInLabelingAttribute(true)]
        Generic,

        [LabelUid("OpeningUid")]
        [ShowInLabelingAttribute(true)]
        Opening,

        /// <summary>
        /// Mixed, System and Other pass a second false argument that the first four members do not.
        /// </summary>
        [LabelUid("MixedUid")]
        [ShowInLabelingAttribute(true, false)]
        Mixed,

        [LabelUid("SystemUid")]
        [ShowInLabelingAttribute(true, false)]
        System,

        [LabelUid("OtherUid")]
        [ShowInLabelingAttribute(true, false)]
        Other,

        /// <summary>
        /// Undifiend is the only member excluded from labeling.
        /// </summary>
        [LabelUid("UndifiendUid")]
        [ShowInLabelingAttribute(false)]
        Undifiend
    }
}
