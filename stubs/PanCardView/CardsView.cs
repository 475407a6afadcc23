// Stand-in for the PanCardView package (not served by NuGet here): only the members LanreDex calls.
using System;
using PanCardView.EventArgs;
using Xamarin.Forms;

namespace PanCardView
{
    public class CardsView : View
    {
        public static readonly BindableProperty SelectedIndexProperty =
            BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(CardsView), 0);

        public event Action<CardsView, ItemSwipedEventArgs> ItemSwiped;

        public int SelectedIndex
        {
            get { return (int)GetValue(SelectedIndexProperty); }
            set { SetValue(SelectedIndexProperty, value); }
        }
    }
}

namespace PanCardView.Enums
{
    public enum ItemSwipeDirection
    {
        Left,
        Right
    }
}

namespace PanCardView.EventArgs
{
    public class ItemSwipedEventArgs : System.EventArgs
    {
        public ItemSwipedEventArgs(Enums.ItemSwipeDirection direction)
        {
            Direction = direction;
        }

        public Enums.ItemSwipeDirection Direction { get; }
    }
}

// A namespace the app imports without using anything from it.
namespace PanCardView.Controls
{
    internal static class Unused
    {
    }
}
