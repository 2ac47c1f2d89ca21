/*
 * Base for tree tabs whose two preview images change while the pointer is over an option. A
 * subclass sets BaseImagePath and BaseImageName and then calls SetDefaultImages, which puts the
 * _2D picture in TabInnerImage and the _3D picture in TabOutterImage. Entering an option with a
 * UiGroupCaption adds its DisplayImage and DisplayImageSecondary as suffixes, and leaving restores
 * the plain pictures. Each image path is rebuilt from GLOBAL_STATE on every call.
 */
using BelveTra.CommonControls.UI.TreeConfiguration.Classes;
using BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.View;
using BelveTra.Revit.WPFStyles.Base;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using System;
using System.Linq;
using System.Windows.Input;
using System.Xml.Serialization;

namespace BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.VM.Tabs
{
    public class MouseMoveChangeImageTabBase : TreeViewTabProviderBase
    {
        [XmlIgnore]
        public ICommand MouseEnterCommand
        {
            get
            {
                // Created on first read and reused afterwards, so bindings get the same instance
                // unless the setter replaces it.
                if (_mouseEnterCommand == null)
                {
                    _mouseEnterCommand = new RelayCommandWithRS((param) => this.MouseEnter(param));
                }
                return _mouseEnterCommand;
            }
            set { _mouseEnterCommand = value; }
        }
        [XmlIgnore]
        public ICommand MouseLeaveCommand
        {
            get
            {
                if (_mouseLeaveCommand == null)
                {
                    _mouseLeaveCommand = new RelayCommandWithRS((param) => this.MouseLeave(param));
                }
                return _mouseLeaveCommand;
            }
            set { _mouseLeaveCommand = value; }
        }

        private ICommand _mouseEnterCommand;
        private ICommand _mouseLeaveCommand;

        public MouseMoveChangeImageTabBase()
            : base()
        {
        }

        /// <summary>
        /// Resets both images to the versions without a suffix. The shown subclass constructors
        /// call it once the image fields are set, and MouseLeave calls it too.
        /// </summary>
        public void SetDefaultImages()
        {
            this.SetSecondaryImage("");
            this.SetPrimaryImage("");
        }

        private void SetSecondaryImage(string parameter)
        {
            // For example, base name SheathingDimensionsTree_Tab1 with parameter "2" gives
            // ...SheathingDimensionsTree_Tab1_3D_2.png. A blank or whitespace parameter drops both
            // the underscore and the suffix.
            this.TabOutterImage = GetBaseImagePath() + this.BaseImageName + "_3D" +
                                            (string.IsNullOrWhiteSpace(parameter) ? "" : "_" + parameter) + ".png";
        }

        private string GetBaseImagePath()
        {
            // This is the default root that Replace looks for in BaseImagePath. If BaseImagePath
            // lacks this prefix, Replace returns it unchanged.
            string path = "pack://application:,,,/BelveTra.Revit.FramingExtensions4D;component\\Forms\\PartConfiguration\\Resources\\Images";
            

            // Paths under NonSheathingParts use their own root, with the same floor and steel
            // folder choices as below.
            if (this.BaseImagePath.Contains("NonSheathingParts"))
            {
                path = "pack://application:,,,/BelveTra.Revit.FramingExtensions4D;component\\Forms\\PartConfiguration\\Resources\\NonSheathingParts\\Images";
                if (GLOBAL_STATE.FRAME_HOST_TYPE != FrameHostType.WallFrame)
                {
                    if (GLOBAL_STATE.IsSteelTool())
                    {
                        return this.BaseImagePath.Replace(path, "pack://application:,,,/BelveTra.Revit.FramingExtensions4D;component\\Forms\\PartConfiguration\\Resources\\NonSheathingParts\\ImagesFloorMetal");                        
                    }
                    else
                    {
                        return this.BaseImagePath.Replace(path, "pack://application:,,,/BelveTra.Revit.FramingExtensions4D;component\\Forms\\PartConfiguration\\Resources\\NonSheathingParts\\ImagesFloorWood");                        
                    }

                }
                else
                {
                    if (GLOBAL_STATE.IsSteelTool())
                    {
                        return this.BaseImagePath.Replace(path, "pack://application:,,,/BelveTra.Revit.FramingExtensions4D;component\\Forms\\PartConfiguration\\Resources\\NonSheathingParts\\ImagesM");                        
                    }
                }

                // Wall host without the steel tool: the path is used unchanged.
                return this.BaseImagePath;
            }

            // Non-wall hosts choose a floor folder by the steel flag. For example,
            // ...Resources\Images\Tabs\T\ becomes ...Resources\ImagesFloorMetal\Tabs\T\ for steel
            // and ...ImagesFloorWood\Tabs\T\ otherwise. Wall hosts switch to ImagesM only for
            // steel.
            if (GLOBAL_STATE.FRAME_HOST_TYPE != FrameHostType.WallFrame)
            {
                if (GLOBAL_STATE.IsSteelTool())
                {
                    return this.BaseImagePath.Replace(path, "pack://application:,,,/BelveTra.Revit.FramingExtensions4D;component\\Forms\\PartConfiguration\\Resources\\ImagesFloorMetal");                    
                }
                else
                {
                    return this.BaseImagePath.Replace(path, "pack://application:,,,/BelveTra.Revit.FramingExtensions4D;component\\Forms\\PartConfiguration\\Resources\\ImagesFloorWood");                    
                }
            }
            else
            {
                if (GLOBAL_STATE.IsSteelTool())
                {
                    return this.BaseImagePath.Replace(path, "pack://application:,,,/BelveTra.Revit.FramingExtensions4D;component\\Forms\\PartConfiguration\\Resources\\ImagesM");
                    
                }
            }
                   

            return this.BaseImagePath;
        }

        private void SetPrimaryImage(string parameter)
        {
            // Uses the same pattern as the secondary image but with _2D, so both images take the
            // same suffix rule.
            this.TabInnerImage = GetBaseImagePath()
                                            + this.BaseImageName + "_2D" +
                                            (string.IsNullOrWhiteSpace(parameter) ? "" : "_" + parameter) + ".png";
        }

        /// <summary>
        /// Only a UiGroupCaption changes the images; null or any other type leaves them as they
        /// are. Each image is set separately. A group with DisplayImage "T1" and an empty secondary
        /// gives the _2D_T1 picture and the plain _3D one. Any exception here is caught and
        /// ignored.
        /// </summary>
        private void MouseEnter(object param)
        {
            try
            {
                if (param != null)
                {
                    UiGroupCaption group = (param as UiGroupCaption);
                    if (group != null)
                    {
                        if (!string.IsNullOrWhiteSpace(group.DisplayImage))
                        {
                            this.SetPrimaryImage(group.DisplayImage);                            
                                
                        }
                        else
                        {
                            this.SetPrimaryImage("");
                        }
                                

                        if (!string.IsNullOrWhiteSpace(group.DisplayImageSecondary))
                        {
                            this.SetSecondaryImage(group.DisplayImageSecondary);                            
                            
                        }
                        else
                        {
                            this.SetSecondaryImage("");
                        }
                    }
                }
                   
            }
            catch
            {
            }
        }

        /// <summary>
        /// Ignores the parameter and restores the images without a suffix.
        /// </summary>
        private void MouseLeave(object param)
        {
            this.SetDefaultImages();
        }

        /// <summary>
        /// Both fields must be set before SetDefaultImages. With the empty defaults it would build
        /// bare names such as _2D.png.
        /// </summary>
        public string BaseImagePath = "";
        public string BaseImageName = "";
    }
}
