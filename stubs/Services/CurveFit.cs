// Stand-in for the measure engine (not available here): the least-squares fit of a standard curve,
// Y (concentration) = c0 + c1 X + c2 X^2 + c3 X^3 over the standards' (X, concentration) points.
using System;
using System.Collections.Generic;
using System.Linq;
using DataStorage.SharedObjects_S;

namespace Pegasus.Client.Stubs
{
    /// <summary>
    /// A fitted standard curve of one of the curve types.
    /// </summary>
    internal class CurveFit
    {
        /// <summary>
        /// Smallest R² of a valid curve.
        /// </summary>
        public const double MinimumR2 = 0.9;

        private readonly List<(double X, double Y)> _interpolationPoints;

        private CurveFit(CurveTypeEnum curveType, double[] coefficients, double r2, bool isFitted, List<(double X, double Y)> interpolationPoints)
        {
            CurveType = curveType;
            Coefficients = coefficients;
            R2 = r2;
            IsFitted = isFitted;
            _interpolationPoints = interpolationPoints;
        }

        public CurveTypeEnum CurveType { get; }

        /// <summary>
        /// c0, c1, c2, c3 (zeros when there is no fit). For Interpolation, those of the linear fit.
        /// </summary>
        public double[] Coefficients { get; }

        /// <summary>
        /// R² of the fit (of the linear fit for Interpolation); NaN when there is no fit.
        /// </summary>
        public double R2 { get; }

        /// <summary>
        /// True when there were enough points and the equations could be solved.
        /// </summary>
        public bool IsFitted { get; }

        /// <summary>
        /// Enough points and R² at least <see cref="MinimumR2"/>.
        /// </summary>
        public bool IsValid => IsFitted && R2 >= MinimumR2;

        /// <summary>
        /// Fits the curve type to the points; points with a NaN or infinite value are left out.
        /// </summary>
        public static CurveFit Fit(CurveTypeEnum curveType, IEnumerable<(double X, double Y)> points)
        {
            List<(double X, double Y)> usable = points.Where(p => double.IsFinite(p.X) && double.IsFinite(p.Y)).ToList();
            GetShape(curveType, out int degree, out bool throughZero);
            int firstPower = throughZero ? 1 : 0;
            int count = degree - firstPower + 1;

            List<(double X, double Y)> interpolationPoints = curveType == CurveTypeEnum.Interpolation ? MergeEqualX(usable) : null;
            var coefficients = new double[4];
            if (usable.Count < count)
            {
                return new CurveFit(curveType, coefficients, double.NaN, false, interpolationPoints);
            }

            // X is scaled to [-1, 1] so the normal equations stay well conditioned for small X.
            double scale = usable.Max(p => Math.Abs(p.X));
            if (scale == 0)
            {
                scale = 1;
            }

            var matrix = new double[count, count];
            var vector = new double[count];
            foreach ((double x, double y) in usable)
            {
                for (int row = 0; row < count; row++)
                {
                    double rowTerm = Math.Pow(x / scale, firstPower + row);
                    vector[row] += rowTerm * y;
                    for (int column = 0; column < count; column++)
                    {
                        matrix[row, column] += rowTerm * Math.Pow(x / scale, firstPower + column);
                    }
                }
            }

            double[] solution = Solve(matrix, vector);
            if (solution == null)
            {
                return new CurveFit(curveType, coefficients, double.NaN, false, interpolationPoints);
            }

            for (int i = 0; i < count; i++)
            {
                coefficients[firstPower + i] = solution[i] / Math.Pow(scale, firstPower + i);
            }

            double r2 = usable.Count == count ? 1 : RSquared(usable, coefficients);
            return new CurveFit(curveType, coefficients, r2, true, interpolationPoints);
        }

        /// <summary>
        /// Y at <paramref name="x"/>: the polynomial, or for Interpolation the straight line between
        /// the neighbouring points (the end segments extended beyond the points).
        /// </summary>
        public double Predict(double x)
        {
            if (!IsFitted || double.IsNaN(x))
            {
                return double.NaN;
            }

            if (CurveType == CurveTypeEnum.Interpolation)
            {
                return Interpolate(_interpolationPoints, x);
            }

            return Polynomial(Coefficients, x);
        }

