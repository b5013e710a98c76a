using NanoDropOne.Clients.Core.Interfaces.Security;
using Pegasus.Client.Core.Infrastructure.Services;
using Pegasus.Client.Core.Resources.Localization;
using Pegasus.Common.Contracts.Instrument;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;

namespace Pegasus.Client.Core.CommonUI.Header
{
    /// <summary>
    /// Header of a screen: the experiment name, the name of the next measurement, information and
    /// error texts, and the End command of a run.
    /// </summary>
    public class HeaderViewModel : BindableBase
    {
        private readonly IInstrumentConfigClient _instrumentConfigClient;
        private string _nameBase;
        private bool _nameBaseEnabled = true;
        private bool _isAutoNamingChecked = true;
        private int _sampleIndex = 1;
        private string _experimentName;
        private string _measurementInfo;
        private string _errorMsg;
        private DelegateCommand _endCommand;

        /// <summary>
        /// Creates the header. Only the instrument configuration is read (for Location); the other
        /// services are the shell's and may be null.
        /// </summary>
        public HeaderViewModel(
            IRegionManager regionManager,
            ISecurityService securityService,
            IEventAggregator eventAggregator,
            IFileDialogService fileDialogService,
            IDispatcherService dispatcherService,
            IInstrumentConfigClient instrumentConfigClient)
        {
            _instrumentConfigClient = instrumentConfigClient;
            _nameBase = Strings.strBlank;
        }

        /// <summary>
        /// Where the instrument measures, from the instrument configuration.
        /// </summary>
        public MeasurementLocation Location => _instrumentConfigClient.Location;

        /// <summary>
        /// The name part of the next measurement's name (e.g. "Sample").
        /// </summary>
        public string NameBase
        {
            get => _nameBase;
            set
            {
                if (SetProperty(ref _nameBase, value))
                {
                    RaisePropertyChanged(nameof(NextSampleName));
                }
            }
        }

        /// <summary>
        /// Whether the user may edit NameBase.
        /// </summary>
        public bool NameBaseEnabled
        {
            get => _nameBaseEnabled;
            set => SetProperty(ref _nameBaseEnabled, value);
        }

        /// <summary>
        /// Whether the next name gets the running SampleIndex appended.
        /// </summary>
        public bool IsAutoNamingChecked
        {
            get => _isAutoNamingChecked;
            set
            {
                if (SetProperty(ref _isAutoNamingChecked, value))
                {
                    RaisePropertyChanged(nameof(NextSampleName));
                }
            }
        }

        /// <summary>
        /// The number of the next measurement of the current name (1-based).
        /// </summary>
        public int SampleIndex
        {
            get => _sampleIndex;
            set
            {
                if (SetProperty(ref _sampleIndex, value))
                {
                    RaisePropertyChanged(nameof(NextSampleName));
                }
            }
        }

        /// <summary>
        /// The name the next measurement gets: "NameBase SampleIndex" with auto naming, otherwise
        /// NameBase.
        /// </summary>
        public string NextSampleName => IsAutoNamingChecked ? $"{NameBase} {SampleIndex}" : NameBase;

        public string ExperimentName
        {
            get => _experimentName;
            set => SetProperty(ref _experimentName, value);
        }

        /// <summary>
        /// Information about the measurements (e.g. whether the standard curve is valid).
        /// </summary>
        public string MeasurementInfo
        {
            get => _measurementInfo;
            set => SetProperty(ref _measurementInfo, value);
        }

        public string ErrorMsg
        {
            get => _errorMsg;
            set => SetProperty(ref _errorMsg, value);
        }

        /// <summary>
        /// Ends the run; the run view model sets its own End command here.
        /// </summary>
        public DelegateCommand EndCommand
        {
            get => _endCommand;
            set => SetProperty(ref _endCommand, value);
        }

        /// <summary>
        /// Puts the header in its start-of-run state: the next name is "Blank 1", editable, and no
        /// texts are shown. The auto-naming choice is kept.
        /// </summary>
        public void Reset()
        {
            NameBase = Strings.strBlank;
            NameBaseEnabled = true;
            SampleIndex = 1;
            ExperimentName = string.Empty;
            MeasurementInfo = string.Empty;
            ErrorMsg = string.Empty;
        }
    }
}
