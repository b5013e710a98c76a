using NanoDropOne.Clients.Core.Interfaces.Security;
using Pegasus.Client.Core.Infrastructure.Services;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;

namespace Pegasus.Client.Core.CommonUI.Header
{
    /// <summary>
    /// Header bar of an editor page: a title and a Back button.
    /// </summary>
    public class HeaderTemplateViewModel : BindableBase
    {
        private string _title;
        private DelegateCommand<string> _goBackCommand;

        /// <summary>
        /// Creates the header. The services are the shell's; none is used by the bar itself.
        /// </summary>
        public HeaderTemplateViewModel(
            IRegionManager regionManager,
            ISecurityService securityService,
            IEventAggregator eventAggregator,
            IFileDialogService fileDialogService,
            IDispatcherService dispatcherService,
            IInstrumentConfigClient instrumentConfigClient)
        {
        }

        public string Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }

        /// <summary>
        /// Run by the Back button; the page sets it to its own navigation.
        /// </summary>
        public DelegateCommand<string> GoBackCommand
        {
            get => _goBackCommand;
            set => SetProperty(ref _goBackCommand, value);
        }
    }
}
