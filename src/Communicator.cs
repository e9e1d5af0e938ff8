/*
 * Turns show and close calls on a MarshalByRefObject, which other application domains can reach by
 * reference, into static events. Every instance feeds the same static subscribers, and the sender
 * passed to them is always null.
 */
using System;

namespace Ralbevio.AppLife.Update.MakeUpdate.UI.UpdateLogViewer
{
    public class Communicator : MarshalByRefObject
    {
        internal static event ShowMessageEventHandler ShowMessageReceived;
        internal static event EventHandler CloseMessageReceived;

        /// <summary>
        /// A null applicationId is passed on unchanged inside the event arguments.
        /// </summary>
        public void Show(Guid? applicationId)
        {
            OnShowMessageReceived(new ShowMessageEventArgs(applicationId));
        }

        public void Close()
        {
            OnCloseMessageReceived(EventArgs.Empty);
        }

        private static void OnShowMessageReceived(ShowMessageEventArgs e)
        {
            // The delegate is copied to a local before the null check, so a subscriber leaving
            // between the check and the call cannot make the call fail.
            ShowMessageEventHandler h = ShowMessageReceived;
            if (h != null)
                h(null, e);
        }

        private static void OnCloseMessageReceived(EventArgs e)
        {
            EventHandler h = CloseMessageReceived;
            if (h != null)
                h(null, e);
        }
    }



    internal class ShowMessageEventArgs : EventArgs
    {
        private Guid? mApplicationId;

        public ShowMessageEventArgs(Guid? applicationId)
        {
            this.mApplicationId = applicationId;
        }


        public Guid? ApplicationId
        {
            get { return mApplicationId; }
        }
    }
}
