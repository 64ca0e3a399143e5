/*
 * Formats a storage entry's size column from two bound values: a file flag and a byte count.
 * Folders, and zero sizes, show "-"; file sizes are scaled to b, kb, Mb or Gb.
 */
using System;
using System.Windows.Data;
using WorkSpacesClient.Common.Services.Localization;
using DcvWpf;
using System.Windows;

namespace WorkSpacesClient.Windows.UseCases.FileTransferUseCase
{
    public class SizeAndIsFileConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            ulong size = 0;
            bool isFile = false;

            // The values are matched by type, not position: the last bool sets isFile and the last
            // ulong sets size. Any other value, such as an unset binding, is ignored and leaves
            // the defaults in place.
            foreach (var value in values)
            {
                if (value is bool)
                {
                    isFile = (bool)value;
                }
                else if (value is ulong)
                {
                    size = (ulong)value;
                }
            }

            if (isFile)
            {
                return BytesToString(size);
            }

            return "-";
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
        public static string BytesToString(ulong size)
        {
            // A ulong is never negative, so only 0 reaches this branch.
            if (size <= 0)
            {
                return "-";
            }
            else if (size < 1024)
            {
                return $"{size} b";
            }
            else if (size < 1024 * 1024)
            {
                // Each unit divides by 1024 and keeps up to two decimals in the current culture,
                // for example 1536 gives "1.5 kb" and 1048576 gives "1 Mb".
                return (size / 1024.0).ToString("0.## kb");
            }
            else if (size < 1024 * 1024 * 1024)
            {
                return (size / 1024.0 / 1024.0).ToString("0.## Mb");
            }
            return (size / 1024.0 / 1024.0 / 1024.0).ToString("0.## Gb");
        }
    }
}
