/*
 * The two value kinds a custom field can hold: string or double.
 */
using System.ComponentModel;

namespace Elvedex.SYRELIN.Data.Models.CustomFields
{
    public enum CustomFieldType
    {
        [Description("String")]
        String,
        [Description("Double")]
        Double
    }
}
