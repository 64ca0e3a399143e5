/*
 * A one-way multi-value converter that scales a monitor coordinate or size into a canvas that
 * keeps the virtual desktop's aspect ratio with a 20-unit border. The parameter picks the axis
 * ("w"/"x" or "h"/"y"); "x" and "y" also add an offset that centres the drawing.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace WorkSpacesClient.Windows.WindowManager
{
    public class MonitorDimensionsConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter,
                              CultureInfo culture)
        {
            // The first value must be a boxed uint, since unboxing to any other type throws.
            double monitorValue = System.Convert.ToDouble((uint)values[0]);
            double actualWidth = (double)values[1];
            double actualHeight = (double)values[2];
            double virtualWidth = (double)values[3];
            double virtualHeight = (double)values[4];

            double aspectRatio = virtualWidth / virtualHeight;
            double mainCanvasWidth = actualWidth;
            double mainCanvasHeight = actualHeight;
            double canvasLength = 0;
            double canvasOffset = 0;
            double border = 20;
            string dimension = (string)parameter;

            // Letterboxing: the axis where the desktop is relatively narrower is shrunk.
            if (aspectRatio < (actualWidth / actualHeight))
            {
                mainCanvasWidth = aspectRatio * actualHeight;
            }
            else
            {
                mainCanvasHeight = actualWidth / aspectRatio;
            }

            if (Equals(dimension, "w") || Equals(dimension, "x"))
            { //width
                monitorValue /= virtualWidth;
                canvasLength = mainCanvasWidth;
                if(Equals(dimension, "x"))//margining for left border
                {
                    // Example: actual 800x400, virtual 3840x1080 gives width 800 and height 225;
                    // "x" for X 1920 is 20 + 0.5 * 760 = 400.
                    canvasOffset = (actualWidth - (canvasLength - 2 * border)) / 2;
                }
            }
            else if (Equals(dimension, "h") || Equals(dimension, "y"))
            { //height
                monitorValue /= virtualHeight;
                canvasLength = mainCanvasHeight;
                if (Equals(dimension, "y"))//margining for top border
                {
                    canvasOffset = (actualHeight - (canvasLength - 2 * border)) / 2;
                }
            }
            return canvasOffset + (monitorValue * (canvasLength - 2 * border));
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter,
                                    CultureInfo culture)
        {
            // Only Convert is supported, so bindings using this converter must be one-way.
            throw new NotImplementedException();
        }
    }
}
