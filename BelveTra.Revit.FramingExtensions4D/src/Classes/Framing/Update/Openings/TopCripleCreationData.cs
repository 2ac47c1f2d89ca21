using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.OpeningModel.JoinedOpening;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;
using Autodesk.Revit.DB;
using System.Collections.Generic;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings
{
    /// <summary>
    /// Per-crop data for top cripple creation, looked up by header Uid.
    /// </summary>
    public class TopCripleCreationData
    {
        public SharedSegmentAndHeader Header { get; set; }//все прочее - см где испоьзуется
        public List<TopTrimmerStudManagerWithCustomBlock> TopTrimmerManagers { get; set; }

        public SharedOpeningSegmentWithInBetweens SharedSegment { get; set; }



        /// <summary>
        /// Trimmer and king data for the two sides of the openings in this join.
        /// </summary>
        public OpeningInJoinSideTrimmersKings LeftSide { get; set; }
        public OpeningInJoinSideTrimmersKings RightSide { get; set; }

        /// <summary>
        /// Линия ниже которой строить заготовки третьей позиции - это нижняя линия верхнего диапазона кингов
        /// </summary>
        public Line FinalLine { get; set; }



        /// <summary>
        /// 4.0.3.1 перенесено из SharedSegmentAndHeader, одинаковые для просто swm i swm+ InBetweenVerticalOpeningJoin
        /// </summary>
        public JoinedCrippleSettings CrippleSettings { get; set; }
        public FrameOpening BiggestOpeningInThisVirtualJoin { get; set; }

        /// <summary>
        /// A header belongs to this data when its Uid is in this list; a null list matches no
        /// header.
        /// </summary>
        public List<string> ContainedHeaderUids { get; set; }//4.9.1.7,4.8.1.4 перечень UID хэдеров и огибающих кингов внутри открывания, может быть просто пересечения, т.е. и вирт перемычки тут
    }
}
