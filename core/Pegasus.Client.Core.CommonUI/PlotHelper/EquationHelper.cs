using System;
using System.Collections.Generic;
using System.Linq;
using DataStorage.SharedObjects;
using DataStorage.SharedObjects_S;
using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Series;
using Pegasus.Client.Core.Domain.MeasurementValidation.Extensions;
using Pegasus.Common.Contracts.DataEngine;
using Pegasus.Common.Contracts.MeasureEngine;

namespace Pegasus.Client.Core.CommonUI.PlotHelper
{
    /// <summary>
    /// Draws the standard curve, the standard and sample points and the sample guides on the
    /// calibration chart (X = absorbance or the analysis equation, Y = the result). Each series is
    /// found by its Tag, so each method replaces or extends only its own.
    /// </summary>
    public static class EquationHelper
    {
        public const string CurveSeriesTag = "StandardCurve";

        public const string StandardPointsTag = "StandardPoints";

        public const string SamplePointsTag = "SamplePoints";

        public const string GuideAnnotationTag = "SampleGuide";

        /// <summary>
        /// Number of segments of a drawn polynomial.
        /// </summary>
        private const int CurveSegments = 100;

        private static readonly string[] PowerSuffixes = { string.Empty, "X", "X²", "X³" };

        /// <summary>
        /// Replaces the curve with the one in the quant results: for CurveTypeEnum.Interpolation a
        /// line through the standard points sorted by X, otherwise Y = c0 + c1 X + c2 X² + c3 X³ from
        /// CurveCoefficients over the X range of the standards, with the equation and its R² as the
        /// model's title. Without a fit (no finite CurveCoefficients) the old curve and title are only
        /// removed. Empty axis titles are filled from the method.
        /// </summary>
        public static void AddStandardVectorData(this PlotModel model, Dictionary<string, object> quantResults, CustomMethodParametersInfo method)
        {
            if (model == null)
            {
                return;
            }

            RemoveSeries(model, CurveSeriesTag);
            model.Title = string.Empty;
            SetAxisTitles(model, method);

            var points = StandardPoints(quantResults.GetDoubleList(QuantResultKeys.StandardConcentrations),
                                        quantResults.GetDoubleList(QuantResultKeys.StandardAbsorbances));
            var coefficients = quantResults.GetDoubleList(QuantResultKeys.CurveCoefficients);
            if (points.Count == 0 || coefficients.Count == 0 || coefficients.Any(c => !ChartObjectFactory.IsFinite(c)))
            {
                return;
            }

            var curve = new LineSeries { Tag = CurveSeriesTag, Color = OxyColors.SteelBlue, StrokeThickness = 1.5 };
            if (method != null && method.CurveType == CurveTypeEnum.Interpolation)
            {
                curve.Points.AddRange(points.OrderBy(p => p.X));
            }
            else
            {
                quantResults.TryGetDouble(QuantResultKeys.R2, out double r2);
                model.Title = EquationTitle(coefficients, r2);

                double minX = points.Min(p => p.X);
                double maxX = points.Max(p => p.X);
                if (minX == maxX)
                {
                    minX = Math.Min(0, minX);
                    maxX = Math.Max(0, maxX);
                }

                for (int i = 0; i <= CurveSegments; i++)
                {
                    double x = minX + (maxX - minX) * i / CurveSegments;
                    curve.Points.Add(new DataPoint(x, Polynomial(coefficients, x)));
                }
            }

            if (curve.Points.Count > 1)
            {
                model.Series.Insert(0, curve);
            }
        }

        /// <summary>
        /// Replaces the standard points: X = absorbance, Y = concentration, paired by position.
        /// Null lists leave no standard points.
        /// </summary>
        public static void AddStandardScatterPoints(this PlotModel model, List<double> concentrations, List<double> absorbances)
        {
            if (model == null)
            {
                return;
            }

            var series = GetOrAddScatter(model, StandardPointsTag, MarkerType.Circle, OxyColors.SteelBlue);
            series.Points.Clear();
            series.Points.AddRange(StandardPoints(concentrations, absorbances).Select(p => new ScatterPoint(p.X, p.Y)));
        }

        /// <summary>
        /// Adds one sample point (X, Y); earlier sample points stay. Non-finite values are ignored.
        /// </summary>
        public static void AddSampleScatterPoints(this PlotModel model, double x, double y)
        {
            if (model == null || !ChartObjectFactory.IsFinite(x) || !ChartObjectFactory.IsFinite(y))
            {
                return;
            }

            GetOrAddScatter(model, SamplePointsTag, MarkerType.Diamond, OxyColors.OrangeRed).Points.Add(new ScatterPoint(x, y));
        }

