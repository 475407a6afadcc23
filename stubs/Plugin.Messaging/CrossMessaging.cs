// Stand-in for the Xam.Plugins.Messaging package (not served by NuGet here): only the members LanreDex calls; a call is printed as `dial: NUMBER`.
using System;

namespace Plugin.Messaging
{
    public static class CrossMessaging
    {
        public static Messaging Current { get; } = new Messaging();
    }

    public class Messaging
    {
        public PhoneCallTask PhoneDialer { get; } = new PhoneCallTask();
    }

    public class PhoneCallTask
    {
        public bool CanMakePhoneCall => true;

        public void MakePhoneCall(string number, string name = null)
        {
            Console.Out.WriteLine("dial: " + number);
        }
    }
}
