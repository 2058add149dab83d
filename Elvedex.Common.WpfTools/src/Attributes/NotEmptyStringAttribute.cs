/*
 * Attribute, allowed once per property, that carries the error message to report when that
 * property's string is empty.
 */
using System;

namespace Elvedex.Common.WpfTools.Attributes
{
  [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
  public class NotEmptyStringAttribute : Attribute
  {
    public NotEmptyStringAttribute(string errorMessage)
    {
      ErrorMessage = errorMessage;
    }

    public string ErrorMessage { get; set; }
  }
}
