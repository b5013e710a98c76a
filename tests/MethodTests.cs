/*
 * Exercises method validation, the equation checker and evaluator, and the formula and standards
 * editors inside a TestHost, which supplies the dialogs, the event aggregator, the data engine and
 * the signature engine the editors work against. The editor tests change properties, run a
 * command, then read back what the data engine stored through Stored, which publishes a query and
 * catches the ICustomMethodQueryEvent reply. The sign test follows the editor's SignCommand with a
 * direct VerifyCustomMethod call, so it proves that the signature written for the stored method
 * still verifies against that method.
 */
using System.Collections.Generic;
using System.Linq;
using DataStorage.SharedObjects;
using DataStorage.SharedObjects_S;
using Pegasus.Client.Core.CommonUI.Dialogs;
using Pegasus.Client.Core.CommonUI.PlotHelper;
using Pegasus.Client.Core.Messaging;
using Pegasus.Client.Core.Resources.Localization;
using Pegasus.Client.Modules.CustomMethod;
using Prism.Services.Dialogs;
using Xunit;

namespace Pegasus.Tests
{
    /// <summary>
    /// Method validation, the equation checker and the two editors' validation, save, save as and sign.
    /// </summary>
    public class MethodTests
    {
        [Fact]
        public void ValidationAcceptsAGoodMethodAndNamesEachFault()
        {
            Assert.True(MethodValidation.ValidateCustomMethod(TestHost.FormulaMethod(), out var tooltip));
            Assert.Equal(Strings.MethodValid, tooltip);

            var outOfRange = TestHost.FormulaMethod();
            // A formula reading A(900) and an analysis wavelength of 400 are two separate faults,
            // and the tooltip is expected to list each one.
            outOfRange.FormulaList.Add(new EquationInfo { EquationName = "Far", Equation = "A(900)" });
            outOfRange.AnalysisWavelength = 400;
            Assert.False(MethodValidation.ValidateCustomMethod(outOfRange, out tooltip));
            Assert.Contains("A(900)", tooltip);
            Assert.Contains(string.Format(Strings.AnalysisWaveOutOfRange, 400), tooltip);

            var tooFewStandards = TestHost.StandardsMethod(CurveTypeEnum.ThirdOrderPoly);
            // Setting the second standard to 1 duplicates another standard's concentration. The
            // tooltip must then report both the duplicate and the shortfall against the four
            // standards a third-order polynomial needs.
            tooFewStandards.StandardList[1].StandardConcentration = 1;
            Assert.False(MethodValidation.ValidateCustomMethod(tooFewStandards, out tooltip));
            Assert.Contains(string.Format(Strings.strNeedMinNumStandards, 4) + ": " + Strings.strThirdOrderPoly, tooltip);
            Assert.Contains(Strings.strDuplicateStdConcentration + ": 1", tooltip);

            // Every unit the editors list falls in the same molarity or weight group for the
            // validator as for the formula editor.
            for (var unit = CustomMethodUnitsEnum.M; unit <= CustomMethodUnitsEnum.IU; unit++)
            {
                // Incrementing the enum walks every value from M to IU inclusive, including any
                // value without a name in between.
                Assert.Equal(CustomEditorViewModel.GetUnitGroupType(unit), MethodValidation.GetUnitGroupType(unit));
            }
        }

        [Theory]
        [InlineData("A(260)/A(280)*Path()", "")]
        [InlineData("A(260)/", "syntax")]
        [InlineData("B(260)", "unknown")]
        [InlineData("A(500)", "range")]
        [InlineData("", "empty")]
        public void EquationCheckerNamesTheFault(string equation, string fault)
        {
            // The display range of 220 to 340 nm is what "A(500)" falls outside, and the range
            // message is formatted with those same bounds.
            var checker = new QuantEquationValidityChecker { StartWavelength = 220, StopWavelength = 340, UseDisplayRange = true };
            checker.CheckEquationValidity(equation, out var error);

            var expected = new Dictionary<string, string>
            {
                [""] = "",
                ["syntax"] = Strings.strEquationSyntaxError.Split('{')[0],
                ["unknown"] = string.Format(Strings.strEquationUnknownFunction, "B"),
                ["range"] = string.Format(Strings.strEquationWavelengthOutOfRange, 500, 220, 340),
                ["empty"] = Strings.strEquationEmpty
            }[fault];
            // StartsWith with an empty prefix always passes, so the next line is what checks that
            // a good equation gives an empty error and a faulty one gives a non-empty error.
            Assert.StartsWith(expected, error);
            Assert.Equal(fault == "", error == "");
        }

        [Fact]
        public void EvaluatorComputesFormulasFromTheSpectrum()
        {
            // With A(wl) = wl/1000 and a path of 2: (0.26 - 2 * 0.28) / 2 = -0.30 / 2 = -0.15,
            // compared to 12 decimal places.
            Assert.Equal(-0.15, QuantEquationValidityChecker.Evaluate("(A(260) - 2 * A(280)) / Path()", wl => wl / 1000, 2), 12);
            // Every absorbance is 0, so the division must throw DivideByZeroException rather than
            // give an infinity.
            Assert.Throws<System.DivideByZeroException>(() => QuantEquationValidityChecker.Evaluate("1/A(230)", wl => 0, 1));
        }

