// Stand-in for Xamarin.Forms.Platform.Android's FormsAppCompatActivity, ButtonRenderer, Platform.GetRenderer, ExportRendererAttribute
// and ColorExtensions (called members only).
using System;
using System.Linq;
using Android.App;

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : Activity
    {
        /// <summary>
        /// Shows the application: its elements get platform-enabled, its MainPage goes on screen, and
        /// right after OnCreate returns the app is started (OnStart).
        /// </summary>
        protected void LoadApplication(Xamarin.Forms.Application application)
        {
            if (application == null)
            {
                throw new ArgumentNullException(nameof(application));
            }
            Xamarin.Forms.Application.SetCurrentApplication(application);
            PageTracker.Attach(application);
            PageTracker.Started = false;
            DeviceScreen.Post(() =>
            {
                application.SendStart();
                PageTracker.Started = true;
            });
        }

        /// <summary>
        /// The back key: the top popup, then the top modal page, then MainPage may handle it;
        /// otherwise the activity finishes.
        /// </summary>
        public override void OnBackPressed()
        {
            var popup = DeviceScreen.Popups().LastOrDefault();
            if (popup != null)
            {
                if (!popup.SendBackButtonPressed())
                {
                    var pop = Type.GetType("Rg.Plugins.Popup.Services.PopupNavigation, Rg.Plugins.Popup").GetMethod("PopAsync");
                    pop.Invoke(null, new object[] { true });
                }
                return;
            }
            var main = Xamarin.Forms.Application.Current?.MainPage;
            var modal = main?.Navigation.ModalStack.LastOrDefault();
            if (modal != null)
            {
                if (!modal.SendBackButtonPressed())
                {
                    main.Navigation.PopModalAsync();
                }
                return;
            }
            if (main == null || !main.SendBackButtonPressed())
            {
                base.OnBackPressed();
            }
        }
    }

    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement OldElement { get; }

        public TElement NewElement { get; }
    }

    /// <summary>Draws a Xamarin.Forms Button with a native button (Control).</summary>
    public class ButtonRenderer
    {
        private readonly global::Android.Content.Context context;

        public ButtonRenderer(global::Android.Content.Context context)
        {
            this.context = context;
        }

        protected bool AutoPackage { get; set; } = true;

        public Button Element { get; private set; }

        public global::Android.Widget.Button Control { get; private set; }

        /// <summary>Attaches the renderer to a button; the native control is made on first use.</summary>
        public void SetElement(VisualElement element)
        {
            var old = Element;
            Element = (Button)element;
            if (Control == null && Element != null)
            {
                Control = new global::Android.Widget.Button(context);
            }
            OnElementChanged(new ElementChangedEventArgs<Button>(old, Element));
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<Button> e)
        {
        }
    }

    public static class Platform
    {
        /// <summary>The renderer made for the element when it was shown, or null.</summary>
        public static ButtonRenderer GetRenderer(VisualElement element)
        {
            return PageTracker.Renderers.TryGetValue(element, out var renderer) ? renderer : null;
        }
    }

    public static class ColorExtensions
    {
        public static global::Android.Graphics.Color ToAndroid(this Color self)
        {
            int Channel(double value) => (int)Math.Round(Math.Max(0, Math.Min(1, value)) * 255);
            return new global::Android.Graphics.Color(Channel(self.R), Channel(self.G), Channel(self.B), Channel(self.A));
        }
    }
}

namespace Xamarin.Forms
{
    /// <summary>Registers a renderer for an element type: Android makes one for each such element it shows.</summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target)
        {
        }
    }
}
