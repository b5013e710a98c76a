/*
 * Backs the editor form for a custom measurement method. Each bound setter stores its value and
 * calls ValidateMethod, which snapshots the whole form through SaveViewModelToMethodInfoObject,
 * runs MethodValidation and a name-uniqueness check, and then drives IsValid and the Save and
 * SaveAs commands. Navigation into the view passes a method and its tags to LoadMethodToEditor,
 * which resets the form and replays each stored value through the same setters. Saving subscribes
 * a one-shot handler for the add-or-update event before it calls the data engine. That handler
 * writes an audit entry and either returns to the CustomSetup view or, when security is on and
 * policy forces it, opens the sign dialog, which leads to a second one-shot handler for the signed
 * event. The fields methodId and curMethodName carry the saved method's id and name from the save
 * step into the signing and audit steps.
 */
using DataStorage.SharedObjects;
using NanoDropOne.Clients.Core.Interfaces.Security;
using NServiceKit.Common;
using Pegasus.Client.Core.CommonUI.Dialogs;
using Pegasus.Client.Core.CommonUI.Header;
using Pegasus.Client.Core.Domain;
using Pegasus.Client.Core.Infrastructure.Services;
using Pegasus.Client.Core.Messaging;
using Pegasus.Client.Core.Resources.Localization;
using Pegasus.Common.Contracts.BaseDefinitions;
using Pegasus.Common.Contracts.DataEngine;
using Pegasus.Common.Utilities;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using Prism.Services.Dialogs;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using Pegasus.Client.Core.Infrastructure;
using SecurityInterfaces;
using Extensions = Pegasus.Client.Core.Infrastructure.Extensions;
using System.Windows;

namespace Pegasus.Client.Modules.CustomMethod
{
    /// <summary>
    /// Implements INavigationAware so that Prism calls OnNavigatedTo with the method to edit.
    /// Because IsNavigationTarget returns true, the region reuses the existing instance instead of
    /// creating a new view model for each navigation, so state left from an earlier edit is cleared
    /// only by the ResetToDefault call inside LoadMethodToEditor.
    /// </summary>
    internal class CustomEditorViewModel : BindableBase, INavigationAware
    {
        private readonly IRegionManager _regionManager;
        private readonly IDialogService _dialogService;
        private readonly IEventAggregator _eventAggregator;
        /// <summary>
        /// The header view model is created in the constructor. Its GoBackCommand is then replaced,
        /// so the header's back action runs ShowCustomView and navigates to CustomSetup with this
        /// method's id.
        /// </summary>
        private HeaderTemplateViewModel _headerViewModel;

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
        public DelegateCommand SignCommand { get; }
        public DelegateCommand<string> DisplayInfoCommand { get; }
        /// <summary>
        /// Set by the caller before a method is loaded. It chooses which uniqueness rule
        /// CheckUniqueMethodName applies and whether the audit text says "created" or "modified".
        /// SaveAsMethod sets it back to false because the copy it saves is a new method.
        /// </summary>
        public bool EditingExistingMethod { get; set; }
        /// <summary>
        /// Maps method group ids, as Guid strings in "D" format, to method names. ValidateMethod
        /// compares against these keys with ToString("D"), so keys in any other format never match.
        /// A null dictionary makes every name count as unique. SaveAsMethod reads its Values
        /// directly, so it needs the dictionary to be set.
        /// </summary>
        public Dictionary<string, string> ExistingMethodDic { get; set; }
        public HeaderTemplateViewModel TemplateHeaderViewModel
        {
            get { return _headerViewModel; }
            set { _headerViewModel = value; }
        }

        /// <summary>
        /// The two labels are only compared with each other inside IsMolecularWeightRequired, so
        /// their text matters only in that the two differ.
        /// </summary>
        public static string UnitsWeightGroup = "WeightBasedUnits";
        public static string UnitsMolarityGroup = "MolarityBasedUnits";

        /// <summary>
        /// The dependencies are stored first and the commands are built next. ResetToDefault comes
        /// last, because the setters it triggers call ValidateMethod, which raises
        /// CanExecuteChanged on SaveCommand and SaveAsCommand, and those commands must already
        /// exist.
        /// </summary>
        public CustomEditorViewModel(IRegionManager regionManager, ISecurityService securityService, IDataEngineClient dataEngineClient, IEventAggregator eventAggregator,
            IFileDialogService fileDialogService, IDialogService dialogService, IDispatcherService dispatcherService, IInstrumentConfigClient instrumentConfigClient,
            ISignatureEngineClient signatureEngineClient)
        { 
            _regionManager = regionManager;
            _dialogService = dialogService;
            DataEngineClient = dataEngineClient;
            SignatureEngineClient = signatureEngineClient;
            _eventAggregator = eventAggregator;
            _headerViewModel = new HeaderTemplateViewModel(regionManager, securityService, eventAggregator, fileDialogService, dispatcherService, instrumentConfigClient);

            // Save and SaveAs share CanSaveCommand, so both are enabled only while IsValid is
            // true. They are re-queried whenever validation finishes or IsValid is assigned.
            SaveCommand = new DelegateCommand(SaveMethod, CanSaveCommand);
            SaveAsCommand = new DelegateCommand(SaveAsMethod, CanSaveCommand);
            AddPredefinedFormulaCommand = new DelegateCommand(AddPredefinedFormula);
            AddFormulaCommand = new DelegateCommand(AddFormula);
            EditFormulaCommand = new DelegateCommand(DisplayFormulaEditor, CanEditFormula);
            DeleteFormulaCommand = new DelegateCommand(DeleteFormula, CanDeleteFormula);
            AddTagCommand = new DelegateCommand(AddTag, CanAddTag);
            DeleteTagCommand = new DelegateCommand<string>(DeleteTag);
            SignCommand = new DelegateCommand(SignMethod, CanSignMethod);
            DisplayInfoCommand = new DelegateCommand<string>(DisplayInfo);

            // IsEditableOperation stays false until LoadMethodToEditor runs, so CanSignMethod
            // keeps the Sign command disabled on a blank form.
            IsEditableOperation = false;
            _headerViewModel.GoBackCommand = new DelegateCommand<string>(ShowCustomView);

            ResetToDefault();
        }

        /// <summary>
        /// Returns every form field to its preset, gives the form a new method id and empties the
        /// equation list. Tags are not touched here, so they survive a reset. This runs from the
        /// constructor and at the start of every LoadMethodToEditor.
        /// </summary>
        private void ResetToDefault()
        {
            // The display lists are filled first so that the index properties set below point into
            // lists that already hold their entries.
            SetUnitsValues();

            // A fresh id makes the blank form describe a new method. LoadMethodToEditor overwrites
            // it with the stored id right after the reset.
            MethodGroupDataId = Guid.NewGuid();

            MethodName = string.Empty;
            MethodDescription = string.Empty;

            AnalysisWavelength = 340;
            ResultName = "Concentration";
            ResultUnits = CustomMethodUnitsEnum.ng_µl;

            // The enum and its index are both assigned. Each index setter writes the enum field
            // itself, so setting both keeps the pair in step even when one of them already held
            // the target value and its setter did nothing.
            SelectedResultUnitsIndex = (int)ResultUnits;


            // The MeasurementRange setter acts only when the value changes. UvRangeSelected is
            // therefore also set to true below, because that setter reapplies the 190–350 preset
            // every time it is set to true, even when the range was already Ultraviolet.
            MeasurementRange = MeasurementRangeEnum.Ultraviolet;
            SelectedMeasurementRangeIndex = (int)MeasurementRange;

            AnalysisCorrection = AnalysisCorrectionEnum.None;
            AnalysisCorrectionSlopingBaselineSelected = false;
            AnalysisCorrectionWavelengthSingle = string.Empty;
            AnalysisCorrectionWavelengthOne = string.Empty;
            AnalysisCorrectionWavelengthTwo = string.Empty;
            // The flag is set last so that None wins over any correction flag that an earlier step
            // may have left set.
            AnalysisCorrectionNoneSelected = true;

            BaselineCorrection = false;
            // An empty wavelength text is stored as 0 by the snapshot's TryParse. On load, a value
            // of 0 or below is shown as empty again.
            BaselineWavelength = "";
            AutoPathlength = false;

            UseExtCoeff = false;
            UseUserFactor = !UseExtCoeff; // sync if currently user factor
            // The user factor is kept as text so the box can hold partial input. The preset "10"
            // parses to 10.0 when the snapshot is taken.
            UserFactor = "10";
            UserFactorUnits = CustomMethodUnitsEnum.ng_µl;
            SelectedUserFactorUnitsIndex = (int)UserFactorUnits;

            ExtCoeff = "";
            ExtCoeffUnits = CustomMethodUnitsEnum.ng_µl;
            SelectedExtCoeffUnitsIndex = (int)ExtCoeffUnits;

            MolecularWeight = "";
            MolecularWeightUnits = MoleWeightUnitsEnum.Amu;
            SelectedMolecularWeightUnitsIndex = (int)MolecularWeightUnits;

            EquationSelected = false;
            SelectedEquation = null;

            // Measurement range default selections
            UvRangeSelected = true;

            // The collection is cleared in place, not replaced. The explicit notification makes
            // bindings on CustomEquations refresh as well.
            _customEquations.Clear();
            RaisePropertyChanged(nameof(CustomEquations));

            // When the method is fully reset, run validation on it
            ValidateMethod();
        }

