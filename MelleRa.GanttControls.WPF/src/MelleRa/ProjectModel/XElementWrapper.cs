/*
 * Gives typed access to the child elements and attributes of one XElement. Child names are
 * qualified with the namespace supplied at construction, while attribute names are used without
 * it. Getters return a fallback value when the node is missing; otherwise they use LINQ to XML's
 * explicit conversions, which throw on text that does not parse. Setters write through
 * SetElementValue and SetAttributeValue, and OnPropertyChanged lets subclasses raise
 * PropertyChanged for their own properties.
 */
using System.ComponentModel;
using System.Windows;
using System.Xml.Linq;

namespace MelleRa.ProjectModel
{
    public class XElementWrapper : DependencyObject, INotifyPropertyChanged
    {
        /// <summary>
        /// This is publicly settable, so the wrapper can be pointed at a different element after
        /// construction, and later reads and writes follow the current element.
        /// </summary>
        public XElement XElement { get; set; }

        private XNamespace ns;
        private XDocument doc;

        protected XNamespace Namespace
        {
            get { return ns; }
        }

        public XElementWrapper(XElement element, XNamespace ns, XDocument doc)
        {
            this.doc = doc;
            this.XElement = element;
            this.ns = ns;
        }

        /// <summary>
        /// A null name returns null, while a missing child returns an empty string.
        /// </summary>
        public string GetDescendantValue(string elemName)
        {
            if (elemName == null)
                return null;
            if (XElement.Element(ns + elemName) == null)
                return string.Empty;
            XElement subElem = XElement.Element(ns + elemName);
            if (subElem == null)
                return string.Empty;
            return subElem.Value;
        }

        public int GetIntDescendantValue(string elemName, int defaultValue)
        {
            if (elemName == null)
                return defaultValue;
            XElement subElem = XElement.Element(ns + elemName);
            if (subElem == null)
                return defaultValue;
            // The text is read as a double and floored, so "2.9" gives 2 and "-1.5" gives -2.
            return (int)System.Math.Floor((double)subElem);
        }

        public double GetDoubleDescendantValue(string elemName, double defaultValue)
        {
            if (elemName == null)
                return defaultValue;
            XElement subElem = XElement.Element(ns + elemName);
            if (subElem == null)
                return defaultValue;
            return (double)subElem;
        }

        public System.DateTime GetDateDescendantValue(string elemName)
        {
            // The default is the current local clock reading with its Kind set to Utc, recomputed
            // on every call.
            System.DateTime defaultDate = new System.DateTime(System.DateTime.Now.Ticks, System.DateTimeKind.Utc);
            return this.GetDateDescendantValue(elemName, defaultDate);
        }

        /// <summary>
        /// Unlike the other getters, an empty name also returns the default.
        /// </summary>
        public System.DateTime GetDateDescendantValue(string elemName, System.DateTime defReturnVal)
        {
            System.DateTime retVal = defReturnVal;
            if (!string.IsNullOrEmpty(elemName))
            {
                XElement subElem = XElement.Element(ns + elemName);
                if (subElem != null)
                    retVal = (System.DateTime)subElem;
            }
            return retVal;
        }

        public System.TimeSpan GetTimeSpanDescendantValue(string elemName)
        {
            if (elemName == null)
                return System.TimeSpan.Zero;
            XElement subElem = XElement.Element(ns + elemName);
            if (subElem == null)
                return System.TimeSpan.Zero;
            // The explicit conversion expects XML duration text such as "PT1H30M0S".
            return (System.TimeSpan)subElem;
        }

        /// <summary>
        /// SetElementValue creates the child when it is missing and removes it when the value is
        /// null.
        /// </summary>
        public void SetDescendantValue(string elemName, string value)
        {
            XElement.SetElementValue(ns + elemName, value);
        }

        public void SetDateDescendantValue(string elemName, System.DateTime value)
        {
            XElement.SetElementValue(ns + elemName, value);
        }

        public void SetIntDescendantValue(string elemName, int value)
        {
            XElement.SetElementValue(ns + elemName, value);
        }

        public void SetDescendantValue(string elemName, bool value)
        {
            XElement.SetElementValue(ns + elemName, value);
        }

        public string GetAttributeValue(string attributeName)
        {
            XAttribute attrib = XElement.Attribute((XName)attributeName);
            if (attrib == null) 
                return string.Empty;
            return attrib.Value;
        }

        public int GetIntAttributeValue(string attributeName)
        {
            XAttribute attrib = XElement.Attribute((XName)attributeName);
            if (attrib == null)
                return 0;
            // Uses the same flooring as GetIntDescendantValue; a missing attribute gives 0.
            return (int)System.Math.Floor((double)attrib);
        }

        public System.DateTime GetDateAttributeValue(string attributeName)
        {
            XAttribute attrib = XElement.Attribute((XName)attributeName);
            System.DateTime retVal;
            // A missing date attribute reads as today at midnight.
            if (attrib == null)
                retVal = System.DateTime.Today;
            else
                retVal = (System.DateTime)attrib;
            return retVal;
        }

        public void SetAttributeValue(string attributeName, string value)
        {
            // Creates the attribute when it is absent; a null value removes it.
            XElement.SetAttributeValue((XName)attributeName, value);
        }

        /// <summary>
        /// Unlike SetAttributeValue, this method and SetIntAttributeValue only update an attribute
        /// that already exists, so the attribute must be present before the call.
        /// </summary>
        public void SetDateAttributeValue(string attributeName, System.DateTime value)
        {
            XAttribute attrib = XElement.Attribute((XName)attributeName);
            attrib.SetValue(value);
        }

        public void SetIntAttributeValue(string attributeName, int value)
        {
            XAttribute attrib = XElement.Attribute((XName)attributeName);
            attrib.SetValue(value);
        }

        protected void OnPropertyChanged(string propertyName)
        {
            // Raises the event only when there is at least one subscriber.
            if (PropertyChanged != null)
                PropertyChanged.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
