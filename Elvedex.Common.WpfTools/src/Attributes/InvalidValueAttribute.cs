/*
 * Attribute for properties that pairs a value to treat as invalid with the error message to report
 * for it; one property may carry several of these.
 */
using System;

namespace Elvedex.Common.WpfTools.Attributes
{
  [AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
  public class InvalidValueAttribute : Attribute
  {
    public InvalidValueAttribute(object invalidValue, string errorMessage)
    {
      InvalidValue = invalidValue;
      ErrorMessage = errorMessage;
    }

    public object InvalidValue { get; set; }
    public string ErrorMessage { get; set; }
  }
}