        /// <summary>
        /// Identifies the method across saving, signing and navigation. When an existing method is
        /// edited, its entry is excluded from the name check. It is also sent as "methodID" when
        /// navigating back to CustomSetup.
        /// </summary>
        public Guid MethodGroupDataId { get; set; }

        ///  Copy the ViewModel into the the collection TestMethodInfo
        private CustomMethodParametersInfo SaveViewModelToMethodInfoObject()
        {
            // Builds the snapshot that ValidateMethod uses on every change and that SaveMethod
            // uses for storage. MethodName is trimmed here, so a name typed as " DNA " is
            // validated and saved as "DNA" while the bound property keeps the spaces.
            var methodObj = new CustomMethodParametersInfo
            {
                // Basic Details tab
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
                MeasurementEndWavelength = MeasurementEndWavelength
            };

            // Temporary until AnalysisWavelengthSelected can be set as a DataBinding of RadioButtonList (if needed)
            methodObj.AnalysisWavelengthSelected = AnalysisCorrection != AnalysisCorrectionEnum.None;

            // Methods built in this editor are always marked as not being standard-curve methods.
            methodObj.IsStandardCurveMethod = false;

            // Analysis Correction
            double.TryParse(AnalysisCorrectionWavelengthSingle, out double valueSW);
            // Each numeric text box goes through double.TryParse with the current culture. Empty,
            // null or unparsable text leaves 0, so both "" and "abc" arrive as 0.0.
            // LoadMethodToEditor shows values of 0 or below as empty boxes, which closes the round
            // trip.
            methodObj.AnalysisCorrectionWavelengthSingle = valueSW;

            double.TryParse(AnalysisCorrectionWavelengthOne, out double valueOne);
            methodObj.AnalysisCorrectionWavelengthOne = valueOne;

            double.TryParse(AnalysisCorrectionWavelengthTwo, out double valueTwo);
            methodObj.AnalysisCorrectionWavelengthTwo = valueTwo;

            methodObj.BaselineCorrection = BaselineCorrection;
            // AutoPathlength and BaselineCorrection are plain flags and are copied without
            // conversion.
            methodObj.AutoPathlength = AutoPathlength;

            double.TryParse(BaselineWavelength, out double baselineWavelength);
            methodObj.BaselineWavelength = baselineWavelength;

            methodObj.UseExtCoeff = UseExtCoeff;

            double.TryParse(UserFactor, out double valueUF);
            methodObj.UserFactor = valueUF;
            methodObj.UserFactorUnits = UserFactorUnits;

            double.TryParse(ExtCoeff, out double valueEC);
            methodObj.ExtCoeff = valueEC;
            methodObj.ExtCoeffUnits = ExtCoeffUnits;

            double.TryParse(MolecularWeight, out double molecularWeight);
            methodObj.MolecularWeight = molecularWeight;
            methodObj.MolecularWeightUnits = MolecularWeightUnits;
            // A weight entered in kDa is multiplied by 1000 before it is stored, so "66.5" kDa
            // becomes 66500. LoadMethodToEditor divides by 1000 when the stored units are kDa, so
            // the box shows 66.5 again.
            if (methodObj.MolecularWeightUnits == MoleWeightUnitsEnum.KDa)
            {
                methodObj.MolecularWeight *= 1000;
            }

            // The equations are copied into a new list, so the snapshot does not hold the live
            // ObservableCollection that the view keeps changing.
            var equationList = new List<EquationInfo>();
            foreach (var eq in CustomEquations)
            {
                equationList.Add(eq);
            }
            methodObj.FormulaList = equationList;
            return methodObj;
        }

        private bool _openButtonEnabled;
        public bool OpenButtonEnabled
        {
            get => _openButtonEnabled;
            set { SetProperty(ref _openButtonEnabled, value); RaisePropertyChanged(nameof(OpenButtonEnabled)); }
        }

        /// <summary>
        /// Molecular weight is needed when the result units and the units of the factor in use fall
        /// into different groups. For example, a result in ng/μl (weight) computed from an
        /// extinction coefficient in mM (molarity) with useExtCoeff true gives two different
        /// groups, so the method returns true. The unit of the factor that is not in use is
        /// ignored.
        /// </summary>
        public static bool IsMolecularWeightRequired(CustomMethodUnitsEnum resultUnits, CustomMethodUnitsEnum extCoeffUnits,
            CustomMethodUnitsEnum factorUnits, bool useExtCoeff)
        {
            string resultUnitGroup = GetUnitGroupType(resultUnits);

            var UnitsInUse = useExtCoeff ? extCoeffUnits : factorUnits;
            string unitInUseGroup = GetUnitGroupType(UnitsInUse);

            return resultUnitGroup != unitInUseGroup;
        }

        /// <summary>
        /// The split depends on enum order. Every member ordered at or before nM counts as molarity
        /// based, and every member after it counts as weight based.
        /// </summary>
        public static string GetUnitGroupType(CustomMethodUnitsEnum units)
        {
            return units <= CustomMethodUnitsEnum.nM ? UnitsMolarityGroup : UnitsWeightGroup;
        }

        private bool _isValid;
        /// <summary>
        /// Save and SaveAs both read IsValid through CanSaveCommand, so any assignment here
        /// re-queries them. ValidateMethod writes the backing field directly and raises the same
        /// notifications itself once it has finished.
        /// </summary>
        public bool IsValid
        {
            get => _isValid;
            set
            {
                _isValid = value;
                RaisePropertyChanged(nameof(IsValid));
                SaveCommand.RaiseCanExecuteChanged();
                SaveAsCommand.RaiseCanExecuteChanged();
            }
        }

        private string _methodValidTooltip;
        public string MethodValidTooltip
        {
            get => _methodValidTooltip;
            set
            {
                _methodValidTooltip = value;
                RaisePropertyChanged(nameof(MethodValidTooltip));
            }
        }

        /// <summary>
        /// Holds the empty string while the method is valid. Otherwise it holds the same text as
        /// MethodValidTooltip, so the form can show the reasons inline.
        /// </summary>
        private string _settingsError;
        public string SettingsError
        {
            get { return _settingsError; }
            set { SetProperty(ref _settingsError, value); }
        }

