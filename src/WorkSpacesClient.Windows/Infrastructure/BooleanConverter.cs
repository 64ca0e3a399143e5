/*
 * Maps a bool binding value to one of two configured values of type T, and back again;
 * BooleanToVisibilityConverter fixes these to Visible and Collapsed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace WorkSpacesClient.Windows.Infrastructure;

public class BooleanConverter<T> : IValueConverter
{
    public BooleanConverter(T trueValue, T falseValue)
    {
        True  = trueValue;
        False = falseValue;
    }

    public T True { get; set; }

    public T False { get; set; }

    public virtual object Convert(object       value, Type targetType, object             parameter,
                                  CultureInfo culture) => value is true ? True : False;

    public virtual object ConvertBack(object value, Type targetType, object parameter,
                                      CultureInfo culture) =>
        value is T t && EqualityComparer<T>.Default.Equals(t, True);
}

public sealed class BooleanToVisibilityConverter : BooleanConverter<Visibility>
{
    public BooleanToVisibilityConverter()
        : base(Visibility.Visible, Visibility.Collapsed)
    {
    }
}
