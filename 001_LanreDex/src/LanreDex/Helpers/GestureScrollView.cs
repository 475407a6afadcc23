/*
 * ScrollView with swipe events; OnSwipeLeft and OnSwipeRight raise them with this as the sender
 * and null event args.
 */
using System;
using Xamarin.Forms;
namespace LanreDex.Helpers
{
    public class GestureScrollView : ScrollView
    {
        public event EventHandler SwipeLeft;
        public event EventHandler SwipeRight;

        public void OnSwipeLeft()
        {
            SwipeLeft?.Invoke(this, null);
        }

        public void OnSwipeRight()
        {
            SwipeRight?.Invoke(this, null);
        }
    }
}
