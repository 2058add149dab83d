/*
 * Wraps one XML element and reads or writes its child elements, using a namespace fixed at
 * construction, and its unqualified attributes as typed values. Readers fall back to a default
 * when the name or node is absent. Child writers add, replace or remove the child through
 * SetElementValue. The string attribute writer adds or removes, while the date and int ones only
 * change an attribute that already exists. PropertyChanged lets WPF bindings observe subclasses.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Xml.Linq;
using JetBrains.Annotations;

namespace Elvedex.SYRELIN.GanttControl.Tools.MsProject
{
    public class XElementWrapper : DependencyObject, INotifyPropertyChanged
    {
        private readonly XNamespace _namespace;

        private readonly XDocument _document;

        public XElement XElement { get; set; }

        /// <summary>
        /// Exposed so subclasses can build namespaced names the same way as these helpers.
        /// </summary>
        [NotNull]
        protected XNamespace Namespace
        {
            get { return _namespace; }
        }
        

        public XElementWrapper(XElement element, XNamespace enamespace, XDocument document) 
        {
            _document = document;
            XElement = element;
            _namespace = enamespace;
        }
        
        [CanBeNull]
        [Pure]
        public string GetDescendantValue([CanBeNull] string elemName)
        {
            // Three outcomes: a null name gives null, a missing child gives an empty string,
            // otherwise the child's text.
            return elemName == null 
                ? null 
                : XElement.Element(_namespace + elemName) == null 
                    ? string.Empty 
                    : XElement.Element(_namespace + elemName)?.Value ?? string.Empty;
        }

        [Pure]
        public int GetIntDescendantValue([CanBeNull] string elemName, int defaultValue)
        {
            if (elemName == null)
            {
                return defaultValue;
            }
            var v = XElement.Element(_namespace + elemName);
            // Reads the text as a double and floors it, so "3.7" gives 3 and "-1.5" gives -2;
            // non-numeric text throws instead of using the default.
            return v == null ? defaultValue : (int)Math.Floor((double) v);
        }

        [Pure]
        public double GetDoubleDescendantValue([CanBeNull] string elemName, double defaultValue)
        {           
            if (elemName == null)
            {
                return defaultValue;
            }
                
            var v = XElement.Element(_namespace + elemName);
            return v == null ? defaultValue : (double)v;
        }

        [Pure]
        public DateTime GetDateDescendantValue([CanBeNull] string elemName)
        {
            // The fallback is the current DateTime.Now ticks with the kind set to Utc.
            var defReturnVal = new DateTime(DateTime.Now.Ticks, DateTimeKind.Utc);
            return GetDateDescendantValue(elemName, defReturnVal);
        }

        [Pure]
        public DateTime GetDateDescendantValue([CanBeNull] string elemName, DateTime defReturnVal)
        {
            var retVal = defReturnVal;
            // Unlike the other readers, an empty name also returns the default.
            if (string.IsNullOrEmpty(elemName))
            {
                return retVal;
            }

            var elem = XElement.Element(_namespace + elemName);
            if (elem != null)
            {
                retVal = (DateTime) elem;
            }
            return retVal;
        }

        [Pure]
        public TimeSpan GetTimeSpanDescendantValue([CanBeNull] string elemName)
        {
            if (elemName == null)
            {
                return TimeSpan.Zero;
            }    
            
            var val = XElement.Element(_namespace + elemName);
            // The XElement cast parses XML duration text, so "PT8H0M0S" becomes eight hours.
            return val == null ? TimeSpan.Zero : (TimeSpan) val;
        }

        public void SetDescendantValue([CanBeNull] string elemName, [CanBeNull] string value)
        {
            // A null value removes the child; a missing child is created.
            XElement.SetElementValue(_namespace + elemName, value);
        }

        public void SetDateDescendantValue([CanBeNull] string elemName, DateTime value)
        {
            // The DateTime is stored in XML schema date-time text, which GetDateDescendantValue
            // can read back.
            XElement.SetElementValue(_namespace + elemName, value);
        }

        public void SetIntDescendantValue([CanBeNull] string elemName, int value)
        {
            XElement.SetElementValue(_namespace + elemName, value);
        }
        
        public void SetDescendantValue([CanBeNull] string elemName, bool value)
        {
            XElement.SetElementValue(_namespace + elemName, value);
        }

        [NotNull]
        [Pure]
        public string GetAttributeValue([NotNull] string attributeName)
        {
            // Attribute names carry no namespace, unlike the child element helpers.
            return XElement.Attribute(attributeName)?.Value ?? string.Empty;
        }
        [Pure]
        public int GetIntAttributeValue([NotNull] string attributeName)
        {
            var val = XElement.Attribute(attributeName);
            // A missing attribute yields 0; the value is floored like GetIntDescendantValue.
            return val != null ? (int) Math.Floor((double)val) : 0;
        }

        [Pure]
        public DateTime GetDateAttributeValue([CanBeNull] string attributeName)
        {
            var val = XElement.Attribute(attributeName);
            // A missing attribute falls back to today's date at midnight.
            return val != null ? (DateTime)val : DateTime.Today;
        }

        public void SetAttributeValue([NotNull] string attributeName, [CanBeNull] string value)
        {
            XElement.SetAttributeValue(attributeName, value);
        }
        
        public void SetDateAttributeValue(string attributeName, DateTime value)
        {
            // A missing attribute is not created, so nothing changes.
            XElement.Attribute(attributeName)?.SetValue(value);
        }
        
        public void SetIntAttributeValue([CanBeNull] string attributeName, int value)
        {
            XElement.Attribute(attributeName)?.SetValue(value);
        }


        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            // Copying to a local keeps a concurrent unsubscribe from nulling the handler between
            // the check and the call.
            var handler = PropertyChanged;
            handler?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

    }
}
