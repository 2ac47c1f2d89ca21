using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.OpeningModel.Configurations.LayeredTypes;
using Prism.Events;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Openings
{
    /// <summary>
    /// The main trimmer type was chosen for all trimmers of a joined opening (the type is the payload).
    /// </summary>
    public class SetTypeForAllJoinedTrimmersEvent : PubSubEvent<SerizlizedMainTrimmerType>
    {
    }
}
