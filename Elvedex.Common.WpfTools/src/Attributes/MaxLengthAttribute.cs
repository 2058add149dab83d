using System;

namespace Elvedex.Common.WpfTools.Attributes
{
  /// <summary>
  /// Наибольшая длина строкового свойства, которую разрешают поля ввода.
  /// </summary>
  [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
  public class MaxLengthAttribute : Attribute
  {
    public MaxLengthAttribute(int max)
    {
      Max = max;
    }

    public int Max { get; set; }
  }
}
