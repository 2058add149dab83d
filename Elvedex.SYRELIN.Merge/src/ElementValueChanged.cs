/*
 * Carries one attribute change: the element's guid, its parent's guid, and the attribute name and
 * value.
 */
using System;

namespace Elvedex.SYRELIN.Merge
{
    public class ElementValueChanged
    {
        public string Guid { get; set; }
        public string ParentGuid { get; set; }

        public string AttributeName { get; set; }
        public string AttributeValue { get; set; }
    }
}
