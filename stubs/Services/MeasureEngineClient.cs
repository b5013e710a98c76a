// Stand-in for the measure engine and its spectrophotometer (not available here): measures a
// blank, standards and samples on the simulated instrument, computes the quant results from the
// spectrum and the method, publishes each measurement as a MeasurementReceivedEvent and stores it
// through the data engine as part of the run's experiment.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using DataStorage.SharedObjects;
using Pegasus.Client.Core.Infrastructure;
using Pegasus.Client.Core.Messaging;
using Pegasus.Client.Core.Resources.Localization;
using Pegasus.Common.Contracts.DataEngine;
using Pegasus.Common.Contracts.Instrument;
using Pegasus.Common.Contracts.Instrument.TransferObjects;
using Pegasus.Common.Contracts.MeasureEngine;
using Prism.Events;

namespace Pegasus.Client.Stubs
{
    /// <summary>
    /// Measure engine stand-in. A run is one experiment: its first measurement (blank, standard or
    /// sample) opens it and EndRun closes it; a blank inside a run re-blanks that run. The run keeps
    /// the standards measured so far for the standard curve.
    /// </summary>
    public class MeasureEngineClient : IMeasureEngineClient
    {
        /// <summary>
        /// Step of the sample sequence: the n-th sample of a run takes the fractional part of
        /// 0.5 + (n - 1) × this golden-ratio step as its place in the range of heights.
        /// </summary>
        private const double SampleStep = 0.6180339887498949;

        private readonly IEventAggregator _eventAggregator;
        private readonly IDataEngineClient _dataEngine;
        private readonly object _lock = new object();

        /// <summary>
        /// The standards of the run: standard index → (known concentration, X).
        /// </summary>
        private readonly SortedDictionary<int, (double Concentration, double X)> _standards = new SortedDictionary<int, (double, double)>();

        /// <summary>
        /// The curve points as they stood after the last measurement of each standard index.
        /// </summary>
        private readonly Dictionary<int, List<(double Concentration, double X)>> _curveAtStandard = new Dictionary<int, List<(double, double)>>();

        private Experiment _experiment;
        private int _sampleCount;

        private readonly TimeSpan _measurementTime;

        /// <summary>
        /// With a measurement time, each measurement is delivered from the background once that time
        /// has passed, as the instrument would; without one, before the start call returns.
        /// </summary>
        public MeasureEngineClient(IEventAggregator eventAggregator, IDataEngineClient dataEngine, TimeSpan measurementTime = default)
        {
            _measurementTime = measurementTime;
            _eventAggregator = eventAggregator;
            _dataEngine = dataEngine;
        }

        /// <summary>
        /// Measures a blank, opening a run (experiment named after the date and time) when none is
        /// open: zeros from <paramref name="startWavelength"/> to <paramref name="endWavelength"/> in 1 nm steps.
        /// </summary>
        public void StartCustomMethodBlankMeasurement(MeasurementLocation location, int pathLength, int startWavelength, int endWavelength, bool isStandardCurveMethod)
        {
            MeasurementTO measurement;
            Experiment experiment;
            lock (_lock)
            {
                if (_experiment == null)
                {
                    StartRun(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), isStandardCurveMethod);
                }

                double[] wavelengths = SimulatedSpectrophotometer.Wavelengths(startWavelength, endWavelength);
                measurement = new MeasurementTO
                {
                    Id = Guid.NewGuid(),
                    ExperimentId = _experiment.Id,
                    SampleName = Strings.strBlank,
                    IsBlank = true,
                    QuantResults = new Dictionary<string, object>(),
                    Wavelengths = wavelengths,
                    Absorbances = SimulatedSpectrophotometer.Blank(wavelengths)
                };
                experiment = _experiment;
            }

            Deliver(experiment, measurement);
        }

