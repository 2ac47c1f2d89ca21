/*
 * Wraps a UIApplication action with the display data a button needs: name, group, tooltip and
 * optional image. Execute just invokes the stored action.
 */
using BelveTra.Revit.WPFStyles.Controls;
using Autodesk.Revit.UI;
using System;
using System.Windows;

namespace BelveTra.Revit.FramingDimensioning.Common.Executors
{
    public class TaskAction
    {
        private Action<UIApplication> _action;

        public TaskAction(Action<UIApplication> action) : this(action, string.Empty)
        {

        }

        public TaskAction(Action<UIApplication> action, string name) : this(action, name, string.Empty)
        {

        }

        /// <summary>
        /// The chained constructor receives an empty group; this body then sets Group to the one
        /// passed in.
        /// </summary>
        public TaskAction(Action<UIApplication> action, string name, string group) : this(action, name, string.Empty, null, "", "")
        {
            _action = action;
            Name = name;
            Group = group;

        }

        /// <summary>
        /// These defaults hold only until the six-argument constructor runs, which every
        /// constructor reaches; it overwrites ImageSize with its argument.
        /// </summary>
        public string ImageSize { get; set; } = "0";
        public Visibility ImageVisibility { get; set; } = Visibility.Collapsed;

        public TaskAction(Action<UIApplication> action, string name, string group, CustomTooltip customTooltip, string imagePath = "", string imageSize = "")
        {
            _action = action;
            Name = name;
            Group = group;
            CustomTooltip = customTooltip;
            ImagePath = imagePath;
            ImageSize = imageSize;
            // The image shows only when both path and size are non-empty.
            if (!string.IsNullOrEmpty(imagePath) && !string.IsNullOrEmpty(imageSize))
            {
                ImageVisibility = Visibility.Visible;
            }
        }

        public string Name { get; set; }
        public string Group { get; set; }
        public CustomTooltip CustomTooltip { get; set; }
        public string ImagePath { get; set; }

        public void Execute(UIApplication uiApp)
        {
            _action(uiApp);
        }
    }
}
