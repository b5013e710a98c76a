using System;
using OxyPlot.Series;

namespace Pegasus.Client.Core.ViewObjects.DataExtensions
{
    /// <summary>
    /// Conversions of rows into plot objects.
    /// </summary>
    public static class SpectralDataExtensions
    {
        /// <summary>
        /// The row's spectrum as a line: wavelength (X) against absorbance (Y), titled with the
        /// sample name. A row without a spectrum gives an empty line.
        /// </summary>
        public static LineSeries ToSpectrumSeries(this SpectralData spectralData)
        {
            var series = new LineSeries { Title = spectralData.SampleName };
            if (spectralData.Wavelengths == null || spectralData.Absorbances == null)
            {
                return series;
            }

            int count = Math.Min(spectralData.Wavelengths.Length, spectralData.Absorbances.Length);
            for (int i = 0; i < count; i++)
            {
                series.Points.Add(new OxyPlot.DataPoint(spectralData.Wavelengths[i], spectralData.Absorbances[i]));
            }

            return series;
        }
    }
}
