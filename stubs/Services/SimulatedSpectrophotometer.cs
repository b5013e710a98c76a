// Stand-in for the spectrophotometer (not available here): makes the absorbance spectra of a blank,
// a standard and a sample, deterministically, and reads absorbances off a spectrum.
using System;
using System.Linq;

namespace Pegasus.Client.Stubs
{
    /// <summary>
    /// The simulated instrument: spectra in 1 nm steps, a Gaussian band over a small sloping baseline.
    /// </summary>
    internal static class SimulatedSpectrophotometer
    {
        /// <summary>
        /// Absorbance of the sloping baseline at the start of the range (it falls to 0 at the end).
        /// </summary>
        public const double BaselineAbsorbance = 0.02;

        /// <summary>
        /// The wavelengths from <paramref name="start"/> to <paramref name="end"/> in 1 nm steps
        /// (whole nanometres inside the range).
        /// </summary>
        public static double[] Wavelengths(double start, double end)
        {
            int first = (int)Math.Ceiling(start);
            int last = (int)Math.Floor(end);
            if (last < first)
            {
                return new[] { start };
            }

            return Enumerable.Range(first, last - first + 1).Select(w => (double)w).ToArray();
        }

        /// <summary>
        /// A blank: zeros.
        /// </summary>
        public static double[] Blank(double[] wavelengths)
        {
            return new double[wavelengths.Length];
        }

        /// <summary>
        /// A Gaussian band of <paramref name="height"/> at <paramref name="centre"/> (width a tenth of
        /// the range, at least 3 nm) over a baseline sloping from <see cref="BaselineAbsorbance"/> to 0.
        /// </summary>
        public static double[] Band(double[] wavelengths, double centre, double height)
        {
            double first = wavelengths[0];
            double last = wavelengths[wavelengths.Length - 1];
            double span = last - first;
            double sigma = Math.Max(3, span / 10);
            return wavelengths.Select(w =>
            {
                double baseline = span > 0 ? BaselineAbsorbance * (last - w) / span : 0;
                return height * Math.Exp(-0.5 * Math.Pow((w - centre) / sigma, 2)) + baseline;
            }).ToArray();
        }

        /// <summary>
        /// The absorbance at <paramref name="wavelength"/>, interpolated linearly between the
        /// neighbouring points; NaN outside the spectrum.
        /// </summary>
        public static double AbsorbanceAt(double[] wavelengths, double[] absorbances, double wavelength)
        {
            if (wavelengths.Length == 0 || double.IsNaN(wavelength)
                || wavelength < wavelengths[0] || wavelength > wavelengths[wavelengths.Length - 1])
            {
                return double.NaN;
            }

            int upper = Array.BinarySearch(wavelengths, wavelength);
            if (upper >= 0)
            {
                return absorbances[upper];
            }

            upper = ~upper;
            int lower = upper - 1;
            double fraction = (wavelength - wavelengths[lower]) / (wavelengths[upper] - wavelengths[lower]);
            return absorbances[lower] + fraction * (absorbances[upper] - absorbances[lower]);
        }
    }
}
