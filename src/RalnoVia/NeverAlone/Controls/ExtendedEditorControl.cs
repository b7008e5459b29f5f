using Xamarin.Forms;

namespace RalnoVia.NeverAlone.Controls
{
    /// <summary>
    /// An Editor (which has Placeholder and PlaceholderColor) that can draw a rounded border.
    /// </summary>
    public class ExtendedEditorControl : Editor
    {
        public static readonly BindableProperty HasRoundedCornerProperty =
            BindableProperty.Create(nameof(HasRoundedCorner), typeof(bool), typeof(ExtendedEditorControl), false);

        public bool HasRoundedCorner
        {
            get { return (bool)GetValue(HasRoundedCornerProperty); }
            set { SetValue(HasRoundedCornerProperty, value); }
        }
    }
}
