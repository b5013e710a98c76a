using System.Collections.Generic;
using Pegasus.Client.Core.Resources.Localization;
using Prism.Commands;
using Prism.Services.Dialogs;
using SecurityInterfaces;

namespace Pegasus.Client.Core.CommonUI.Dialogs
{
    /// <summary>
    /// The signature log of a method. In: "Title", "Name", "Signatures" (List&lt;SignatureEntry&gt;,
    /// may be absent) and "Signed" (whether the last signature is valid). OK closes it.
    /// </summary>
    public class SignatureOverviewDialogViewModel : DialogViewModelBase
    {
        /// <summary>
        /// A new, empty signature log.
        /// </summary>
        public SignatureOverviewDialogViewModel()
        {
            Title = Strings.SignatureLog;
            OkCommand = new DelegateCommand(() => Close(ButtonResult.OK));
        }

        /// <summary>
        /// The method's name.
        /// </summary>
        public string Name { get; private set; } = string.Empty;

        /// <summary>
        /// The signatures, in the order given (never null).
        /// </summary>
        public List<SignatureEntry> Signatures { get; private set; } = new List<SignatureEntry>();

        /// <summary>
        /// True when the method's last signature is valid.
        /// </summary>
        public bool Signed { get; private set; }

        /// <summary>
        /// True when there is at least one signature to list.
        /// </summary>
        public bool HasSignatures => Signatures.Count > 0;

        /// <summary>
        /// Not signed, signed and valid, or signed but no longer valid.
        /// </summary>
        public string StatusText
        {
            get
            {
                if (Signed)
                {
                    return Strings.strMethodSignedValid;
                }

                return HasSignatures ? Strings.strMethodSignatureInvalid : Strings.strNotSigned;
            }
        }

        /// <summary>
        /// Closes the dialog.
        /// </summary>
        public DelegateCommand OkCommand { get; }

        /// <inheritdoc/>
        public override void OnDialogOpened(IDialogParameters parameters)
        {
            Title = parameters?.GetValue<string>("Title") ?? Strings.SignatureLog;
            Name = parameters?.GetValue<string>("Name") ?? string.Empty;
            Signatures = parameters?.GetValue<List<SignatureEntry>>("Signatures") ?? new List<SignatureEntry>();
            Signed = parameters?.GetValue<bool>("Signed") ?? false;

            RaisePropertyChanged(nameof(Name));
            RaisePropertyChanged(nameof(Signatures));
            RaisePropertyChanged(nameof(Signed));
            RaisePropertyChanged(nameof(HasSignatures));
            RaisePropertyChanged(nameof(StatusText));
        }
    }
}