        [Fact]
        public void FormulaEditorValidatesAndSaves()
        {
            using var host = new TestHost();
            var editor = host.Resolve<CustomEditorViewModel>();
            // The name "Taken" already belongs to another method here, which is what makes the
            // first name below fail the uniqueness check.
            editor.ExistingMethodDic = new Dictionary<string, string> { ["other"] = "Taken" };

            editor.MethodName = "Taken";
            Assert.False(editor.IsValid);
            Assert.Contains(Strings.MethodNameAlreadyExist, editor.SettingsError);

            editor.MethodName = "Protein";
            // The tooltip is passed as the failure message, so a failing run shows why the method
            // was judged invalid.
            Assert.True(editor.IsValid, editor.MethodValidTooltip);
            editor.SaveCommand.Execute();

            var stored = Stored(host);
            Assert.Equal("Protein", stored.Single().Method.MethodName);
            Assert.False(stored.Single().Method.IsStandardCurveMethod);
        }

        [Fact]
        public void SaveAsStoresACopyUnderTheNewName()
        {
            using var host = new TestHost();
            var editor = host.Resolve<CustomEditorViewModel>();
            editor.ExistingMethodDic = new Dictionary<string, string>();
            editor.MethodName = "Protein";
            editor.SaveCommand.Execute();
            // The stubbed dialog answers OK with the new name, standing in for the user typing it.
            host.Dialogs.Answer = (name, parameters) => new DialogResult(ButtonResult.OK, new DialogParameters { { "MethodName", "Protein copy" } });
            // As when the list opens a stored method for editing.
            editor.EditingExistingMethod = true;

            editor.SaveAsCommand.Execute();

            Assert.Contains(DialogNames.MethodSaveAsDialog, host.Dialogs.Shown);
            // Save as must write an audit line that names the copy and records its creation.
            Assert.Contains(System.IO.File.ReadAllLines(System.IO.Path.Combine(host.Folder, "data", "audit.log")), l => l.Contains("Protein copy") && l.Contains("was created."));
            var stored = Stored(host);
            Assert.Equal(new[] { "Protein", "Protein copy" }, stored.Select(m => m.Method.MethodName).OrderBy(n => n));
            // The copy must get its own MethodGroupDataId, or it would overwrite the original's
            // stored record.
            Assert.NotEqual(stored[0].Method.MethodGroupDataId, stored[1].Method.MethodGroupDataId);
        }

        [Fact]
        public void SignCommandSignsTheStoredMethod()
        {
            using var host = new TestHost();
            var editor = host.Resolve<CustomEditorViewModel>();
            editor.ExistingMethodDic = new Dictionary<string, string>();
            editor.MethodName = "Protein";
            editor.SaveCommand.Execute();
            host.Dialogs.Answer = (name, parameters) =>
                new DialogResult(ButtonResult.OK, new DialogParameters { { "VerifyResult", true }, { "Username", "analyst" }, { "ReasonString", "Approved" } });

            editor.SignCommand.Execute();

            // The sign dialog must come first and a notification after it, with no other dialog
            // shown in between.
            Assert.Equal(new[] { DialogNames.SignDialog, DialogNames.NotificationDialog }, host.Dialogs.Shown);
            ICustomMethodVerifiedEvent verified = null;
            // The handler is subscribed before the verify call, because the reply is published
            // during that call.
            host.Resolve<Prism.Events.IEventAggregator>().GetEvent<Prism.Events.PubSubEvent<ICustomMethodVerifiedEvent>>().Subscribe(e => verified = e);
            host.Resolve<ISignatureEngineClient>().VerifyCustomMethod(Stored(host).Single().Method.MethodGroupDataId);
            Assert.True(verified.IsSucceeded);
            // LastSignature is the signature with the latest SignAt, so it must carry the signer
            // and reason given above.
            Assert.Equal(("analyst", "Approved"), (verified.ElectronicSignature.LastSignature.Signer, verified.ElectronicSignature.LastSignature.Reason));
        }

        [Fact]
        public void StandardsEditorNeedsDistinctStandards()
        {
            using var host = new TestHost();
            var editor = host.Resolve<CustomStandardsEditorViewModel>();
            editor.ExistingMethodDic = new Dictionary<string, string>();
            editor.MethodName = "BSA curve";
            editor.StandardList[0].StandardConc = "1";
            // Two standards at 1 make the concentrations duplicates, which must make the editor
            // invalid.
            editor.StandardList[1].StandardConc = "1";
            Assert.False(editor.IsValid);
            Assert.Contains(Strings.strDuplicateStdConcentration, editor.SettingsError);

            editor.StandardList[1].StandardConc = "2";
            Assert.True(editor.IsValid, editor.MethodValidTooltip);
            editor.SaveCommand.Execute();

            var method = Stored(host).Single().Method;
            Assert.True(method.IsStandardCurveMethod);
            // The concentrations are entered as text but stored as floats, in list order.
            Assert.Equal(new[] { 1f, 2f }, method.StandardList.Select(s => s.StandardConcentration));
        }

        private static List<Pegasus.Common.Contracts.DataEngine.CustomMethodData> Stored(TestHost host)
        {
            List<Pegasus.Common.Contracts.DataEngine.CustomMethodData> methods = null;
            var query = host.Resolve<Prism.Events.IEventAggregator>().GetEvent<Prism.Events.PubSubEvent<ICustomMethodQueryEvent>>();
            System.Action<ICustomMethodQueryEvent> take = e => methods = e.Methods.ToList();
            query.Subscribe(take);
            // The reply is expected to arrive on the publishing thread during this call, so
            // methods is filled by the time it returns; the handler is then removed so it does not
            // also catch later queries.
            host.Resolve<IDataEngineClient>().QueryCustomMethods();
            query.Unsubscribe(take);
            return methods;
        }
    }
}
