/*
 * Backs the custom method setup screen. It lists the custom methods returned by the data engine
 * and turns the selected method's parameters into display strings. It also drives the create,
 * edit, run, delete, import, export, sign and verify actions. Most actions are asynchronous: a
 * handler is subscribed on the event aggregator just before a data-engine or signature-engine
 * request, and the handler usually unsubscribes itself when the reply arrives. The _signContext
 * dictionary carries the method, operation, signer and signatures between these steps. Exported
 * .method files are line-based text with a salted SHA-256 hash, and import checks that hash again
 * before saving to the database.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Microsoft.Win32;
using NanoDropOne.Client.Core.Domain.Importer;
using NanoDropOne.Client.Core.Domain.Importer.Model;
using NanoDropOne.Clients.Core.Interfaces.Security;
using NServiceKit.Text;
using SecurityInterfaces;
using CommonServiceLocator;
using DataStorage.SharedObjects;
using Pegasus.Client.Core.CommonUI.Dialogs;
using MessageBox = Pegasus.Client.Core.Infrastructure.Services.MessageBoxWPF;
using Pegasus.Client.Core.CommonUI.Header;
using Pegasus.Client.Core.CommonUI.PlotHelper;
using Pegasus.Client.Core.Domain.DataShuffle;
using Pegasus.Client.Core.Infrastructure;
using Pegasus.Client.Core.Infrastructure.Events;
using Pegasus.Client.Core.Infrastructure.Services;
using Pegasus.Client.Core.Messaging;
using Pegasus.Client.Core.Resources.Localization;
using Pegasus.Common.Contracts.BaseDefinitions;
using Pegasus.Common.Contracts.DataEngine;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using Prism.Services.Dialogs;

namespace Pegasus.Client.Modules.CustomMethod
{
    /// <summary>
    /// Custom setup screen
    /// </summary>
    public class CustomSetupViewModel : BindableBase, INavigationAware
    {
        /// <summary>
        /// The signature context
        /// </summary>
        private Dictionary<string, object> _signContext = new Dictionary<string, object>
                                                              {
                                                                  { "MethodId", Guid.Empty },
                                                                  { "CustomMethod", null },
                                                                  { "IsMethodNameUpdated", false },
                                                                  { "Operation", string.Empty },
                                                                  { "Username", "" },
                                                                  { "ReasonString", "" },
                                                                  { "Signatures", null }
                                                              };

        /// <summary>
        /// The region manager
        /// </summary>
        private readonly IRegionManager _regionManager;

        /// <summary>
        /// The event aggregator
        /// </summary>
        private readonly IEventAggregator _eventAggregator;

        /// <summary>
        /// The common dialog service
        /// </summary>
        private readonly IDialogService _dialogService;

        /// <summary>
        /// Sorting options combobox
        /// </summary>
        public ComboBox SortingComboBox = new ComboBox();

        /// <summary>
        /// The loaded custom methods
        /// </summary>
        private ObservableCollection<CustomMethodData> _loadedCustomMethods;

        /// <summary>
        /// The selected method
        /// </summary>
        private CustomMethodData _selectedMethod;

        /// <summary>
        /// Id of the method to select after the next query reply. It is set from the methodID
        /// navigation parameter and compared in LoadCustomMethods and in the query handler. While
        /// it is Guid.Empty, the selection falls back to position 0 or to the alphabetically first
        /// method.
        /// </summary>
        private Guid _SelectedGuid = Guid.Empty;
        private ObservableCollection<EquationInfo> _customEquations = new ObservableCollection<EquationInfo>();
        private ObservableCollection<StandardDisplayInfo> _standardList = new ObservableCollection<StandardDisplayInfo>();
        private bool _isMethodListEmpty = true;
        /// <summary>
        /// Starts as "10", but LoadMethodParamsToTableDetails replaces it with an empty string or a
        /// formatted factor each time a method is selected.
        /// </summary>
        private string _userFactor = "10";
        private string _analysisWavelengthCorrectionTypeString = string.Empty;
        private string _analysisWavelengthCorrectionRange = string.Empty;

        private bool _standardTabVisibility = false;
        private bool _hasSecurity = false;
        private HeaderViewModel _headerViewModel;
        /// <summary>
        /// Index picked by SetSelectedMethodIndex after a query. It stays 0 when no loaded method
        /// has the wanted id, so the first loaded method is selected in that case.
        /// </summary>
        private int _selectedIndex = 0;
        /// <summary>
        /// Set only by ExportMethod before it asks for a signature verification. It tells
        /// Handle(ICustomMethodVerifiedEvent) to write a file instead of opening the signature log,
        /// and that handler resets it.
        /// </summary>
        private bool isExporting = false;
        private static readonly SemaphoreSlim SemaphoreSlim = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Gate for the query reply handler; replies that arrive while this is false are dropped.
        /// OnNavigatedTo sets it and OnNavigatedFrom clears it.
        /// </summary>
        private bool _viewIsActive = false;
        private bool _sortDescending;
        private ObservableCollection<string> _sortingOptions;
        private string _selectedSortingOption;
        private string _measurementRange;
        private string _measurementRangeType;
        private string _analysisWavelength;
        private string _extCoeff;
        private string _standardConcHeader;
        private string _strAnalysisEquation;
        private string _strAnalysisEquationName;
        private string _filterString;
        private string _tagList;
        private bool _hideStandardTable;
        private bool _useExtCoeff;
        private bool _useUserFactor;
        private string _resultUnits;
        private string _molecularWeight;
        private string _strCurveType;
        private string _strEqUnits;

        /// <summary>
        /// Initializes a new instance of the <see cref="CustomSetupViewModel" /> class.
        /// </summary>
        /// <param name="regionManager">The region manager.</param>
        /// <param name="securityService">The security service.</param>
        /// <param name="dataEngineClient">The data engine client.</param>
        /// <param name="eventAggregator">The event aggregator.</param>
        /// <param name="fileDialogService">The file dialog service.</param>
        /// <param name="dialogService">The dialog service.</param>
        /// <param name="dispatcherService">The dispatcher service.</param>
        /// <param name="instrumentConfigClient">The instrument config client.</param>
        /// <param name="signatureEngineClient">The signature engine client.</param>
        public CustomSetupViewModel(IRegionManager regionManager,
                              ISecurityService securityService,
                              IDataEngineClient dataEngineClient,
                              IEventAggregator eventAggregator,
                              IFileDialogService fileDialogService,
                              IDialogService dialogService,
                              IDispatcherService dispatcherService,
                              IInstrumentConfigClient instrumentConfigClient,
                              ISignatureEngineClient signatureEngineClient)
        {
            // Dependencies are stored before the subscription and commands below, because the
            // handlers and CanExecute checks use them.
            _regionManager = regionManager;

            DataEngineClient = dataEngineClient;
            SignatureEngineClient = signatureEngineClient;

            _eventAggregator = eventAggregator;
            _dialogService = dialogService;

            // register for response
            _eventAggregator.GetEvent<PubSubEvent<ICustomMethodQueryEvent>>().Subscribe(Handle);

            // Create and import need only the ManageCustomMethods right. Edit, delete, run, sign
            // and verify also need a selected method, and export needs a non-empty list. The
            // SelectedMethod setter re-raises CanExecute for all of them whenever the selection
            // changes.
            CreateNewFormulaMethodCommand = new DelegateCommand(CreateNewFormulaMethod, CanCreateMethods);
            CreateNewStandardsMethodCommand = new DelegateCommand(CreateNewStandardsMethod, CanCreateMethods);
            RefreshCommand = new DelegateCommand(RefreshMethods);

            ImportMethodCommand = new DelegateCommand(ImportMethod, CanCreateMethods);
            ExportMethodCommand = new DelegateCommand(ExportMethod, CanExportMethod);
            EditMethodCommand = new DelegateCommand(EditMethod, CanEditMethod);
            VerifyMethodCommand = new DelegateCommand(VerifyMethod, CanVerifyMethod);
            DeleteMethodCommand = new DelegateCommand(DeleteMethod, CanDeleteMethod);
            BackCommand = new DelegateCommand(NavigateBack);
            RunMethodCommand = new DelegateCommand(RunMethod, () => SelectedMethod != null);
            SignCommand = new DelegateCommand(SignMethod, CanSignMethod);

            // HasSecurity mirrors the global setting once, at construction time. CanSignMethod,
            // CanVerifyMethod and ExportMethod read GlobalSettings.HasNoSecurity directly instead.
            HasSecurity = !GlobalSettings.HasNoSecurity;

            // The sort choices are the localized labels for name, creation date and author. The
            // first one becomes the initial SelectedSortingOption below.
            SortingOptions = new ObservableCollection<string>(new List<string>
            {
                Strings.Name,
                Strings.CreationDate,
                Strings.strAuthor
                });

            // The bound collection is created on the UI dispatcher. It must exist before any query
            // reply, because LoadCustomMethods adds to it without a null check.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                LoadedCustomMethods = new ObservableCollection<CustomMethodData>();
            }));

            // Sends a query, but ViewIsActive is still false at this point.
            // Handle(ICustomMethodQueryEvent) therefore drops this reply, and the list is filled
            // by the query that OnNavigatedTo sends.
            RefreshMethods();
            SelectedSortingOption = SortingOptions[0];

            // Build header view model
            _headerViewModel = new HeaderViewModel(regionManager, securityService, eventAggregator, fileDialogService, dispatcherService, instrumentConfigClient);
        }
        /// <summary>
        ///  This property determines if current login user has management rights
        /// </summary>
        public bool AllowManagement => GlobalSettings.SecurityService.IsAccessAllowed("ManageCustomMethods");
        /// <summary>
        /// Gets the data engine client.
        /// </summary>
        /// <value>The data engine client.</value>
        public IDataEngineClient DataEngineClient { get; }

        /// <summary>
        /// Gets the signature engine client.
        /// </summary>
        /// <value>The signature engine client.</value>
        public ISignatureEngineClient SignatureEngineClient { get; }

        #region Commands
        /// <summary>
        /// Gets the create new formula method command.
        /// </summary>
        /// <value>The create new formula method command.</value>
        public DelegateCommand CreateNewFormulaMethodCommand { get; }
        /// <summary>
        /// Gets the create new standards method command.
        /// </summary>
        /// <value>The create new standards method command.</value>
        public DelegateCommand CreateNewStandardsMethodCommand { get; }
        /// <summary>
        /// Gets the refresh command.
        /// </summary>
        /// <value>The refresh command.</value>
        public DelegateCommand RefreshCommand { get; }
        /// <summary>
        /// Gets the delete method command.
        /// </summary>
        /// <value>The delete method command.</value>
        public DelegateCommand DeleteMethodCommand { get; }
        /// <summary>
        /// Gets the edit method command.
        /// </summary>
        /// <value>The edit method command.</value>
        public DelegateCommand EditMethodCommand { get; }
        /// <summary>
        /// Gets the import method command.
        /// </summary>
        /// <value>The import method command.</value>
        public DelegateCommand ImportMethodCommand { get; }
        /// <summary>
        /// Gets the export method command.
        /// </summary>
        /// <value>The export method command.</value>
        public DelegateCommand ExportMethodCommand { get; }
        /// <summary>
        /// Gets the verify method command.
        /// </summary>
        /// <value>The verify method command.</value>
        public DelegateCommand VerifyMethodCommand { get; }

        /// <summary>
        /// Gets the back command.
        /// </summary>
        /// <value>The back command.</value>
        public DelegateCommand BackCommand { get; }

        /// <summary>
        /// Gets the run method command.
        /// </summary>
        /// <value>The run method command.</value>
        public DelegateCommand RunMethodCommand { get; }

        /// <summary>
        /// Gets the Sign command.
        /// </summary>
        /// <value>The Sign command.</value>
        public DelegateCommand SignCommand { get; }

        #endregion

        #region Commands Methods
        /// <summary>
        /// Signs the method.
        /// </summary>
        public void SignMethod()
        {
            // Signs the selected method by its group id. An empty Operation means
            // HandleMethodSignedEvent only notifies and audits after signing, with no save dialog
            // afterwards.
            _signContext["MethodId"] = SelectedMethod.Method.MethodGroupDataId;
            _signContext["CustomMethod"] = SelectedMethod;
            _signContext["Operation"] = string.Empty;

            // With a null reason, the sign dialog is opened for a plain sign, and the rest of the
            // flow continues in SignDialogCallback.
            ShowSignDialogAndReturn();
        }

        /// <summary>
        /// Handles the specified message.
        /// </summary>
        /// <param name="message">The message.</param>
        private void Handle(ICustomMethodSignedEvent message)
        {
            // On a successful reply, this shows a notification on the UI thread and writes a
            // signature audit entry that carries the reason from the event. Any exception is
            // turned into a signing-failed audit entry instead of propagating.
            try
            {
                if (message.IsSucceeded)
                {
                    Application.Current.Dispatcher.RunOnUI(() =>
                    {
                        _dialogService.ShowNotification(
                            Strings.VerifySignedMethod,
                            Strings.SuccessfullySignedMethod + SelectedMethod.Method.MethodName);
                    });


                    // The audit message is taken from the current selection, not from
                    // _signContext.
                    string auditMessage =
                        $@"Custom method ""{SelectedMethod.Method.MethodName}"" was signed.";
                    List<string> msgs = new List<string> { auditMessage, message.Reason, "" };
                    GlobalSettings.SecurityService.AddAuditEvent(AuditEventId.CustomMethodSigned,
                        AuditEventCategory.Signature, AuditEventSeverity.Success,
                        msgs, "", Guid.NewGuid(),
                        "Signature");
                }
            }
            catch (Exception)
            {
                string errorMessage =
                        $@"Custom method {SelectedMethod.Method.MethodName}.";
                List<string> msgs = new List<string> { errorMessage, message.Reason, "" };
                GlobalSettings.SecurityService.AddAuditEvent(AuditEventId.CustomMethodSigningFailed,
                    AuditEventCategory.Signature, AuditEventSeverity.Success,
                    msgs, "", Guid.NewGuid(),
                    "Signature");
            }
            finally
            {
                // Because the unsubscribe is in finally, the handler runs once per subscription
                // whatever the outcome.
                _eventAggregator.GetEvent<PubSubEvent<ICustomMethodSignedEvent>>()
                    .Unsubscribe(Handle);
            }

        }
  
        /// <summary>
        /// Determines whether this instance can sign the method.
        /// </summary>
        /// <returns><c>true</c> if this instance can sign the method; otherwise, <c>false</c>.</returns>
        public bool CanSignMethod()
        {
            // Signing is never offered when security is off, whatever is selected.
            if (GlobalSettings.HasNoSecurity)
            {
                return false;
            }

            return SelectedMethod != null;
        }
        /// <summary>
        /// Handles the specified message.
        /// </summary>
        /// <param name="message">The message.</param>
        private void Handle(ICustomMethodQueryEvent message)
        {
            // Replies that arrive while this screen is not shown are ignored, and so is the first
            // reply after construction.
            if (!ViewIsActive)
            {
                return;
            }

            try
            {
                // The list is cleared on the UI thread before the new methods are added, so each
                // reply replaces the list instead of appending to it.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    LoadedCustomMethods?.Clear();
                });

                LoadCustomMethods(message);
                // The flag is updated through its backing field with a manual notification. The
                // SelectedMethod setter may already have changed it during LoadCustomMethods.
                _isMethodListEmpty = LoadedCustomMethods == null || LoadedCustomMethods.Count == 0;
                RaisePropertyChanged(nameof(IsMethodListEmpty));

                // Example: with _SelectedGuid empty and methods loaded, the selected method's id
                // differs from Guid.Empty. The method that comes first by name is then selected,
                // replacing the positional choice made in LoadCustomMethods. When the requested id
                // was found, the selection is kept.
                if (LoadedCustomMethods.Count > 0 && SelectedMethod?.Method.MethodGroupDataId != _SelectedGuid)
                {
                    SelectedMethod = LoadedCustomMethods.OrderBy(x => x.Method.MethodName).ToList()[0];
                }
            }
            catch (Exception)
            {
                // something similar to getActualclient subject changes within customquery time region eg, while turning off instuments during custom query
            }
        }

        /// <summary>
        /// Handles the custom method imported.
        /// </summary>
        /// <param name="importedEvent">The imported event.</param>
        private void HandleCustomMethodImported(IAddOrUpdateCustomMethodEvent importedEvent)
        {
            // One-shot handler: SaveMethodToDB subscribes it just before AddOrUpdateCustomMethod,
            // and it removes itself before doing anything else.
            _eventAggregator.GetEvent<PubSubEvent<IAddOrUpdateCustomMethodEvent>>().Unsubscribe(HandleCustomMethodImported);

            // Signatures read from the imported file are attached to the saved method.
            // SaveMethodToDB changed this same object, so a newly generated id is used here. The
            // Username and ReasonString are whatever _signContext holds at this point.
            if (_signContext["Signatures"] != null)
            {
                SignatureEngineClient.ImportCustomMethodSignature(((CustomMethodData)_signContext["CustomMethod"]).Method.MethodGroupDataId,
                                                                  _signContext["Username"].ToString(),
                                                                  _signContext["ReasonString"].ToString(),
                                                                  (bool)_signContext["IsMethodNameUpdated"],
                                                                  (List<SignatureEntry>)_signContext["Signatures"]);
            }

            // The audit message takes the name from the context object, which reflects any rename
            // chosen in the overwrite dialog.
            var message = $@"Custom method ""{((CustomMethodData)_signContext["CustomMethod"]).Method.MethodName}"" was imported.";
            List<string> msgs = new List<string> { message, "", "" };
            GlobalSettings.SecurityService.AddAuditEvent(AuditEventId.CustomMethodWasRecorded, AuditEventCategory.CustomMethodManagement, AuditEventSeverity.Success,
                msgs, "", Guid.NewGuid(),
                "Import");

            // When the policy forces signing on import, the sign dialog opens with reason Import.
            // Operation is Import, so the later signed handler does not go on to export.
            if (HasSecurity && GlobalSettings.SecurityService.GetBooleanPolicyValue("options ForceSignImporting"))
            {
                ShowSignDialogAndReturn("Import");
            }
        }

        /// <summary>
        /// Handles the importing verified event.
        /// </summary>
        /// <param name="verifiedEvent">The verified event.</param>
        private void HandleImportingVerifiedEvent(IImportingCustomMethodVerifiedEvent verifiedEvent)
        {
            // One-shot: ImportMethodFile subscribes this just before asking the signature engine
            // to verify the file's signature.
            _eventAggregator.GetEvent<PubSubEvent<IImportingCustomMethodVerifiedEvent>>().Unsubscribe(HandleImportingVerifiedEvent);

            // If the signature in the file fails verification, the user is asked whether to import
            // anyway. Answering No stops here, and nothing is saved.
            if (!verifiedEvent.IsSucceeded)
            {
                var isContinue = false;
                // isContinue stays false unless the dialog lambda has set it to Yes by the time
                // RunOnUI returns.
                Application.Current.Dispatcher.RunOnUI(() =>
                {
                    isContinue = MessageBox.Show(Core.Resources.Localization.Strings.ImportInvalidSignature,
                                                 "",
                                                 MessageBoxButton.YesNo,
                                                 true) == MessageBox.MessageBoxResultWPF.IDYES;
                });


                if (!isContinue)
                {
                    return;
                }
            }
            // The method to save comes from _signContext, where ImportMethodFile left it.
            SaveMethodToDB((CustomMethodData)_signContext["CustomMethod"]);
        }

        /// <summary>
        /// Handles the specified message.
        /// </summary>
        /// <param name="message">The message.</param>
        private void Handle(ICustomMethodVerifiedEvent message)
        {
            // If the screen was left before the reply arrived, the handler returns without
            // unsubscribing.
            if (!ViewIsActive)
            {
                return;
            }

            // This handler is subscribed anew by every ExportMethod or VerifyMethod call, and it
            // removes itself on the first reply it handles.
            _eventAggregator.GetEvent<PubSubEvent<ICustomMethodVerifiedEvent>>().Unsubscribe(Handle);

            // Export path: signatures from the verification replace any earlier ones in
            // _signContext and are written into the exported file. A failed verification exports
            // nothing. isExporting is cleared either way, and no signature log is shown.
            if (isExporting)
            {
                _signContext["Signatures"] = null;

                if (message.IsSucceeded)
                {
                    _signContext["Signatures"] = message.ElectronicSignature.Signatures;
                    var dialog = new SaveFileDialog
                    {
                        Filter = $"{Strings.CustomMethod} (*.method)|*.method",
                        RestoreDirectory = true
                    };

                    // The file is written only if the user confirms the save dialog. The optional
                    // single signature argument stays empty, so no signature: line is added.
                    if (dialog.ShowDialog() == true)
                    {
                        ExportMethodFile(SelectedMethod, dialog.FileName, (List<SignatureEntry>)_signContext["Signatures"]);
                    }
                }
                isExporting = false;
                return;
            }

            // Outside export, the verification feeds the signature log dialog. With signatures, it
            // lists them newest first together with the validity of the last one. With none, or
            // when verification failed, it shows the method as unsigned.
            if (message.IsSucceeded)
            {
                if (message.ElectronicSignature.Signatures.Any())
                {
                    var parameters = new DialogParameters();
                    parameters.Add("Title", Strings.SignatureLog);
                    parameters.Add("Name", SelectedMethod.Method.MethodName);
                    parameters.Add("Signatures", message.ElectronicSignature.Signatures?
                                                                           .OrderByDescending(r => r.SignAt)
                                                                           .ToList());
                    // LastSignature is read only in this branch, where the list is known to be
                    // non-empty.
                    parameters.Add("Signed", message.ElectronicSignature.LastSignature.IsValid);

                    Application.Current.Dispatcher.RunOnUI(() =>
                    {
                        _dialogService.ShowSignatureOverviewDialog(parameters);
                    });

                }
                else
                {
                    var parameters = new DialogParameters();
                    parameters.Add("Title", Strings.SignatureLog);
                    parameters.Add("Name", SelectedMethod.Method.MethodName);
                    parameters.Add("Signed", false);

                    Application.Current.Dispatcher.RunOnUI(() =>
                    {
                        _dialogService.ShowSignatureOverviewDialog(parameters);
                    });

                }
            }
            else
            {
                var parameters = new DialogParameters();
                parameters.Add("Title", Strings.SignatureLog);
                parameters.Add("Name", SelectedMethod.Method.MethodName);
                parameters.Add("Signed", false);
                Application.Current.Dispatcher.RunOnUI(() =>
                {
                    _dialogService.ShowSignatureOverviewDialog(parameters);
                });

            }
        }

        /// <summary>
        /// Loads the queried custom methods and selects the requested one.
        /// </summary>
        /// <param name="message">The message.</param>
        private void LoadCustomMethods(ICustomMethodQueryEvent message)
        {
            // Runs on the UI dispatcher because LoadedCustomMethods is bound to the view. The
            // caller has already cleared the collection.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                foreach (CustomMethodData method in message.Methods)
                {
                    LoadedCustomMethods.Add(method);
                }

                // Example: if _SelectedGuid matches the third loaded method, index 2 is used. If
                // nothing matches, the index falls back to 0.
                if (LoadedCustomMethods.Count > 0)
                {
                    _selectedIndex = SetSelectedMethodIndex(_SelectedGuid);
                }

                // Guards the empty list: with 0 items and index 0 the condition is false, and the
                // selection is not touched.
                if (LoadedCustomMethods.Count > _selectedIndex)
                {
                    SelectedMethod = LoadedCustomMethods[_selectedIndex];
                }
            }));
        }

        #endregion

        #region Bound Properties

        /// <summary>
        /// Gets the loaded custom methods.
        /// </summary>
        /// <value>The loaded custom methods.</value>
        public ObservableCollection<CustomMethodData> LoadedCustomMethods
        {
            get => _loadedCustomMethods;
            set => SetProperty(ref _loadedCustomMethods, value);
        }

        /// <summary>
        /// Gets or sets the selected method.
        /// </summary>
        /// <value>The selected method.</value>
        public CustomMethodData SelectedMethod
        {
            get => _selectedMethod;

            set
            {
                // SetProperty runs first, so LoadMethodParamsToTableDetails sees the new value
                // when it reads SelectedMethod.Tags.
                SetProperty(ref _selectedMethod, value);
                if (_selectedMethod != null)
                {
                    LoadMethodParamsToTableDetails(_selectedMethod.Method);
                    // The standard table is shown only for standard-curve methods. With no
                    // selection, it is hidden and the list is flagged empty, which disables
                    // export.
                    if (!_selectedMethod.Method.IsStandardCurveMethod)
                    {
                        HideStandardTable = true;
                    }
                    else
                    {
                        HideStandardTable = false;
                    }

                    IsMethodListEmpty = false;
                }
                else
                {
                    IsMethodListEmpty = true;
                    HideStandardTable = true;
                }

                // These notifications are raised even when the values did not change.
                RaisePropertyChanged(nameof(HideStandardTable));
                RaisePropertyChanged(nameof(IsMethodListEmpty));
                // Every command whose CanExecute depends on the selection is re-evaluated here. A
                // new command that depends on the selection must be added to this list for its
                // enabled state to update.
                EditMethodCommand.RaiseCanExecuteChanged();
                ExportMethodCommand.RaiseCanExecuteChanged();
                DeleteMethodCommand.RaiseCanExecuteChanged();
                ImportMethodCommand.RaiseCanExecuteChanged();
                VerifyMethodCommand.RaiseCanExecuteChanged();
                SignCommand.RaiseCanExecuteChanged();

                RunMethodCommand.RaiseCanExecuteChanged();

                // The standards tab keeps its previous visibility when the selection becomes null.
                if ((_selectedMethod != null) && (_selectedMethod.Method != null))
                {
                    StandardTabVisibility = _selectedMethod.Method.IsStandardCurveMethod;
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [standard tab visibility].
        /// </summary>
        /// <value><c>true</c> if [standard tab visibility]; otherwise, <c>false</c>.</value>
        public bool StandardTabVisibility
        {
            get => _standardTabVisibility;
            set
            {
                // Raises a notification on every set, even when the value is unchanged.
                _standardTabVisibility = value;
                RaisePropertyChanged(nameof(StandardTabVisibility));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance has security.
        /// </summary>
        /// <value><c>true</c> if this instance has security; otherwise, <c>false</c>.</value>
        public bool HasSecurity
        {
            get => _hasSecurity;

            set => SetProperty(ref _hasSecurity, value);
        }

        #endregion

        #region Navigate

        /// <summary>
        /// Runs the method.
        /// </summary>
        private void RunMethod()
        {
            // The whole selected method object is passed, under the key SelectedMethod, to the run
            // view in the content region.
            var param = new NavigationParameters { { "SelectedMethod", SelectedMethod } };
            _regionManager.RequestNavigate("ContentRegion", "CustomRunView", param);
        }

        /// <summary>
        /// Navigates the back.
        /// </summary>
        private void NavigateBack()
        {
            // Returns to the dashboard in the same region; the navigation callback does nothing.
            _regionManager.RequestNavigate(
                "ContentRegion",
                "PegasusDashboardView",
                (nr) =>
                {
                });
        }

        /// <summary>
        /// Creates the new formula custommethod
        /// </summary>
        private void CreateNewFormulaMethod()
        {
            // Resolves a fresh editor view from the service locator and configures its view model
            // directly. The view is then added to and activated in the content region, which opens
            // the editor in create mode.
            var newMethodView = ServiceLocator.Current.GetInstance<CustomEditorView>();
            //We have to pass in an instance of the context so Navigation parameter can set up the correct data
            var context = (CustomEditorViewModel)newMethodView.DataContext;
            context.EditingExistingMethod = false;
            // Maps each loaded method's id, in D format, to its name. ToDictionary throws if two
            // loaded methods share an id, and the result is null when LoadedCustomMethods is null.
            context.ExistingMethodDic = LoadedCustomMethods?.ToDictionary(i => i.Method.MethodGroupDataId.ToString("D"), i => i.Method.MethodName);

            //Configure creators region
            IRegion custommethodSetupRegion = _regionManager.Regions["ContentRegion"];
            // Add must come before Activate, because a region can only activate a view it already
            // contains.
            custommethodSetupRegion.Add(newMethodView);
            custommethodSetupRegion.Activate(newMethodView);
        }

        /// <summary>
        /// Determines whether this instance [can delete method].
        /// </summary>
        /// <returns><c>true</c> if this instance [can delete method]; otherwise, <c>false</c>.</returns>
        private bool CanDeleteMethod()
        {
            // Needs both the ManageCustomMethods right and a selected method.
            var result = GlobalSettings.SecurityService.IsAccessAllowed("ManageCustomMethods");

            if (SelectedMethod == null)
            {
                result = false;
            }

            return result;
        }
        /// <summary>
        /// Determines whether this instance [can create methods].
        /// </summary>
        /// <returns><c>true</c> if this instance [can create methods]; otherwise, <c>false</c>.</returns>
        private bool CanCreateMethods()
        {
            // Depends only on the access right, so it does not change with the selection.
            return AllowManagement;
        }

        /// <summary>
        /// Determines whether this instance [can export method].
        /// </summary>
        /// <returns><c>true</c> if this instance [can export method]; otherwise, <c>false</c>.</returns>
        private bool CanExportMethod()
        {
            // Uses only IsMethodListEmpty, which the SelectedMethod setter keeps in step with
            // whether a method is selected. No access right is checked for export.
            return !IsMethodListEmpty;
        }

        /// <summary>
        /// Gets a value indicating whether [can create method property].
        /// </summary>
        /// <value><c>true</c> if [can create method property]; otherwise, <c>false</c>.</value>
        public bool CanCreateMethodProp
        {
            get
            {
                // Exposes the same access check as a bindable property. It is evaluated on each
                // read and raises no notification of its own.
                return CanCreateMethods();
            }
        }

        /// <summary>
        /// Gets or sets the header view model.
        /// </summary>
        /// <value>The header view model.</value>
        public HeaderViewModel HeaderViewModel
        {
            get
            {
                return _headerViewModel;
            }

            set
            {
                // The setter raises no change notification.
                _headerViewModel = value;
            }
        }

        /// <summary>
        /// Creates the new standards method.
        /// </summary>
        private void CreateNewStandardsMethod()
        {
            // Same flow as CreateNewFormulaMethod, using the standards-curve editor view and its
            // view model.
            var newMethodView = ServiceLocator.Current.GetInstance<CustomStandardsEditorView>();
            //We have to pass in an instance of the context so Navigation parameter can set up the correct data
            var context = (CustomStandardsEditorViewModel)newMethodView.DataContext;
            context.EditingExistingMethod = false;
            context.ExistingMethodDic = LoadedCustomMethods?.ToDictionary(i => i.Method.MethodGroupDataId.ToString("D"), i => i.Method.MethodName);

            //Configure creators region
            IRegion custommethodSetupRegion = _regionManager.Regions["ContentRegion"];
            custommethodSetupRegion.Add(newMethodView);
            custommethodSetupRegion.Activate(newMethodView);
        }

        /// <summary>
        /// Refreshes the methods.
        /// </summary>
        public void RefreshMethods()
        {
            // Only sends the query. The list is replaced when the reply event reaches
            // Handle(ICustomMethodQueryEvent).
            DataEngineClient.QueryCustomMethods();
        }

        /// <summary>
        /// Import a Custom Method to DB
        /// </summary>
        private void ImportMethod()
        {
            // Operation is set before the file is read, so that a forced sign after import is not
            // treated as an export by HandleMethodSignedEvent.
            _signContext["Operation"] = "Import";

            var dialog = new OpenFileDialog { Filter = $"{Strings.CustomMethod} (*.method)|*.method" };
            if (dialog.ShowDialog() == true)
            {
                // A cancelled open dialog leaves the context untouched apart from Operation.
                ImportMethodFile(dialog.FileName);
            }
        }

        #endregion

        #region Import
        /// <summary>
        /// Import Methodfile to Database
        /// </summary>
        /// <param name="fileName">The file name.</param>
        /// <returns><c>true</c> if the file was read, <c>false</c> otherwise.</returns>
        private bool ImportMethodFile(string fileName)
        {
            // Returns false without any message for a null or empty path.
            if (string.IsNullOrEmpty(fileName))
            {
                return false;
            }

            try
            {
                // The raw text is kept apart from filedata because only filedata may be decrypted.
                // The hash checks below read the file from disk again.
                var originalData = File.ReadAllText(fileName, Encoding.UTF8);
                var filedata = originalData;

                var isOldversion = false;
                // Old-format files are recognized by a leading #Checksum: marker, checked
                // case-insensitively, or by SQL VALUES text without a leading idguid: line. They
                // are parsed as plain text.
                if (originalData.ToUpperInvariant().StartsWith("#Checksum:".ToUpperInvariant()))
                {
                    isOldversion = true;
                }
                else if (!originalData.StartsWith("idguid:") && originalData.ToUpperInvariant().IndexOf("VALUES".ToUpperInvariant()) > -1)
                {
                    isOldversion = true;
                }
                else
                {
                    // Any other content is decrypted with the shared AES key before parsing. A
                    // decryption failure lands in the catch below, which shows the cannot-read
                    // message.
                    filedata = EncryptionDecryptionWithAes.DecryptString(GlobalSettings.AesKey, originalData);
                }

                // The file is accepted if either the PC layout or the LC layout of the hashed text
                // matches; the LC check runs only when the PC check fails.
                var result = ValidateHashFromPC(fileName);
                if (result == false)
                {
                    result = ValidateHashFromLC(fileName);
                }

                // Old-format files are imported even when neither hash matches. For every other
                // file, a mismatch stops the import with a file-modified message.
                if (result == false && isOldversion == false)
                {
                    MessageBox.Show(Strings.strFileModified, "", MessageBoxButton.OK, true);
                    return false;
                }

                // idGuid starts as a value that no line contains, so per-id lines that appear
                // before the idguid: line are skipped.
                var idGuid = "invalidguid";
                var methodinfo = string.Empty;
                var author = string.Empty;
                var creationdate = DateTime.MinValue;
                List<string> tagList = null;
                // 37 is the length of a Guid in its default 36-character D format plus the colon
                // after it. Example: for an author:<guid>: line, Substring(7 + 37) skips the
                // 7-character prefix and those 37 characters, leaving only the author text.
                var strlen = 37;
                string signature = null;

                // Cleared so that signatures from an earlier import are not attached to this one.
                _signContext["Signatures"] = null;

                using (var sr = new StringReader(filedata))
                {
                    var strRead = sr.ReadLine();
                    SqlGroups sqlgroup = null;
                    while (strRead != null)
                    {
                        if (strRead.StartsWith("idguid:"))
                        {
                            idGuid = strRead.Substring(7);
                        }
                        else if (strRead.StartsWith("custommethodparaminfo:"))
                        {
                            // The paraminfo line is taken without checking the id, so the last
                            // such line in the file wins.
                            var idx = "custommethodparaminfo:".Length;
                            idx += strlen;

                            methodinfo = strRead.Substring(idx);
                        }
                        else if (strRead.StartsWith("author:"))
                        {
                            // Author, creation date, tags and both signature lines count only when
                            // they contain the id from the idguid: line.
                            if (strRead.Contains(idGuid))
                            {
                                author = strRead.Substring(7 + strlen);
                            }
                        }
                        else if (strRead.StartsWith("creationdate:"))
                        {
                            if (strRead.Contains(idGuid))
                            {
                                var sTime = strRead.Substring(13 + strlen);

                                long binTime = 0;
                                // A value that does not parse leaves binTime at 0, which
                                // FromFileTimeUtc maps to the file-time epoch. The result is then
                                // shown in local time.
                                long.TryParse(sTime, out binTime);
                                creationdate = DateTime.FromFileTimeUtc(binTime).ToLocalTime();
                            }
                        }
                        else if (strRead.StartsWith("tags:"))
                        {
                            if (strRead.Contains(idGuid))
                            {
                                // Tags are stored in TypeSerializer text format, matching what
                                // ExportMethodFile writes with SerializeToString.
                                tagList = TypeSerializer.DeserializeFromString<List<string>>(strRead.Substring(5 + strlen));
                            }
                        }
                        else if (strRead.StartsWith("signature:"))
                        {
                            if (strRead.Contains(idGuid))
                            {
                                // signature: holds the single signature string that is passed to
                                // VerifyImportingCustomMethod. It decides whether the import goes
                                // through verification at all.
                                signature = strRead.Substring(10 + strlen);
                            }
                        }
                        else if (strRead.StartsWith("signatures:"))
                        {
                            if (strRead.Contains(idGuid))
                            {
                                string signaturesStr = strRead.Substring(11 + strlen);
                                // signatures: holds the list of entries that
                                // HandleCustomMethodImported attaches to the method after it is
                                // saved.
                                _signContext["Signatures"] = TypeSerializer.DeserializeFromString<List<SignatureEntry>>(signaturesStr);
                            }
                        }
                        else if (strRead.ToUpperInvariant().StartsWith("INSERT OR REPLACE INTO Groups".ToUpperInvariant()))
                        {
                            // Old SQL export: the Groups row is parsed first. Later GroupData rows
                            // join it only when their id matches the group's GroupDataId, and the
                            // blob of the last GroupData row becomes the method data.
                            sqlgroup = Transformer.MethodToSQLGroups(strRead);
                        }
                        else if (strRead.ToUpperInvariant().StartsWith("INSERT OR REPLACE INTO GroupData".ToUpperInvariant()))
                        {
                            var groupdata = Transformer.MethodToGroupData(strRead);
                            methodinfo = groupdata.BlobData;

                            if (sqlgroup != null)
                            {
                                if (sqlgroup.GroupDataId == groupdata._id)
                                {
                                    sqlgroup.AddGroupData(groupdata);
                                }
                            }
                        }
                        strRead = sr.ReadLine();
                    }
                }

                // A file with no method data found by either layout is rejected with the
                // cannot-read message.
                if (string.IsNullOrEmpty(methodinfo))
                {
                    MessageBox.Show(Strings.strCannotRead, "", MessageBoxButton.OK, true);
                    return false;
                }

                CustomMethodParametersInfo importedMethod = null;

                if (isOldversion)
                {
                    // Old files hold a serialized dictionary, and only its CustomMethod_Params
                    // entry is used. Without that key, importedMethod stays null, reading
                    // method.Method below throws, and the catch shows the cannot-read message.
                    var dictionary = TypeSerializer.DeserializeFromString<Dictionary<string, object>>(methodinfo);

                    if (dictionary.TryGetValue("CustomMethod_Params", out var methodParams))
                    {
                        importedMethod = TypeSerializer.DeserializeFromString<CustomMethodParametersInfo>(methodParams.ToString());
                    }

                    // For old files, the creation date is replaced with the import time.
                    creationdate = DateTime.Now;
                }
                else
                {
                    importedMethod = TypeSerializer.DeserializeFromString<CustomMethodParametersInfo>(methodinfo);
                }

                CustomMethodData method = new CustomMethodData
                {
                    Method = importedMethod,
                    Author = author,
                    CreationDate = creationdate,
                    Tags = tagList
                };

                // The method and its id are kept in _signContext, because saving may continue
                // later in HandleImportingVerifiedEvent, and HandleCustomMethodImported reads the
                // method from there.
                _signContext["CustomMethod"] = method;
                _signContext["MethodId"] = method.Method.MethodGroupDataId;

                // Without security, or without a file signature, the method is saved at once.
                // Otherwise the signature engine checks it first and the reply continues in
                // HandleImportingVerifiedEvent, which is subscribed before the request so that the
                // reply cannot be missed.
                if (GlobalSettings.HasNoSecurity || signature == null)
                {
                    SaveMethodToDB(method);
                }
                else
                {
                    _eventAggregator.GetEvent<PubSubEvent<IImportingCustomMethodVerifiedEvent>>().Subscribe(HandleImportingVerifiedEvent);
                    SignatureEngineClient.VerifyImportingCustomMethod(method, signature);
                }
            }
            catch (Exception)
            {
                // Any exception from reading, decrypting, parsing or deserializing ends here with
                // the same cannot-read message.
                MessageBox.Show(Strings.strCannotRead, "", MessageBoxButton.OK, true);
                return false;
            }

            // True means the file was read and saving was started or handed to verification, not
            // that the save has finished.
            return true;
        }

        /// <summary>
        /// Save Method to DB
        /// </summary>
        /// <param name="method">The method.</param>
        private void SaveMethodToDB(CustomMethodData method)
        {
            // Changes the method object in place: its name and group id may be replaced before it
            // is sent to the data engine.
            var customMethodParametersInfo = method.Method;
            string newMethodName = customMethodParametersInfo.MethodName;
            bool isOverwrite;

            // An over-long name must be replaced through the overwrite dialog, and cancelling
            // aborts the import. The isOverwrite answer is not used in this step.
            if (newMethodName.Length > MethodNameDialogViewModelBase.MaxMethodNameLength) // File/GroupData limits the name length to 50 characters.
            {
                if (!ShowOverwriteDialog(customMethodParametersInfo.MethodName, out newMethodName, out isOverwrite))
                {
                    return;
                }
            }

            // When the name was short enough, newMethodName still holds the original name, so this
            // assignment leaves it unchanged.
            customMethodParametersInfo.MethodName = newMethodName;
            Guid existMethodGroupId;
            // The clash code comes from the currently loaded list. Example: an import with a
            // loaded method's name and id gives 1. Choosing overwrite keeps both, so AddOrUpdate
            // replaces the stored method; renaming changes the name and also generates a new id.
            switch (CheckMethodExists(customMethodParametersInfo.MethodName, customMethodParametersInfo.MethodGroupDataId, out existMethodGroupId))
            {
                case 1: // same name same id.
                    if (!ShowOverwriteDialog(customMethodParametersInfo.MethodName, out newMethodName, out isOverwrite))
                    {
                        return;
                    }
                    // IsMethodNameUpdated is passed on to ImportCustomMethodSignature when
                    // signatures are attached after the save.
                    _signContext["IsMethodNameUpdated"] = true;
                    if (!isOverwrite)
                    {
                        customMethodParametersInfo.MethodName = newMethodName;
                        customMethodParametersInfo.MethodGroupDataId = Guid.NewGuid();
                    }
                    break;
                // Same name under another id: overwriting deletes the existing method by its id
                // and saves the import under a fresh id. Renaming keeps the existing method and
                // also gives the import a fresh id.
                case 2: // same name diff id.
                    if (!ShowOverwriteDialog(customMethodParametersInfo.MethodName, out newMethodName, out isOverwrite))
                    {
                        return;
                    }
                    _signContext["IsMethodNameUpdated"] = true;
                    if (isOverwrite)
                    {
                        DataEngineClient.DeleteCustomMethod(new CustomMethodData
                        {
                            Method = new CustomMethodParametersInfo
                            {
                                MethodName = customMethodParametersInfo.MethodName,
                                MethodGroupDataId = existMethodGroupId
                            }
                        });
                        customMethodParametersInfo.MethodGroupDataId = Guid.NewGuid();
                    }
                    else
                    {
                        customMethodParametersInfo.MethodName = newMethodName;
                        customMethodParametersInfo.MethodGroupDataId = Guid.NewGuid();
                    }
                    break;
                // Id already used by a method with another name: the import gets a fresh id so it
                // does not replace that method, and its own name is kept.
                case 3: // different name same id.
                    _signContext["IsMethodNameUpdated"] = false;
                    customMethodParametersInfo.MethodGroupDataId = Guid.NewGuid();
                    break;
                // No clash: the import keeps both its name and its id.
                case 0: // different name diff id.
                    _signContext["IsMethodNameUpdated"] = false;
                    break;
            }
            // MethodId is refreshed because the id may have changed above. SignDialogCallback
            // signs the method by this id if a forced sign follows.
            _signContext["MethodId"] = customMethodParametersInfo.MethodGroupDataId;
            // Subscribing before the request ensures that the add-or-update reply reaches
            // HandleCustomMethodImported.
            _eventAggregator.GetEvent<PubSubEvent<IAddOrUpdateCustomMethodEvent>>().Subscribe(HandleCustomMethodImported);
            DataEngineClient.AddOrUpdateCustomMethod(method);
        }

        /// <summary>
        /// Shows the overwrite dialog.
        /// </summary>
        /// <param name="methodName">Name of the method.</param>
        /// <param name="newMethodName">New name of the method.</param>
        /// <param name="isOverwrite">The is overwrite.</param>
        /// <returns><c>true</c> if the dialog was confirmed, <c>false</c> otherwise.</returns>
        private bool ShowOverwriteDialog(string methodName, out string newMethodName, out bool isOverwrite)
        {
            // The out values are set first, so that every return path leaves them defined: an
            // empty name and no overwrite.
            newMethodName = "";
            isOverwrite = false;
            var parameters = new DialogParameters();
            // The dialog receives every loaded method name along with the original name.
            parameters.Add("MethodList", LoadedCustomMethods.Select(i => i.Method.MethodName).ToList());
            parameters.Add("OriginalMethodName", methodName);
            IDialogResult dialogResult = null;
            // The dialog reports back through a callback, which stores the result in the local
            // variable.
            Application.Current.Dispatcher.RunOnUI(() =>
            {
                this._dialogService.ShowMethodOverwriteConfirmationDialog(parameters, result => dialogResult = result);
            });

            // dialogResult is null when the callback has not run by the time RunOnUI returns. That
            // case, and any result other than OK, counts as a cancel.
            if (dialogResult?.Result != ButtonResult.OK)
            {
                return false;
            }

            // Missing keys leave the defaults that were set at the top.
            dialogResult?.Parameters.TryGetValue("MethodName", out newMethodName);
            dialogResult?.Parameters.TryGetValue("IsOverwrite", out isOverwrite);

            return true;
        }

        /// <summary>
        /// Checks the method exists.
        /// </summary>
        /// <param name="methodName">Name of the method.</param>
        /// <param name="methodGroupId">The method group identifier.</param>
        /// <param name="existMethodGroupId">The exist method group identifier.</param>
        /// <returns>System.Int32.</returns>
        private int CheckMethodExists(string methodName, Guid methodGroupId, out Guid existMethodGroupId)
        {
            // Candidates match on name or on id. The codes are: 0 no clash; 1 a method with the
            // same name and id; 2 same name under another id; 3 same id under another name.
            // Earlier codes win when several methods clash. Example: if the name matches method A
            // and the id matches method B, the result is 2 with A's id returned.
            existMethodGroupId = Guid.Empty;
            var methods = LoadedCustomMethods.Where(i => i.Method.MethodName == methodName
                                                      || i.Method.MethodGroupDataId == methodGroupId)
                                             .ToList();
            if (methods.Count == 0)
            {
                return 0;
            }

            var existMethods = methods.Where(i => i.Method.MethodName == methodName
                                               && i.Method.MethodGroupDataId == methodGroupId)
                                      .ToList();
            if (existMethods.Count != 0)
            {
                var existMethod = existMethods.First();
                // The returned id is used only by case 2 in SaveMethodToDB, which deletes the
                // method with that id.
                existMethodGroupId = existMethod.Method?.MethodGroupDataId ?? Guid.Empty;
                return 1;
            }

            existMethods = methods.Where(i => i.Method.MethodName == methodName
                                           && i.Method.MethodGroupDataId != methodGroupId)
                                  .ToList();
            if (existMethods.Count != 0)
            {
                var existMethod = existMethods.First();
                existMethodGroupId = existMethod.Method?.MethodGroupDataId ?? Guid.Empty;
                return 2;
            }

            existMethods = methods.Where(i => i.Method.MethodName != methodName
                                           && i.Method.MethodGroupDataId == methodGroupId)
                                  .ToList();
            if (existMethods.Count != 0)
            {
                var existMethod = existMethods.First();
                existMethodGroupId = existMethod.Method?.MethodGroupDataId ?? Guid.Empty;
                return 3;
            }

            return 0;
        }
        #endregion Import

        #region Export
        /// <summary>
        /// Exports the method.
        /// </summary>
        private void ExportMethod()
        {
            // The context is filled first because every export path, whether direct, after
            // verification or after signing, reads the method from it for the audit message.
            _signContext["Operation"] = "Export";
            _signContext["CustomMethod"] = SelectedMethod;
            _signContext["MethodId"] = SelectedMethod.Method.MethodGroupDataId;

            // Under the force-sign-export policy, the user must sign first. The file is written
            // later in HandleMethodSignedEvent because Operation is Export.
            if (!GlobalSettings.HasNoSecurity && GlobalSettings.SecurityService.GetBooleanPolicyValue("options ForceSignExporting"))
            {
                ShowSignDialogAndReturn("Export");
                return;
            }

            // This condition reduces to: security is off, or the force-sign custom method policy
            // is off. In that case the file is saved without any signatures.
            if (GlobalSettings.HasNoSecurity || !GlobalSettings.HasNoSecurity && !GlobalSettings.SecurityService.GetBooleanPolicyValue("options ForceSignCustomMethod"))
            {

                var dialog = new SaveFileDialog
                {
                    Filter = $"{Strings.CustomMethod} (*.method)|*.method",
                    RestoreDirectory = true
                };

                if (dialog.ShowDialog() == true)
                {
                    ExportMethodFile(SelectedMethod, dialog.FileName);
                }

            }
            else
            {
                // Otherwise the existing signatures are fetched through verification, and
                // Handle(ICustomMethodVerifiedEvent) writes them into the file. isExporting tells
                // that handler to export instead of showing the log.
                isExporting = true;
                _eventAggregator.GetEvent<PubSubEvent<ICustomMethodVerifiedEvent>>().Subscribe(Handle);
                SignatureEngineClient.VerifyCustomMethod(SelectedMethod.Method.MethodGroupDataId);
            }
        }

        /// <summary>
        /// Export a Method File
        /// </summary>
        /// <param name="method">The method.</param>
        /// <param name="fileName">The file name.</param>
        /// <param name="signatures">The signatures.</param>
        /// <param name="signature">The Signature</param>
        /// <returns><c>true</c> if export succeed, <c>false</c> otherwise.</returns>
        private bool ExportMethodFile(CustomMethodData method, string fileName, List<SignatureEntry> signatures = null, string signature = "")
        {
            // A null or empty path writes nothing and creates no audit entry.
            if (string.IsNullOrEmpty(fileName))
            {
                return false;
            }

            // The file is built from CRLF-separated key:guid:value lines in this order: idguid,
            // methodtype, custommethodparaminfo, author, creationdate, tags, then the optional
            // signatures, hash and optional signature lines.
            string strData = string.Empty;

            // The idguid: line must come first, because import and both hash checks only accept
            // later per-id lines that contain this id.
            strData = "idguid:" + method.Method.MethodGroupDataId.ToString();
            strData += "\r\n";

            // The method type is one of two markers, chosen by IsStandardCurveMethod.
            var methodtype = "CUSTOMMETHODWITHFORMULA";
            if (method.Method.IsStandardCurveMethod)
            {
                methodtype = "CUSTOMMETHODWITHSTANDARD";
            }
            strData = strData + "methodtype:" + method.Method.MethodGroupDataId.ToString() + ":" + methodtype;
            strData += "\r\n";

            // The parameters are serialized with TypeSerializer, and import deserializes them back
            // into CustomMethodParametersInfo.
            var strParamInfo = "custommethodparaminfo:"
                         + method.Method.MethodGroupDataId.ToString()
                         + ":"
                         + TypeSerializer.SerializeToString(method.Method);

            strData += strParamInfo;
            strData += "\r\n";

            var strAuthor = "author:"
                           + method.Method.MethodGroupDataId.ToString()
                           + ":"
                           + method.Author;

            strData += strAuthor;
            strData += "\r\n";

            // The creation date is stored as a UTC file-time number, which import parses back with
            // FromFileTimeUtc and converts to local time.
            var strCreationDate = "creationdate:"
                                 + method.Method.MethodGroupDataId.ToString()
                                 + ":"
                                 + method.CreationDate.ToUniversalTime()
                                                      .ToFileTimeUtc();
            strData += strCreationDate;
            strData += "\r\n";

            var strTags = "tags:"
                         + method.Method.MethodGroupDataId.ToString()
                         + ":"
                         + TypeSerializer.SerializeToString(method.Tags);
            strData += strTags;
            // The hash covers only the lines written so far, so the signatures, hash and signature
            // lines are outside it.
            var hashcode = GenHashFromString(strData);

            if (signatures != null)
            {
                var strSignatures = "signatures:"
                                  + method.Method.MethodGroupDataId.ToString()
                                  + ":"
                                  + TypeSerializer.SerializeToString(signatures);
                strData += "\r\n";
                strData += strSignatures;
            }

            // Written as hash:<guid>:<value>; both checks read the value from offset 5 + 37.
            var strHash = "hash:"
                         + method.Method.MethodGroupDataId.ToString()
                         + ":"
                         + hashcode;
            strData += "\r\n";
            strData += strHash;


            // The single signature line comes only from the signed-export path, which passes the
            // signature as Base64.
            if (!String.IsNullOrEmpty(signature))
            {
                var strSign = String.Format($@"signature:{method.Method.MethodGroupDataId}:{signature}");
                strData += "\r\n";
                strData += strSign;
            }

            // An earlier export marked the file read-only; the save dialog has confirmed the overwrite.
            if (File.Exists(fileName))
            {
                new FileInfo(fileName).IsReadOnly = false;
            }

            // The text is written as UTF-8, without encryption.
            File.WriteAllText(fileName, strData, Encoding.UTF8);

            // The written file is marked read-only.
            new FileInfo(fileName).IsReadOnly = true;

            // The audit entry names the method held in _signContext, which ExportMethod set to the
            // same method being written.
            var message =
                $@"Custom method ""{((CustomMethodData)_signContext["CustomMethod"]).Method.MethodName}"" was exported.";
            List<string> msgs = new List<string> { message, "", "" };
            GlobalSettings.SecurityService.AddAuditEvent(AuditEventId.CustomMethodExported,
                AuditEventCategory.CustomMethodManagement, AuditEventSeverity.Success,
                msgs, "", Guid.NewGuid(),
                "Export");
            return true;
        }
        #endregion Export

        #region Hash Verify
        /// <summary>
        /// Validates the hash from pc.
        /// </summary>
        /// <param name="strFilename">The string filename.</param>
        /// <returns><c>true</c> if the hash matches, <c>false</c> otherwise.</returns>
        private bool ValidateHashFromPC(string strFilename)
        {
            // Reads the file from disk without decryption, so the markers are searched in the
            // stored text.
            var text = File.ReadAllText(strFilename);

            // A file with none of the idguid:, hash: or author: markers counts as valid, which
            // lets plain SQL-style files through this check.
            if ((text.Contains("idguid:") == false) && (text.Contains("hash:") == false) && (text.Contains("author:") == false))
            {
                return true;
            }

            // Rebuilds the hashed text by joining the recognized lines with CRLF in file order,
            // with no trailing separator. Example: an idguid:X line followed by methodtype:X:T
            // gives the two lines joined by a single CRLF.
            var methodData = string.Empty;
            var idGuid = "invalidguid";

            var srcHashvalue = string.Empty;

            using (var sr = new StringReader(text))
            {
                var strRead = sr.ReadLine();

                while (strRead != null)
                {
                    if (strRead.StartsWith("idguid:"))
                    {
                        idGuid = strRead.Substring(7);

                        // The idguid line is added with no leading separator, so it must be the
                        // first line kept for the text to match.
                        methodData += strRead;
                    }

                    else if (strRead.StartsWith("custommethodparaminfo:"))
                    {
                        if (strRead.Contains(idGuid))
                        {
                            methodData += "\r\n";
                            methodData += strRead;
                        }
                    }
                    else if (strRead.StartsWith("author:"))
                    {
                        if (strRead.Contains(idGuid))
                        {
                            methodData += "\r\n";

                            methodData += strRead;
                        }
                    }
                    else if (strRead.StartsWith("creationdate:"))
                    {
                        if (strRead.Contains(idGuid))
                        {
                            methodData += "\r\n";

                            methodData += strRead;
                        }
                    }
                    else if (strRead.StartsWith("tags:"))
                    {
                        if (strRead.Contains(idGuid))
                        {
                            methodData += "\r\n";

                            methodData += strRead;
                        }
                    }
                    else if (strRead.StartsWith("methodtype:"))
                    {
                        if (strRead.Contains(idGuid))
                        {
                            methodData += "\r\n";

                            methodData += strRead;
                        }
                    }
                    else if (strRead.StartsWith("signatures:"))
                    {
                        if (strRead.Contains(idGuid))
                        {
                            methodData += "\r\n";
                            methodData += strRead;
                        }
                    }
                    else if (strRead.StartsWith("hash:") && strRead.Contains(idGuid))
                    {
                        // Offset 42 skips the hash: prefix (5 characters) and the Guid with its
                        // colon (37 characters).
                        srcHashvalue = strRead.Substring(5 + 37);
                    }

                    strRead = sr.ReadLine();
                }
            }

            var dstHashvalue = GenHashFromString(methodData);

            // A missing hash line makes this check return false.
            return (srcHashvalue != string.Empty && dstHashvalue == srcHashvalue);
        }

        /// <summary>
        /// Validates the hash from lc.
        /// </summary>
        /// <param name="strFilename">The string filename.</param>
        /// <returns><c>true</c> if the hash matches, <c>false</c> otherwise.</returns>
        private bool ValidateHashFromLC(string strFilename)
        {
            // Reads the text the same way as ValidateHashFromPC but rebuilds a different layout.
            var text = File.ReadAllText(strFilename);

            if ((text.Contains("idguid:") == false) && (text.Contains("hash:") == false) && (text.Contains("author:") == false))
            {
                return true;
            }

            // Here each kept line is followed by CRLF, except the tags: line. The quantmethod: and
            // chemomethodparaminfo: lines are also included. The rebuilt text therefore differs
            // from the PC layout for the same lines.
            var methodData = string.Empty;
            string idGuid = "invalidguid";
            var srcHashvalue = string.Empty;

            using (var sr = new StringReader(text))
            {
                var strRead = sr.ReadLine();

                while (strRead != null)
                {
                    if (strRead.StartsWith("idguid:"))
                    {
                        idGuid = strRead.Substring(7);

                        methodData += strRead;
                        methodData += "\r\n";
                    }

                    else if (strRead.StartsWith("quantmethod:"))
                    {
                        if (strRead.Contains(idGuid))
                        {
                            methodData += strRead;
                            methodData += "\r\n";
                        }
                    }
                    else if (strRead.StartsWith("methodtype:"))
                    {
                        if (strRead.Contains(idGuid))
                        {
                            methodData += strRead;
                            methodData += "\r\n";
                        }
                    }
                    else if (strRead.StartsWith("chemomethodparaminfo:"))
                    {
                        if (strRead.Contains(idGuid))
                        {
                            methodData += strRead;
                            methodData += "\r\n";
                        }
                    }
                    else if (strRead.StartsWith("author:"))
                    {
                        if (strRead.Contains(idGuid))
                        {
                            methodData += strRead;
                            methodData += "\r\n";
                        }
                    }
                    else if (strRead.StartsWith("creationdate:"))
                    {
                        if (strRead.Contains(idGuid))
                        {
                            methodData += strRead;
                            methodData += "\r\n";
                        }
                    }
                    else if (strRead.StartsWith("tags:"))
                    {
                        if (strRead.Contains(idGuid))
                        {
                            methodData += strRead;
                        }
                    }
                    else if (strRead.StartsWith("custommethodparaminfo:"))
                    {
                        if (strRead.Contains(idGuid))
                        {
                            methodData += strRead;
                            methodData += "\r\n";
                        }
                    }
                    else if (strRead.StartsWith("hash:") && strRead.Contains(idGuid))
                    {
                        // The same 42-character offset as in the PC check.
                        srcHashvalue = strRead.Substring(5 + 37);
                    }

                    strRead = sr.ReadLine();
                }
            }

            var dstHashvalue = GenHashFromString(methodData);

            // Accepts when the computed hash begins with the stored value. A stored value that is
            // only a prefix also matches, and an empty stored value fails.
            return (srcHashvalue != string.Empty && dstHashvalue.StartsWith(srcHashvalue));
        }

        /// <summary>
        /// Generates the hash from string.
        /// </summary>
        /// <param name="strData">The string data.</param>
        /// <returns>System.String.</returns>
        private string GenHashFromString(string strData)
        {
            // A fixed prefix is added before hashing, so the value differs from a plain SHA-256 of
            // the data.
            var saltedData = "<hash-salt>" + strData;

            SHA256 mySHA256 = SHA256.Create();
            // The data is hashed as UTF-8 bytes, so exporting and both checks must build
            // byte-identical text to agree.
            var hashValue = mySHA256.ComputeHash(Encoding.UTF8.GetBytes(saltedData));
            // The digest bytes are turned into text with UTF-8, and CR and LF are removed. The
            // value then stays on one hash: line and is not split by the ReadLine-based checks.
            return Encoding.UTF8.GetString(hashValue).Replace("\r", "").Replace("\n", "");
        }

        #endregion Hash Verify

        /// <summary>
        /// Shows the sign dialog and return.
        /// </summary>
        /// <param name="reason">The reason.</param>
        private void ShowSignDialogAndReturn(string reason = null)
        {
            // The reason given to the dialog is null for a plain sign, and Import or Export
            // otherwise. The dialog's result comes back through SignDialogCallback.
            var parameters = new DialogParameters();
            parameters.Add("Reason", reason);

            Application.Current.Dispatcher.RunOnUI(() =>
            {
                // Opened on the UI thread, because this can be reached from event handlers that
                // may run elsewhere.
                this._dialogService.ShowSignDialog(parameters, SignDialogCallback);
            });
        }

        /// <summary>
        /// Sign the dialog callback.
        /// </summary>
        /// <param name="result">Result returned by sign dialog.</param>
        private void SignDialogCallback(IDialogResult result)
        {
            // Signing starts only when the dialog reports VerifyResult as true. The signer and
            // reason are kept in _signContext for a later signature import.
            if (result.Parameters.TryGetValue("VerifyResult", out bool verifyResult) && verifyResult)
            {
                result.Parameters.TryGetValue("ReasonString", out string reasonString);
                result.Parameters.TryGetValue("Username", out string username);

                _signContext["ReasonString"] = reasonString;
                _signContext["Username"] = username;

                // Signs the method whose id the current flow stored in MethodId, using the signer
                // and reason from the dialog.
                SignData(Guid.Parse(_signContext["MethodId"].ToString()), username, reasonString);
            }
            else
            {
                // A cancelled dialog is recorded in the audit log; any other unverified result is
                // ignored.
                if (result.Result == ButtonResult.Cancel)
                {
                    var message =
                        $@"The signature for custom method ""{((CustomMethodData)_signContext["CustomMethod"]).Method.MethodName}"" is cancelled.";
                    List<string> msgs = new List<string> { message, "", "" };
                    GlobalSettings.SecurityService.AddAuditEvent(AuditEventId.CustomMethodSigned,
                        AuditEventCategory.Signature, AuditEventSeverity.Success,
                        msgs, "", Guid.NewGuid(),
                        "Signature");
                }
            }
        }

        /// <summary>
        /// Signs the data.
        /// </summary>
        /// <param name="methodId">The method identifier.</param>
        /// <param name="signer">The signer.</param>
        /// <param name="reason">The reason.</param>
        private void SignData(Guid methodId, string signer, string reason)
        {
            // Subscribes before sending the request, so the reply cannot arrive before the handler
            // is registered.
            _eventAggregator.GetEvent<PubSubEvent<ICustomMethodSignedEvent>>()
                .Subscribe(HandleMethodSignedEvent);

            SignatureEngineClient.SignCustomMethod(methodId, signer, reason);
        }

        /// <summary>
        /// Handles the method signed event.
        /// </summary>
        /// <param name="message">The message.</param>
        private void HandleMethodSignedEvent(ICustomMethodSignedEvent message)
        {
            try
            {
                // A failed sign shows a message on the UI thread. The finally block still removes
                // the handler.
                if (!message.IsSucceeded)
                {
                    Application.Current.Dispatcher.RunOnUI(() =>
                    {
                        MessageBox.Show("Sign failed.");
                    });

                    return;
                }

                // The name comes from _signContext rather than from the selection, so signing
                // after import names the imported method.
                var method = _signContext["CustomMethod"] as CustomMethodData;

                var methodName = method.Method.MethodName;
                Application.Current.Dispatcher.RunOnUI(() =>
                {
                    _dialogService.ShowNotification(
                         Strings.VerifySignedMethod,
                         Strings.SuccessfullySignedMethod + methodName);
                });

                var strMessage =
                    $@"Custom method ""{methodName}"" was signed.";
                List<string> msgs = new List<string> { strMessage, message.Reason, "" };
                GlobalSettings.SecurityService.AddAuditEvent(AuditEventId.CustomMethodSigned,
                    AuditEventCategory.Signature, AuditEventSeverity.Success,
                    msgs, "", Guid.NewGuid(),
                    "Signature");

                // Only a sign started by ExportMethod continues to a save dialog. The file then
                // includes the returned signature list and the raw signature encoded as Base64.
                if (_signContext["Operation"].ToString() == "Export")
                {
                    Application.Current.Dispatcher.RunOnUI(() =>
                    {
                        var dialog = new SaveFileDialog
                        {
                            Filter = $"{Strings.CustomMethod} (*.method)|*.method",
                            RestoreDirectory = true
                        };

                        if (dialog.ShowDialog() == true)
                        {
                            ExportMethodFile(SelectedMethod, dialog.FileName, message.Signatures, Convert.ToBase64String(message.Signature));
                        }
                    });

                }
            }
            catch (Exception)
            {
                // Errors are recorded in the audit log with the selected method's id and are not
                // rethrown.
                string errorMessage =
                    string.Format($@"Custom method {SelectedMethod.Method.MethodGroupDataId}.");
                List<string> msgs = new List<string> { errorMessage, message.Reason, "" };
                GlobalSettings.SecurityService.AddAuditEvent(AuditEventId.CustomMethodSigningError,
                    AuditEventCategory.Signature, AuditEventSeverity.Success,
                    msgs, "", Guid.NewGuid(),
                    "Signature");
            }
            finally
            {
                // Runs on every path, including the early return for a failed sign.
                _eventAggregator.GetEvent<PubSubEvent<ICustomMethodSignedEvent>>()
                    .Unsubscribe(HandleMethodSignedEvent);
            }

        }

        /// <summary>
        /// Edit customMethod
        /// </summary>
        private void EditMethod()
        {
            // Chooses the formula editor or the standards editor based on IsStandardCurveMethod.
            // Both branches prepare the editor in the same way.
            if (!SelectedMethod.Method.IsStandardCurveMethod)
            {
                var newMethodView = ServiceLocator.Current.GetInstance<CustomEditorView>();
                var context = (CustomEditorViewModel)newMethodView.DataContext;

                context.EditingExistingMethod = true;
                // Keyed by id; a name that is already present is skipped, so only the first loaded
                // method with a given name is listed.
                Dictionary<string, string> existingMethodNameDic = new Dictionary<string, string>();
                foreach (var method in LoadedCustomMethods)
                {
                    if (!existingMethodNameDic.ContainsValue(method.Method.MethodName))
                    {
                        existingMethodNameDic.Add(method.Method.MethodGroupDataId.ToString("D"), method.Method.MethodName);
                    }
                }
                context.ExistingMethodDic = existingMethodNameDic;

                //We add the new method view to the content region while we navigate so that it actually is added into the Method Creator Region so it can COMPLETE the navigation request.
                _regionManager.Regions["ContentRegion"].Add(newMethodView);

                // The method and its tags reach the editor through navigation parameters, after
                // the view has been added to the region.
                NavigationParameters param = new NavigationParameters
                {
                    { "method", SelectedMethod.Method },
                    { "tags", SelectedMethod.Tags }
                };

                _regionManager?.RequestNavigate("ContentRegion", "CustomEditorView", param);
            }
            else
            {
                var newMethodView = ServiceLocator.Current.GetInstance<CustomStandardsEditorView>();
                var context = (CustomStandardsEditorViewModel)newMethodView.DataContext;

                context.EditingExistingMethod = true;
                Dictionary<string, string> existingMethodNameDic = new Dictionary<string, string>();
                // Same duplicate-name rule as in the formula branch.
                foreach (var method in LoadedCustomMethods)
                {
                    if (!existingMethodNameDic.ContainsValue(method.Method.MethodName))
                    {
                        existingMethodNameDic.Add(method.Method.MethodGroupDataId.ToString("D"), method.Method.MethodName);
                    }
                }
                context.ExistingMethodDic = existingMethodNameDic;
                //We add the new method view to the content region while we navigate so that it actually is added into the Method Creator Region so it can COMPLETE the navigation request.
                _regionManager.Regions["ContentRegion"].Add(newMethodView);

                NavigationParameters param = new NavigationParameters
                {
                    { "method", SelectedMethod.Method },
                    { "tags", SelectedMethod.Tags }
                };

                _regionManager?.RequestNavigate("ContentRegion", "CustomStandardsEditorView", param);
            }
        }

        /// <summary>
        /// States whether the method can be edited.
        /// </summary>
        /// <returns><c>true</c> if this instance [can edit method]; otherwise, <c>false</c>.</returns>
        private bool CanEditMethod()
        {
            // Same rule as CanDeleteMethod: the ManageCustomMethods right plus a selected method.
            var result = GlobalSettings.SecurityService.IsAccessAllowed("ManageCustomMethods");

            if (SelectedMethod == null)
            {
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Determines whether this instance [can verify method].
        /// </summary>
        /// <returns><c>true</c> if this instance [can verify method]; otherwise, <c>false</c>.</returns>
        private bool CanVerifyMethod()
        {
            bool result = true;

            // Verification needs a selected method and security to be on.
            if (SelectedMethod == null || GlobalSettings.HasNoSecurity)
            {
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Verify method signature
        /// </summary>
        private void VerifyMethod()
        {
            // The reply goes to Handle(ICustomMethodVerifiedEvent). isExporting is false on this
            // path, so the handler shows the signature log.
            _eventAggregator.GetEvent<PubSubEvent<ICustomMethodVerifiedEvent>>().Subscribe(Handle);
            SignatureEngineClient.VerifyCustomMethod(SelectedMethod.Method.MethodGroupDataId);
        }

        /// <summary>
        /// Sets the index of the selected method.
        /// </summary>
        /// <param name="paramGuidId">The parameter unique identifier identifier.</param>
        /// <returns>System.Int32.</returns>
        private int SetSelectedMethodIndex(Guid paramGuidId)
        {
            // Linear search for the first method with the given id. Example: a match at position 4
            // returns 4, and no match returns 0. The result is also stored in _selectedIndex.
            _selectedIndex = 0;
            for (int i = 0; i < LoadedCustomMethods.Count; i++)
            {
                if (paramGuidId == LoadedCustomMethods[i].Method.MethodGroupDataId)
                {
                    _selectedIndex = i;
                    break;
                }
            }

            return _selectedIndex;
        }

        #region Delete Methods
        /// <summary>
        /// Deletes the method.
        /// </summary>
        private void DeleteMethod()
        {
            // Prompt the user to confirm before deleteing a method.
            if (MessageBox.Show(Strings.MethodDeleteConfirm, "", MessageBoxButton.OKCancel, false) != MessageBox.MessageBoxResultWPF.IDOK)
            {
                return;
            }

            // The audit text is built before deletion, while SelectedMethod still refers to the
            // deleted method.
            var strMessage = string.Format(Strings.customAuditMessage, SelectedMethod.Method.MethodName);

            // Delete it.
            DataEngineClient.DeleteCustomMethod(SelectedMethod);

            // Audit the change
            List<string> msgs = new List<string> { strMessage, string.Empty, strMessage };
            var strAction = Strings.customAuditDeleted;

            // Clears the detail tables; the list itself changes only after the next query reply.
            StandardList.Clear();
            CustomEquations.Clear();

            GlobalSettings.SecurityService.AddAuditEvent(AuditEventId.CommonMethodDeleted, AuditEventCategory.CustomMethodManagement, AuditEventSeverity.Success,
                msgs, strAction, Guid.NewGuid(), strMessage);
        }

        #endregion Delete Methods

        /// <summary>
        /// Gets a value indicating whether [view is active].
        /// </summary>
        /// <value><c>true</c> if [view is active]; otherwise, <c>false</c>.</value>
        public bool ViewIsActive { get => _viewIsActive; set => SetProperty(ref _viewIsActive, value); }

        /// <summary>
        /// Called when the implementer has been navigated to.
        /// </summary>
        /// <param name="navigationContext">The navigation context.</param>
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // Announces the active view, then sets ViewIsActive so that the query reply from
            // RefreshMethods below is accepted.
            _eventAggregator.GetEvent<ApplicationChangeEvent>().Publish(ApplicationViewName.CustomSetupView);
            ViewIsActive = true;

            // An optional methodID string picks the method to select after the query. Guid.Parse
            // throws if the string is not a valid Guid.
            var queryGuid = navigationContext.Parameters["methodID"] as string;

            if (queryGuid != null)
            {
                _SelectedGuid = Guid.Parse(queryGuid);
            }
            RefreshMethods();

            // Only reports a problem: when the data service is not running, an error text is shown
            // in the header.
            DetectDataServerRunning();
        }
        private void DetectDataServerRunning()
        {
            bool isRunning = TroubleShootHelper.CheckDataServiceRunning();

            if (isRunning == false)
            {
                HeaderViewModel.ErrorMsg = Strings.DataServerBroken;
            }
        }


        /// <summary>
        /// Determines whether this instance is navigation target.
        /// </summary>
        /// <param name="navigationContext">The navigation context.</param>
        /// <returns><c>true</c> if this instance is navigation target; otherwise, <c>false</c>.</returns>
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // Returning false makes Prism create a new view and view model for each navigation to
            // this screen instead of reusing this instance.
            return false;
        }

        /// <summary>
        /// Called when the implementer is being navigated away from.
        /// </summary>
        /// <param name="navigationContext">The navigation context.</param>
        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            // Resets the operation and the name-change flag, and drops the query and import
            // handlers, so that a view that has been left stops reacting to replies.
            ViewIsActive = false;
            _signContext["Operation"] = string.Empty;
            _signContext["IsMethodNameUpdated"] = false;

            _eventAggregator.GetEvent<PubSubEvent<IAddOrUpdateCustomMethodEvent>>().Unsubscribe(HandleCustomMethodImported);
            _eventAggregator.GetEvent<PubSubEvent<ICustomMethodQueryEvent>>().Unsubscribe(Handle);
        }

        /// <summary>
        ///Gets/sets boolean flag <see cref="System.Boolean"/> indicates sorting order.
        /// </summary>
        public bool SortDescending
        {
            get => _sortDescending;

            set
            {
                // Raises a notification on every set, even when the value is unchanged.
                _sortDescending = value;
                RaisePropertyChanged(nameof(SortDescending));
            }
        }

        /// <summary>
        ///Loads the method parameters to the table details tab.
        /// </summary>
        /// <param name="methodInfo">methodparam</param>
        private void LoadMethodParamsToTableDetails(CustomMethodParametersInfo methodInfo)
        {
            // Runs on the UI dispatcher and turns the method parameters into display strings using
            // the current culture. Some backing fields are set directly, with their notifications
            // raised by hand.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                _analysisWavelength = methodInfo.AnalysisWavelength.ToString(System.Globalization.CultureInfo.CurrentCulture);
                RaisePropertyChanged(nameof(AnalysisWavelength));
                ResultUnits = Core.CommonUI.PlotHelper.CustomUtility.GetCustomMethodUnitsEnumString(methodInfo.ResultUnits);
                RaisePropertyChanged(nameof(StandardConcHeader));
                RaisePropertyChanged(nameof(ResultUnits));
                UseExtCoeff = methodInfo.UseExtCoeff;
                // The user factor and the extinction coefficient are exclusive: UseUserFactor is
                // always the opposite of UseExtCoeff.
                UseUserFactor = !methodInfo.UseExtCoeff;
                UserFactor = string.Empty;
                // Example: a factor of 50 with units text U gives "50 (U)". A zero or negative
                // factor is shown as an empty string.
                if (methodInfo.UserFactor > 0)
                {
                    UserFactor = methodInfo.UserFactor.ToString(System.Globalization.CultureInfo.CurrentCulture) + " ("
                                 + Core.CommonUI.PlotHelper.CustomUtility.GetCustomMethodUnitsEnumString(methodInfo.UserFactorUnits)
                                 + ")";
                }

                RaisePropertyChanged(nameof(UserFactor));

                ExtCoeff = string.Empty;
                // Formatted like the user factor: a positive value followed by its unit text in
                // parentheses, and empty otherwise.
                if (methodInfo.ExtCoeff > 0)
                {
                    ExtCoeff = methodInfo.ExtCoeff.ToString(System.Globalization.CultureInfo.CurrentCulture) + " ("
                               + Core.CommonUI.PlotHelper.CustomUtility.GetCustomMethodUnitsEnumString(
                                   methodInfo.ExtCoeffUnits) + ")";
                }

                RaisePropertyChanged(nameof(ExtCoeff));
                MolecularWeight = string.Empty;

                var molecularWeightUnits = methodInfo.MolecularWeightUnits;
                // Example: 66000 with kDa units becomes 66 followed by a space and the unit text.
                // A weight of zero or below stays empty in other units. With kDa units, even a
                // zero weight is shown, as 0 plus the unit text.
                if (methodInfo.MolecularWeight > 0)
                {
                    MolecularWeight = methodInfo.MolecularWeight.ToString(System.Globalization.CultureInfo.CurrentCulture);
                }

                if (molecularWeightUnits == MoleWeightUnitsEnum.mw_units_kDa)
                {
                    MolecularWeight = (methodInfo.MolecularWeight / 1000).ToString(System.Globalization.CultureInfo.CurrentCulture);
                }

                if (!string.IsNullOrEmpty(MolecularWeight))
                {
                    MolecularWeight = MolecularWeight + " " + Core.CommonUI.PlotHelper.CustomUtility.GetMoleWeightUnitsEnumString(methodInfo.MolecularWeightUnits);
                }

                RaisePropertyChanged(nameof(MolecularWeight));
                double minW = methodInfo.MeasurementStartWavelength;
                double maxW = methodInfo.MeasurementEndWavelength;
                // Example: a start of 190 and an end of 850 give "190 - 850 (nm)".
                _measurementRange = minW.ToString(System.Globalization.CultureInfo.CurrentCulture) + " - " + maxW.ToString(System.Globalization.CultureInfo.CurrentCulture) + " (nm)";
                RaisePropertyChanged(nameof(MeasurementRange));
                MeasurementRangeType = MethodValidation.GetCustomMeasurementRangeString(methodInfo.MeasurementRange);
                // The bound collections are cleared and refilled in place. CustomEquations is
                // re-announced only when the new method has formulas.
                _customEquations.Clear();
                if (methodInfo.FormulaList != null && methodInfo.FormulaList.Count > 0)
                {
                    foreach (EquationInfo equationinfo in methodInfo.FormulaList)
                    {
                        _customEquations.Add(equationinfo);
                    }

                    RaisePropertyChanged(nameof(CustomEquations));
                }
                
                // StandardList is cleared for every method, but it is refilled and re-announced
                // only for standard-curve methods.
                _standardList.Clear();
                if (methodInfo.IsStandardCurveMethod)
                {
                    if (methodInfo.StandardList != null && methodInfo.StandardList.Count > 0)
                    {
                        foreach (StandardInfo standard in methodInfo.StandardList)
                        {
                            // Standards without an id are skipped, and a concentration of 0 or
                            // below is shown as 0.00.
                            if (!string.IsNullOrEmpty(standard.StandardId))
                            {
                                StandardDisplayInfo info = new StandardDisplayInfo();
                                info.StandardId = standard.StandardId;
                                info.StandardConc = standard.StandardConcentration.ToString(System.Globalization.CultureInfo.CurrentCulture);
                                if (standard.StandardConcentration <= 0)
                                {
                                    info.StandardConc = "0.00";
                                }

                                _standardList.Add(info);
                            }
                        }
                    }

                    RaisePropertyChanged(nameof(StandardList));
                }
                
                StrCurveType = MethodValidation.GetCurveFitTypeString(methodInfo.CurveType);
                _analysisWavelengthCorrectionTypeString = MethodValidation.GetCustomAnalysisCorrectionString(methodInfo.AnalysisCorrection);
                AnalysisWavelengthCorrectionRange = string.Empty;
                // The correction range shows one wavelength for single correction, and two
                // wavelengths joined by a dash for multi correction. Any other correction type
                // shows a single space. It stays empty when no analysis wavelength is selected or
                // when a needed wavelength is not positive.
                if (methodInfo.AnalysisWavelengthSelected)
                {
                    if (methodInfo.AnalysisCorrection == AnalysisCorrectionEnum.CUSTOM_ANALYSIS_CORRECTION_SINGLE)
                    {
                        if (methodInfo.AnalysisCorrectionWavelengthSingle > 0)
                        {
                            AnalysisWavelengthCorrectionRange = methodInfo.AnalysisCorrectionWavelengthSingle.ToString(System.Globalization.CultureInfo.CurrentCulture) + " (nm)";
                        }
                    }
                    else if (methodInfo.AnalysisCorrection == AnalysisCorrectionEnum.CUSTOM_ANALYSIS_CORRECTION_MULTI)
                    {
                        if (methodInfo.AnalysisCorrectionWavelengthOne > 0 && methodInfo.AnalysisCorrectionWavelengthTwo > 0)
                        {
                            AnalysisWavelengthCorrectionRange = methodInfo.AnalysisCorrectionWavelengthOne.ToString(System.Globalization.CultureInfo.CurrentCulture) + " - " +
                                                                methodInfo.AnalysisCorrectionWavelengthTwo.ToString(System.Globalization.CultureInfo.CurrentCulture) + " (nm)";
                        }
                    }
                    else
                    {
                        AnalysisWavelengthCorrectionRange = " ";
                    }
                }

                RaisePropertyChanged(nameof(AnalysisWavelengthCorrectionRange));
                RaisePropertyChanged(nameof(AnalysisWavelengthCorrectionTypeString));

                // For standard curves, the analysis equation is either the chosen wavelength, for
                // example 260 giving the name A260 and the equation A(260), or the method's own
                // analysis equation with its units.
                if (methodInfo.IsStandardCurveMethod)
                {
                    if (methodInfo.AnalysisWavelengthSelected)
                    {
                        // AnalysisWavelength has already been formatted above with the current
                        // culture, so the name and the equation use that text.
                        EquationInfo equationInfo = new EquationInfo { EquationName = $"A{AnalysisWavelength}", Equation = $"A({AnalysisWavelength})", Units = "nm" };

                        StrAnalysisEquationName = $"{equationInfo.EquationName}";
                        StrAnalysisEquation = $"{equationInfo.Equation}";
                        StrEqUnits = "nm";
                    }
                    else
                    {
                        // With no wavelength selected and no analysis equation, all three equation
                        // strings are cleared.
                        if (methodInfo.AnalysisEquation != null)
                        {
                            StrAnalysisEquation = $"{methodInfo.AnalysisEquation.EquationName}, " + Strings.QuantCustomMethodAnalysisEquationDetails
                                                                                                 + $" : {methodInfo.AnalysisEquation.Equation}";
                            StrEqUnits = methodInfo.AnalysisEquation.Units;

                            StrAnalysisEquationName = $"{methodInfo.AnalysisEquation.EquationName}";
                        }
                        else
                        {
                            StrAnalysisEquation = string.Empty;
                            StrEqUnits = string.Empty;
                            StrAnalysisEquationName = string.Empty;
                        }
                    }

                    RaisePropertyChanged(nameof(StrEqUnits));
                    RaisePropertyChanged(nameof(StrAnalysisEquation));
                }
                
                // Tags are joined with commas. Example: DNA and RNA give "DNA, RNA, ", and the
                // trim leaves "DNA, RNA". The trim also removes commas or spaces at the outer ends
                // of the first and last tag names.
                TagList = string.Empty;
                if (SelectedMethod?.Tags != null)
                {
                    foreach (string tagName in SelectedMethod.Tags)
                    {
                        TagList = TagList + tagName + ", ";
                    }
                }

                TagList = TagList.Trim(new char[] { ',', ' ' });
            }));
        }

        /// <summary>
        /// Gets/sets reference to selected sort attributes from drop down list
        /// </summary>
        public ObservableCollection<string> SortingOptions
        {
            get => _sortingOptions;

            set => SetProperty(ref _sortingOptions, value);
        }

        /// <summary>
        /// Gets/sets selected sort attribute in drop down list
        /// </summary>
        public string SelectedSortingOption
        {
            get => _selectedSortingOption;

            set => SetProperty(ref _selectedSortingOption, value);
        }

        /// <summary>
        /// Collection of all equations
        /// </summary>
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

        /// <summary>
        /// Collection of all standards
        /// </summary>
        public ObservableCollection<StandardDisplayInfo> StandardList
        {
            get
            {
                return _standardList;
            }

            set
            {
                SetProperty(ref _standardList, value);
            }
        }

        /// <summary>
        /// Measurement Range
        /// </summary>
        public string MeasurementRange
        {
            get => _measurementRange;
            set => SetProperty(ref _measurementRange, value);
        }

        /// <summary>
        /// Measurement Range Type
        /// </summary>
        public string MeasurementRangeType
        {
            get => _measurementRangeType;
            set => SetProperty(ref _measurementRangeType, value);
        }

        /// <summary>
        /// Analysis Wavelength
        /// </summary>
        public string AnalysisWavelength
        {
            get => _analysisWavelength;

            set => SetProperty(ref _analysisWavelength, value);
        }

        /// <summary>
        /// Extended Coefficient
        /// </summary>
        public string ExtCoeff
        {
            get => _extCoeff;
            set => SetProperty(ref _extCoeff, value);
        }

        /// <summary>
        /// Gets the variable results as well.
        /// </summary>
        public string StandardConcHeader
        {
            get
            {
                // Recomputed from the selected method's ResultName on every read, so
                // LoadMethodParamsToTableDetails only needs to raise the change notification.
                _standardConcHeader = SelectedMethod?.Method.ResultName;
                return _standardConcHeader;
            }
        }

        /// <summary>
        /// Gets/sets formula discription
        /// </summary>
        public string StrAnalysisEquation
        {
            get => _strAnalysisEquation;
            set => SetProperty(ref _strAnalysisEquation, value);
        }

        /// <summary>
        /// Gets/sets Analysis wavelength title
        /// </summary>
        public string StrAnalysisEquationName
        {
            get => _strAnalysisEquationName;

            set => SetProperty(ref _strAnalysisEquationName, value);
        }

        /// <summary>
        /// Event to Filter list of method based on user text.
        /// </summary>
        /// <param name="sender">
        /// Sender of Event
        /// </param>
        /// <param name="e">
        /// Filter Event 
        /// </param>
        public void Filter(object sender, FilterEventArgs e)
        {
            // Used as a collection view filter. An empty search accepts every method; otherwise
            // the name must contain the search text, ignoring case, so "dna" matches "dsDNA".
            // Items of other types keep the Accepted value they arrived with.
            if (e.Item is CustomMethodData customMethod)
            {
                if (string.IsNullOrEmpty(FilterString))
                {
                    e.Accepted = true;
                    return;
                }

                e.Accepted = customMethod.Method.MethodName.ToLower().Contains(FilterString.ToLower());
            }
        }

        /// <summary>
        /// Gets/sets search string
        /// </summary>
        public string FilterString
        {
            get => _filterString;
            set
            {
                // Raises a notification on every set, even when the text is unchanged.
                _filterString = value;
                RaisePropertyChanged(nameof(FilterString));
            }
        }

        /// <summary>
        /// Gets/sets tag list
        /// </summary>
        public string TagList
        {
            get => _tagList;
            set
            {
                _tagList = value;
                RaisePropertyChanged(nameof(TagList));
            }
        }

        /// <summary>
        /// Gets/sets empty method list flag.
        /// </summary>
        public bool IsMethodListEmpty
        {
            get => _isMethodListEmpty;
            set => SetProperty(ref _isMethodListEmpty, value);
        }

        /// <summary>
        /// Gets/sets hide standard table flag.
        /// </summary>
        public bool HideStandardTable
        {
            get => _hideStandardTable;
            set => SetProperty(ref _hideStandardTable, value);
        }

        /// <summary>
        /// UseExtCoeff
        /// </summary>
        public bool UseExtCoeff
        {
            get => _useExtCoeff;
            set => SetProperty(ref _useExtCoeff, value);
        }

        /// <summary>
        /// Gets/sets UseUserFactor value
        /// </summary>
        public bool UseUserFactor
        {
            get => _useUserFactor;
            set => SetProperty(ref _useUserFactor, value);
        }

        /// <summary>
        /// Gets/sets UserFactor text
        /// </summary>
        public string UserFactor
        {
            get => _userFactor;
            set => SetProperty(ref _userFactor, value);
        }

        /// <summary>
        /// Gets/sets ResultUnits text
        /// </summary>
        public string ResultUnits
        {
            get => _resultUnits;
            set => SetProperty(ref _resultUnits, value);
        }

        /// <summary>
        /// Gets/sets MolecularWeight text
        /// </summary>
        public string MolecularWeight
        {
            get => _molecularWeight;
            set => SetProperty(ref _molecularWeight, value);
        }

        /// <summary>
        /// Analysis Wavelength Correction TypeString
        /// </summary>
        public string AnalysisWavelengthCorrectionTypeString
        {
            get
            {
                return _analysisWavelengthCorrectionTypeString;
            }

            set
            {
                SetProperty(ref _analysisWavelengthCorrectionTypeString, value);
            }
        }

        /// <summary>
        /// Analysis Wavelength Correction String
        /// </summary>
        public string AnalysisWavelengthCorrectionRange
        {
            get
            {
                return _analysisWavelengthCorrectionRange;
            }

            set
            {
                SetProperty(ref _analysisWavelengthCorrectionRange, value);
            }
        }

        /// <summary>
        /// Gets/sets string Curve type
        /// </summary>
        public string StrCurveType
        {
            get => _strCurveType;
            set => SetProperty(ref _strCurveType, value);
        }

        /// <summary>
        /// Gets/sets Eqaution unit type
        /// </summary>
        public string StrEqUnits
        {
            get => _strEqUnits;
            set => SetProperty(ref _strEqUnits, value);
        }
    }
}
