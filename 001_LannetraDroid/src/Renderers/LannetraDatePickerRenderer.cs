/*
 * Renders LannetraDatePicker as a Material date field. It shows the element's Title as the hint
 * and opens a themed date dialog. The dialog's result is written back into the element. On a dark
 * theme, the hint text is drawn in light gray.
 */
using System;
using Lannetra.Droid.Renderers;
using Lannetra.UI.Customs;
using Xamarin.Forms;
using Xamarin.Forms.Material.Android;
using Xamarin.Forms.Platform.Android;
using Color = Android.Graphics.Color;

[assembly: ExportRenderer(typeof(LannetraDatePicker), typeof(LannetraDatePickerRenderer))]
namespace Lannetra.Droid.Renderers
{
    public class LannetraDatePickerRenderer : MaterialDatePickerRenderer
    {
        public LannetraDatePickerRenderer(Android.Content.Context context) : base(context)
        {
        }

        /// <summary>
        /// Replaces the base dialog so that it uses the DatePickerDialogTheme style. Picking a date
        /// sets the element's Date and clears IsFocused; the value is set through its property key
        /// because that property is read-only from outside.
        /// </summary>
        protected override Android.App.DatePickerDialog CreateDatePickerDialog(int year, int month, int day)
        {
            var picker = Element;
            var dialog = new Android.App.DatePickerDialog(Context, Resource.Style.DatePickerDialogTheme, (EventHandler<Android.App.DatePickerDialog.DateSetEventArgs>)((o, e) =>
            {
                picker.Date = e.Date;
                ((IElementController)picker).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
            }), year, month, day);

            return dialog;
        }

        protected override void OnElementChanged(ElementChangedEventArgs<DatePicker> e)
        {
            base.OnElementChanged(e);

            LannetraDatePicker view = (LannetraDatePicker)Element;
            // Assumes the element is always a LannetraDatePicker; any other type fails the cast.
            // A detached renderer gets no new element: there is nothing to set up.
            if (view == null || Control == null)
            {
                return;
            }

            // The element's Title becomes the floating hint of the Material field.
            Control.SetHint(view.Title, Element);

            if (Xamarin.Forms.Application.Current.RequestedTheme == OSAppTheme.Dark)
            {
                // One state, enabled, maps to light gray, and the same list is used for both the
                // floating hint and the inner edit text's hint.
                var hint = new Android.Content.Res.ColorStateList(
                    new int[][] { new int[] { Android.Resource.Attribute.StateEnabled } },
                    new int[] { Color.LightGray });
                Control.DefaultHintTextColor = hint;
                Control.EditText.SetHintTextColor(hint);
            }
        }
    }
}
