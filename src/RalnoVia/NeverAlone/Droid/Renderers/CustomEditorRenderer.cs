/*
 * Android renderer for ExtendedEditorControl that limits the native editor to five lines, shows
 * the element's placeholder as a colored hint, and can draw a rounded black border.
 * OnElementChanged applies the starting state, and OnElementPropertyChanged keeps the hint text,
 * hint color and border in step with later changes. Turning the border off restores the background
 * captured from the first native control.
 */
using System;
using System.ComponentModel;
using Xamarin.Forms.Platform.Android;
using RalnoVia.NeverAlone.Controls;
using Xamarin.Forms;
using Android.Graphics.Drawables;
using Android.Graphics;

[assembly: ExportRenderer(typeof(ExtendedEditorControl), typeof(RalnoVia.NeverAlone.Droid.Renderers.CustomEditorRenderer))]
namespace RalnoVia.NeverAlone.Droid.Renderers
{
    public class CustomEditorRenderer : EditorRenderer
    {
        /// <summary>
        /// Background of the native control as first seen. ApplyBorder replaces Control.Background,
        /// so this is what turning HasRoundedCorner off puts back.
        /// </summary>
        Drawable originalBackground = null;
        /// <summary>
        /// Makes the background be captured once only, before any border can replace it.
        /// </summary>
        private bool initial = true;

        public CustomEditorRenderer(Android.Content.Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Editor> e)
        {
            base.OnElementChanged(e);

            if (Control != null)
            {
                if (initial == true)
                {
                    originalBackground = Control.Background;
                    initial = false;
                }

                Control.SetMaxLines(5);
            }

            if (e.NewElement != null)
            {
                // The cast holds because the assembly attribute registers this renderer for
                // ExtendedEditorControl.
                var editor = (ExtendedEditorControl)Element;

                if (editor.HasRoundedCorner)
                {
                    ApplyBorder();
                }

                //Editor doesn't have the Placeholder field, so just set this explicitly
                if (!String.IsNullOrEmpty(editor.Placeholder))
                {
                    // Only a non-empty placeholder is applied here; later changes go through
                    // OnElementPropertyChanged as they are, empty ones included.
                    Control.Hint = editor.Placeholder;
                    Control.SetHintTextColor(editor.PlaceholderColor.ToAndroid());
                }
            }
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            var editor = (ExtendedEditorControl)Element;

            if (ExtendedEditorControl.PlaceholderProperty.PropertyName == e.PropertyName)
            {
                Control.Hint = editor.Placeholder;
            }
            else if (ExtendedEditorControl.PlaceholderColorProperty.PropertyName == e.PropertyName)
            {
                Control.SetHintTextColor(editor.PlaceholderColor.ToAndroid());
            }
            else if (ExtendedEditorControl.HasRoundedCornerProperty.PropertyName == e.PropertyName)
            {
                if(editor.HasRoundedCorner == true)
                {
                    ApplyBorder();
                }
                else
                {
                    Control.Background = originalBackground;
                }
            }
        }

        private void ApplyBorder()
        {
            var background = new GradientDrawable();
            // Radius 10 and stroke width 2 are native pixels for GradientDrawable, so the visible
            // size depends on screen density.
            var radius = 10;

            background.SetCornerRadius(radius);
            background.SetStroke(2, Xamarin.Forms.Color.Black.ToAndroid());

            Control.Background = background;
        }
    }
}
