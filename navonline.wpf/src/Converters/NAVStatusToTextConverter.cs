/*
 * Turns a status code into display text for a one-way binding. The value's string form is matched
 * against five known codes, and a null value or any other code yields an empty string rather than
 * the raw code.
 */
using System;
using System.Windows.Data;

namespace navonline.wpf.Converters
{
    public class NAVStatusToTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string result = "";
            if (value!=null)
            {
                string navstatus = value.ToString();

                // Matching is exact and case-sensitive, so "done", or a code with surrounding
                // spaces, shows as blank.
                switch (navstatus)
                {
                    case "DONE":
                        result = "Sikeresen beküldve";
                        break;
                    case "PROCESSING":
                        result = "Feldolgozás alatt";
                        break;
                    case "SAVED":
                        result = "Befogadva";
                        break;
                    case "ABORTED":
                        result = "Sikertelen küldés";
                        break;
                    case "RECEIVED":
                        result = "Beérkezett";
                        break;
                }
            }

            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
