/*
 * WPF value converter that collapses an element when the value is not a string, is an empty path
 * or is the root path "/", and shows it for any other string; ConvertBack leaves the source
 * unchanged.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace WorkSpacesClient.Windows.UseCases.FileTransferUseCase
{
	public class PathToArrowVisibilityConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (value is not string path)
			{
				return Visibility.Collapsed;
			}

            return path is "" or "/" ? Visibility.Collapsed : Visibility.Visible;
        }

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			return System.Windows.Data.Binding.DoNothing;
		}
	}
}
