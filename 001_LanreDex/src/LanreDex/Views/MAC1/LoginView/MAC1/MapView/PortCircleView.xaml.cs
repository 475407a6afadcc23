/*
 * Binds this view to a Models.Port passed to its constructor, and lets callers attach tap handlers
 * to its Main element.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanreDex.Views.MAC1.LoginView.MAC1.MapView
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PortCircleView
    {
        public PortCircleView(Models.Port port)
        {
            BindingContext = port;
            InitializeComponent();
        }
        #region Встроенные виды касаний
        public void SetClickOperation(EventHandler operation)
        {
            TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += operation;
            // Each call adds a new recognizer, so calling twice makes one tap run both handlers.
            Main.GestureRecognizers.Add(tapGestureRecognizer);

        }
        #endregion
    }
}
