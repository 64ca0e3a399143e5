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
            double paramValue = System.Convert.ToDouble((uint)values[0]);
            double actualWidth = (double)values[1];
            double actualHeight = (double)values[2];
            double actualValueW = (double)values[3];
            double actualValueH = (double)values[4];

            double aspectRatio = actualValueW / actualValueH;
            double mainCanvasWidth = actualWidth;
            double mainCanvasHeight = actualHeight;
            double canvasLength = 0;
            double canvasOffset = 0;
            double border = 20;
            string myParam = (string)parameter;

            if (aspectRatio < (actualWidth / actualHeight))
            {
                mainCanvasWidth = aspectRatio * actualHeight;
            }
            else
            {
                mainCanvasHeight = actualWidth / aspectRatio;
            }

            if (Equals(myParam, "w") || Equals(myParam, "x"))
            { //width
                paramValue /= actualValueW;
                canvasLength = mainCanvasWidth;
                if(Equals(myParam, "x"))//margining for left border
                {
                    canvasOffset = (actualWidth - (canvasLength - 2 * border)) / 2;
                }
            }
            else if (Equals(myParam, "h") || Equals(myParam, "y"))
            { //height
                paramValue /= actualValueH;
                canvasLength = mainCanvasHeight;
                if (Equals(myParam, "y"))//margining for top border
                {
                    canvasOffset = (actualHeight - (canvasLength - 2 * border)) / 2;
                }
            }
            return canvasOffset + (paramValue * (canvasLength - 2 * border));
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter,
                                    CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
