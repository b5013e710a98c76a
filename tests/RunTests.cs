/*
 * Drives the run view model through its commands as a user would, then checks the rows, result
 * columns, curve state and stored measurements that result. Each test owns a TestHost, so its data
 * folder and container are not shared with any other test. StartRun opens a run by navigating with
 * the method and can blank and measure up front. OpenHistory ends that run and navigates a second
 * view model to the single stored experiment, so live and loaded results can be compared.
 */
using System.Linq;
using OxyPlot.Series;
using Pegasus.Client.Core.CommonUI.Dialogs;
using Pegasus.Client.Core.Messaging;
using Pegasus.Client.Core.Resources.Localization;
using Pegasus.Client.Modules.CustomMethod;
using Pegasus.Common.Contracts.DataEngine;
using Prism.Regions;
using Xunit;

namespace Pegasus.Tests
{
    /// <summary>
    /// The run screen: blank, standards and samples through the processors and the simulated instrument.
    /// </summary>
    public class RunTests
    {
        /// <summary>
        /// Opens a run of the method; with <paramref name="measurements"/>, measures the blank and that many more.
        /// </summary>
        private static CustomRunViewModel StartRun(TestHost host, DataStorage.SharedObjects.CustomMethodParametersInfo method, int measurements = -1)
        {
            var viewModel = host.Resolve<CustomRunViewModel>();
            ((INavigationAware)viewModel).OnNavigatedTo(TestHost.RunOf(method));
            // The default of -1 only opens the run; 0 blanks without measuring, and n blanks and
            // then takes n more measurements.
            if (measurements >= 0)
            {
                // The blank is taken first, so every later measurement is a standard or a sample.
                viewModel.BlankCommand.Execute();
                for (var i = 0; i < measurements; i++)
                {
                    viewModel.MeasureCommand.Execute();
                }
            }

            return viewModel;
        }

        /// <summary>
        /// Ends the run and opens its stored experiment in the history view.
        /// </summary>
        private static CustomRunViewModel OpenHistory(TestHost host, CustomRunViewModel live)
        {
            live.EndCommand.Execute();
            // Single throws unless exactly one experiment is stored, so this helper suits only
            // hosts that have made one run.
            var experiment = host.Resolve<IDataEngineClient>().GetExperiments().Single();
            // A "LoadedExperiment" parameter instead of "SelectedMethod" is what makes this view
            // model open the stored run.
            var history = host.Resolve<CustomRunViewModel>();
            ((INavigationAware)history).OnNavigatedTo(new NavigationContext("CustomRunView",
                new NavigationParameters { { "LoadedExperiment", experiment } }));
            return history;
        }

        [Fact]
        public void FormulaRunMeasuresBlankThenSamplesWithTheirResultColumns()
        {
            using var host = new TestHost();
            var run = StartRun(host, TestHost.FormulaMethod(), 2);

            // The expected columns are the formula's parameter, then the result name with its
            // units, then the formula's own name.
            Assert.Equal(new[] { "A(260)", "Concentration (ng/μl)", "A260" }, run.DynamicColumnNames);
            Assert.True(run.SpectralDataList[0].IsBlank);
            Assert.Empty(run.SpectralDataList[0].QuantResultValues);
            foreach (var sample in run.SpectralDataList.Skip(1))
            {
                // Index 0 is the absorbance at 260; index 1 is that value times the method's
                // UserFactor of 50 (0.2 gives 10), and index 2 is the A260 formula.
                var x = (double)sample.QuantResultValues[0];
                Assert.True(x > 0);
                Assert.Equal(x * 50, (double)sample.QuantResultValues[1], 9);
                Assert.Equal(x, (double)sample.QuantResultValues[2], 9);
            }

            // Two samples in a row read differently, so the simulated readings vary between
            // measurements.
            Assert.NotEqual(run.SpectralDataList[1].QuantResultValues[0], run.SpectralDataList[2].QuantResultValues[0]);
            Assert.Contains(DialogNames.BlankingDialog, host.Dialogs.Shown);
            // Three means the blank plus two samples, all stored under the one experiment.
            Assert.Equal(3, host.Resolve<IDataEngineClient>().GetMeasurements(host.Resolve<IDataEngineClient>().GetExperiments().Single().Id).Count);
        }

