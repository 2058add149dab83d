/*
 * Lazily yields each dependency property that has a local value on the element and is data-bound;
 * values from styles or inheritance are not visited.
 */
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Data;

namespace Elvedex.Common.WpfTools;

public static class DependencyObjectExtensions
{
    public static IEnumerable EnumerateDependencyProperties(this DependencyObject element)
    {
        var enumerator = element.GetLocalValueEnumerator();
        while (enumerator.MoveNext())
        {
            var entry = enumerator.Current;
            if (BindingOperations.IsDataBound(element, entry.Property))
                yield return entry.Property;
        }
    }
}
