/*
 * Maps an access level to one of five image paths set through properties: one each for Deny, Read,
 * ReadDecompose and ReadWrite, plus NotAssingedImage as the fallback. Converting back is not
 * supported.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;
using Elvedex.SYRELIN.Data.Models;

namespace Elvedex.SYRELIN.Application.Converters
{
    [ValueConversion(typeof(AccessLevel), typeof(System.Windows.Media.ImageSource))]
    public class UserRightImageConverter : IValueConverter
    {
        public string NotAssingedImage { get; set; }
        public string DenyImage { get; set; }
        public string ReadImage { get; set; }
        public string ReadDecomposeImage { get; set; }
        public string ReadWriteImage { get; set; }

        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // A value that cannot be unboxed to a nullable AccessLevel throws here; the
                // exception is caught and the result is DependencyProperty.UnsetValue.
                var right = (AccessLevel?)value;
                if (right != null)
                {
                    switch (right.Value)
                    {
                        case AccessLevel.Deny: return DenyImage;
                        case AccessLevel.Read: return ReadImage;
                        case AccessLevel.ReadDecompose: return ReadDecomposeImage;
                        case AccessLevel.ReadWrite: return ReadWriteImage;
                    }
                }
                // Null, and any level outside the four cases above, fall through to
                // NotAssingedImage.
                return NotAssingedImage;
            }
            catch (Exception)
            {
                return DependencyProperty.UnsetValue;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