        /// <summary>
        /// Measures a standard (settings.IsStandard) or a sample over the method's measurement range,
        /// computes its quant results and delivers it.
        /// </summary>
        public void StartCustomMethodSampleMeasurement(CustomMethodSettings settings, string sampleName)
        {
            CustomMethodParametersInfo method = settings.MethodParamInfo;

            MeasurementTO measurement;
            Experiment experiment;
            lock (_lock)
            {
                if (_experiment == null)
                {
                    StartRun(method.MethodName, method.IsStandardCurveMethod);
                }

                int pathLength = settings.CuvettePathLength > 0 ? settings.CuvettePathLength : 10;
                bool isStandard = settings.IsStandard;
                int standardIndex = settings.CurrentLoadStandardId;

                double[] wavelengths = SimulatedSpectrophotometer.Wavelengths(method.MeasurementStartWavelength, method.MeasurementEndWavelength);
                double height = isStandard ? StandardHeight(method, standardIndex, pathLength) : NextSampleHeight(method, pathLength);
                double[] absorbances = SimulatedSpectrophotometer.Band(wavelengths, BandCentre(method, wavelengths), height);

                var quant = new QuantCalculation(method, wavelengths, absorbances, pathLength / 10.0);
                Dictionary<string, object> results = isStandard
                    ? StandardResults(method, quant, standardIndex)
                    : SampleResults(method, quant, settings.LastCalibrationIndex);

                measurement = new MeasurementTO
                {
                    Id = Guid.NewGuid(),
                    ExperimentId = _experiment.Id,
                    SampleName = sampleName,
                    IsStandard = isStandard,
                    IsSample = !isStandard,
                    StandardIndex = isStandard ? standardIndex : 0,
                    LastCalibrationIndex = settings.LastCalibrationIndex,
                    MethodParametersInfo = StoreJson.Clone(method),
                    QuantResults = results,
                    Wavelengths = wavelengths,
                    Absorbances = quant.Absorbances
                };
                experiment = _experiment;
            }

            Deliver(experiment, measurement);
        }

        /// <summary>
        /// Stores the measurement, then publishes it: at once, or once the measurement time has passed.
        /// </summary>
        private void Deliver(Experiment experiment, MeasurementTO measurement)
        {
            if (_measurementTime > TimeSpan.Zero)
            {
                Task.Delay(_measurementTime).ContinueWith(_ => StoreAndPublish(experiment, measurement));
                return;
            }

            StoreAndPublish(experiment, measurement);
        }

        private void StoreAndPublish(Experiment experiment, MeasurementTO measurement)
        {
            _dataEngine.AddMeasurement(experiment, measurement);
            _eventAggregator.GetEvent<MeasurementReceivedEvent>().Publish(measurement);
        }

        /// <summary>
        /// Closes the open run: the next measurement opens a new experiment.
        /// </summary>
        public void EndRun()
        {
            lock (_lock)
            {
                _experiment = null;
            }
        }

        private void StartRun(string name, bool isStandardCurveMethod)
        {
            _experiment = new Experiment
            {
                Id = Guid.NewGuid(),
                Name = name,
                ApplicationType = ApplicationType.Customs,
                ApplicationSubType = isStandardCurveMethod ? ApplicationType.CustomMethodWithStandards : ApplicationType.CustomMethodWithFormula,
                CreationDate = DateTime.Now
            };
            _sampleCount = 0;
            _standards.Clear();
            _curveAtStandard.Clear();
        }

        /// <summary>
        /// The band sits at the analysis wavelength when that lies in the range, else mid-range.
        /// </summary>
        private static double BandCentre(CustomMethodParametersInfo method, double[] wavelengths)
        {
            double first = wavelengths[0];
            double last = wavelengths[wavelengths.Length - 1];
            return method.AnalysisWavelength >= first && method.AnalysisWavelength <= last
                ? method.AnalysisWavelength
                : (first + last) / 2;
        }

        /// <summary>
        /// Band height per unit of concentration at 1 cm: the largest standard gives 1 A.
        /// </summary>
        private static double AbsorbancePerConcentration(CustomMethodParametersInfo method)
        {
            double largest = method.StandardList.Select(s => Math.Abs(ToDouble(s.StandardConcentration))).DefaultIfEmpty(0).Max();
            return largest > 0 ? 1 / largest : 1;
        }

