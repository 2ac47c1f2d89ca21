using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Openings.Preview3D
{
    /// <summary>
    /// The lights of the 3D opening preview: a soft ambient light and two directional lights from
    /// the front-top and the back.
    /// </summary>
    public class MyLights : ModelVisual3D
    {
        public MyLights()
        {
            var lights = new Model3DGroup();
            lights.Children.Add(new AmbientLight(Color.FromRgb(80, 80, 80)));
            lights.Children.Add(new DirectionalLight(Color.FromRgb(190, 190, 190), new Vector3D(-1, -1, -2)));
            lights.Children.Add(new DirectionalLight(Color.FromRgb(110, 110, 110), new Vector3D(1, 1, 1)));
            Content = lights;
        }
    }
}
