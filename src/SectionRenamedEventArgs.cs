/*
 * Carries a renamed log section with its name before and after the change, as read-only event data
 * fixed in the constructor.
 */
using System;

namespace Ralbevio.AppLife.Update.MakeUpdate.UI.UpdateLogViewer
{
    internal class SectionRenamedEventArgs : EventArgs
    {
        private LogSection mSection;
        private string mNewName;
        private string mOldName;

        /// <summary>
        /// The section and both names are stored as given, with no null checks.
        /// </summary>
        public SectionRenamedEventArgs(LogSection section, string oldName, string newName)
        {
            mSection = section;
            mOldName = oldName;
            mNewName = newName;
        }


        public LogSection Section
        {
            get { return mSection; }
        }

        public string OldName
        {
            get { return mOldName; }
        }

        public string NewName
        {
            get { return mNewName; }
        }
    }
}