        private static double StandardHeight(CustomMethodParametersInfo method, int standardIndex, int pathLength)
        {
            return AbsorbancePerConcentration(method) * KnownConcentration(method, standardIndex) * pathLength / 10.0;
        }

        private static double KnownConcentration(CustomMethodParametersInfo method, int standardIndex)
        {
            return ToDouble(method.StandardList[standardIndex].StandardConcentration);
        }

        /// <summary>
        /// A float concentration as the double its text shows (0.1f gives 0.1, not 0.100000001).
        /// </summary>
        private static double ToDouble(float value)
        {
            return double.Parse(value.ToString("R", CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The n-th sample of the run: for a standard-curve method a concentration between 10 % and
        /// 90 % of the way from the smallest to the largest standard; for a formula method a band of
        /// 0.1 to 1.5 A at 1 cm. Both scale with the path length.
        /// </summary>
        private double NextSampleHeight(CustomMethodParametersInfo method, int pathLength)
        {
            _sampleCount++;
            double place = 0.5 + (_sampleCount - 1) * SampleStep;
            place -= Math.Floor(place);

            if (method.IsStandardCurveMethod && method.StandardList.Count > 0)
            {
                double smallest = method.StandardList.Min(s => ToDouble(s.StandardConcentration));
                double largest = method.StandardList.Max(s => ToDouble(s.StandardConcentration));
                double concentration = smallest + (largest - smallest) * (0.1 + 0.8 * place);
                return AbsorbancePerConcentration(method) * concentration * pathLength / 10.0;
            }

            return (0.1 + 1.4 * place) * pathLength / 10.0;
        }

        /// <summary>
        /// A standard: its known concentration as result, and the curve of the standards so far
        /// (a re-collected standard replaces its index).
        /// </summary>
        private Dictionary<string, object> StandardResults(CustomMethodParametersInfo method, QuantCalculation quant, int standardIndex)
        {
            double concentration = KnownConcentration(method, standardIndex);
            _standards[standardIndex] = (concentration, quant.X);
            List<(double Concentration, double X)> points = _standards.Values.ToList();
            _curveAtStandard[standardIndex] = points;

            Dictionary<string, object> results = quant.CommonResults();
            results[QuantResultKeys.Result] = concentration;
            AddCurveResults(results, method, points);
            return results;
        }

        /// <summary>
        /// A sample: for a standard-curve method the result from the curve as it stood after standard
        /// <paramref name="lastCalibrationIndex"/> (all standards so far when that was never measured);
        /// for a formula method the result by factor or extinction coefficient.
        /// </summary>
        private Dictionary<string, object> SampleResults(CustomMethodParametersInfo method, QuantCalculation quant, int lastCalibrationIndex)
        {
            Dictionary<string, object> results = quant.CommonResults();
            if (!method.IsStandardCurveMethod)
            {
                results[QuantResultKeys.Result] = quant.FormulaMethodResult();
                return results;
            }

            if (!_curveAtStandard.TryGetValue(lastCalibrationIndex, out List<(double Concentration, double X)> points))
            {
                points = _standards.Values.ToList();
            }

            CurveFit curve = AddCurveResults(results, method, points);
            results[QuantResultKeys.Result] = curve.Predict(quant.X);
            return results;
        }

        private static CurveFit AddCurveResults(Dictionary<string, object> results, CustomMethodParametersInfo method, List<(double Concentration, double X)> points)
        {
            CurveFit curve = CurveFit.Fit(method.CurveType, points.Select(p => (p.X, p.Concentration)));
            results[QuantResultKeys.StandardConcentrations] = points.Select(p => p.Concentration).ToList();
            results[QuantResultKeys.StandardAbsorbances] = points.Select(p => p.X).ToList();
            results[QuantResultKeys.CurveCoefficients] = curve.IsFitted ? curve.Coefficients.ToList() : new List<double>();
            results[QuantResultKeys.R2] = curve.R2;
            results[QuantResultKeys.QuantMethodState] = curve.IsValid;
            return curve;
        }
    }
}
