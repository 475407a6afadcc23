// Stand-in for Mono.Android's Android.App: Application.Context, ActivityAttribute, Activity, AlertDialog and Dialog (called members only).
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Platform.Android;

namespace Android.App
{
    public class Application : Context
    {
        /// <summary>The application's context.</summary>
        public static Context Context { get; } = new Application();
    }

    /// <summary>Declares an activity for the manifest; the device launches the MainLauncher one.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ActivityAttribute : Attribute
    {
        public string Label { get; set; }

        public bool MainLauncher { get; set; }
    }

    public class Activity : Context
    {
        public bool IsFinishing { get; private set; }

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        internal void PerformCreate(Bundle savedInstanceState)
        {
            OnCreate(savedInstanceState);
        }

        /// <summary>The back key: by default the activity finishes.</summary>
        public virtual void OnBackPressed()
        {
            Finish();
        }

        /// <summary>Closes the activity once the current main-thread work is done; with it the app ends.</summary>
        public void Finish()
        {
            if (IsFinishing)
            {
                return;
            }
            IsFinishing = true;
            DeviceScreen.Post(() =>
            {
                Xamarin.Forms.Application.Current?.SendSleep();
                DeviceScreen.End("finish: " + GetType().Name);
            });
        }

        /// <summary>Finishes this activity and the ones below it in its task (here there is only this one).</summary>
        public void FinishAffinity()
        {
            Finish();
        }

        public void StartActivity(Intent intent)
        {
            DeviceScreen.Output.WriteLine("start: " + intent.Action);
        }
    }

    public class Dialog
    {
        internal DeviceDialog Shown;

        /// <summary>Raised when the back key closes the dialog without a button.</summary>
        public event EventHandler CancelEvent;

        internal void Cancel()
        {
            CancelEvent?.Invoke(this, EventArgs.Empty);
        }

        public virtual void Show()
        {
        }

        public void Dismiss()
        {
            Shown?.Dismiss();
        }
    }

    public class AlertDialog : Dialog
    {
        internal string Title;
        internal string Message;
        internal readonly List<Tuple<string, int, EventHandler<DialogClickEventArgs>>> ButtonList = new List<Tuple<string, int, EventHandler<DialogClickEventArgs>>>();

        /// <summary>Puts the dialog on the device screen; a tapped button calls its handler and closes it.</summary>
        public override void Show()
        {
            var buttons = ButtonList.Where(b => !string.IsNullOrEmpty(b.Item1)).ToList();
            Shown = DeviceScreen.ShowDialog("alert", Title, Message, buttons.Select(b => b.Item1), label =>
            {
                var button = buttons.First(b => b.Item1 == label);
                button.Item3?.Invoke(this, new DialogClickEventArgs(button.Item2));
            }, Cancel);
        }

        public class Builder
        {
            private readonly AlertDialog dialog = new AlertDialog();

            public Builder(Context context)
            {
            }

            public Builder SetTitle(string title)
            {
                dialog.Title = title;
                return this;
            }

            public Builder SetMessage(string message)
            {
                dialog.Message = message;
                return this;
            }

            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                return SetButton(text, -1, handler);
            }

            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                return SetButton(text, -2, handler);
            }

            public Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                return SetButton(text, -3, handler);
            }

            public AlertDialog Create()
            {
                return dialog;
            }

            private Builder SetButton(string text, int which, EventHandler<DialogClickEventArgs> handler)
            {
                dialog.ButtonList.RemoveAll(b => b.Item2 == which);
                dialog.ButtonList.Add(Tuple.Create(text, which, handler));
                dialog.ButtonList.Sort((a, b) => b.Item2.CompareTo(a.Item2));
                return this;
            }
        }
    }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which)
        {
            Which = which;
        }

        /// <summary>-1 positive, -2 negative, -3 neutral.</summary>
        public int Which { get; }
    }
}
