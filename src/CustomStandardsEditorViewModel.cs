/*
 * Backs the editor for a standard-curve custom method. It holds every editable setting (name,
 * description, tags, measurement range, analysis wavelength or equation, corrections, units,
 * standards, formulas), and most setters revalidate the whole method after a change. Data enters
 * through OnNavigatedTo and LoadMethodToEditor, which reset to defaults and then copy a
 * CustomMethodParametersInfo onto the properties. It leaves through
 * SaveViewModelToMethodInfoObject, which both ValidateMethod and SaveMethod use. Saving and
 * signing are asynchronous: a handler is subscribed to an event-aggregator event before each
 * client call and unsubscribes itself when the reply arrives. curMethodName and methodId carry the
 * current method between save, sign and those callbacks.
 */
using DataStorage.SharedObjects;
using NServiceKit.Common;
using Pegasus.Client.Core.CommonUI.Dialogs;
using Pegasus.Client.Core.CommonUI.Header;
using Pegasus.Client.Core.Domain;
using Pegasus.Client.Core.Domain.UserAuditEvents;
using Pegasus.Client.Core.Infrastructure;
using Pegasus.Client.Core.Infrastructure.Services;
using Pegasus.Client.Core.Messaging;
using Pegasus.Client.Core.Resources.Localization;
using Pegasus.Client.Core.ViewObjects;
using Pegasus.Common.Contracts.DataEngine;
using Pegasus.Common.Contracts.Instrument;
using Pegasus.Common.Utilities;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using Prism.Services.Dialogs;
using SecurityInterfaces;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Pegasus.Client.Modules.CustomMethod
{
    /// <summary>
    /// Prism calls OnNavigatedTo on each navigation here, passing a "method" and optional "tags"
    /// parameter. Because IsNavigationTarget always returns true, Prism reuses the same instance,
    /// so every visit reloads its state instead of creating a fresh editor.
    /// </summary>
    internal class CustomStandardsEditorViewModel : BindableBase, INavigationAware
    {
        #region Fields
        /// <summary>
        /// GetUnitGroupType returns one of these two labels. The second one names the
        /// molarity-based units.
        /// </summary>
        public static string UnitsWeightGroup = "WeightBasedUnits";
        public static string UnitsMolarityGroup = "MolarityBasedUnits";
        private readonly IDialogService _dialogService;
        private readonly IRegionManager _regionManager;
        private readonly IEventAggregator _eventAggregator;
        private HeaderTemplateViewModel _headerViewModel;
        private bool _openButtonEnabled;
        /// <summary>
        /// Written by ValidateMethod and by the IsValid setter. CanSaveCommand returns it, so it
        /// alone decides whether Save and Save As are enabled.
        /// </summary>
        private bool _isValid = false;
        private string _methodValidTooltip;
        private string _settingsError;
        /// <summary>
        /// SaveMethod and SignMethod capture the method's name here. The asynchronous callbacks
        /// later use it for audit texts and the signed notification, after the editor's own
        /// MethodName may have changed.
        /// </summary>
        private string curMethodName;
        /// <summary>
        /// Holds the id returned by a successful save, or MethodGroupDataId when SignMethod is used
        /// directly. SignDialogCallback passes it to SignData.
        /// </summary>
        private Guid methodId;
        private string _newTag;
        private ObservableCollection<string> _tags = new ObservableCollection<string>();
        private string _methodName;
        private bool _methodNameSet;
        private string _methodDescription;
        private ObservableCollection<string> _measurementRangeValues = new ObservableCollection<string>();
        /// <summary>
        /// This index is cast straight to MeasurementRangeEnum. Entry i of MeasurementRangeValues
        /// therefore stands for enum value i, so the order of the entries added in SetUnitsValues
        /// must follow the enum's numbers.
        /// </summary>
        private int _selectedMeasurementRangeIndex;
        private MeasurementRangeEnum _measurementRange;
        /// <summary>
        /// These four flags work as a radio group for the measurement range. Setting one to true
        /// writes _measurementRange and, for the three preset ranges, also writes the start and end
        /// wavelengths.
        /// </summary>
        private bool _uvRangeSelected;
        private bool _visRangeSelected;
        private bool _uvVisRangeSelected;
        private bool _customRangeSelected;
        /// <summary>
        /// The starting values 190 to 350 are the same as the UV preset that UvRangeSelected
        /// writes.
        /// </summary>
        private double _measurementStartWavelength = 190;
        private double _measurementEndWavelength = 350;
        private double _analysisWavelength = 340;
        private string _resultName = "Concentration";
        private AnalysisCorrectionEnum _analysisCorrection;
        /// <summary>
        /// A second radio group, for the analysis correction. Each flag set to true writes
        /// _analysisCorrection directly.
        /// </summary>
        private bool _analysisCorrectionNoneSelected;
        private bool _analysisCorrectionSinglePointSelected;
        private bool _analysisCorrectionSlopingBaselineSelected;
        private string _analysisCorrectionWavelengthSingle = string.Empty;
        private string _analysisCorrectionWavelengthOne;
        private string _analysisCorrectionWavelengthTwo;
        private ObservableCollection<string> _resultUnitsValues = new ObservableCollection<string>();
        private CustomMethodUnitsEnum _resultUnits = CustomMethodUnitsEnum.Concentration;
        /// <summary>
        /// The two defaults differ here. ResetToDefault, which the constructor calls, sets
        /// SelectedResultUnitsIndex from ResultUnits, so both agree once construction finishes.
        /// </summary>
        private int _selectedResultUnitsIndex = (int)CustomMethodUnitsEnum.ng_µl;
        private EquationInfo _analysisEquation;
        /// <summary>
        /// Only a cache. The StandardConcHeader getter rebuilds it from ResultName and ResultUnits
        /// on every read.
        /// </summary>
        private string _standardConcHeader;
        private bool _autoPathlength;
        private bool _baselineCorrection;
        private string _baselineWavelength;
        private string _strAnalysisEquation;
        private ObservableCollection<StandardDisplayInfo> _standardList = new ObservableCollection<StandardDisplayInfo>();
        /// <summary>
        /// Kept as an int for binding. SaveViewModelToMethodInfoObject casts it back to
        /// CurveTypeEnum.
        /// </summary>
        private int _curveType = (int)DataStorage.SharedObjects_S.CurveTypeEnum.LinearDefRange;
        /// <summary>
        /// Together with _analysisEquationSelected, decides whether the saved analysis equation is
        /// built from AnalysisWavelength or taken from AnalysisEquation. Only
        /// _analysisWavelengthSelected is read when saving.
        /// </summary>
        private bool _analysisWavelengthSelected = true;
        private bool _analysisEquationSelected;
        /// <summary>
        /// A non-null selection enables the Edit and Delete formula commands.
        /// </summary>
        private EquationInfo _selectedEquation;
        private bool _equationSelected;
        /// <summary>
        /// AllowAddMoreFormula caps the add commands at 20 formulas.
        /// </summary>
        private ObservableCollection<EquationInfo> _customEquations = new ObservableCollection<EquationInfo>();

        #endregion Fields

        #region Properties


        public IDataEngineClient DataEngineClient { get; }
        public ISignatureEngineClient SignatureEngineClient { get; }
        public DelegateCommand AddPredefinedFormulaCommand { get; }
        public DelegateCommand SaveCommand { get; }
        public DelegateCommand SaveAsCommand { get; }
        public DelegateCommand AddFormulaCommand { get; }
        public DelegateCommand EditFormulaCommand { get; }
        public DelegateCommand DeleteFormulaCommand { get; }
        public DelegateCommand AddTagCommand { get; }
        public DelegateCommand<string> DeleteTagCommand { get; }
        public DelegateCommand AddNewStandardCommand { get; }
        public DelegateCommand AddAnalysisPredefinedFormulaCommand { get; }
        public DelegateCommand EditAnalysisFormulaCommand { get; }
        public DelegateCommand SignCommand { get; }
        public DelegateCommand<string> DisplayInfoCommand { get; }
        /// <summary>
        /// Picks the uniqueness rule in CheckUniqueMethodName and the "modified" or "created" audit
        /// text. Code outside this class sets it; SaveAsMethod resets it to false.
        /// </summary>
        public bool EditingExistingMethod { get; set; }
        /// <summary>
        /// Maps method id to method name. CheckUniqueMethodName compares the keys with
        /// Guid.ToString("D"), so keys must use that format. A null dictionary skips the
        /// duplicate-name check, but SaveAsMethod reads .Values from it, so Save As needs it set.
        /// </summary>
        public Dictionary<string, string> ExistingMethodDic { get; set; }

        /// <summary>
        /// Exposes the header view model built in the constructor. Its GoBackCommand is replaced
        /// there so that going back navigates to the setup view.
        /// </summary>
        public HeaderTemplateViewModel TemplateHeaderViewModel
        {
            get
            {
                return _headerViewModel;
            }

            set
            {
                _headerViewModel = value;
            }
        }
        #endregion Properties

        /// <summary>
        /// Wires the services and commands, then calls ResetToDefault. The command objects must
        /// exist first: the setters that run during the reset call RaiseCanExecuteChanged on them,
        /// and SelectedEquation's setter does so outside any try block.
        /// </summary>
        public CustomStandardsEditorViewModel(IRegionManager regionManager, NanoDropOne.Clients.Core.Interfaces.Security.ISecurityService securityService, IDataEngineClient dataEngineClient, IEventAggregator eventAggregator,
                                              IFileDialogService fileDialogService, IDialogService dialogService, IDispatcherService dispatcherService, IInstrumentConfigClient instrumentConfigClient,
                                              ISignatureEngineClient signatureEngineClient)
        {
            _dialogService = dialogService;
            _regionManager = regionManager;
            _eventAggregator = eventAggregator;
            DataEngineClient = dataEngineClient;
            SignatureEngineClient = signatureEngineClient;
            // The header view model is built here from the injected services rather than injected
            // itself.
            _headerViewModel = new HeaderTemplateViewModel(regionManager, securityService, eventAggregator, fileDialogService, dispatcherService, instrumentConfigClient);
            // Save and Save As share CanSaveCommand, so both follow IsValid.
            SaveCommand = new DelegateCommand(SaveMethod, CanSaveCommand);
            SaveAsCommand = new DelegateCommand(SaveAsMethod, CanSaveCommand);
            AddPredefinedFormulaCommand = new DelegateCommand(AddPredefinedFormula);
            AddAnalysisPredefinedFormulaCommand = new DelegateCommand(AddAnalysisPredefinedFormula);
            AddFormulaCommand = new DelegateCommand(AddFormula);
            // Edit and Delete depend on SelectedEquation. Its setter requeries them; nothing else
            // does.
            EditFormulaCommand = new DelegateCommand(DisplayFormulaEditor, CanEditFormula);
            DeleteFormulaCommand = new DelegateCommand(DeleteFormula, CanDeleteFormula);
            EditAnalysisFormulaCommand = new DelegateCommand(EditAnalysisFormula, CanEditAnalysisFormula);
            AddTagCommand = new DelegateCommand(AddTag, CanAddTag);
            DeleteTagCommand = new DelegateCommand<string>(DeleteTag);
            AddNewStandardCommand = new DelegateCommand(AddNewStandard);
            // Starts disabled because IsEditableOperation is false until LoadMethodToEditor sets
            // it.
            SignCommand = new DelegateCommand(SignMethod, CanSignMethod);
            IsEditableOperation = false;
            DisplayInfoCommand = new DelegateCommand<string>(DisplayInfo);
            // ShowCustomView takes an ignored string parameter, which lets it serve as this
            // DelegateCommand<string> handler.
            TemplateHeaderViewModel.GoBackCommand = new DelegateCommand<string>(ShowCustomView);
            // Each standard row added to the list validates the method when its values change.
            _standardList.CollectionChanged += (sender, e) =>
            {
                // NewItems is null when the list is cleared, so the empty fallback keeps Clear
                // from throwing here. Each Add in PrefillStandardTable, AddNewStandard and
                // LoadMethodToEditor passes through this handler.
                foreach (StandardDisplayInfo row in e.NewItems ?? Array.Empty<StandardDisplayInfo>())
                {
                    row.PropertyChanged += (s, args) => ValidateMethod();
                }
            };

            // Fills defaults, eight blank standard rows and the first validation result.
            ResetToDefault();

        }

        /// <summary>
        /// Runs only when the list is empty. It then adds rows "Standard 1" to "Standard 8" with
        /// empty concentrations (i runs from 1 to 8). A list with even one row is left as it is,
        /// not padded to eight.
        /// </summary>
        public void PrefillStandardTable()
        {
            if (StandardList.Count == 0)
            {
                for (int i = 1; i < 9; i++)
                {
                    _standardList.Add(new StandardDisplayInfo { StandardId = Strings.strStandard + " " + i.ToString(), StandardConc = "" });
                }
            }
            RaisePropertyChanged("StandardList");
        }

        /// <summary>
        /// Returns every setting to its starting value. Many setters validate only when their value
        /// changes, and the order of the range and correction steps matters, so the final
        /// ValidateMethod call is what makes the result reflect all defaults together.
        /// </summary>
        public void ResetToDefault()
        {
            // Fills the drop-down lists before any index is set below.
            SetUnitsValues();

            // A fresh id makes a new editor save as a new method. LoadMethodToEditor overwrites it
            // when a method is loaded.
            MethodGroupDataId = Guid.NewGuid();
            MethodName = string.Empty;
            MethodDescription = string.Empty;

            // 340 nm matches the field's starting value.
            AnalysisWavelength = 340;  // This should be default !!!
            ResultName = Strings.strConcentration;
            ResultUnits = CustomMethodUnitsEnum.Concentration;
            SelectedResultUnitsIndex = (int)ResultUnits;

            // Setting the enum marks only the matching flag. The index line after it clears the
            // other flags, but only when the index actually changes.
            MeasurementRange = MeasurementRangeEnum.MeasRangeUV;
            SelectedMeasurementRangeIndex = (int)MeasurementRange;

            // If the correction is already None, this setter does nothing. The explicit
            // AnalysisCorrectionNoneSelected = true below makes sure the None flag is set either
            // way.
            AnalysisCorrection = AnalysisCorrectionEnum.None;
            AnalysisCorrectionSlopingBaselineSelected = false;
            AnalysisCorrectionWavelengthSingle = string.Empty;
            AnalysisCorrectionWavelengthOne = string.Empty;
            AnalysisCorrectionWavelengthTwo = string.Empty;
            AnalysisCorrectionNoneSelected = true;

            BaselineCorrection = false;
            BaselineWavelength = "";
            AutoPathlength = false;

            EquationSelected = false;
            SelectedEquation = null;

            // The UV flag setter has no change check, so the 190 to 350 preset is rewritten even
            // when the range was already UV.
            UvRangeSelected = true;

            // Cleared through the field, so no per-item work runs. The collection change is
            // announced by name.
            _customEquations.Clear();
            RaisePropertyChanged("CustomEquations");

            CurveType = (int)DataStorage.SharedObjects_S.CurveTypeEnum.LinearDefRange; // This should be default for new standard curve method
            // Emptying the list lets PrefillStandardTable below add the eight blank rows again.
            _standardList.Clear();

            AnalysisWavelengthSelected = true;
            AnalysisEquationSelected = false;
            // Written to the field, which skips the AnalysisEquation setter. That is why the
            // display text is cleared separately on the next line.
            _analysisEquation = new DataStorage.SharedObjects.EquationInfo();
            StrAnalysisEquation = "";

            // Header text is the result name followed by the unit text in brackets.
            var units = MeasurementTableRowProcessor.GetCustomMethodUnitsEnumString(ResultUnits);
            _standardConcHeader = ResultName + " (" + units + ")";
            RaisePropertyChanged("StandardConcHeader");

            PrefillStandardTable();

            ValidateMethod();
        }

        public Guid MethodGroupDataId { get; set; }

        /// <summary>
        /// Builds a CustomMethodParametersInfo snapshot of the editor, used both to validate and to
        /// save. Text fields are parsed into numbers. A failed or empty parse gives 0: "abc" or ""
        /// becomes 0, while "260" becomes 260.
        /// </summary>
        private CustomMethodParametersInfo SaveViewModelToMethodInfoObject()
        {
            var methodGroupData = new CustomMethodParametersInfo
            {
                IsValid = IsValid,
                MethodGroupDataId = MethodGroupDataId,
                MethodName = MethodName?.Trim(),
                MethodDescription = MethodDescription,
                ResultName = ResultName,
                ResultUnits = ResultUnits,
                AnalysisCorrection = AnalysisCorrection,
                AnalysisWavelength = AnalysisWavelength,
                MeasurementRange = MeasurementRange,
                MeasurementStartWavelength = MeasurementStartWavelength,
                MeasurementEndWavelength = MeasurementEndWavelength,
                IsStandardCurveMethod = true
            };

            methodGroupData.AnalysisWavelengthSelected = AnalysisCorrection != AnalysisCorrectionEnum.None;

            double result;
            // The one-argument double.TryParse uses the current culture. Blank correction
            // wavelengths are stored as 0, and LoadMethodToEditor turns values of 0 or less back
            // into blank text, so a blank field survives a save and reload.
            double.TryParse(AnalysisCorrectionWavelengthSingle, out result);
            methodGroupData.AnalysisCorrectionWavelengthSingle = result;

            double.TryParse(AnalysisCorrectionWavelengthOne, out result);
            methodGroupData.AnalysisCorrectionWavelengthOne = result;

            double.TryParse(AnalysisCorrectionWavelengthTwo, out result);
            methodGroupData.AnalysisCorrectionWavelengthTwo = result;

            methodGroupData.BaselineCorrection = BaselineCorrection;
            methodGroupData.AutoPathlength = AutoPathlength;

            double baselineWavelength;
            double.TryParse(BaselineWavelength, out baselineWavelength);
            methodGroupData.BaselineWavelength = baselineWavelength;


            // The formulas are copied into a new list, so the saved object does not hold the
            // observable collection itself. The EquationInfo items are the same objects.
            var formulaList = new List<EquationInfo>();
            foreach (var eq in CustomEquations)
            {
                formulaList.Add(eq);

            }

            methodGroupData.FormulaList = formulaList;

            var standards = new List<StandardInfo>();
            foreach (var s in StandardList)
            {
                // Only rows with both an id and concentration text are saved. For example, eight
                // prefilled rows with three concentrations filled in give three StandardInfo
                // entries.
                if (!string.IsNullOrEmpty(s.StandardId) && !string.IsNullOrEmpty(s.StandardConc))
                {
                    var si = new StandardInfo
                    {
                        StandardId = s.StandardId
                    };
                    float standardConcentration = 0;
                    // NumberStyles.Any with the current culture accepts group separators and the
                    // local decimal mark, so "1,5" is 1.5 where the comma is the decimal mark.
                    // Text that fails to parse is still saved, with concentration 0.
                    float.TryParse(s.StandardConc, NumberStyles.Any, CultureInfo.CurrentCulture, out standardConcentration);
                    si.StandardConcentration = standardConcentration;
                    standards.Add(si);
                }
            }
            methodGroupData.IsStandardCurveMethod = true;
            methodGroupData.CurveType = (DataStorage.SharedObjects_S.CurveTypeEnum)CurveType;
            methodGroupData.StandardList = standards;

            methodGroupData.AnalysisWavelengthSelected = AnalysisWavelengthSelected;
            // In wavelength mode the equation is built from the wavelength: 340 gives the name
            // "A340", the equation "A(340)" and the units "nm". In equation mode the stored
            // AnalysisEquation object is used as it is.
            if (methodGroupData.AnalysisWavelengthSelected)
            {
                methodGroupData.AnalysisEquation = new EquationInfo
                {
                    EquationName = string.Format("A{0}", AnalysisWavelength),
                    Equation = string.Format("A({0})", AnalysisWavelength),
                    Units = "nm"
                };
            }
            else
            {
                methodGroupData.AnalysisEquation = AnalysisEquation;
            }

            return methodGroupData;
        }

        public bool OpenButtonEnabled
        {
            get { return _openButtonEnabled; }
            set
            {
                SetProperty(ref _openButtonEnabled, value);
                RaisePropertyChanged(nameof(OpenButtonEnabled));
            }
        }

        /// <summary>
        /// Depends on the numeric order of CustomMethodUnitsEnum. Every value up to and including
        /// Micromole counts as molarity, and every larger value as weight.
        /// </summary>
        public static string GetUnitGroupType(CustomMethodUnitsEnum units)
        {
            if (units <= CustomMethodUnitsEnum.Micromole)
            {
                return UnitsMolarityGroup;
            }

            return UnitsWeightGroup;
        }

        public bool IsValid
        {
            get
            {
                return _isValid;
            }

            // The setter also refreshes the Save and Save As commands. ValidateMethod writes
            // _isValid directly and refreshes the commands itself.
            set
            {
                _isValid = value;
                RaisePropertyChanged(nameof(IsValid));
                SaveCommand.RaiseCanExecuteChanged();
                SaveAsCommand.RaiseCanExecuteChanged();
            }
        }

        public string MethodValidTooltip
        {
            get
            {
                return _methodValidTooltip;
            }

            set
            {
                _methodValidTooltip = value;
                RaisePropertyChanged(nameof(MethodValidTooltip));
            }
        }

        /// <summary>
        /// ValidateMethod sets this to the validation message when the method is invalid, and to
        /// empty text otherwise.
        /// </summary>
        public string SettingsError
        {
            get
            {
                return _settingsError;
            }

            set
            {
                SetProperty(ref _settingsError, value);
            }
        }

        /// <summary>
        /// Central validity check, called by almost every setter. It takes a snapshot, asks
        /// MethodValidation for a verdict and message, then adds the duplicate-name rule. The
        /// fields are written directly and the notifications are raised together at the end. If
        /// anything throws, the exception is only written to the console and the notifications and
        /// command refreshes at the end are skipped.
        /// </summary>
        public void ValidateMethod()
        {
            try
            {
                // Reset first so that a message from an earlier check does not carry over into
                // this one.
                _isValid = true;
                _methodValidTooltip = "";

                CustomMethodParametersInfo calcMethodInfo = SaveViewModelToMethodInfoObject();

                _isValid = MethodValidation.ValidateCustomMethod(calcMethodInfo, out _methodValidTooltip);

                // The trimmed name from the snapshot is checked. If validation had passed, the
                // message starts with Strings.MethodInvalid; otherwise the duplicate line is
                // appended to the existing message. Either way the method becomes invalid.
                if (!CheckUniqueMethodName(calcMethodInfo.MethodGroupDataId.ToString("D"), calcMethodInfo.MethodName))
                {
                    _methodValidTooltip = (_isValid ? Strings.MethodInvalid : _methodValidTooltip) + "\r\n  - \"" + calcMethodInfo.MethodName + "\" " + Strings.MethodNameAlreadyExist;
                    _isValid = false;
                }

                SettingsError = "";
                if (!IsValid)
                {
                    SettingsError = MethodValidTooltip;
                }

                RaisePropertyChanged(nameof(IsValid));
                RaisePropertyChanged(nameof(MethodValidTooltip));
                RaisePropertyChanged(nameof(SettingsError));

                SaveCommand.RaiseCanExecuteChanged();
                SaveAsCommand.RaiseCanExecuteChanged();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// CanAddTag keeps this disabled until NewTag has text. Clearing NewTag requeries the
        /// command through its setter. Duplicate tags are not checked, and tags do not affect
        /// validation.
        /// </summary>
        public void AddTag()
        {
            Tags.Add(NewTag);
            NewTag = "";
            RaisePropertyChanged(nameof(Tags));
        }

        public bool CanAddTag()
        {
            return !NewTag.IsNullOrEmpty();
        }

        /// <summary>
        /// Removes the first matching tag. A tag not in the list is ignored.
        /// </summary>
        public void DeleteTag(string tag)
        {
            Tags.Remove(tag);
        }

        /// <summary>
        /// Numbers the new row from the current count, so eight rows give "Standard 9". The
        /// CollectionChanged handler from the constructor hooks the new row's PropertyChanged into
        /// validation. The empty row is skipped when saving until a concentration is entered.
        /// </summary>
        public void AddNewStandard()
        {
            StandardList.Add(new StandardDisplayInfo
            {
                StandardId = Strings.strStandard + " " + (StandardList.Count + 1).ToString(),
                StandardConc = ""
            });
        }

        public bool CanSaveCommand()
        {
            return IsValid;
        }

        #region Standard Editor Event Handlers

        private bool CanDeleteFormula()
        {
            return (SelectedEquation != null);
        }

        private bool CanEditFormula()
        {
            return (SelectedEquation != null);
        }

        private bool CanEditAnalysisFormula()
        {
            return true;
        }

        /// <summary>
        /// Exact, case-sensitive comparison. A new method clashes with any existing name. An edited
        /// method clashes only with a different id that has the same name: editing id X named "A"
        /// passes against {X:"A"} but fails against {Y:"A"}.
        /// </summary>
        private bool CheckUniqueMethodName(string methodGroupDataId, string methodName)
        {
            if (!EditingExistingMethod)
            {
                //check if the new methodName is in the existingMethodDic values or not
                return (ExistingMethodDic == null || !ExistingMethodDic.Values.Any(i => i == methodName));
            }

            //check if the editing method is sharing the same name in the ExistingMethod
            return (ExistingMethodDic == null ||
                    !ExistingMethodDic.Any(i => (i.Value == methodName && i.Key != methodGroupDataId)));
        }

        /// <summary>
        /// Asks for a new name, then saves the editor as a separate method. dialogResult is read
        /// right after the show call, so only a callback that runs before that call returns counts.
        /// Otherwise it stays null and nothing is saved.
        /// </summary>
        private void SaveAsMethod()
        {
            var parameters = new DialogParameters();
            parameters.Add("MethodList", ExistingMethodDic.Values.ToList());
            parameters.Add("OriginalMethodName", MethodName);
            IDialogResult dialogResult = null;
            _dialogService.ShowMethodSaveAsDialog(parameters, result => dialogResult = result);

            if (dialogResult == null || dialogResult.Result != ButtonResult.OK)
            {
                return;
            }
            string newMethodName = "";
            dialogResult?.Parameters.TryGetValue<string>("MethodName", out newMethodName);

            // The MethodName setter trims to the maximum length, removes illegal file-name
            // characters and revalidates.
            MethodName = newMethodName;

            // A new id makes Save As store a separate method instead of overwriting the one being
            // edited; the copy is a new method, and is audited as created.
            MethodGroupDataId = Guid.NewGuid();
            EditingExistingMethod = false;
            // SaveMethod does not check IsValid itself. The gate is the commands' CanSaveCommand.
            SaveMethod();
        }

        /// <summary>
        /// Sends the snapshot plus creation time, the operating-system user name and a copy of the
        /// tags to the data engine. Handle is subscribed before the client call, so a reply
        /// published during the call is still received. Handle unsubscribes after its first event.
        /// </summary>
        private void SaveMethod()
        {
            CustomMethodParametersInfo method = this.SaveViewModelToMethodInfoObject();
            method.IsStandardCurveMethod = true;
            var methodData = new CustomMethodData
            {
                Method = method,
                CreationDate = DateTime.Now,
                Author = Environment.UserName,
                Tags = new List<string>(Tags),
            };

            curMethodName = methodData.Method.MethodName;
            _eventAggregator.GetEvent<PubSubEvent<IAddOrUpdateCustomMethodEvent>>().Subscribe(Handle);
            DataEngineClient.AddOrUpdateCustomMethod(methodData);

        }

        /// <summary>
        /// On success, switches to the UI thread to store the returned id, write the save audit
        /// event, and then either open the sign dialog or go back to the setup view. The sign
        /// dialog opens only when security is active and the ForceSignCustomMethod policy is on. On
        /// failure nothing is shown and the editor stays open. The finally block unsubscribes in
        /// every case.
        /// </summary>
        private void Handle(IAddOrUpdateCustomMethodEvent message)
        {
            try
            {
                if (message.IsSucceeded)
                {
                    (new Action(() =>
                    {
                        methodId = message.MethodId;
                        RefreshUIAfterUpdateData();
                        bool forceSign =
                        GlobalSettings.SecurityService.GetBooleanPolicyValue("options ForceSignCustomMethod");
                        if (!GlobalSettings.HasNoSecurity && forceSign)
                            ShowSignDialogAndReturn();
                        else
                            ShowCustomView();
                    })).RunOnUI();
                }
            }
            //This is the callback function. Need to catch the exception to avoid the crash.
            catch (Exception) { }
            finally
            {
                _eventAggregator.GetEvent<PubSubEvent<IAddOrUpdateCustomMethodEvent>>().Unsubscribe(Handle);
            }
        }

        /// <summary>
        /// Despite its name, this only writes the save audit event. The text says "modified" when
        /// EditingExistingMethod is set and "created" otherwise. The same text fills the first and
        /// third description slots and the event description; the middle slot is empty.
        /// </summary>
        private void RefreshUIAfterUpdateData()
        {
            string event_Desc1, event_Desc3;
            if (EditingExistingMethod)
            {
                event_Desc1 = $@"Custom method ""{curMethodName}"" was modified.";
                event_Desc3 = $@"Custom method ""{curMethodName}"" was modified.";
            }
            else
            {
                event_Desc1 = $@"Custom method named ""{curMethodName}"" was created.";
                event_Desc3 = $@"Custom method named ""{curMethodName}"" was created.";
            }
            var event_Desc2 = string.Empty;
            var descList = new List<string> { event_Desc1, event_Desc2, event_Desc3 };
            GlobalSettings.SecurityService.AddAuditEvent(
                AuditEventId.CustomMethodWasRecorded, //event_Id
                AuditEventCategory.CustomMethodManagement, //event_category 
                AuditEventSeverity.HighCritical, //event_severity
                descList,
                event_Desc3, //event_description
                default(Guid),
                "");

        }

        /// <summary>
        /// Opens the sign dialog with no parameters. Its result goes to SignDialogCallback.
        /// </summary>
        private void ShowSignDialogAndReturn()
        {
            var parameters = new DialogParameters();
            _dialogService.ShowSignDialog(parameters, SignDialogCallback);
        }

        /// <summary>
        /// Three outcomes: a verified result signs methodId with the dialog's user name and reason;
        /// Cancel writes a cancellation audit event; any other result does nothing. After a forced
        /// sign, neither Cancel nor another result navigates away, so the editor stays open.
        /// </summary>
        private void SignDialogCallback(IDialogResult result)
        {
            bool verifyResult = false;

            if ((result.Parameters.TryGetValue<bool>("VerifyResult", out verifyResult)) && verifyResult == true)
            {
                string reason = string.Empty;
                string username = string.Empty;
                result.Parameters.TryGetValue<string>("ReasonString", out reason);
                result.Parameters.TryGetValue<string>("Username", out username);
                SignData(methodId, username, reason);
            }
            else if (result.Result == ButtonResult.Cancel)
            {
                var event_Desc1 = $@"The signature for custom method ""{curMethodName}"" is cancelled.";
                var descList = new List<string> { event_Desc1, "", "" };
                GlobalSettings.SecurityService.AddAuditEvent(
                    AuditEventId.CustomMethodWasRecorded, //event_Id
                    AuditEventCategory.UserPolicyViolations, //event_category 
                    AuditEventSeverity.HighCritical, //event_severity
                    descList,
                    "", //event_description
                    Guid.NewGuid(),
                    "Signature");
            }
        }

        /// <summary>
        /// Same subscribe-then-call pattern as SaveMethod, using the Handle overload for the signed
        /// event.
        /// </summary>
        private void SignData(Guid MethodId, string Signer, string Reason)
        {
            _eventAggregator.GetEvent<PubSubEvent<ICustomMethodSignedEvent>>().Subscribe(Handle);
            SignatureEngineClient.SignCustomMethod(MethodId, Signer, Reason);

        }
        /// <summary>
        /// On success, shows a notification and goes back to the setup view on the UI thread, then
        /// audits the signature with the reason from the reply. A reply with IsSucceeded false
        /// records nothing. An exception in this handler is audited as a signing failure instead.
        /// The finally block unsubscribes in every case.
        /// </summary>
        private void Handle(ICustomMethodSignedEvent message)
        {
            try
            {
                if (message.IsSucceeded)
                {
                    (new Action(() =>
                    {
                        _dialogService.ShowNotification(Strings.VerifySignedMethod,
                                                        Strings.SuccessfullySignedMethod + curMethodName);
                        ShowCustomView();
                    })).RunOnUI();

                    var event_Desc1 = $@"Custom method ""{curMethodName}"" was signed.";
                    var descList = new List<string> { event_Desc1, message.Reason, "" };
                    GlobalSettings.SecurityService.AddAuditEvent(
                        AuditEventId.CustomMethodWasSigned, //event_Id
                        AuditEventCategory.UserPolicyViolations, //event_category 
                        AuditEventSeverity.HighCritical, //event_severity
                        descList,
                        "", //event_description
                        Guid.NewGuid(),
                        "Signature");
                }
            }
            catch (Exception)
            {
                var event_Desc1 = $@"Custom method " + curMethodName + ".";
                var descList = new List<string> { event_Desc1, message.Reason, "" };
                GlobalSettings.SecurityService.AddAuditEvent(
                    AuditEventId.CustomMethodSigningFailed, //event_Id
                    AuditEventCategory.UserPolicyViolations, //event_category 
                    AuditEventSeverity.HighCritical, //event_severity
                    descList,
                    "", //event_description
                    Guid.NewGuid(),
                    "Signature");
            }
            finally
            {
                _eventAggregator.GetEvent<PubSubEvent<ICustomMethodSignedEvent>>().Unsubscribe(Handle);
            }
        }

        /// <summary>
        /// Signs the method already stored under MethodGroupDataId. Only the id, signer and reason
        /// are sent, so edits not yet saved are not part of this call.
        /// </summary>
        public void SignMethod()
        {
            methodId = this.MethodGroupDataId;
            curMethodName = MethodName;
            ShowSignDialogAndReturn();
        }

        /// <summary>
        /// Needs active security and a loaded method; IsEditableOperation is set only by
        /// LoadMethodToEditor. Nothing here requeries the command when the security state changes.
        /// </summary>
        public bool CanSignMethod()
        {
            return !(GlobalSettings.HasNoSecurity) && IsEditableOperation;
        }
        #endregion Standard Editor Event Handlers

        #region Other
        /// <summary>
        /// Navigates ContentRegion to CustomSetup with the current id as a string. The parameter is
        /// ignored, and the null-conditional call skips navigation when there is no region manager.
        /// </summary>
        private void ShowCustomView(string parameter = "")
        {
            NavigationParameters p = new NavigationParameters();
            p.Add("methodID", MethodGroupDataId.ToString());
            _regionManager?.RequestNavigate("ContentRegion", "CustomSetup", p);
        }
        /// <summary>
        /// Dispatcher.Invoke runs the load on the UI thread and waits for it. Resetting first means
        /// anything methodInfo does not set keeps its default. methodInfo must not be null, since
        /// its members are read without a check.
        /// </summary>
        public void LoadMethodToEditor(CustomMethodParametersInfo methodInfo, List<string> tags)
        {
            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                ResetToDefault();

                MethodGroupDataId = methodInfo.MethodGroupDataId;
                // IsEditableOperation raises no notification, so SignCommand is requeried by hand.
                IsEditableOperation = true;
                SignCommand.RaiseCanExecuteChanged();
                MethodName = methodInfo.MethodName;
                MethodDescription = methodInfo.MethodDescription;
                // With null tags the Tags collection is not replaced.
                if (tags != null)
                {
                    Tags = new ObservableCollection<string>(tags);
                }
                AnalysisWavelength = methodInfo.AnalysisWavelength;
                ResultName = methodInfo.ResultName;
                ResultUnits = methodInfo.ResultUnits;
                SelectedResultUnitsIndex = (int)ResultUnits;

                AnalysisCorrection = methodInfo.AnalysisCorrection;
                AnalysisCorrectionWavelengthSingle = "";
                // Values of 0 or less, which is what a blank field is saved as, come back as blank
                // text. A value of 230 comes back as "230" in the current culture.
                if (methodInfo.AnalysisCorrectionWavelengthSingle > 0)
                {
                    AnalysisCorrectionWavelengthSingle = methodInfo.AnalysisCorrectionWavelengthSingle.ToString(CultureInfo.CurrentCulture);
                }
                AnalysisCorrectionWavelengthOne = "";
                if (methodInfo.AnalysisCorrectionWavelengthOne > 0)
                {
                    AnalysisCorrectionWavelengthOne = methodInfo.AnalysisCorrectionWavelengthOne.ToString(CultureInfo.CurrentCulture);
                }
                AnalysisCorrectionWavelengthTwo = "";
                if (methodInfo.AnalysisCorrectionWavelengthTwo > 0)
                {
                    AnalysisCorrectionWavelengthTwo = methodInfo.AnalysisCorrectionWavelengthTwo.ToString(CultureInfo.CurrentCulture);
                }

                BaselineCorrection = methodInfo.BaselineCorrection;
                BaselineWavelength = "";
                if (methodInfo.BaselineWavelength > 0)
                {
                    BaselineWavelength = methodInfo.BaselineWavelength.ToString(CultureInfo.CurrentCulture);
                }
                AutoPathlength = methodInfo.AutoPathlength;

                // The range flags write preset wavelengths, so the stored start and end must be
                // assigned after the range is set. Otherwise a saved custom span would be
                // overwritten by a preset.
                MeasurementRange = methodInfo.MeasurementRange;
                SelectedMeasurementRangeIndex = (int)MeasurementRange;

                MeasurementStartWavelength = methodInfo.MeasurementStartWavelength;
                MeasurementEndWavelength = methodInfo.MeasurementEndWavelength;

                // Cleared and refilled through the field, with no per-formula validation. The
                // single ValidateMethod at the end covers it.
                _customEquations.Clear();
                if ((methodInfo.FormulaList != null) && methodInfo.FormulaList.Count > 0)
                {
                    foreach (var eq in methodInfo.FormulaList)
                    {
                        _customEquations.Add(eq);
                    }
                }
                _standardList.Clear();
                if ((methodInfo.StandardList != null) && methodInfo.StandardList.Count > 0)
                {
                    foreach (var s in methodInfo.StandardList)
                    {
                        // Rows without an id are dropped. A concentration of 0 or less is shown as
                        // "0.00", while 2.5 is shown as "2.5".
                        if (!string.IsNullOrEmpty(s.StandardId))
                        {
                            StandardDisplayInfo standardInfo = new StandardDisplayInfo()
                            {
                                StandardId = s.StandardId,
                                StandardConc = s.StandardConcentration.ToString(CultureInfo.CurrentCulture),
                            };
                            if (s.StandardConcentration <= 0)
                            {
                                standardInfo.StandardConc = "0.00";
                            }
                            _standardList.Add(standardInfo);
                        }
                    }
                }

                // An empty stored list gets the eight blank rows. A non-empty one keeps exactly
                // its stored rows.
                PrefillStandardTable();

                RaisePropertyChanged("StandardList");

                CurveType = (int)methodInfo.CurveType;

                AnalysisWavelengthSelected = methodInfo.AnalysisWavelengthSelected;
                // Wavelength mode rebuilds the same "A340" style equation that saving produces.
                // Equation mode with no stored equation falls back to wavelength mode, keeping the
                // empty equation from the reset.
                if (methodInfo.AnalysisWavelengthSelected)
                {
                    var eq = new EquationInfo
                    {
                        EquationName = string.Format("A{0}", AnalysisWavelength),
                        Equation = string.Format("A({0})", AnalysisWavelength),
                        Units = "nm"
                    };
                    AnalysisEquation = eq;
                    AnalysisEquationSelected = false;
                }
                else
                {
                    AnalysisEquationSelected = true;
                    if (methodInfo.AnalysisEquation != null)
                    {
                        AnalysisEquation = methodInfo.AnalysisEquation;
                    }
                    else
                    {
                        AnalysisWavelengthSelected = true;
                        AnalysisEquationSelected = false;
                    }
                }

                // One validation after every field is loaded, so the result reflects the whole
                // method.
                ValidateMethod();
            }));
        }
        #endregion Other

        #region Properties
        /// <summary>
        /// Requeries AddTagCommand so the Add button follows whether text is present.
        /// </summary>
        public string NewTag
        {
            get
            {
                return _newTag;
            }

            set
            {
                _newTag = value;
                RaisePropertyChanged(nameof(NewTag));
                AddTagCommand.RaiseCanExecuteChanged();
            }
        }

        public ObservableCollection<string> Tags
        {
            get
            {
                return _tags;
            }

            set
            {
                _tags = value;
                RaisePropertyChanged(nameof(Tags));
            }
        }

        public string MethodName
        {
            get
            {
                return _methodName;
            }

            set
            {
                // value must not be null, since .Length is read first. The name is cut to
                // MaxMethodNameLength before illegal characters are removed, so the result can be
                // shorter than the maximum. Whitespace-only text such as "   " leaves
                // MethodNameSet false.
                string name = value.Length > MethodNameDialogViewModelBase.MaxMethodNameLength ? value.Substring(0, MethodNameDialogViewModelBase.MaxMethodNameLength) : value;
                _methodName = FilePathSanitizer.RemoveIllegalCharFromFileName(name);
                MethodNameSet = !string.IsNullOrEmpty(_methodName?.Trim());
                // Validates before announcing the new name, so the validity and the name reach the
                // view together.
                ValidateMethod();
                RaisePropertyChanged(nameof(MethodName));
            }
        }

        public bool MethodNameSet
        {
            get
            {
                return _methodNameSet;
            }


            set
            {
                SetProperty(ref _methodNameSet, value);
            }
        }

        public string MethodDescription
        {
            get
            {
                return _methodDescription;
            }

            set
            {
                // SetProperty returns true only when the value actually changes, so re-entering
                // the same text does not validate.
                if (SetProperty(ref _methodDescription, value))
                {
                    ValidateMethod();
                }
            }
        }

        public ObservableCollection<string> MeasurementRangeValues
        {
            get
            {
                return _measurementRangeValues;
            }

            set
            {
                SetProperty(ref _measurementRangeValues, value);
            }
        }

        public int SelectedMeasurementRangeIndex
        {
            get
            {
                return _selectedMeasurementRangeIndex;
            }

            set
            {
                // Unlike the MeasurementRange setter, this sets the matching flag and clears the
                // other three. Each flag set to true applies its wavelength preset and validates,
                // except Custom, which keeps the current span.
                if (SetProperty(ref _selectedMeasurementRangeIndex, value))
                {
                    // Written to the field, so the MeasurementRange setter's switch does not run
                    // and no MeasurementRange notification is raised from here.
                    _measurementRange = (MeasurementRangeEnum)_selectedMeasurementRangeIndex;

                    switch (_measurementRange)
                    {
                        case MeasurementRangeEnum.MeasRangeUV:
                            UvRangeSelected = true;
                            UvVisRangeSelected = false;
                            VisRangeSelected = false;
                            CustomRangeSelected = false;
                            RaisePropertyChanged("UvRangeSelected");
                            break;

                        case MeasurementRangeEnum.MeasRangeUVVis:
                            UvRangeSelected = false;
                            UvVisRangeSelected = true;
                            VisRangeSelected = false;
                            CustomRangeSelected = false;
                            RaisePropertyChanged("UvVisRangeSelected");
                            break;

                        case MeasurementRangeEnum.MeasRangeVis:
                            UvRangeSelected = false;
                            UvVisRangeSelected = false;
                            VisRangeSelected = true;
                            CustomRangeSelected = false;
                            RaisePropertyChanged("VisRangeSelected");
                            break;

                        case MeasurementRangeEnum.MeasRangeCustom:
                        default:
                            UvRangeSelected = false;
                            UvVisRangeSelected = false;
                            VisRangeSelected = false;
                            CustomRangeSelected = true;
                            RaisePropertyChanged("CustomRangeSelected");
                            break;
                    }
                }
            }
        }

        public MeasurementRangeEnum MeasurementRange
        {
            get
            {
                return _measurementRange;
            }

            set
            {
                // Marks only the matching flag true. The other flags and
                // SelectedMeasurementRangeIndex are not touched, which is why ResetToDefault and
                // LoadMethodToEditor set the index right after this.
                if (SetProperty(ref _measurementRange, value))
                {
                    switch (_measurementRange)
                    {
                        case MeasurementRangeEnum.MeasRangeUV:
                            UvRangeSelected = true;
                            RaisePropertyChanged("UvRangeSelected");
                            break;

                        case MeasurementRangeEnum.MeasRangeUVVis:
                            UvVisRangeSelected = true;
                            RaisePropertyChanged("UvVisRangeSelected");
                            break;

                        case MeasurementRangeEnum.MeasRangeVis:
                            VisRangeSelected = true;
                            RaisePropertyChanged("VisRangeSelected");
                            break;
                        case MeasurementRangeEnum.MeasRangeCustom:
                        default:
                            CustomRangeSelected = true;
                            RaisePropertyChanged("CustomRangeSelected");
                            break;
                    }
                }
            }
        }

        public bool UvRangeSelected
        {
            get
            {
                return _uvRangeSelected;
            }

            set
            {
                // There is no change check here, so setting true again still reapplies the 190 to
                // 350 preset and validates. Setting false does nothing beyond storing the value.
                SetProperty(ref _uvRangeSelected, value);

                if (_uvRangeSelected)
                {
                    _measurementRange = MeasurementRangeEnum.MeasRangeUV;
                    MeasurementStartWavelength = 190;
                    MeasurementEndWavelength = 350;
                    ValidateMethod();
                }
            }
        }

        public bool VisRangeSelected
        {
            get
            {
                return _visRangeSelected;
            }

            set
            {
                SetProperty(ref _visRangeSelected, value);

                if (_visRangeSelected)
                {
                    // Visible preset: 350 to 850.
                    _measurementRange = MeasurementRangeEnum.MeasRangeVis;
                    MeasurementStartWavelength = 350;
                    MeasurementEndWavelength = 850;
                    ValidateMethod();
                }
            }
        }

        public bool UvVisRangeSelected
        {
            get
            {
                return _uvVisRangeSelected;
            }

            set
            {
                SetProperty(ref _uvVisRangeSelected, value);

                if (_uvVisRangeSelected)
                {
                    // UV-Vis preset: 190 to 850.
                    _measurementRange = MeasurementRangeEnum.MeasRangeUVVis;
                    MeasurementStartWavelength = 190;
                    MeasurementEndWavelength = 850;
                    ValidateMethod();
                }
            }
        }

        public bool CustomRangeSelected
        {
            get
            {
                return _customRangeSelected;
            }

            set
            {
                SetProperty(ref _customRangeSelected, value);

                // Keeps the current start and end wavelengths and does not call ValidateMethod
                // itself.
                if (_customRangeSelected)
                {
                    _measurementRange = MeasurementRangeEnum.MeasRangeCustom;
                }
            }
        }

        /// <summary>
        /// An auto-property with no notification. After changing it, SignCommand must be requeried
        /// by hand, as LoadMethodToEditor does.
        /// </summary>
        public bool IsEditableOperation { get; set; }

        public double MeasurementStartWavelength
        {
            get
            {
                return _measurementStartWavelength;
            }

            set
            {
                // Validates only on a real change. Range presets that match the current span still
                // validate, because the flag setters call ValidateMethod themselves.
                if (SetProperty(ref _measurementStartWavelength, value))
                {
                    ValidateMethod();
                }
            }
        }

        public double MeasurementEndWavelength
        {
            get
            {
                return _measurementEndWavelength;
            }

            set
            {
                if (SetProperty(ref _measurementEndWavelength, value))
                {
                    ValidateMethod();
                }
            }
        }

        public double AnalysisWavelength
        {
            get
            {
                return _analysisWavelength;
            }

            set
            {
                if (SetProperty(ref _analysisWavelength, value))
                {
                    ValidateMethod();
                }
            }
        }

        public string ResultName
        {
            get
            {
                return _resultName;
            }

            set
            {
                // StandardConcHeader is announced too, because its getter rebuilds the header from
                // ResultName.
                if (SetProperty(ref _resultName, value))
                {
                    ValidateMethod();
                    RaisePropertyChanged("ResultName");
                    RaisePropertyChanged("StandardConcHeader");
                }
            }
        }

        public AnalysisCorrectionEnum AnalysisCorrection
        {
            get
            {
                return _analysisCorrection;
            }

            set
            {
                // Sets the matching correction flag and clears the other two, then validates. The
                // flag setters write _analysisCorrection directly, so they never call back into
                // this setter.
                if (SetProperty(ref _analysisCorrection, value))
                {
                    switch (_analysisCorrection)
                    {
                        case AnalysisCorrectionEnum.SinglePointWavelengthCorrection:
                            AnalysisCorrectionSinglePointSelected = true;
                            AnalysisCorrectionSlopingBaselineSelected = false;
                            AnalysisCorrectionNoneSelected = false;
                            break;

                        case AnalysisCorrectionEnum.SlopingBaseline:
                            AnalysisCorrectionSlopingBaselineSelected = true;
                            AnalysisCorrectionNoneSelected = false;
                            AnalysisCorrectionSinglePointSelected = false;
                            break;

                        case AnalysisCorrectionEnum.None:
                        default:
                            AnalysisCorrectionNoneSelected = true;
                            AnalysisCorrectionSinglePointSelected = false;
                            AnalysisCorrectionSlopingBaselineSelected = false;
                            break;
                    }

                    ValidateMethod();
                }
            }
        }


        public bool AnalysisCorrectionNoneSelected
        {
            get
            {
                return _analysisCorrectionNoneSelected;
            }

            set
            {
                // Acts only when the flag changes to true. It does not clear the other two flags;
                // the AnalysisCorrection setter is what keeps them in step.
                if ((SetProperty(ref _analysisCorrectionNoneSelected, value)) && _analysisCorrectionNoneSelected)
                {
                    _analysisCorrection = AnalysisCorrectionEnum.None;
                    ValidateMethod();
                }
            }
        }

        public bool AnalysisCorrectionSinglePointSelected
        {
            get
            {
                return _analysisCorrectionSinglePointSelected;
            }

            set
            {
                if ((SetProperty(ref _analysisCorrectionSinglePointSelected, value)) && _analysisCorrectionSinglePointSelected)
                {
                    _analysisCorrection = AnalysisCorrectionEnum.SinglePointWavelengthCorrection;
                    ValidateMethod();
                }
            }
        }

        public bool AnalysisCorrectionSlopingBaselineSelected
        {
            get
            {
                return _analysisCorrectionSlopingBaselineSelected;
            }

            set
            {
                if ((SetProperty(ref _analysisCorrectionSlopingBaselineSelected, value)) && _analysisCorrectionSlopingBaselineSelected)
                {
                    _analysisCorrection = AnalysisCorrectionEnum.SlopingBaseline;
                    ValidateMethod();
                }
            }
        }

        public string AnalysisCorrectionWavelengthSingle
        {
            get
            {
                return _analysisCorrectionWavelengthSingle;
            }

            set
            {
                // Stored as text. The number is parsed only when building the snapshot, where text
                // that fails to parse becomes 0.
                if (SetProperty(ref _analysisCorrectionWavelengthSingle, value))
                {
                    double result;
                    double.TryParse(AnalysisCorrectionWavelengthSingle, out result);

                    ValidateMethod();
                }
            }

        }

        public string AnalysisCorrectionWavelengthOne
        {
            get
            {
                return _analysisCorrectionWavelengthOne;
            }

            set
            {
                if (SetProperty(ref _analysisCorrectionWavelengthOne, value))
                {
                    double result;
                    double.TryParse(AnalysisCorrectionWavelengthOne, out result);

                    ValidateMethod();
                }
            }

        }

        public string AnalysisCorrectionWavelengthTwo
        {
            get
            {
                return _analysisCorrectionWavelengthTwo;
            }

            set
            {
                if (SetProperty(ref _analysisCorrectionWavelengthTwo, value))
                {
                    double result;
                    double.TryParse(AnalysisCorrectionWavelengthTwo, out result);
                    ValidateMethod();
                }
            }
        }

        /// <summary>
        /// Clears both lists before filling them, so repeated resets do not duplicate entries. The
        /// position of each unit is the index that SelectedResultUnitsIndex casts to
        /// CustomMethodUnitsEnum, so this order must follow the enum's numbers.
        /// </summary>
        private void SetUnitsValues()
        {
            _resultUnitsValues.Clear();
            _measurementRangeValues.Clear();

            // The four range entries line up by position with MeasurementRangeEnum, through the
            // cast in SelectedMeasurementRangeIndex.
            _measurementRangeValues.Add("UV range");
            _measurementRangeValues.Add("Visible range");
            _measurementRangeValues.Add("UV-Vis range");
            _measurementRangeValues.Add("Custom range");

            _resultUnitsValues.Add("M");//molarity; mol l-1.
            _resultUnitsValues.Add("moles/l");
            _resultUnitsValues.Add("mM");
            _resultUnitsValues.Add("μM");
            _resultUnitsValues.Add("pmole/μl");
            _resultUnitsValues.Add("nM");
            _resultUnitsValues.Add("g/l");
            _resultUnitsValues.Add("mg/l");
            _resultUnitsValues.Add("μg/l");
            _resultUnitsValues.Add("g/ml");
            _resultUnitsValues.Add("mg/ml");
            _resultUnitsValues.Add("μg/ml");
            _resultUnitsValues.Add("μg/μl");
            _resultUnitsValues.Add("ng/μl");
            _resultUnitsValues.Add("ng/nl");
            _resultUnitsValues.Add("%");
            _resultUnitsValues.Add("IU");
        }

        public ObservableCollection<string> ResultUnitsValues
        {
            get
            {
                return _resultUnitsValues;
            }

            set
            {
                SetProperty(ref _resultUnitsValues, value);
            }
        }

        public CustomMethodUnitsEnum ResultUnits
        {
            get
            {
                return _resultUnits;
            }

            set
            {
                // Does not update SelectedResultUnitsIndex. ResetToDefault and LoadMethodToEditor
                // set both.
                if (SetProperty(ref _resultUnits, value))
                {
                    ValidateMethod();
                    RaisePropertyChanged("StandardConcHeader");
                }
            }
        }

        public int SelectedResultUnitsIndex
        {
            get
            {
                return _selectedResultUnitsIndex;
            }

            // Writes _resultUnits directly instead of going through ResultUnits.
            set
            {
                if (SetProperty(ref _selectedResultUnitsIndex, value))
                {
                    // Casts the index to the enum and announces ResultUnits by hand, because the
                    // field was written directly.
                    _resultUnits = (CustomMethodUnitsEnum)_selectedResultUnitsIndex;
                    ValidateMethod();
                    RaisePropertyChanged("ResultUnits");
                    RaisePropertyChanged("StandardConcHeader");
                }
            }
        }

        public EquationInfo AnalysisEquation
        {
            get
            {
                return _analysisEquation;
            }

            // There is no equality check, so the display text is rebuilt on every assignment. A
            // null equation shows a single space. The StrAnalysisEquation setter then validates if
            // the text changed.
            set
            {
                _analysisEquation = value;

                if (_analysisEquation != null)
                {
                    StrAnalysisEquation = string.Format(Strings.strEquationFormat, _analysisEquation.EquationName, _analysisEquation.Equation, _analysisEquation.Units);
                }
                else
                {
                    StrAnalysisEquation = " ";
                }
            }
        }

        /// <summary>
        /// Built fresh on each read from ResultName and the unit text. The ResultName, ResultUnits
        /// and SelectedResultUnitsIndex setters announce it so bound headers refresh.
        /// </summary>
        public string StandardConcHeader
        {
            get
            {
                var units = MeasurementTableRowProcessor.GetCustomMethodUnitsEnumString(ResultUnits);
                _standardConcHeader = ResultName + " (" + units + ")";
                return _standardConcHeader;
            }
        }

        public bool AutoPathlength
        {
            get
            {
                return _autoPathlength;
            }

            set
            {
                if (SetProperty(ref _autoPathlength, value))
                {
                    ValidateMethod();
                }
            }
        }

        public bool BaselineCorrection
        {
            get
            {
                return _baselineCorrection;
            }

            set
            {
                if (SetProperty(ref _baselineCorrection, value))
                {
                    ValidateMethod();
                }
            }

        }

        public string BaselineWavelength
        {
            get
            {
                return _baselineWavelength;
            }

            set
            {
                // Kept as text. The snapshot parses it, and a blank or unreadable value is saved
                // as 0.
                if (SetProperty(ref _baselineWavelength, value))
                {
                    double nm;
                    double.TryParse(BaselineWavelength, out nm);
                    ValidateMethod();
                }
            }

        }

        public string StrAnalysisEquation
        {
            get
            {
                return _strAnalysisEquation;
            }

            set
            {
                // Any change in the displayed equation text triggers validation. This is how
                // choosing or editing the analysis equation revalidates the method.
                if (SetProperty(ref _strAnalysisEquation, value))
                {
                    ValidateMethod();
                }
            }
        }

        /// <summary>
        /// Row edits inside the collection do not pass through this setter; each row validates
        /// the method itself (see the constructor).
        /// </summary>
        public ObservableCollection<StandardDisplayInfo> StandardList
        {
            get
            {
                return _standardList;
            }

            set
            {
                if (SetProperty(ref _standardList, value))
                {
                    ValidateMethod();
                }
            }
        }

        public int CurveType
        {
            get
            {
                return _curveType;
            }

            set
            {
                // Holds a CurveTypeEnum value as an int. The default is LinearDefRange.
                if (SetProperty(ref _curveType, value))
                {
                    ValidateMethod();
                }
            }
        }

        public bool AnalysisWavelengthSelected
        {
            get
            {
                return _analysisWavelengthSelected;
            }

            set
            {
                // Nothing keeps AnalysisWavelengthSelected and AnalysisEquationSelected opposite.
                // LoadMethodToEditor and ResetToDefault set both explicitly.
                if (SetProperty(ref _analysisWavelengthSelected, value))
                {
                    ValidateMethod();
                }
            }
        }

        public bool AnalysisEquationSelected
        {
            get
            {
                return _analysisEquationSelected;
            }

            set
            {
                if (SetProperty(ref _analysisEquationSelected, value))
                {
                    ValidateMethod();
                }
            }
        }

        public EquationInfo SelectedEquation
        {
            get
            {
                return _selectedEquation;
            }

            set
            {
                // There is no change check, so the Edit and Delete commands are requeried on every
                // assignment, including null after a delete.
                SetProperty(ref _selectedEquation, value);
                EditFormulaCommand.RaiseCanExecuteChanged();
                DeleteFormulaCommand.RaiseCanExecuteChanged();
            }
        }

        public bool EquationSelected
        {
            get
            {
                return _equationSelected;
            }

            set
            {
                SetProperty(ref _equationSelected, value);
            }
        }

        public ObservableCollection<EquationInfo> CustomEquations
        {
            get
            {
                return _customEquations;
            }

            set
            {
                SetProperty(ref _customEquations, value);
            }
        }
        #endregion Properties

        #region Event Handlers

        /// <summary>
        /// AnalysisEquation must not be null, since its members are read first. The formula editor
        /// gets the current measurement span along with the current equation. Only OK replaces the
        /// equation, with a new object built from the dialog's text boxes; any other close keeps
        /// the old one.
        /// </summary>
        internal void EditAnalysisFormula()
        {
            var analysisEquation = AnalysisEquation.Equation;
            var vm = new FormulaEditorViewModel(MeasurementStartWavelength, MeasurementEndWavelength) { EquationName = AnalysisEquation.EquationName, EquationText = analysisEquation, EquationUnits = AnalysisEquation.Units };

            var dialog = new FormulaEditorDialog(vm);
            // A modal WPF window. DialogResult is a nullable bool, and only true counts as OK.
            dialog.ShowDialog();
            if (dialog.DialogResult.HasValue && dialog.DialogResult.Value)
            {
                EquationInfo information = new EquationInfo();
                information.EquationName = dialog.EquationNameTextBox.Text;
                information.Equation = dialog.EquationTextBox.Text;
                information.Units = dialog.EquationUnitsTextBox.Text;
                AnalysisEquation = information;
            }
        }

        #region Formula Editor Event Handlers

        /// <summary>
        /// Same dialog flow as EditAnalysisFormula, for the formula selected in the list. An OK
        /// result is applied through EditFormula.
        /// </summary>
        private void DisplayFormulaEditor()
        {
            if (SelectedEquation == null)
            {
                return;
            }

            var equation = SelectedEquation.Equation;
            var vm = new FormulaEditorViewModel(MeasurementStartWavelength, MeasurementEndWavelength) { EquationName = SelectedEquation.EquationName, EquationText = equation, EquationUnits = SelectedEquation.Units };

            var dialog = new FormulaEditorDialog(vm);
            dialog.ShowDialog();
            if (dialog.DialogResult.HasValue && dialog.DialogResult.Value)
            {
                EditFormula(dialog.EquationNameTextBox.Text, dialog.EquationTextBox.Text, dialog.EquationUnitsTextBox.Text);
            }
        }

        /// <summary>
        /// Replaces the list item with a new object, so list views get a replace notification.
        /// SelectedEquation must still be in the list; otherwise IndexOf returns -1 and the index
        /// assignment throws.
        /// </summary>
        private void EditFormula(string newName, string newEquation, string newUnit)
        {
            if (SelectedEquation == null)
            {
                return;
            }

            var index = _customEquations.IndexOf(SelectedEquation);
            EquationInfo information = new EquationInfo();
            information.EquationName = newName;
            information.Equation = newEquation;
            information.Units = newUnit;
            _customEquations[index] = information;

            ValidateMethod();

            RaisePropertyChanged("CustomEquations");
        }

        /// <summary>
        /// Clearing the selection disables Edit and Delete again through the SelectedEquation
        /// setter.
        /// </summary>
        private void DeleteFormula()
        {
            if (SelectedEquation == null)
            {
                return;
            }

            _customEquations.Remove(SelectedEquation);
            SelectedEquation = null;

            RaisePropertyChanged("CustomEquations");

            ValidateMethod();
        }

        /// <summary>
        /// Checks neither the 20-formula cap nor validity. The callers check the cap first and call
        /// ValidateMethod afterwards.
        /// </summary>
        public void AddEquation(string name, string equation, string units)
        {
            EquationInfo information = new EquationInfo();
            information.EquationName = name;
            information.Equation = equation;
            information.Units = units;

            _customEquations.Add(information);

            RaisePropertyChanged("CustomEquations");
        }

        /// <summary>
        /// Stops with a warning once 20 formulas exist. The editor gets the current span, and an OK
        /// result adds one formula and revalidates.
        /// </summary>
        private void AddFormula()
        {
            if (!AllowAddMoreFormula())
            {
                return;
            }

            var dialog = new FormulaEditorDialog(new FormulaEditorViewModel(MeasurementStartWavelength, MeasurementEndWavelength));

            dialog.ShowDialog();
            if (dialog.DialogResult.HasValue && dialog.DialogResult.Value)
            {
                AddEquation(dialog.EquationNameTextBox.Text, dialog.EquationTextBox.Text, dialog.EquationUnitsTextBox.Text);
                ValidateMethod();
            }
        }

        /// <summary>
        /// The predefined dialog allows multiple selection here. Every selected formula is appended
        /// in order, then the method is validated once.
        /// </summary>
        private void AddPredefinedFormula()
        {
            if (!AllowAddMoreFormula())
            {
                return;
            }

            var dialog = new PredefinedFormulaDialog();
            dialog.ShowDialog();
            if (dialog.DialogResult.HasValue && dialog.DialogResult.Value)
            {
                var predefinedFormulaList = dialog.SelectedFormulaList();

                if ((predefinedFormulaList != null) && (predefinedFormulaList.Count > 0))
                {
                    foreach (var predefinedFormula in predefinedFormulaList)
                    {
                        AddEquation(predefinedFormula.EquationName, predefinedFormula.Equation, predefinedFormula.Units);
                    }
                }
                ValidateMethod();
            }
        }

        /// <summary>
        /// Switches the dialog grid to single selection and uses the first selected item as a new
        /// analysis equation. No separate validate call is needed: the AnalysisEquation setter
        /// updates StrAnalysisEquation, which validates when the text changes.
        /// </summary>
        private void AddAnalysisPredefinedFormula()
        {
            if (!AllowAddMoreFormula())
            {
                return;
            }

            var dialog = new PredefinedFormulaDialog();
            dialog.FormulaDataGrid.SelectionMode = DataGridSelectionMode.Single;
            dialog.ShowDialog();
            if (dialog.DialogResult.HasValue && dialog.DialogResult.Value)
            {
                var predefinedFormulaList = dialog.SelectedFormulaList();

                if ((predefinedFormulaList != null) && (predefinedFormulaList.Count > 0))
                {
                    var predefinedFormula = predefinedFormulaList[0];

                    var information = new EquationInfo();
                    information.EquationName = predefinedFormula.EquationName;
                    information.Equation = predefinedFormula.Equation;
                    information.Units = predefinedFormula.Units;

                    AnalysisEquation = information;
                }
            }
        }

        /// <summary>
        /// With 20 or more formulas, shows a warning box and returns false.
        /// </summary>
        private bool AllowAddMoreFormula()
        {
            if (CustomEquations.Count >= 20)
            {
                Core.Infrastructure.Services.MessageBoxWPF.Show(Strings.AddFormulaMaximumWarning, Strings.Warning, MessageBoxButton.OK, Core.Infrastructure.Services.MessageBoxWPF.MessageBoxIcon.Exclamation );
                return false;
            }

            return true;
        }

        #endregion Formula Editor Event Handlers
        #endregion Event Handlers

        #region INavigationAware
        /// <summary>
        /// Each navigation here reloads the editor from the "method" and "tags" parameters through
        /// LoadMethodToEditor.
        /// </summary>
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            NavigationParameters p = navigationContext.Parameters;
            p.TryGetValue<CustomMethodParametersInfo>("method", out CustomMethodParametersInfo method);
            p.TryGetValue<List<string>>("tags", out List<string> tags);

            LoadMethodToEditor(method, tags);
        }

        /// <summary>
        /// Returning true lets Prism reuse this instance for every navigation to the editor.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        /// <summary>
        /// Nothing is saved or cleared when leaving. State stays until the next OnNavigatedTo
        /// reloads it.
        /// </summary>
        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            return;
        }
        #endregion
        #region Display Info Popup
        /// <summary>
        /// The text to show comes in as the command parameter. A new dialog model is created for
        /// each call, and running its command shows the text.
        /// </summary>
        public void DisplayInfo(string info)
        {
            DisplayInfoTextDialogViewModel model = new DisplayInfoTextDialogViewModel() { TextToDisplay = info };
            model.DisplayInfoTextDialogCommand.Execute();

        }
        #endregion Display Info Popup
    }
}