        private static void GetShape(CurveTypeEnum curveType, out int degree, out bool throughZero)
        {
            switch (curveType)
            {
                case CurveTypeEnum.LinearThroughZero:
                    degree = 1;
                    throughZero = true;
                    break;
                case CurveTypeEnum.SecondOrderPoly:
                    degree = 2;
                    throughZero = false;
                    break;
                case CurveTypeEnum.SecondOrderPolyThroughZero:
                    degree = 2;
                    throughZero = true;
                    break;
                case CurveTypeEnum.ThirdOrderPoly:
                    degree = 3;
                    throughZero = false;
                    break;
                case CurveTypeEnum.ThirdOrderPolyThroughZero:
                    degree = 3;
                    throughZero = true;
                    break;
                default:
                    // Linear, and Interpolation (whose drawn line is the linear fit).
                    degree = 1;
                    throughZero = false;
                    break;
            }
        }

        private static double Polynomial(double[] coefficients, double x)
        {
            return coefficients[0] + x * (coefficients[1] + x * (coefficients[2] + x * coefficients[3]));
        }

        private static double RSquared(List<(double X, double Y)> points, double[] coefficients)
        {
            double mean = points.Average(p => p.Y);
            double residual = points.Sum(p => Math.Pow(p.Y - Polynomial(coefficients, p.X), 2));
            double total = points.Sum(p => Math.Pow(p.Y - mean, 2));
            if (total == 0)
            {
                return residual < 1e-12 ? 1 : 0;
            }

            return 1 - residual / total;
        }

        /// <summary>
        /// Gaussian elimination with partial pivoting; null when the matrix is singular.
        /// </summary>
        private static double[] Solve(double[,] matrix, double[] vector)
        {
            int n = vector.Length;
            double largest = 0;
            foreach (double value in matrix)
            {
                largest = Math.Max(largest, Math.Abs(value));
            }

            for (int column = 0; column < n; column++)
            {
                int pivot = column;
                for (int row = column + 1; row < n; row++)
                {
                    if (Math.Abs(matrix[row, column]) > Math.Abs(matrix[pivot, column]))
                    {
                        pivot = row;
                    }
                }

                if (Math.Abs(matrix[pivot, column]) <= 1e-12 * largest || largest == 0)
                {
                    return null;
                }

                if (pivot != column)
                {
                    for (int k = 0; k < n; k++)
                    {
                        (matrix[column, k], matrix[pivot, k]) = (matrix[pivot, k], matrix[column, k]);
                    }

                    (vector[column], vector[pivot]) = (vector[pivot], vector[column]);
                }

                for (int row = column + 1; row < n; row++)
                {
                    double factor = matrix[row, column] / matrix[column, column];
                    for (int k = column; k < n; k++)
                    {
                        matrix[row, k] -= factor * matrix[column, k];
                    }

                    vector[row] -= factor * vector[column];
                }
            }

            var solution = new double[n];
            for (int row = n - 1; row >= 0; row--)
            {
                double sum = vector[row];
                for (int k = row + 1; k < n; k++)
                {
                    sum -= matrix[row, k] * solution[k];
                }

                solution[row] = sum / matrix[row, row];
            }

            return solution;
        }

        /// <summary>
        /// The points sorted by X, points with the same X merged into their mean Y.
        /// </summary>
        private static List<(double X, double Y)> MergeEqualX(List<(double X, double Y)> points)
        {
            return points.GroupBy(p => p.X)
                         .Select(g => (g.Key, g.Average(p => p.Y)))
                         .OrderBy(p => p.Key)
                         .ToList();
        }

        private static double Interpolate(List<(double X, double Y)> points, double x)
        {
            if (points.Count < 2)
            {
                return points.Count == 1 && points[0].X == x ? points[0].Y : double.NaN;
            }

            int upper = 1;
            while (upper < points.Count - 1 && x > points[upper].X)
            {
                upper++;
            }

            (double x0, double y0) = points[upper - 1];
            (double x1, double y1) = points[upper];
            return y0 + (y1 - y0) * (x - x0) / (x1 - x0);
        }
    }
}
