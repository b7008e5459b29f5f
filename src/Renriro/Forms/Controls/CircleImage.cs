/*
 * Extends Image with two bindable properties, BorderColor (default transparent) and BorderWidth
 * (default 0.0). The CLR properties read and write them through GetValue and SetValue, so both can
 * be bound and styled.
 */
using Xamarin.Forms;

namespace Renriro.Forms.Controls
{
    public class CircleImage : Image
    {
        public static readonly BindableProperty BorderColorProperty = BindableProperty.Create<CircleImage, Color>(
                        p => p.BorderColor, Color.Transparent);

        public Color BorderColor
        {
            get { return (Color)GetValue(BorderColorProperty); }
            set { SetValue(BorderColorProperty, value); }
        }


        public static readonly BindableProperty BorderWidthProperty
            = BindableProperty.Create<CircleImage, double>(p => p.BorderWidth, 0.0);

        public double BorderWidth
        {
            get { return (double)GetValue(BorderWidthProperty); }
            set { SetValue(BorderWidthProperty, value); }
        }

    }
}
