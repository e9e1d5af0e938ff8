/*
 * Pairs an application identifier with a name and exposes both as XML attributes, so XmlSerializer
 * can read and write the pair.
 */
using System;
using System.Xml.Serialization;

namespace Ralbevio.AppLife.Update.MakeUpdate.UI.UpdateLogViewer
{
    public class ApplicationNameInfo
    {
        private Guid mApplicationId;
        private string mName;

        /// <summary>
        /// XmlSerializer needs this public parameterless constructor; it starts with Guid.Empty and
        /// a null name until the attributes are set.
        /// </summary>
        public ApplicationNameInfo() : this(Guid.Empty, null) {}
        internal ApplicationNameInfo(Guid applicationId, string name)
        {
            mApplicationId = applicationId;
            mName = name;
        }


        [XmlAttribute]
        public Guid ApplicationId
        {
            get { return mApplicationId; }
            set { mApplicationId = value; }
        }

        [XmlAttribute]
        public string Name
        {
            get { return mName; }
            set { mName = value; }
        }
    }
}