        [Fact]
        public void ARunIsOneExperimentFromItsFirstMeasurementToItsEnd()
        {
            using var host = new TestHost();
            var method = TestHost.FormulaMethod();
            var run = StartRun(host, method, 1);
            // A second blank mid-run does not start a new experiment: this run stores blank,
            // sample, blank and sample, which is 4.
            run.BlankCommand.Execute();
            run.MeasureCommand.Execute();
            run.EndCommand.Execute();
            // A new run measured without blanking adds a second experiment holding 1 measurement,
            // hence the sorted counts {1, 4}.
            StartRun(host, method).MeasureCommand.Execute();

            var data = host.Resolve<IDataEngineClient>();
            Assert.Equal(new[] { 1, 4 }, data.GetExperiments().Select(e => data.GetMeasurements(e.Id).Count).OrderBy(c => c));
        }

        [Fact]
        public void StandardsRunDrawsTheCurveAndReadsSamplesFromIt()
        {
            using var host = new TestHost();
            // With three standards in the method, the four measurements after the blank become
            // standards 0 to 2 and then one sample.
            var run = StartRun(host, TestHost.StandardsMethod(), 4);

            var standards = run.SpectralDataList.Where(r => r.IsStandard).ToList();
            Assert.Equal(new[] { 0, 1, 2 }, standards.Select(s => s.StandardIndex));
            // For a standard, the result column holds its entered concentration rather than a
            // reading.
            Assert.Equal(new[] { 1d, 2d, 4d }, standards.Select(s => (double)s.QuantResultValues[1]));
            Assert.Equal(Strings.strCurveValid, run.HeaderViewModel.MeasurementInfo);
            // The scatter series hold four points in all, one more than there are standards.
            Assert.Equal(3, run.CurveModel.Series.OfType<ScatterSeries>().Sum(s => s.Points.Count) - 1);

            // The simulated band grows linearly with concentration, so the sample lies on the line
            // through the standards.
            double x1 = (double)standards[0].QuantResultValues[0], x3 = (double)standards[2].QuantResultValues[0];
            var sample = run.SpectralDataList.Single(r => r.IsSample);
            var x = (double)sample.QuantResultValues[0];
            // Linear interpolation from standard 1 (concentration 1) to standard 3 (concentration
            // 4): with x1 = 0.1, x3 = 0.4 and x = 0.25 the expected result is 1 + 0.15 × 3 / 0.3 =
            // 2.5.
            Assert.Equal(1 + (x - x1) * 3 / (x3 - x1), (double)sample.QuantResultValues[1], 6);
        }

        [Fact]
        public void SamplesAreRefusedUntilAReMeasuredStandardMakesTheCurveValid()
        {
            using var host = new TestHost();
            // A third-order fit needs four standards, so three give no valid curve.
            var method = TestHost.StandardsMethod(DataStorage.SharedObjects_S.CurveTypeEnum.ThirdOrderPoly);
            // Blank, three standards, then a fourth measurement that must not become a sample
            // while the curve is invalid.
            var run = StartRun(host, method, 4);

            Assert.DoesNotContain(run.SpectralDataList, r => r.IsSample);
            Assert.Equal(Strings.strCurveInvalid, run.HeaderViewModel.MeasurementInfo);

            // The simulated standards lie on a line, so a linear fit stands in for a good reading.
            method.CurveType = DataStorage.SharedObjects_S.CurveTypeEnum.Linear;
            // Row 3 is the third standard, because the blank sits at row 0.
            var bad = run.SelectedSpectralData = run.SpectralDataList[3];
            run.ReStandardCommand.Execute();
            // Re-measuring replaces row 3 in place, so once the curve is valid this measurement
            // lands at row 4 as a sample.
            run.MeasureCommand.Execute();

            Assert.NotSame(bad, run.SpectralDataList[3]);
            Assert.Equal(Strings.strCurveValid, run.HeaderViewModel.MeasurementInfo);
            Assert.True(run.SpectralDataList[4].IsSample);
        }

