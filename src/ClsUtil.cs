/*
 * Static helpers for the strategy code. They load stored document values into properties by
 * reflection, turn percent-or-point settings into price distances, and round to a tick step for
 * ClsOrder.Create. They also format times and post messages. Stored numbers arrive as long or
 * double, so SetPropertyValue converts them to the property's declared type before it assigns
 * them.
 */
using System.Reflection;
using Google.Cloud.Firestore;
using Newtonsoft.Json;

namespace calbeTia
{
    partial class ClsUtil
    {
        /// <summary>
        /// Copies each key that names a public property of obj, matching the exact name; keys with
        /// no such property are skipped without error.
        /// </summary>
        public static void LoadDocumentObject(object obj, Dictionary<string, object> umap)
        {
            foreach (string k in umap.Keys)
            {
                PropertyInfo pi = obj.GetType().GetProperty(k);
                if (pi is null) continue;
                ClsUtil.SetPropertyValue(obj, pi, umap[k]);
            }
        }
        public static void SetPropertyValue(object obj, PropertyInfo pi, object value)
        {
            // Switches on the type's simple name. A type not listed here is assigned unchanged, so
            // the value must already fit the property or SetValue throws.
            switch (pi.PropertyType.Name)
            {
                case "Decimal":
                    if (value is double || value is long) { value = Convert.ToDecimal(value); break; }
                    if (value.GetType().Name == "Int64") { value = Convert.ToDecimal(value); break; }
                    break;
                case "Int32":
                    value = Convert.ToInt32(value);
                    break;
                case "arx策略":
                    // An integer becomes the enum value with that number.
                    value = (arx策略)Convert.ToInt32(value);
                    break;
                case "arx狀態":
                    value = (arx狀態)Convert.ToInt32(value);
                    break;
            }
            pi.SetValue(obj, value, null);
        }
        public static bool IsPercent(string s)
        {
            return s.EndsWith("%") && decimal.TryParse(s.TrimEnd('%'), out _);
        }
        public static decimal Percent(string s)
        {
            return decimal.Parse(s.TrimEnd('%')) / 100;
        }
        public static bool IsPoint(string s)
        {
            return decimal.TryParse(s, out _);
        }
        public static decimal Point(string s)
        {
            return decimal.Parse(s);
        }
        public static string TimeString(DateTime dt)
        {
            return dt.ToString("yyyy-MM-dd HH:mm:ss");
        }
        public static string FormatString(string fmt, params object[] args)
        {
            return ClsFormat.FormatStringArgs(fmt, args);
        }
        /// <summary>
        /// A trailing "%" makes the text a fraction of price, a plain number is an absolute
        /// distance, and anything else gives 0. For example, price 200 with "0.5%" gives 1, and
        /// with "3" gives 3.
        /// </summary>
        public static decimal PctOrPt(decimal price, string ratio_or_point)
        {
            decimal dec = 0;
            if (ClsUtil.IsPercent(ratio_or_point))
            {
                return price * ClsUtil.Percent(ratio_or_point);
            }
            else if (ClsUtil.IsPoint(ratio_or_point))
            {
                return ClsUtil.Point(ratio_or_point);
            }
            else
            {
                dec = 0;
            }
            return dec;
        }
        /// <summary>
        /// Values of 1 or more are a point distance, and values between 0 and 1 become a percent:
        /// "0.5" at price 200 gives 200 × 0.005 = 1. Zero or less gives 0, and non-numeric text
        /// throws from Convert.ToDecimal.
        /// </summary>
        public static decimal PctOrPtR(decimal price, string ratio_or_point)
        {
            decimal dec = Convert.ToDecimal(ratio_or_point);

            if (dec >= 1)
            {
                return ClsUtil.PctOrPt(price, ratio_or_point);
            }
            else if (dec > 0 && dec < 1)
            {
                return ClsUtil.PctOrPt(price, ratio_or_point + "%");
            }
            else
            {
                dec = 0;
            }
            return dec;
        }
        public static decimal Round(decimal d, decimal minPoint)
        {
            int decimalPlaces = 0;
            // The decimal places come from the step's power of ten: 0.01 gives log10 = -2, so 2
            // places, while 0.5 gives -0.30, which rounds to 0 places.
            if (minPoint != 0M) decimalPlaces = (int)(Math.Round(Math.Log10(Convert.ToDouble(minPoint)), MidpointRounding.AwayFromZero) * -1);
            return Math.Round(d, decimalPlaces, MidpointRounding.AwayFromZero);
        }
        public static decimal Ceiling(decimal d, decimal minPoint)
        {
            decimal r = ClsUtil.Round(d, minPoint);
            // For positive values this rounds up to the step: 1.234 with step 0.01 rounds to 1.23,
            // which is below, so 1.24 is returned.
            if (d > 0) return r < d ? ClsUtil.Round(r + minPoint, minPoint) : r;
            else return r;
        }
        public static decimal Floor(decimal d, decimal minPoint)
        {
            decimal r = ClsUtil.Round(d, minPoint);
            if (d < 0) return ClsUtil.Round(r - minPoint, minPoint);
            else return r > d ? ClsUtil.Round(r - minPoint, minPoint) : r;
        }
        public static async Task TeleString(string info)
        {
            await Global.firestore.TeleString("一般", info);
        }
    }
}
