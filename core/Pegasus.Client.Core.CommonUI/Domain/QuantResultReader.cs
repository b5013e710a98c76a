using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace Pegasus.Client.Core.Domain.MeasurementValidation.Extensions
{
    /// <summary>
    /// Tolerant readers of quant-result values: numbers may come as double, float, integers,
    /// decimal or text, lists as List&lt;double&gt;, List&lt;object&gt;, arrays, any IEnumerable or
    /// text such as "[1, 2.5]".
    /// </summary>
    public static class QuantResultReader
    {
        /// <summary>
        /// Reads a number. Text is read with the invariant culture first, then the current one.
        /// Booleans and everything else give false.
        /// </summary>
        public static bool TryReadDouble(object value, out double result)
        {
            result = 0;
            switch (value)
            {
                case null:
                case bool _:
                    return false;
                case double d:
                    result = d;
                    return true;
                case float f:
                    // The shortest text of a float keeps 0.1f as 0.1 rather than 0.100000001490116.
                    result = double.Parse(f.ToString(CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
                    return true;
                case string s:
                    return double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out result)
                           || double.TryParse(s, NumberStyles.Float, CultureInfo.CurrentCulture, out result);
                case IConvertible convertible:
                    try
                    {
                        result = convertible.ToDouble(CultureInfo.InvariantCulture);
                        return true;
                    }
                    catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException)
                    {
                        return false;
                    }
                default:
                    return false;
            }
        }

        /// <summary>
        /// Reads a list of numbers; items that are not numbers become NaN so positions are kept.
        /// Null gives an empty list; a single number gives a list of one.
        /// </summary>
        public static List<double> ReadDoubleList(object value)
        {
            var list = new List<double>();
            switch (value)
            {
                case null:
                    return list;
                case IEnumerable<double> doubles:
                    list.AddRange(doubles);
                    return list;
                case string s:
                    string trimmed = s.Trim();
                    if (trimmed.StartsWith("[") && trimmed.EndsWith("]"))
                    {
                        trimmed = trimmed.Substring(1, trimmed.Length - 2);
                        if (trimmed.Trim().Length > 0)
                        {
                            foreach (var item in trimmed.Split(','))
                            {
                                list.Add(TryReadDouble(item.Trim(), out double d) ? d : double.NaN);
                            }
                        }
                    }
                    else if (TryReadDouble(trimmed, out double single))
                    {
                        list.Add(single);
                    }

                    return list;
                case IEnumerable items:
                    foreach (var item in items)
                    {
                        list.Add(TryReadDouble(item, out double d) ? d : double.NaN);
                    }

                    return list;
                default:
                    if (TryReadDouble(value, out double number))
                    {
                        list.Add(number);
                    }

                    return list;
            }
        }

        /// <summary>
        /// Reads the number under a key; false when the results are null, the key is missing or
        /// the value is not a number.
        /// </summary>
        public static bool TryGetDouble(this IDictionary<string, object> quantResults, string key, out double value)
        {
            value = 0;
            return quantResults != null && key != null && quantResults.TryGetValue(key, out object raw) && TryReadDouble(raw, out value);
        }

        /// <summary>
        /// Reads the list of numbers under a key; an empty list when the results are null or the
        /// key is missing.
        /// </summary>
        public static List<double> GetDoubleList(this IDictionary<string, object> quantResults, string key)
        {
            if (quantResults == null || key == null || !quantResults.TryGetValue(key, out object raw))
            {
                return new List<double>();
            }

            return ReadDoubleList(raw);
        }
    }
}
