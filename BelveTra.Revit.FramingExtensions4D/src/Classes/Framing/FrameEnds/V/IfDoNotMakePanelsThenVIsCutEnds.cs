/*
 * Makes V joins cut their plate ends by the connection angle when the frame settings say panels
 * are not framed. One Process overload applies this to the four V connection configurations of the
 * default wall frame. The other overload does the same for a total frame's defaults and also for
 * each side segment whose join type is a V join. The flag is only ever set to true, so a second
 * run changes nothing, and FramePanels being true leaves every setting as it was.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig;
using BelveTra.Revit.FramingExtensions4D.FramingJoins.JoinTypes;
using System.Collections.Generic;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.FrameEnds.V
{
    public class IfDoNotMakePanelsThenVIsCutEnds
    {
        public void Process(DefaultFrameInfo defaultsFrameInfo)
        {
            if(defaultsFrameInfo?.DefaultWallFrame != null)
            {
                if (!defaultsFrameInfo.DefaultCommonFramingSettings.FramePanels)
                {
                    SetVJoinCutEndByConnectionAngle(defaultsFrameInfo.DefaultWallFrame.VConnectionConfig);

                    SetVJoinCutEndByConnectionAngle(defaultsFrameInfo.DefaultWallFrame.VConnectionConfigFreeInner);

                    SetVJoinCutEndByConnectionAngle(defaultsFrameInfo.DefaultWallFrame.VConnectionConfigFreeOutter);

                    SetVJoinCutEndByConnectionAngle(defaultsFrameInfo.DefaultWallFrame.VConnectionConfigInternal);


                }
            }
        }

        /// <summary>
        /// A config or split info that is null is skipped.
        /// </summary>
        private void SetVJoinCutEndByConnectionAngle(RotatableConnectionBase vJoinConfig)
        {
            if (vJoinConfig?.PlatesSplitInfo != null)
            {
                vJoinConfig.PlatesSplitInfo.CutEndByConnectionAngle = true;
            }
        }

        public void Process(TotalFrame totalWallFrame)
        {
            if (totalWallFrame?.DefaultFrameInfo?.DefaultCommonFramingSettings != null)
            {
                if (!totalWallFrame.DefaultFrameInfo.DefaultCommonFramingSettings.FramePanels)
                {
                    Process(totalWallFrame.DefaultFrameInfo);

                    if (totalWallFrame.SideSegments != null)
                    {
                        // FindAll copies the matching segments into a new list, but their
                        // ConnectionConfig objects are updated in place.
                        List<EndFrameSegment> allVSegments = totalWallFrame.SideSegments.FindAll(x => WallJoinTypeUtils.IsVJoin(x.JoinType));

                        foreach (EndFrameSegment vseg in allVSegments)
                        {
                            SetVJoinCutEndByConnectionAngle(vseg.ConnectionConfig);
                        }
                    }
                }
            }
        }
    }
}