        [Fact]
        public void ReMeasuringAStandardReplacesItsRowInPlace()
        {
            using var host = new TestHost();
            // Rows are the blank and standards 0 and 1; row 2 is the second standard, with
            // StandardIndex 1.
            var run = StartRun(host, TestHost.StandardsMethod(), 2);
            var old = run.SpectralDataList[2];

            // The blank is no standard to re-measure.
            run.SelectedSpectralData = run.SpectralDataList[0];
            Assert.False(run.ReStandardCommand.CanExecute());
            run.SelectedSpectralData = old;
            Assert.True(run.ReStandardCommand.CanExecute());
            // The replacement keeps the old row's position, standard index and sample name, so the
            // list stays at three rows.
            run.ReStandardCommand.Execute();

            Assert.Equal(3, run.SpectralDataList.Count);
            Assert.NotSame(old, run.SpectralDataList[2]);
            Assert.Equal(1, run.SpectralDataList[2].StandardIndex);
            Assert.Equal(old.SampleName, run.SpectralDataList[2].SampleName);

            // The count of standards is unchanged, so the next measurement is the third standard.
            run.MeasureCommand.Execute();
            Assert.Equal(2, run.SpectralDataList[3].StandardIndex);
        }

        [Fact]
        public void DeletingRowsRemovesThemAndTheirMeasurements()
        {
            using var host = new TestHost();
            // Rows are the blank and two samples; row 1 is the first sample.
            var run = StartRun(host, TestHost.FormulaMethod(), 2);
            var deleted = run.SpectralDataList[1];

            run.SelectedSpectralData = deleted;
            run.DeleteCommand.Execute();

            Assert.Equal(2, run.SpectralDataList.Count);
            Assert.DoesNotContain(deleted, run.SpectralDataList);
            var data = host.Resolve<IDataEngineClient>();
            // Deletion reaches the store as well: no stored measurement keeps the deleted row's
            // Id.
            Assert.DoesNotContain(data.GetMeasurements(data.GetExperiments().Single().Id), m => m.Id == deleted.Id);
        }

        [Fact]
        public void DeletingTheBlankOfAStandardsRunRemovesIt()
        {
            using var host = new TestHost();
            // Rows are the blank and the first standard, so the blank is deleted while a standard
            // depends on it.
            var run = StartRun(host, TestHost.StandardsMethod(), 1);
            var blank = run.SelectedSpectralData = run.SpectralDataList[0];

            run.DeleteCommand.Execute();

            Assert.DoesNotContain(blank, run.SpectralDataList);
        }

        [Fact]
        public void StoredRunLoadsIntoTheHistoryView()
        {
            using var host = new TestHost();
            // Blank, three standards and one sample give the five rows the history view must
            // reload.
            var live = StartRun(host, TestHost.StandardsMethod(), 4);

            var liveResult = live.SpectralDataList.Single(r => r.IsSample).QuantResultValues[1];
            var history = OpenHistory(host, live);

            Assert.True(history.IsFromHistory);
            Assert.Equal(5, history.SpectralDataList.Count);
            Assert.True(history.ShowCurvePlotView);
            Assert.Equal(new[] { "A(260)", "Concentration (ng/μl)", "A260" }, history.DynamicColumnNames);
            var sample = history.SpectralDataList.Single(r => r.IsSample);
            // The reloaded sample reads from a curve rebuilt out of the stored standards and
            // matches the live result to 9 digits.
            Assert.Equal((double)liveResult, (double)sample.QuantResultValues[1], 9);
            Assert.Contains(history.CurveModel.Series, s => s is LineSeries);
        }

        [Fact]
        public void AStoredRunWithADeletedStandardLoadsEachStandardWithItsOwnValues()
        {
            using var host = new TestHost();
            // Blank and three standards; row 1, the standard at concentration 1, is deleted before
            // one more measurement is taken.
            var live = StartRun(host, TestHost.StandardsMethod(), 3);
            live.SelectedSpectralData = live.SpectralDataList[1];
            live.DeleteCommand.Execute();
            live.MeasureCommand.Execute();

            var history = OpenHistory(host, live);

            // The remaining standards keep their own concentrations 2 and 4 and are not renumbered
            // by position.
            Assert.Equal(new[] { 2d, 4d }, history.SpectralDataList.Where(r => r.IsStandard).Select(s => (double)s.QuantResultValues[1]));
            Assert.Contains(history.CurveModel.Series, s => s is LineSeries);
        }
    }
}
