/*
 * Builds the program's container the way the shell does, over a data folder that is unique to each
 * host, and answers dialogs in the test instead of with windows. Dispose deletes that folder along
 * with everything in it. The static factories give a formula method, a three-standard curve method
 * built on it, and the navigation context that opens a run of either. The assembly attribute makes
 * xUnit run these tests one at a time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using DataStorage.SharedObjects;
using DataStorage.SharedObjects_S;
using Pegasus.Client;
using Pegasus.Client.Stubs;
using Pegasus.Common.Contracts.DataEngine;
using Prism.Regions;
using Prism.Services.Dialogs;
using Unity;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Pegasus.Tests
{
    /// <summary>
    /// The program's container as the shell builds it, over a fresh data folder, with the dialogs
    /// answered by the test instead of WPF windows.
    /// </summary>
    internal sealed class TestHost : IDisposable
    {
        public TestHost(bool hasNoSecurity = false)
        {
            // The "N" format gives 32 hex digits without hyphens, so no two hosts share a folder.
            Folder = Path.Combine(Path.GetTempPath(), "pegasus-tests-" + Guid.NewGuid().ToString("N"));
            // One user, "analyst", holding the ManageCustomMethods right, is both the only account
            // and the current one.
            var settings = new ClientSettings
            {
                HasNoSecurity = hasNoSecurity,
                AesKey = "aes key",
                SignatureKey = "signature key",
                Security = new SecuritySettings
                {
                    CurrentUser = "analyst",
                    Users = { new SecurityUser { Name = "analyst", Password = "secret", Rights = { "ManageCustomMethods" } } }
                }
            };
            Container = Bootstrapper.CreateContainer(settings, Folder);
            // Registered after the container is built, so a resolve of IDialogService gets the
            // recorder instead of the shell's service.
            Container.RegisterInstance<IDialogService>(Dialogs);
            // Adds a "ContentRegion" for navigation to target, since no window exists to supply
            // one.
            Container.Resolve<IRegionManager>().Regions.Add(new Region { Name = "ContentRegion" });
        }

        public string Folder { get; }

        public IUnityContainer Container { get; }

        public RecordingDialogService Dialogs { get; } = new RecordingDialogService();

        public T Resolve<T>() => Container.Resolve<T>();

        public void Dispose()
        {
            Directory.Delete(Folder, true);
        }

        /// <summary>
        /// A UserFactor of 50 gives the 50× multiplier between absorbance and concentration that
        /// the run tests check.
        /// </summary>
        public static CustomMethodParametersInfo FormulaMethod(string name = "Protein A280") => new CustomMethodParametersInfo
        {
            MethodGroupDataId = Guid.NewGuid(),
            MethodName = name,
            ResultName = "Concentration",
            ResultUnits = CustomMethodUnitsEnum.ng_µl,
            MeasurementRange = MeasurementRangeEnum.UV,
            MeasurementStartWavelength = 220,
            MeasurementEndWavelength = 340,
            AnalysisWavelengthSelected = true,
            AnalysisWavelength = 260,
            UserFactor = 50,
            UserFactorUnits = CustomMethodUnitsEnum.ng_µl,
            FormulaList = new List<EquationInfo> { new EquationInfo { EquationName = "A260", Equation = "A(260)", Units = "" } },
            StandardList = new List<StandardInfo>()
        };

        /// <summary>
        /// The standard concentrations 1, 2 and 4 are the values the curve tests expect back in
        /// each standard's result column.
        /// </summary>
        public static CustomMethodParametersInfo StandardsMethod(CurveTypeEnum curveType = CurveTypeEnum.Linear)
        {
            var method = FormulaMethod("BSA curve");
            method.IsStandardCurveMethod = true;
            method.CurveType = curveType;
            method.StandardList = new List<StandardInfo>
            {
                new StandardInfo { StandardId = "Standard 1", StandardConcentration = 1 },
                new StandardInfo { StandardId = "Standard 2", StandardConcentration = 2 },
                new StandardInfo { StandardId = "Standard 3", StandardConcentration = 4 }
            };
            return method;
        }

        /// <summary>
        /// The method travels as the "SelectedMethod" parameter, wrapped with an author and the
        /// current time.
        /// </summary>
        public static NavigationContext RunOf(CustomMethodParametersInfo method) => new NavigationContext("CustomRunView",
            new NavigationParameters { { "SelectedMethod", new CustomMethodData { Method = method, Author = "analyst", CreationDate = DateTime.Now } } });
    }

    /// <summary>
    /// Records the dialogs asked for and answers them as the test says (OK by default).
    /// </summary>
    internal sealed class RecordingDialogService : IDialogService
    {
        public List<string> Shown { get; } = new List<string>();

        /// <summary>
        /// Replaceable per test; by default every dialog is answered OK.
        /// </summary>
        public Func<string, IDialogParameters, IDialogResult> Answer { get; set; } = (name, parameters) => new DialogResult(ButtonResult.OK);

        /// <summary>
        /// Modeless dialogs are only recorded; their callback is never called.
        /// </summary>
        public void Show(string name, IDialogParameters parameters, Action<IDialogResult> callback)
        {
            Shown.Add(name);
        }

        public void ShowDialog(string name, IDialogParameters parameters, Action<IDialogResult> callback)
        {
            Shown.Add(name);
            // The answer is delivered synchronously before ShowDialog returns, and a null callback
            // is skipped.
            callback?.Invoke(Answer(name, parameters));
        }
    }
}
