using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;

namespace Elvedex.SYRELIN.Common.Extensions
{
    public static class PropertyChangedExtensions
    {
        /// <summary>Checks if a property already matches a desired value.  Sets the property and
        /// notifies listeners only when necessary.</summary>
        /// <typeparam name="T">Type of the property.</typeparam>
        /// <param name="handler">PropertyChangedEventHandler.</param>
        /// <param name="field">Reference to a property with both getter and setter.</param>
        /// <param name="value">Desired value for the property.</param>
        /// <param name="memberExpression">Expression tree representation</param>
        /// <param name="sender">Sender of PropertyChanged event</param>
        /// <returns>True if the value was changed, false if the existing value matched the
        /// desired value.</returns>
        public static bool ChangeAndNotify<T>(this PropertyChangedEventHandler handler, ref T field, T value,
            Expression<Func<T>> memberExpression, object sender)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }

            field = value;
            handler.Notify(memberExpression, sender);
            return true;
        }

        /// <summary>Notifies listeners that a property value has changed.</summary>
        /// <typeparam name="T">Type of the property.</typeparam>
        /// <param name="handler">PropertyChangedEventHandler.</param>
        /// <param name="memberExpression">Expression tree representation</param>
        /// <param name="sender">Sender of PropertyChanged event</param>
        public static bool Notify<T>(this PropertyChangedEventHandler handler, Expression<Func<T>> memberExpression,
            object sender)
        {
            if (memberExpression == null)
            {
                throw new ArgumentNullException("memberExpression");
            }

            // Only direct member access such as () => Name is accepted. A lambda that needs a
            // conversion, such as boxing to object, has a Convert node as its body and is
            // rejected.
            var body = memberExpression.Body as MemberExpression;
            if (body == null)
            {
                throw new ArgumentException("Lambda must return a property.");
            }

            if (handler != null)
            {
                handler(sender, new PropertyChangedEventArgs(body.Member.Name));
            }

            return true;
        }

        /// <summary>
        /// Throws NullReferenceException, not ArgumentNullException, when the expression is null.
        /// </summary>
        public static string GetPropertyName<T>(Expression<Func<T>> memberExpression)
        {
            var body = memberExpression.Body as MemberExpression;

            if (body == null)
            {
                throw new ArgumentException("Лямбда выражение должно возвращать свойство.");
            }

            return body.Member.Name;
        }
    }
}
