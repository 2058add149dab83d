/*
 * Exposes a Resource element's UID and Name children as ID and ResourceName, writing each change
 * straight into the element and raising a property-changed notification.
 */
using System.Linq.Expressions;
using System.Xml.Linq;
using Telerik.Windows.Controls.Scheduling;

namespace Elvedex.SYRELIN.GanttControl.Tools.MsProject
{
    public class ProjectResource : XElementWrapper
    {
        public ProjectResource(XElement element, XNamespace ns, XDocument doc) : base(element, ns, doc)
        {
        }

        public int ID
        {
            // The ID reads -1 when the element has no UID child.
            get => GetIntDescendantValue("UID", -1);
            set
            {
                // The write is skipped only when the value matches and the child exists, so
                // setting -1 on a resource without a UID still creates the element.
                if (ID == value && XElement.Element(Namespace + "UID") != null)
                {
                    return;
                }

                XElement.SetElementValue(Namespace + "UID", value);
                OnPropertyChanged("ID");
            }
        }

        public string ResourceName
        {
            get => GetDescendantValue("Name");
            set
            {
                if (ResourceName == value && XElement.Element(Namespace + "Name") != null)
                {
                    return;
                }

                XElement.SetElementValue(Namespace + "Name", value);
                OnPropertyChanged("ResourceName");
            }
        }
        
        public override string ToString()
        {
            return $"Name: {ResourceName}, ID: {ID}";
        }
    }
}
