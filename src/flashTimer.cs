using System;

namespace PelvoRa {
    public class flashTimer {
        System.Timers.Timer onTimer;
        System.Timers.Timer offTimer;
        int repeats;
        int flashes;
        int duration;
        public flashTimer(int duration, int repeats) {
            this.repeats = repeats;
            this.flashes = repeats;
            this.duration = duration;
            onTimer = new System.Timers.Timer(this.duration * 2);
            // Hook up the Elapsed event for the timer.
            onTimer.Elapsed += onFlashTimer;

            offTimer = new System.Timers.Timer(this.duration * 2);
            offTimer.Elapsed += new System.Timers.ElapsedEventHandler(onOffTimer);
        }
        public void start() {
            repeats = flashes;
            onTimer.Enabled = true;
            onTimer.Start();
            System.Threading.Thread.Sleep(duration);
            offTimer.Enabled = true;
            offTimer.Start();
        }
        // Declare the delegate (if using non-generic pattern).
        public delegate void FlashEventHandler(object sender, EventArgs e);

        public event FlashEventHandler Flash;

        // Wrap event invocations inside a protected virtual method
        // to allow derived classes to override the event invocation behavior
        protected virtual void OnFlash(EventArgs e) {
            // Make a temporary copy of the event to avoid possibility of
            // a race condition if the last subscriber unsubscribes
            // immediately after the null check and before the event is raised.
            FlashEventHandler handler = Flash;

            // Event will be null if there are no subscribers
            if (handler != null) {
                // Use the () operator to raise the event.
                handler(this, e);
            }
        }

        private void  onFlashTimer(Object source, System.Timers.ElapsedEventArgs e) {
            System.Threading.Interlocked.Decrement(ref repeats);
            OnFlash(e);
            if(repeats < 1) {
                onTimer.Enabled = false;

                onTimer.Stop();
            }
        }
        public delegate void OffEventHandler(object sender, EventArgs e);

        public event OffEventHandler Off;

        // Wrap event invocations inside a protected virtual method
        // to allow derived classes to override the event invocation behavior
        protected virtual void OnOff(EventArgs e) {
            // Make a temporary copy of the event to avoid possibility of
            // a race condition if the last subscriber unsubscribes
            // immediately after the null check and before the event is raised.
            OffEventHandler handler = Off;

            // Event will be null if there are no subscribers
            if (handler != null) {
                // Use the () operator to raise the event.
                handler(this, e);
            }
        }


        private void onOffTimer(Object source, System.Timers.ElapsedEventArgs e) {
            OnOff(e);

            if(repeats < 1) {
                offTimer.Enabled = false;

                offTimer.Stop();
            }
        }
    }
}
