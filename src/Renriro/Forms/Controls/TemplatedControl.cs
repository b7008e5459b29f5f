/*
 * A TemplatedView base that starts with a transparent background and adds two bindable properties,
 * BorderColor (default transparent) and BorderWidth (default 0.0), both stored through GetValue
 * and SetValue so they can be bound and styled.
 */
using Xamarin.Forms;

namespace Renriro.Forms.Controls
{
    public class TemplatedControl : TemplatedView
    {
        public TemplatedControl()
        {
            // Set in the constructor so every instance starts with a transparent background
            // instead of the inherited default.
            BackgroundColor = Color.Transparent;
        }

        public static readonly BindableProperty BorderColorProperty = BindableProperty.Create<TemplatedControl, Color>(
                        p => p.BorderColor, Color.Transparent);

        public Color BorderColor
        {
            get { return (Color)GetValue(BorderColorProperty); }
            set { SetValue(BorderColorProperty, value); }
        }


        public static readonly BindableProperty BorderWidthProperty
            = BindableProperty.Create<TemplatedControl, double>(p => p.BorderWidth, 0.0);

        public double BorderWidth
        {
            get { return (double)GetValue(BorderWidthProperty); }
            set { SetValue(BorderWidthProperty, value); }
        }
    }

}
