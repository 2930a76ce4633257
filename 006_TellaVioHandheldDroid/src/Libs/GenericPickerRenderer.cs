/*
 * A picker renderer that stops the native picker view from taking focus, by keyboard or by touch,
 * after the base renderer has handled the element change.
 */
using Android.Content;
using Xamarin.Forms.Platform.Android;

namespace TellaVio.Handheld.Droid.Libs
{
    public class GenericPickerRenderer : Xamarin.Forms.Platform.Android.AppCompat.PickerRenderer
    {
        public GenericPickerRenderer(Context context): base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Picker> e)
        {
            base.OnElementChanged(e);

            if (Control != null)
            {
                Control.Focusable = false;
                Control.FocusableInTouchMode = false;
            }
        }
    }
}