        /// <summary>
        /// Rebuilds the full snapshot, asks MethodValidation for validity and a message, adds the
        /// name-uniqueness rule, and then publishes the result. Almost every setter calls it, so a
        /// single edit can trigger several runs. Only the state after the last run counts.
        /// </summary>
        public void ValidateMethod()
        {
            try
            {
                // The backing fields are written directly so that no change notification fires
                // halfway through. The view gets one consistent set of notifications at the end.
                _isValid = true;
                _methodValidTooltip = "";
                var testMethod = SaveViewModelToMethodInfoObject();
                _isValid = MethodValidation.ValidateCustomMethod(testMethod, out _methodValidTooltip);

                // Check to make sure the method is unique
                bool methodNameUnique = CheckUniqueMethodName(testMethod.MethodGroupDataId.ToString("D"), testMethod.MethodName);
                if (!methodNameUnique)
                {
                    // When the only problem is a duplicate name, the message starts with the
                    // general MethodInvalid header. When there are other errors, the duplicate
                    // line is appended to their message. For a duplicate "DNA" the appended line
                    // reads: newline, "  - ", the quoted "DNA", then the MethodNameAlreadyExist
                    // text.
                    _methodValidTooltip = (_isValid ? Pegasus.Client.Core.Resources.Localization.Strings.MethodInvalid : _methodValidTooltip) + "\r\n  - " + "\"" + testMethod.MethodName + "\"" + " " + Pegasus.Client.Core.Resources.Localization.Strings.MethodNameAlreadyExist;
                    _isValid = false;
                }

                // MolecularWeightRequired is raised on every run so its indicator stays in step
                // with the other validation output, even when none of the unit setters changed it.
                RaisePropertyChanged(nameof(MolecularWeightRequired));

                SettingsError = "";
                // The IsValid getter reads the field that was just computed above, so
                // SettingsError reflects this run.
                if (!IsValid)
                    SettingsError = MethodValidTooltip;

                RaisePropertyChanged(nameof(IsValid));
                RaisePropertyChanged(nameof(MethodValidTooltip));
                RaisePropertyChanged(nameof(SettingsError));
                SaveCommand.RaiseCanExecuteChanged();   // force command to re-evaluate
                SaveAsCommand.RaiseCanExecuteChanged();
            }
            catch (Exception ex)
            {
                // The exception is written to the console so that it does not escape into
                // whichever property setter started validation. The notifications above are
                // skipped for that run.
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// The tag list. The Tags setter swaps the whole collection, as LoadMethodToEditor does,
        /// and raises Tags so bindings move to the new instance.
        /// </summary>
        private ObservableCollection<string> _tags = new ObservableCollection<string>();
        private string _newTag;
        /// <summary>
        /// Every change re-queries AddTagCommand, so the add button follows the text box as the
        /// user types.
        /// </summary>
        public string NewTag
        {
            get { return _newTag; }
            set
            {
                _newTag = value;
                RaisePropertyChanged(nameof(NewTag));
                AddTagCommand.RaiseCanExecuteChanged();
            }
        }

        public ObservableCollection<string> Tags
        {
            get { return _tags; }
            set
            {
                _tags = value;
                RaisePropertyChanged(nameof(Tags));
            }
        }

        /// <summary>
        /// Appends the text exactly as typed, so duplicates are allowed. Clearing NewTag afterwards
        /// disables the command again through CanAddTag.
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
        /// Removes the first entry equal to the given text. A tag that is not in the list leaves
        /// the collection unchanged.
        /// </summary>
        public void DeleteTag(string tag)
        {
            Tags.Remove(tag);
        }

        private string _methodName;
        public string MethodName
        {
            get { return _methodName; }
            set
            {
                // Names longer than MaxMethodNameLength keep only their first characters, and
                // characters that are illegal in file names are then stripped, so the stored name
                // can end up shorter than the limit. The incoming value must not be null because
                // its Length is read.
                var name = value.Length > MethodNameDialogViewModelBase.MaxMethodNameLength ? value.Substring(0, MethodNameDialogViewModelBase.MaxMethodNameLength) : value;
                _methodName = FilePathSanitizer.RemoveIllegalCharFromFileName(name);

                // MethodNameSet becomes true only when something other than whitespace remains
                // after sanitizing.
                MethodNameSet = !string.IsNullOrEmpty(_methodName?.Trim());

                // MethodName is required parameter for the method to be considered valid.
                ValidateMethod();
                // The notification is raised after sanitizing and validation, so the view shows
                // the stored name, which can differ from the text that was typed.
                RaisePropertyChanged(nameof(MethodName));
            }
        }

        private bool _methodNameSet;
        public bool MethodNameSet
        {
            get { return _methodNameSet; }
            set { SetProperty(ref _methodNameSet, value); }
        }

        private string _methodDescription;
        public string MethodDescription
        {
            get { return _methodDescription; }
            set
            {
                // SetProperty returns true only on a real change, so assigning the same
                // description again does not revalidate.
                if (SetProperty(ref _methodDescription, value))
                {
                    // MethodDescription is required parameter for the method to be considered valid.
                    ValidateMethod();
                }
            }
        }

        /// <summary>
        /// The initial field values match the Ultraviolet preset of 190–350 nm and the default
        /// analysis wavelength of 340.
        /// </summary>
        private double _measurementStartWavelength = 190;
        private double _measurementEndWavelength = 350;
        private double _analysisWavelength = 340;
        private string _resultName = "Concentration";

        /// <summary>
        /// Filled by SetUnitsValues in the order UV, Visible, UV-Vis, Custom.
        /// SelectedMeasurementRangeIndex casts the chosen position straight to
        /// MeasurementRangeEnum, so the list positions must follow the enum order.
        /// </summary>
        private ObservableCollection<string> _measurementRangeValues = new ObservableCollection<string>();
        public ObservableCollection<string> MeasurementRangeValues
        {
            get => _measurementRangeValues;
            set => SetProperty(ref _measurementRangeValues, value);
        }

        private int _selectedMeasurementRangeIndex;
        public int SelectedMeasurementRangeIndex
        {
            get { return _selectedMeasurementRangeIndex; }
            set
            {
                // The range field is written directly, and then all four flags are set so that
                // exactly one is true. The setter of the flag that becomes true applies its preset
                // and validates; for Visible, that sets 350–850. Any value that is not one of the
                // three named ranges selects Custom and keeps the wavelengths as entered.
                if (SetProperty(ref _selectedMeasurementRangeIndex, value))
                {
                    _measurementRange = (MeasurementRangeEnum)_selectedMeasurementRangeIndex;
                    switch (_measurementRange)
                    {
                        case MeasurementRangeEnum.Ultraviolet:
                            UvRangeSelected = true;
                            UvVisRangeSelected = false;
                            VisRangeSelected = false;
                            CustomRangeSelected = false;
                            RaisePropertyChanged(nameof(UvRangeSelected));
                            break;
                        case MeasurementRangeEnum.UltravioletVisible:
                            UvRangeSelected = false;
                            UvVisRangeSelected = true;
                            VisRangeSelected = false;
                            CustomRangeSelected = false;
                            RaisePropertyChanged(nameof(UvVisRangeSelected));
                            break;
                        case MeasurementRangeEnum.Visible:
                            UvRangeSelected = false;
                            UvVisRangeSelected = false;
                            VisRangeSelected = true;
                            CustomRangeSelected = false;
                            RaisePropertyChanged(nameof(VisRangeSelected));
                            break;
                        default:
                            UvRangeSelected = false;
                            UvVisRangeSelected = false;
                            VisRangeSelected = false;
                            CustomRangeSelected = true;
                            RaisePropertyChanged(nameof(CustomRangeSelected));
                            break;
                    }
                }
            }
        }

        private MeasurementRangeEnum _measurementRange;
        public MeasurementRangeEnum MeasurementRange
        {
            get { return _measurementRange; }
            set
            {
                // Only the flag for the new range is set to true here, and the others keep their
                // values. ResetToDefault and LoadMethodToEditor follow this setter with an
                // assignment to SelectedMeasurementRangeIndex, whose setter clears the other flags
                // when the index changes.
                if (SetProperty(ref _measurementRange, value))
                {
                    switch (_measurementRange)
                    {
                        case MeasurementRangeEnum.Ultraviolet:
                            UvRangeSelected = true;
                            RaisePropertyChanged(nameof(UvRangeSelected));
                            break;
                        case MeasurementRangeEnum.UltravioletVisible:
                            UvVisRangeSelected = true;
                            RaisePropertyChanged(nameof(UvVisRangeSelected));
                            break;
                        case MeasurementRangeEnum.Visible:
                            VisRangeSelected = true;
                            RaisePropertyChanged(nameof(VisRangeSelected));
                            break;
                        default:
                            CustomRangeSelected = true;
                            RaisePropertyChanged(nameof(CustomRangeSelected));
                            break;
                    }
                }
            }
        }

        private bool _uvRangeSelected;
        public bool UvRangeSelected
        {
            get => _uvRangeSelected;
            set
            {
                // The preset is reapplied each time the flag is set to true, even when it was
                // already true. The range field is written directly so that the MeasurementRange
                // setter is not re-entered. Setting the flag to false changes nothing else.
                SetProperty(ref _uvRangeSelected, value);
                if (_uvRangeSelected)
                {
                    _measurementRange = MeasurementRangeEnum.Ultraviolet;
                    MeasurementStartWavelength = 190;
                    MeasurementEndWavelength = 350;
                    ValidateMethod();
                }
            }
        }

        private bool _visRangeSelected;
        public bool VisRangeSelected
        {
            get => _visRangeSelected;
            set
            {
                // Same pattern as UvRangeSelected, with the Visible preset of 350–850 nm.
                SetProperty(ref _visRangeSelected, value);
                if (_visRangeSelected)
                {
                    _measurementRange = MeasurementRangeEnum.Visible;
                    MeasurementStartWavelength = 350;
                    MeasurementEndWavelength = 850;
                    ValidateMethod();
                }
            }
        }

        private bool _uvVisRangeSelected;
        public bool UvVisRangeSelected
        {
            get => _uvVisRangeSelected;
            set
            {
                // Same pattern as UvRangeSelected, with the combined preset of 190–850 nm.
                SetProperty(ref _uvVisRangeSelected, value);
                if (_uvVisRangeSelected)
                {
                    _measurementRange = MeasurementRangeEnum.UltravioletVisible;
                    MeasurementStartWavelength = 190;
                    MeasurementEndWavelength = 850;
                    ValidateMethod();
                }
            }
        }

        private bool _customRangeSelected;
        public bool CustomRangeSelected
        {
            get => _customRangeSelected;
            set
            {
                // Custom applies no preset and does not validate, so the current start and end
                // wavelengths stay in place for the user to edit.
                SetProperty(ref _customRangeSelected, value);
                if (_customRangeSelected)
                {
                    _measurementRange = MeasurementRangeEnum.Custom;
                }
            }
        }

        /// <summary>
        /// Becomes true once LoadMethodToEditor has loaded a stored method. CanSignMethod uses it
        /// so that only a loaded method can be signed.
        /// </summary>
        public bool IsEditableOperation { get; set; }

        public double MeasurementStartWavelength
        {
            get => _measurementStartWavelength;
            set
            {
                // Besides validation, the start and end wavelengths are passed as bounds to each
                // FormulaEditorViewModel that AddFormula or DisplayFormulaEditor creates.
                if (SetProperty(ref _measurementStartWavelength, value))
                {
                    // MeasurementStartWavelength is a required parameter for the method to be considered valid.
                    ValidateMethod();
                }
            }
        }
        public double MeasurementEndWavelength
        {
            get => _measurementEndWavelength;
            set
            {
                if (SetProperty(ref _measurementEndWavelength, value))
                {
                    // MeasurementEndWavelength is a required parameter for the method to be considered valid.
                    ValidateMethod();
                }
            }
        }
        public double AnalysisWavelength
        {
            get => _analysisWavelength;
            set
            {
                if (SetProperty(ref _analysisWavelength, value))
                {
                    // AnalysisWavelength is a required parameter for the method to be considered valid.
                    ValidateMethod();
                }
            }
        }
        public string ResultName
        {
            get => _resultName;
            set
            {
                if (SetProperty(ref _resultName, value))
                {
                    // ResultName is a required parameter for the method to be considered valid.
                    ValidateMethod();
                }
            }
        }

        #region AnalysisCorrection

        private AnalysisCorrectionEnum _analysisCorrection;
        public AnalysisCorrectionEnum AnalysisCorrection
        {
            get => _analysisCorrection;
            set
            {
                if (SetProperty(ref _analysisCorrection, value))
                {
                    // Each case sets the three radio flags so that exactly one is true. A flag
                    // setter that turns true writes _analysisCorrection directly rather than
                    // through this property, so the switch is not re-entered. The final
                    // ValidateMethod covers the combination of settings.
                    switch (_analysisCorrection)
                    {
                        case AnalysisCorrectionEnum.SinglePoint:
                            AnalysisCorrectionSinglePointSelected = true;
                            AnalysisCorrectionSlopingBaselineSelected = false;
                            AnalysisCorrectionNoneSelected = false;
                            break;
                        case AnalysisCorrectionEnum.SlopingBaseline:
                            AnalysisCorrectionSlopingBaselineSelected = true;
                            AnalysisCorrectionNoneSelected = false;
                            AnalysisCorrectionSinglePointSelected = false;
                            break;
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

        private bool _analysisCorrectionNoneSelected;
        public bool AnalysisCorrectionNoneSelected
        {
            get => _analysisCorrectionNoneSelected;
            set
            {
                // The setter acts only when the flag changes to true. A flag turning false leaves
                // the enum alone, so the correction is decided by whichever flag was last turned
                // on.
                if (SetProperty(ref _analysisCorrectionNoneSelected, value) && _analysisCorrectionNoneSelected)
                {
                    _analysisCorrection = AnalysisCorrectionEnum.None;
                    ValidateMethod();
                }
            }
        }

        private bool _analysisCorrectionSinglePointSelected;
        public bool AnalysisCorrectionSinglePointSelected
        {
            get => _analysisCorrectionSinglePointSelected;
            set
            {
                if (SetProperty(ref _analysisCorrectionSinglePointSelected, value) && _analysisCorrectionSinglePointSelected)
                {
                    _analysisCorrection = AnalysisCorrectionEnum.SinglePoint;
                    ValidateMethod();
                }
            }
        }

        private bool _analysisCorrectionSlopingBaselineSelected;
        public bool AnalysisCorrectionSlopingBaselineSelected
        {
            get => _analysisCorrectionSlopingBaselineSelected;
            set
            {
                if (SetProperty(ref _analysisCorrectionSlopingBaselineSelected, value) && _analysisCorrectionSlopingBaselineSelected)
                {
                    _analysisCorrection = AnalysisCorrectionEnum.SlopingBaseline;
                    ValidateMethod();
                }
            }
        }

        /// <summary>
        /// The single-point text starts empty and the two-point texts start null. Both parse to 0
        /// in the snapshot, because TryParse fails on null and on empty text.
        /// </summary>
        private string _analysisCorrectionWavelengthSingle = string.Empty;
        public string AnalysisCorrectionWavelengthSingle
        {
            get => _analysisCorrectionWavelengthSingle;
            set
            {
                if (SetProperty(ref _analysisCorrectionWavelengthSingle, value))
                {
                    double.TryParse(AnalysisCorrectionWavelengthSingle, out var dWavelength);
                    ValidateMethod();
                }
            }
        }

        private string _analysisCorrectionWavelengthOne;
        public string AnalysisCorrectionWavelengthOne
        {
            get => _analysisCorrectionWavelengthOne;
            set
            {
                if (SetProperty(ref _analysisCorrectionWavelengthOne, value))
                {
                    double.TryParse(AnalysisCorrectionWavelengthOne, out var dWavelength);
                    ValidateMethod();
                }
            }
        }

        private string _analysisCorrectionWavelengthTwo;
        public string AnalysisCorrectionWavelengthTwo
        {
            get => _analysisCorrectionWavelengthTwo;
            set
            {
                if (SetProperty(ref _analysisCorrectionWavelengthTwo, value))
                {
                    double.TryParse(AnalysisCorrectionWavelengthTwo, out var dWavelength);
                    ValidateMethod();
                }
            }
        }
        #endregion AnalysisCorrection

        #region UnitsSelection
        private ObservableCollection<string> _resultUnitsValues = new ObservableCollection<string>();
        private ObservableCollection<string> _userFactorUnitsValues = new ObservableCollection<string>();
        private ObservableCollection<string> _extCoeffUnitsValues = new ObservableCollection<string>();

        /// <summary>
        /// All lists are cleared before they are refilled, so calling this again through
        /// ResetToDefault does not duplicate entries. The result-unit list is built in enum order,
        /// because the index setters cast positions straight to CustomMethodUnitsEnum.
        /// </summary>
        private void SetUnitsValues()
        {
            _resultUnitsValues.Clear();
            _userFactorUnitsValues.Clear();
            _extCoeffUnitsValues.Clear();
            _molecularWeightUnitsValues.Clear();

            _measurementRangeValues.Clear();
            _measurementRangeValues.Add(Pegasus.Client.Core.Resources.Localization.Strings.strUvRange);
            _measurementRangeValues.Add(Pegasus.Client.Core.Resources.Localization.Strings.strVisibleRange);
            _measurementRangeValues.Add(Pegasus.Client.Core.Resources.Localization.Strings.strUvVisRange);
            _measurementRangeValues.Add(Pegasus.Client.Core.Resources.Localization.Strings.strCustomRange);

            // Molarity based units
            _resultUnitsValues.Add("M");
            _resultUnitsValues.Add("moles/l");
            _resultUnitsValues.Add("mM");
            _resultUnitsValues.Add("μM");
            _resultUnitsValues.Add("pmole/μl");
            _resultUnitsValues.Add("nM");

            // Weight based units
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

            // The user-factor and extinction-coefficient lists are copied from the result units,
            // so the same index means the same unit in all three combo boxes.
            foreach (var item in _resultUnitsValues)
            {
                _userFactorUnitsValues.Add(item);
            }

            foreach (var item in _resultUnitsValues)
            {
                _extCoeffUnitsValues.Add(item);
            }

            // The positions of these labels are cast to MoleWeightUnitsEnum, so their order must
            // follow that enum.
            _molecularWeightUnitsValues.Add("Atomic mass units (amu)");
            _molecularWeightUnitsValues.Add("Daltons (Da)");
            _molecularWeightUnitsValues.Add("kiloDaltons (kDa)");
        }

        private CustomMethodUnitsEnum _resultUnits = CustomMethodUnitsEnum.ng_µl;
        private int _selectedResultUnitsIndex = (int)CustomMethodUnitsEnum.ng_µl;
        public ObservableCollection<string> ResultUnitsValues
        {
            get => _resultUnitsValues;
            set => SetProperty(ref _resultUnitsValues, value);
        }
        public CustomMethodUnitsEnum ResultUnits
        {
            get => _resultUnits;
            set
            {
                // MolecularWeightRequired is recomputed from all four current inputs. Its own
                // setter revalidates only when the flag changes, and ValidateMethod then runs
                // again for the new units.
                if (SetProperty(ref _resultUnits, value))
                {
                    // MolecularWeightRequired is recomputed here through MethodValidation.
                    MolecularWeightRequired = MethodValidation.IsMolecularWeightRequired(_resultUnits, _extCoeffUnits, _userFactorUnits, _useExtCoeff);
                    ValidateMethod();
                }
            }
        }
        public int SelectedResultUnitsIndex
        {
            get => _selectedResultUnitsIndex;
            set
            {
                if (SetProperty(ref _selectedResultUnitsIndex, value))
                {
                    // The enum field is written directly and ResultUnits is raised afterwards, so
                    // controls bound to either the index or the enum update.
                    _resultUnits = (CustomMethodUnitsEnum)_selectedResultUnitsIndex;
                    MolecularWeightRequired = MethodValidation.IsMolecularWeightRequired(_resultUnits, _extCoeffUnits, _userFactorUnits, _useExtCoeff);
                    ValidateMethod();
                    RaisePropertyChanged(nameof(ResultUnits));
                }
            }
        }

        private CustomMethodUnitsEnum _userFactorUnits = CustomMethodUnitsEnum.ng_µl;
        private int _selectedUserFactorUnitsIndex = (int)CustomMethodUnitsEnum.ng_µl;
        public ObservableCollection<string> UserFactorUnitsValues
        {
            get => _userFactorUnitsValues;
            set => SetProperty(ref _userFactorUnitsValues, value);
        }
        public CustomMethodUnitsEnum UserFactorUnits
        {
            get => _userFactorUnits;
            set
            {
                if (SetProperty(ref _userFactorUnits, value))
                {
                    MolecularWeightRequired = MethodValidation.IsMolecularWeightRequired(_resultUnits, _extCoeffUnits, _userFactorUnits, _useExtCoeff);
                    ValidateMethod();
                }
            }
        }
        public int SelectedUserFactorUnitsIndex
        {
            get => _selectedUserFactorUnitsIndex;
            set
            {
                if (SetProperty(ref _selectedUserFactorUnitsIndex, value))
                {
                    // Same pattern as the result-unit index: the index is cast to the enum, and
                    // the molecular-weight requirement and validation are recomputed.
                    _userFactorUnits = (CustomMethodUnitsEnum)_selectedUserFactorUnitsIndex;
                    MolecularWeightRequired = MethodValidation.IsMolecularWeightRequired(_resultUnits, _extCoeffUnits, _userFactorUnits, _useExtCoeff);
                    ValidateMethod();
                }
            }
        }

        private CustomMethodUnitsEnum _extCoeffUnits = CustomMethodUnitsEnum.ng_µl;
        private int _selectedExtCoeffUnitsIndex = (int)CustomMethodUnitsEnum.ng_µl;
        public ObservableCollection<string> ExtCoeffUnitsValues
        {
            get => _extCoeffUnitsValues;
            set => SetProperty(ref _extCoeffUnitsValues, value);
        }
        public CustomMethodUnitsEnum ExtCoeffUnits
        {
            get => _extCoeffUnits;
            set
            {
                if (SetProperty(ref _extCoeffUnits, value))
                {
                    MolecularWeightRequired = MethodValidation.IsMolecularWeightRequired(_resultUnits, _extCoeffUnits, _userFactorUnits, _useExtCoeff);
                    ValidateMethod();
                }
            }
        }
        public int SelectedExtCoeffUnitsIndex
        {
            get => _selectedExtCoeffUnitsIndex;
            set
            {
                if (SetProperty(ref _selectedExtCoeffUnitsIndex, value))
                {
                    // Same pattern for the extinction-coefficient units. This unit only affects
                    // MolecularWeightRequired while UseExtCoeff is true.
                    _extCoeffUnits = (CustomMethodUnitsEnum)_selectedExtCoeffUnitsIndex;
                    MolecularWeightRequired = MethodValidation.IsMolecularWeightRequired(_resultUnits, _extCoeffUnits, _userFactorUnits, _useExtCoeff);
                    ValidateMethod();
                }
            }
        }

        private ObservableCollection<string> _molecularWeightUnitsValues = new ObservableCollection<string>();
        public ObservableCollection<string> MolecularWeightUnitsValues
        {
            get => _molecularWeightUnitsValues;
            set => SetProperty(ref _molecularWeightUnitsValues, value);
        }

        private MoleWeightUnitsEnum _molecularWeightUnits;
        public MoleWeightUnitsEnum MolecularWeightUnits
        {
            get => _molecularWeightUnits;
            set
            {
                if (SetProperty(ref _molecularWeightUnits, value))
                {
                    ValidateMethod();
                }
            }
        }
        private int _selectedMolecularWeightUnitsIndex;
        public int SelectedMolecularWeightUnitsIndex
        {
            get { return _selectedMolecularWeightUnitsIndex; }
            set
            {
                if (SetProperty(ref _selectedMolecularWeightUnitsIndex, value))
                {
                    // Changing the unit does not rescale the number typed in MolecularWeight. The
                    // ×1000 conversion for kDa happens only when the snapshot is taken.
                    _molecularWeightUnits = (MoleWeightUnitsEnum)_selectedMolecularWeightUnitsIndex;
                    ValidateMethod();
                }
            }
        }
        #endregion UnitsSelection

        private bool _autoPathlength;
        public bool AutoPathlength
        {
            get => _autoPathlength;
            set
            {
                if (SetProperty(ref _autoPathlength, value))
                {
                    ValidateMethod();
                }
            }
        }

        private bool _baselineCorrection;
        public bool BaselineCorrection
        {
            get => _baselineCorrection;
            set
            {
                if (SetProperty(ref _baselineCorrection, value))
                {
                    ValidateMethod();
                }
            }
        }

        private string _baselineWavelength;
        public string BaselineWavelength
        {
            get => _baselineWavelength;
            set
            {
                if (SetProperty(ref _baselineWavelength, value))
                {
                    double.TryParse(BaselineWavelength, out var dWavelength);
                    ValidateMethod();
                }
            }
        }

        private bool _useUserFactor;
        public bool UseUserFactor
        {
            get { return _useUserFactor; }
            set
            {
                // Setting this flag alone leaves UseExtCoeff unchanged. The two are kept opposite
                // from the UseExtCoeff side.
                if (SetProperty(ref _useUserFactor, value))
                {
                    ValidateMethod();
                }
            }
        }

        private bool _useExtCoeff;
        public bool UseExtCoeff
        {
            get => _useExtCoeff;
            set
            {
                if (SetProperty(ref _useExtCoeff, value))
                {
                    // UseUserFactor is kept as the inverse through its field, with an explicit
                    // notification. The molecular-weight requirement is recomputed because the
                    // unit in use switches between the extinction-coefficient unit and the
                    // user-factor unit.
                    _useUserFactor = !_useExtCoeff;
                    RaisePropertyChanged(nameof(UseUserFactor));
                    MolecularWeightRequired = MethodValidation.IsMolecularWeightRequired(_resultUnits, _extCoeffUnits, _userFactorUnits, _useExtCoeff);
                    ValidateMethod();
                }
            }
        }

        private string _userFactor = "10";
        public string UserFactor
        {
            get => _userFactor;
            set
            {
                if (SetProperty(ref _userFactor, value))
                {
                    ValidateMethod();
                }
            }
        }

        private string _extCoeff;
        public string ExtCoeff
        {
            get => _extCoeff;
            set
            {
                if (SetProperty(ref _extCoeff, value))
                {
                    ValidateMethod();
                }
            }
        }

        private string _molecularWeight;
        public string MolecularWeight
        {
            get => _molecularWeight;
            set
            {
                if (SetProperty(ref _molecularWeight, value))
                {
                    ValidateMethod();
                }
            }
        }

        private bool _molecularWeightRequired;
        public bool MolecularWeightRequired
        {
            get => _molecularWeightRequired;
            set
            {
                // The unit setters compute this flag, and validation reruns only when it actually
                // flips.
                if (SetProperty(ref _molecularWeightRequired, value))
                {
                    ValidateMethod();
                }
            }
        }

        public void DisplayInfo(string info)
        {
            // A fresh dialog view model is created for each request, and executing its command
            // shows the given text.
            var dialog = new DisplayInfoTextDialogViewModel();
            dialog.TextToDisplay = info;
            dialog.DisplayInfoTextDialogCommand.Execute();
        }

        private EquationInfo _selectedEquation;
        public EquationInfo SelectedEquation
        {
            get => _selectedEquation;
            set
            {
                // Edit and Delete are enabled only while an equation is selected, so both are
                // re-queried on every selection change, including the reset to null.
                SetProperty(ref _selectedEquation, value);
                EditFormulaCommand.RaiseCanExecuteChanged();
                DeleteFormulaCommand.RaiseCanExecuteChanged();
            }
        }

        private bool _equationSelected;
        public bool EquationSelected
        {
            get => _equationSelected;
            set => SetProperty(ref _equationSelected, value);
        }

        private ObservableCollection<EquationInfo> _customEquations = new ObservableCollection<EquationInfo>();
        public ObservableCollection<EquationInfo> CustomEquations
        {
            get => _customEquations;
            set => SetProperty(ref _customEquations, value);
        }

        private void DisplayFormulaEditor()
        {
            if (SelectedEquation == null)
            {
                return;
            }

            // The editor opens prefilled with the selected equation and bounded by the current
            // measurement wavelengths.
            var editor = new FormulaEditorDialog(new FormulaEditorViewModel(MeasurementStartWavelength, MeasurementEndWavelength) { EquationName = SelectedEquation.EquationName, EquationText = SelectedEquation.Equation, EquationUnits = SelectedEquation.Units });
            editor.ShowDialog();
            // Changes are applied only when the dialog returns an explicit true. A null or false
            // result leaves the equation as it was.
            if (!(editor.DialogResult.HasValue && (bool)editor.DialogResult))
            {
                return;
            }

            EditFormula(editor.EquationNameTextBox.Text, editor.EquationTextBox.Text, editor.EquationUnitsTextBox.Text);
        }

        private void EditFormula(string newName, string newEquation, string newUnit)
        {
            if (SelectedEquation == null)
            {
                return;
            }

            int index = _customEquations.IndexOf(SelectedEquation);
            var newEquationObject = new EquationInfo();
            newEquationObject.EquationName = newName;
            newEquationObject.Equation = newEquation;
            newEquationObject.Units = newUnit;
            // A new object replaces the entry at the same index, so the ObservableCollection
            // raises a replace notification and the list shows the edited values in place.
            _customEquations[index] = newEquationObject;

            ValidateMethod();
            RaisePropertyChanged(nameof(CustomEquations));
        }

        private void DeleteFormula()
        {
            if (SelectedEquation == null)
            {
                return;
            }
         
            _customEquations.Remove(SelectedEquation);
            // Clearing the selection runs the SelectedEquation setter, which disables Edit and
            // Delete until another equation is chosen.
            SelectedEquation = null;
            ValidateMethod();
            RaisePropertyChanged(nameof(CustomEquations));
        }

        /// <summary>
        /// Appends without checking the limit; AddFormula and AddPredefinedFormula call
        /// AllowAddMoreFormula first. Each call revalidates, so adding three predefined formulas
        /// runs validation three times.
        /// </summary>
        public void AddEquation(string name, string equation, string units)
        {
            var newFormula = new EquationInfo
            {
                EquationName = name,
                Equation = equation,
                Units = units
            };

            _customEquations.Add(newFormula);
            ValidateMethod();
            RaisePropertyChanged(nameof(CustomEquations));
        }

        private void AddFormula()
        {
            if (!AllowAddMoreFormula()) return;

            // The editor receives the current start and end wavelengths, so a new formula is
            // written against the range chosen on the form.
            FormulaEditorDialog editor = new FormulaEditorDialog(new FormulaEditorViewModel(MeasurementStartWavelength, MeasurementEndWavelength));

            editor.ShowDialog();

            if (editor.DialogResult.HasValue)
            {
                if (editor.DialogResult.Value)
                {
                    AddEquation(editor.EquationNameTextBox.Text, editor.EquationTextBox.Text, editor.EquationUnitsTextBox.Text);
                }
            }
        }

        private void AddPredefinedFormula()
        {
            if (!AllowAddMoreFormula()) return;

            PredefinedFormulaDialog formulaWindow = new PredefinedFormulaDialog();
            formulaWindow.ShowDialog();

            if (formulaWindow.DialogResult.HasValue)
            {
                if (formulaWindow.DialogResult.Value)
                {
                    // The count limit is checked only before the dialog opens. Each selected
                    // formula is then added through AddEquation without a further check.
                    var items = formulaWindow.SelectedFormulaList();
                    if (items != null && items.Count > 0)
                    {
                        foreach (var item in items)
                        {
                            AddEquation(item.EquationName, item.Equation, item.Units);
                        }
                    }
                }
            }
        }

        private bool AllowAddMoreFormula()
        {
            // Arbitrary limit of 20 formula to prevent chaos
            if (CustomEquations.Count >= 20)
            {
                MessageBoxWPF.Show(Pegasus.Client.Core.Resources.Localization.Strings.AddFormulaMaximumWarning,
                    Pegasus.Client.Core.Resources.Localization.Strings.Warning, MessageBoxButton.OK, MessageBoxWPF.MessageBoxIcon.Warning, false);
                return false;
            }

            return true;
        }

        private void SaveMethod()
        {
            // The stored record wraps the snapshot with the current time, the logged-on user name
            // and a copy of the tags.
            var methodObject = SaveViewModelToMethodInfoObject();

            var customMethodData = new CustomMethodData()
            {
                Method = methodObject,
                CreationDate = DateTime.Now,
                Author = System.Environment.UserName,
                Tags = new List<string>(Tags),
            };


            // The name is kept in a field because the save result arrives later through an event,
            // and the audit and signing messages need the saved name.
            curMethodName = customMethodData.Method.MethodName;
                      
            // The handler is subscribed before the request is sent, so a reply published while the
            // call runs is not missed. Handle removes the subscription in its finally block, which
            // makes it one-shot for each save.
            _eventAggregator.GetEvent<PubSubEvent<IAddOrUpdateCustomMethodEvent>>().Subscribe(Handle);

            DataEngineClient.AddOrUpdateCustomMethod(customMethodData);
        }

        /// <summary>
        /// Process AddOrUpdateCustomMethod event
        /// </summary>
        /// <param name="message"></param>
        private void Handle(IAddOrUpdateCustomMethodEvent message)
        {
            // On success, the UI work is queued to the UI thread: it stores the saved method's id,
            // writes the audit entry, and then either starts signing or navigates back. A failed
            // save does nothing except remove the subscription.
            try
            {
                if (message.IsSucceeded)
                {
                    Extensions.RunOnUI(() =>
                    {
                        methodId = message.MethodId;
                       
                        RefreshUIAfterUpdateData();

                        // The policy value comes from the security service. Signing is forced only
                        // when security is enabled and this policy is true; in every other case
                        // the view returns to CustomSetup.
                        bool forceSignCustomMethod = GlobalSettings.SecurityService.GetBooleanPolicyValue("options ForceSignCustomMethod");

                        if (!GlobalSettings.HasNoSecurity & forceSignCustomMethod)
                        {
                            ShowSignDialogAndReturn();
                        }
                        else
                        {
                            ShowCustomView();
                        }
                    });
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                _eventAggregator.GetEvent<PubSubEvent<IAddOrUpdateCustomMethodEvent>>().Unsubscribe(Handle);
            }
        }

        private void RefreshUIAfterUpdateData()
        {
            // Writes a DataModification audit entry whose text depends on EditingExistingMethod.
            // Saving an edit of "DNA" records that the custom method "DNA" was modified, while a
            // new method records that it was created.
            var uiMessage = string.Empty;
            var auditMessage = string.Empty;

            if (EditingExistingMethod)
            {
                uiMessage = "Custom method \"" + curMethodName + "\" was modified.";
                auditMessage = "Custom method \"" + curMethodName + "\" was modified.";
            }
            else
            {
                uiMessage = "Custom method named \"" + curMethodName + "\" was created.";
                auditMessage = "Custom method named \"" + curMethodName + "\" was created.";
            }

            var auditDetail = new List<string> { uiMessage,
                                                 string.Empty,
                                                 uiMessage
                                               };

            GlobalSettings.SecurityService.AddAuditEvent(AuditEventId.DataModification, AuditEventCategory.DataManagement, AuditEventSeverity.Informational, auditDetail, auditMessage, default, string.Empty);
        }

        private void ShowSignDialogAndReturn()
        {
            // The sign dialog receives no parameters. Its outcome comes back in
            // SignDialogCallback, which reads the method id and name from the shared fields.
            var parameters = new DialogParameters();

            _dialogService.ShowSignDialog(parameters, SignDialogCallback);
        }

        private void SignDialogCallback(IDialogResult result)
        {
            bool bIsSigned = false;
            // Signing proceeds only when the dialog reports a true "VerifyResult". The reason and
            // user name come from its parameters. A cancel is audited, and any other result is
            // ignored.
            if (result.Parameters.TryGetValue("VerifyResult", out bIsSigned) && bIsSigned)
            {
                string Reason = string.Empty;
                string UserName = string.Empty;

                result.Parameters.TryGetValue("ReasonString", out Reason);
                result.Parameters.TryGetValue("Username", out UserName);

                SignData(methodId, UserName, Reason);
            }
            else if (result.Result == ButtonResult.Cancel)
            {
                string message = "The signature for custom method " + "\"" + curMethodName + "\" is cancelled.";
                List<string> auditDetail = new List<string> { message, "", "" };
                Pegasus.Client.Core.Infrastructure.GlobalSettings.SecurityService.AddAuditEvent(AuditEventId.DataModification, AuditEventCategory.SecurityConfiguration, AuditEventSeverity.Informational, auditDetail, "", Guid.NewGuid(), "Signature");
            }
        }

        private void SignData(Guid MethodId, string Signer, string Reason)
        {
            // The same subscribe-first, one-shot pattern as SaveMethod. The
            // ICustomMethodSignedEvent overload of Handle is the one chosen here.
            _eventAggregator.GetEvent<PubSubEvent<ICustomMethodSignedEvent>>().Subscribe(Handle);
            SignatureEngineClient.SignCustomMethod(MethodId, Signer, Reason);
        }

        private void Handle(ICustomMethodSignedEvent message)
        {
            try
            {
                // If the record was saved and signed okay, show a message box indicating so
                if (message.IsSucceeded)
                {
                    // A successful signature shows a notification with the method name and
                    // navigates back. The audit entry below is written right after this UI work is
                    // queued.
                    Extensions.RunOnUI(() =>
                    {
                        _dialogService.ShowNotification(Pegasus.Client.Core.Resources.Localization.Strings.VerifySignedMethod, Pegasus.Client.Core.Resources.Localization.Strings.SuccessfullySignedMethod + curMethodName, null);
                        
                        ShowCustomView();
                    });

                    var auditEventMessage = "Custom method \"" + curMethodName + "\" was signed.";
                    var auditDetail = new List<string> { auditEventMessage, message.Reason, "" };
                    Pegasus.Client.Core.Infrastructure.GlobalSettings.SecurityService.AddAuditEvent(AuditEventId.CustomMethodSigned, AuditEventCategory.SecurityConfiguration, AuditEventSeverity.Informational, auditDetail, "", Guid.NewGuid(), "Signature");
                }
            }
            catch (Exception)
            {
                // If anything in the success path throws, a SigningFailure audit entry is written
                // with the reason from the event. A signature that simply did not succeed writes
                // nothing and only unsubscribes.
                var auditEventMessage = "Custom method " + curMethodName + ".";
                var auditDetail = new List<string> { auditEventMessage, message.Reason, "" };
                Pegasus.Client.Core.Infrastructure.GlobalSettings.SecurityService.AddAuditEvent(AuditEventId.SigningFailure, AuditEventCategory.SecurityConfiguration, AuditEventSeverity.Informational, auditDetail, "", Guid.NewGuid(), "Signature");
            }
            finally
            {
                _eventAggregator.GetEvent<PubSubEvent<ICustomMethodSignedEvent>>().Unsubscribe(Handle);
            }
        }

        /// <summary>
        /// These fields are shared by the save and signing steps. SaveMethod and SignMethod set the
        /// name. The id comes from the save reply or from SignMethod, and the sign callback and
        /// handler read both.
        /// </summary>
        Guid methodId;
        string curMethodName;

        public void SignMethod()
        {
            // Signs the method as it was loaded, by its group id, without saving the form first.
            // Edits made since loading are not part of what gets signed.
            methodId = MethodGroupDataId;
            curMethodName = MethodName;

            ShowSignDialogAndReturn();
        }
        public bool CanSaveCommand()
        {
            return IsValid;
        }

        public bool CanSignMethod()
        {
            // Signing needs security to be enabled and a method that was loaded through
            // LoadMethodToEditor.
            return !GlobalSettings.HasNoSecurity && IsEditableOperation;
        }

        private bool CanDeleteFormula()
        {
            return SelectedEquation != null;
        }

        private bool CanEditFormula()
        {
            return SelectedEquation != null;
        }

        /// <summary>
        /// Check to make sure the the method does not exist in the Dictionary, methodGuid -> methodName
        /// 
        /// get all methodNames, check to make sure methodName not in the list
        /// </summary>
        private bool CheckUniqueMethodName(string methodGroupDataId, string methodName)
        {
            // A new method may not reuse any existing name. An edited method may keep its own
            // name, so only entries with a different key count. With entries {A: "DNA", B: "RNA"},
            // editing A as "DNA" is unique, while editing A as "RNA" is not. Names are compared
            // exactly, so "dna" does not clash with "DNA".
            if (!EditingExistingMethod)
            {
                return ExistingMethodDic == null || ExistingMethodDic.Values.All(i => i != methodName);
            }
            else
            {
                return ExistingMethodDic == null || !ExistingMethodDic.Any(i => i.Value == methodName && i.Key != methodGroupDataId);
            }
        }

        private void SaveAsMethod()
        {
            var parameters = new DialogParameters();
            // The dialog receives the existing names so it can reject duplicates, and the current
            // name so it can offer a starting point.
            parameters.Add("MethodList", ExistingMethodDic.Values.ToList());
            parameters.Add("OriginalMethodName", MethodName);

            IDialogResult dialogResult = null;
            _dialogService.ShowMethodSaveAsDialog(parameters, result =>
            {
                dialogResult = result;
            });

            // The result is read as soon as the call returns, so this relies on the callback
            // having run by then, as it does with a modal dialog. Anything other than OK abandons
            // the Save As.
            if ((dialogResult?.Result != ButtonResult.OK))
            {
                return;
            }
            string newMethodName = string.Empty;
            dialogResult?.Parameters.TryGetValue("MethodName", out newMethodName);

            MethodName = newMethodName;

            // A new id makes the save create a separate method instead of overwriting the original
            // record.
            MethodGroupDataId = Guid.NewGuid();
            // The copy is a new method, and is audited as created.
            EditingExistingMethod = false;
            SaveMethod();
        }

        private void ShowCustomView(string parameter = "")
        {
            // The parameter exists only so this method fits the header's DelegateCommand<string>
            // GoBackCommand; its value is never read. CustomSetup receives this method's id as a
            // string.
            NavigationParameters navigationParameters = new NavigationParameters();
            navigationParameters.Add("methodID", MethodGroupDataId.ToString());
            _regionManager?.RequestNavigate("ContentRegion", "CustomSetup", navigationParameters);
        }

        public void LoadMethodToEditor(CustomMethodParametersInfo methodInfo, List<string> tags)
        {
            // Runs on the application dispatcher, so every property change and collection change
            // made while loading happens on the UI thread that owns the bindings.
            Application.Current.Dispatcher.Invoke(() =>
            {
                //Clear the selections before loading a method
                ResetToDefault();

                // The id is set before the name, so the uniqueness check run by the MethodName
                // setter already excludes this method's own entry when editing.
                MethodGroupDataId = methodInfo.MethodGroupDataId;
                IsEditableOperation = true;
                SignCommand.RaiseCanExecuteChanged();
                MethodName = methodInfo.MethodName;
                MethodDescription = methodInfo.MethodDescription;

                // A null tag list keeps the tags that are already shown, because ResetToDefault
                // does not clear them.
                if (tags != null)
                    Tags = new ObservableCollection<string>(tags);

                AnalysisWavelength = methodInfo.AnalysisWavelength;
                ResultName = methodInfo.ResultName;
                ResultUnits = methodInfo.ResultUnits;
                SelectedResultUnitsIndex = (int)ResultUnits;
                AnalysisCorrection = methodInfo.AnalysisCorrection;

                AnalysisCorrectionWavelengthSingle = "";
                // Stored values of 0 or below are shown as empty boxes, matching the snapshot,
                // which turns an empty box into 0.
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

                // The extinction-coefficient choice is restored before the unit fields. Each unit
                // setter then recomputes the molecular-weight requirement with the correct factor
                // in use.
                UseExtCoeff = methodInfo.UseExtCoeff;

                UserFactor = "";
                if (methodInfo.UserFactor > 0)
                {
                    UserFactor = methodInfo.UserFactor.ToString(CultureInfo.CurrentCulture);
                }
                UserFactorUnits = methodInfo.UserFactorUnits;
                SelectedUserFactorUnitsIndex = (int)UserFactorUnits;

                ExtCoeff = "";
                if (methodInfo.ExtCoeff > 0)
                {
                    ExtCoeff = methodInfo.ExtCoeff.ToString(CultureInfo.CurrentCulture);
                }
                ExtCoeffUnits = methodInfo.ExtCoeffUnits;
                SelectedExtCoeffUnitsIndex = (int)ExtCoeffUnits;

                MolecularWeight = "";
                // The units are restored before the weight text, so the kDa check below can read
                // them. A stored 66000 in kDa is first written as "66000" and then replaced by
                // "66". A stored 0 in kDa shows as "0" rather than empty.
                MolecularWeightUnits = methodInfo.MolecularWeightUnits;
                SelectedMolecularWeightUnitsIndex = (int)MolecularWeightUnits;
                if (methodInfo.MolecularWeight > 0)
                {
                    MolecularWeight = methodInfo.MolecularWeight.ToString(CultureInfo.CurrentCulture);
                }
                if (MolecularWeightUnits == MoleWeightUnitsEnum.KDa)
                {
                    MolecularWeight = (methodInfo.MolecularWeight / 1000).ToString(CultureInfo.CurrentCulture);
                }

                // The range and its index are restored first, and the flag setters apply their
                // presets. The stored start and end wavelengths are assigned afterwards, so the
                // saved values win, including those of a custom range.
                MeasurementRange = methodInfo.MeasurementRange;
                SelectedMeasurementRangeIndex = (int)MeasurementRange;
                MeasurementStartWavelength = methodInfo.MeasurementStartWavelength;
                MeasurementEndWavelength = methodInfo.MeasurementEndWavelength;

                // The stored equations are added directly to the collection, bypassing
                // AddEquation, so the 20-formula limit does not apply to a loaded method and
                // validation runs once below instead of once per item.
                _customEquations.Clear();
                if (methodInfo.FormulaList != null && methodInfo.FormulaList.Count > 0)
                {
                    foreach (var item in methodInfo.FormulaList)
                    {
                        _customEquations.Add(item);
                    }
                }

                // Validate the Method after load it, thus error is immediately displayed if there is a problem.
                ValidateMethod();
            });
        }

        #region INavigationAware

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // Expects a "method" entry of type CustomMethodParametersInfo and an optional "tags"
            // list. LoadMethodToEditor reads properties of the method right away, so the "method"
            // entry has to be present.
            var navigationParameters = navigationContext.Parameters;

            CustomMethodParametersInfo methodInfo;
            navigationParameters.TryGetValue("method", out methodInfo);
            List<string> tags;
            navigationParameters.TryGetValue("tags", out tags);

            LoadMethodToEditor(methodInfo, tags);
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // Always returning true tells Prism to reuse this instance for every navigation to the
            // view. OnNavigatedTo then reloads the form with the new parameters.
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            // no operation
        }

        #endregion INavigationAware
    }
}
