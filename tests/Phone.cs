/*
 * Gives each test a device with MainActivity launched, and collects every Messenger sent through
 * MessagingCenter under any MessageType name until Take drains them. Dispose removes those
 * subscriptions, so each test wraps its Phone in using.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using landenex.Droid;
using Xamarin.Forms;
using Xamarin.Forms.Xml;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>A stand-in device with MainActivity launched on it, and the messages the app sent.</summary>
    sealed class Phone : IDisposable
    {
        readonly List<Messenger> messages = new List<Messenger>();

        public Phone()
        {
            // Subscribing before the launch also captures messages the activity sends while
            // starting. The lock here matches the one in Take, so adding and draining never
            // interleave.
            foreach (MessageType type in Enum.GetValues(typeof(MessageType)))
                MessagingCenter.Subscribe<Messenger>(this, type.ToString(), m => { lock (messages) messages.Add(m); });
            landenex.App.CanGoBack = false;
            Device = new StandIn.Device();
            Activity = Device.Launch<MainActivity>();
        }

        public StandIn.Device Device { get; }
        public MainActivity Activity { get; }

        /// <summary>The messages sent since the last call.</summary>
        public List<Messenger> Take()
        {
            lock (messages)
            {
                // Copying and clearing happen under one lock, so a message arriving meanwhile
                // lands in either this batch or the next.
                var taken = messages.ToList();
                messages.Clear();
                return taken;
            }
        }

        public void Dispose()
        {
            foreach (MessageType type in Enum.GetValues(typeof(MessageType)))
                MessagingCenter.Unsubscribe<Messenger>(this, type.ToString());
        }
    }
}
