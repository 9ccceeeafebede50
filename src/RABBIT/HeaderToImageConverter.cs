/*
 * Converts a folder-tree header string into an icon for WPF bindings, choosing between two images
 * bundled with the application.
 */
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace MIVIREX
{
    [ValueConversion(typeof(string), typeof(bool))]
    public class HeaderToImageConverter : IValueConverter
    {
        /// <summary>
        /// Shared instance that XAML can reference, so bindings do not each create their own
        /// converter.
        /// </summary>
        public static HeaderToImageConverter Instance = new HeaderToImageConverter();

        #region IValueConverter Members

        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Expects a string: a backslash marks a drive root such as "C:\" in the folder tree,
            // which gets the disk icon, while a plain folder name gets the folder icon.
            if ((value as string).Contains("\\"))
            {
                var uriSource = new System.Uri("pack://application:,,,/Icon/Disk.png");
                var source = new BitmapImage(uriSource);
                return source;
            }
            else
            {
                var uriSource = new System.Uri("pack://application:,,,/Icon/Folder.png");
                var source = new BitmapImage(uriSource);
                return source;
            }
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new System.NotSupportedException("Cannot convert back");
        }

        #endregion
    }
}
