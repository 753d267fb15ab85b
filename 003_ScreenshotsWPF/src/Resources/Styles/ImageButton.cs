/*
 * Button subclass that adds an ImageSource dependency property, so that styles, templates and
 * bindings can give the button an image through ImageSource.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Screenshots.WPF.Resources.Styles
{
    public class ImageButton : Button
    {

        public static readonly DependencyProperty ImageSourceProperty = DependencyProperty.Register("ImageSource", typeof(System.Windows.Media.ImageSource), typeof(ImageButton));

        public ImageSource ImageSource
        {
            get { return (ImageSource)GetValue(ImageSourceProperty); }
            set { SetValue(ImageSourceProperty, value); }
        }

    }
}
