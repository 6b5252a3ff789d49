// Stand-in for Xamarin.Forms.Material.Android's entry and date-picker renderers: the native control is a text input
// layout holding the hint, suffix and input type; a tap on the date field opens the date dialog (Android.App).
using Android.App;
using Android.Content;
using Android.Widget;
using Google.Android.Material.TextField;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms.Material.Android
{
    public class MaterialFormsTextInputLayoutBase : TextInputLayout
    {
        private readonly EditText _editText;

        public MaterialFormsTextInputLayoutBase(Context context) : base(context)
        {
            // The EditText is created but never added as a child of the layout, unlike a real
            // TextInputLayout, whose EditText is the field placed inside it.
            _editText = new EditText(context);
        }

        public override EditText EditText => _editText;

        public virtual void SetHint(string hint, VisualElement element) => Hint = hint;
    }

    public class MaterialFormsTextInputLayout : MaterialFormsTextInputLayoutBase
    {
        public MaterialFormsTextInputLayout(Context context) : base(context)
        {
        }
    }

    public class MaterialPickerTextInputLayout : MaterialFormsTextInputLayoutBase
    {
        public MaterialPickerTextInputLayout(Context context) : base(context)
        {
        }
    }

    public class MaterialEntryRenderer : ViewRenderer<Entry, MaterialFormsTextInputLayout>
    {
        public MaterialEntryRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement != null && Control == null)
            {
                SetNativeControl(new MaterialFormsTextInputLayout(Context));
                // Only the placeholder reaches the native control here, while the real renderer
                // also sets the entry's text, colours and keyboard.
                Control.SetHint(e.NewElement.Placeholder, e.NewElement);
            }
        }
    }

    public class MaterialDatePickerRenderer : ViewRenderer<DatePicker, MaterialPickerTextInputLayout>
    {
        public MaterialDatePickerRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<DatePicker> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement != null && Control == null)
                SetNativeControl(new MaterialPickerTextInputLayout(Context));
        }

        /// <summary>The user taps the field: it takes focus and the date dialog opens on the element's date.</summary>
        public void Tap()
        {
            ((IElementController)Element).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, true);
            var date = Element.Date;
            CreateDatePickerDialog(date.Year, date.Month - 1, date.Day).Show();
        }

        protected virtual DatePickerDialog CreateDatePickerDialog(int year, int month, int day)
        {
            var picker = Element;
            return new DatePickerDialog(Context, 0, (o, e) =>
            {
                picker.Date = e.Date;
                ((IElementController)picker).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
            }, year, month, day);
        }
    }
}