        /// <summary>
        /// Removes one sample point at (X, Y), the last added one if several match, so deleting one
        /// of two rows with equal values keeps the other's point.
        /// </summary>
        public static void RemoveSampleScatterPoints(this PlotModel model, double x, double y)
        {
            var series = model?.Series.OfType<ScatterSeries>().FirstOrDefault(s => IsTagged(s, SamplePointsTag));
            if (series == null)
            {
                return;
            }

            int index = series.Points.FindLastIndex(p => AreClose(p.X, x) && AreClose(p.Y, y));
            if (index >= 0)
            {
                series.Points.RemoveAt(index);
            }
        }

        /// <summary>
        /// Adds dashed guides from the point (X, Y) down to the X axis and across to the Y axis.
        /// Non-finite values are ignored.
        /// </summary>
        public static void AddMeasurementPointGuides(this PlotModel model, double x, double y)
        {
            if (model == null || !ChartObjectFactory.IsFinite(x) || !ChartObjectFactory.IsFinite(y))
            {
                return;
            }

            model.Annotations.Add(new LineAnnotation
            {
                Tag = GuideAnnotationTag,
                Type = LineAnnotationType.Vertical,
                X = x,
                MaximumY = y,
                LineStyle = LineStyle.Dash,
                Color = OxyColors.Gray
            });
            model.Annotations.Add(new LineAnnotation
            {
                Tag = GuideAnnotationTag,
                Type = LineAnnotationType.Horizontal,
                Y = y,
                MaximumX = x,
                LineStyle = LineStyle.Dash,
                Color = OxyColors.Gray
            });
        }

        private static void SetAxisTitles(PlotModel model, CustomMethodParametersInfo method)
        {
            if (method == null || model.Axes.Count < 2)
            {
                return;
            }

            var names = new CustomMethodData { Method = method }.DynamicColumnNames.ToList();
            if (string.IsNullOrEmpty(model.Axes[0].Title))
            {
                model.Axes[0].Title = names[0];
            }

            if (string.IsNullOrEmpty(model.Axes[1].Title))
            {
                model.Axes[1].Title = names[1];
            }
        }

        private static List<DataPoint> StandardPoints(List<double> concentrations, List<double> absorbances)
        {
            var points = new List<DataPoint>();
            if (concentrations == null || absorbances == null)
            {
                return points;
            }

            for (int i = 0; i < Math.Min(concentrations.Count, absorbances.Count); i++)
            {
                if (ChartObjectFactory.IsFinite(absorbances[i]) && ChartObjectFactory.IsFinite(concentrations[i]))
                {
                    points.Add(new DataPoint(absorbances[i], concentrations[i]));
                }
            }

            return points;
        }

        /// <summary>
        /// "Y = c3X³ + c2X² + c1X + c0, R² = 0.9999" without the zero terms.
        /// </summary>
        private static string EquationTitle(List<double> coefficients, double r2)
        {
            var terms = new List<string>();
            for (int power = coefficients.Count - 1; power >= 0; power--)
            {
                if (coefficients[power] != 0)
                {
                    terms.Add(coefficients[power].ToString("G4") + PowerSuffixes[power]);
                }
            }

            return $"Y = {string.Join(" + ", terms.DefaultIfEmpty("0")).Replace("+ -", "- ")}, R² = {r2:F4}";
        }

        private static double Polynomial(List<double> coefficients, double x)
        {
            double result = 0;
            for (int i = coefficients.Count - 1; i >= 0; i--)
            {
                result = result * x + coefficients[i];
            }

            return result;
        }

        private static ScatterSeries GetOrAddScatter(PlotModel model, string tag, MarkerType markerType, OxyColor color)
        {
            var series = model.Series.OfType<ScatterSeries>().FirstOrDefault(s => IsTagged(s, tag));
            if (series == null)
            {
                series = new ScatterSeries { Tag = tag, MarkerType = markerType, MarkerFill = color, MarkerSize = 4 };
                model.Series.Add(series);
            }

            return series;
        }

        private static void RemoveSeries(PlotModel model, string tag)
        {
            foreach (var series in model.Series.Where(s => IsTagged(s, tag)).ToList())
            {
                model.Series.Remove(series);
            }
        }

        private static bool IsTagged(Series series, string tag)
        {
            return Equals(series.Tag, tag) || (series.Tag == null && series.Title == tag);
        }

        private static bool AreClose(double a, double b)
        {
            return a == b || Math.Abs(a - b) <= 1e-9 * Math.Max(1, Math.Max(Math.Abs(a), Math.Abs(b)));
        }
    }
}
