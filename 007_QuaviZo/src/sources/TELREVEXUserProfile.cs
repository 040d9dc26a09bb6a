/*
 * Stores a user profile's name and rights text in public fields, both initially empty.
 */
namespace QuaviZo.sources
{
    public class TELREVEXUserProfile
    {
        public string _Name;
        public string _srights;

        /// <summary>
        /// XmlIgnore keeps the name from being serialized twice, since XmlSerializer already writes
        /// the public _Name field.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public string Name { get { return _Name; } set { _Name = value; } }

        public TELREVEXUserProfile()
        {
            _Name = "";
            _srights = "";
        }
    }
}
