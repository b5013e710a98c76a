// Stand-in for Prism (not served here): the dialog parameters and results of Prism.Services.Dialogs.
using System.Collections.Generic;
using Prism.Common;

namespace Prism.Services.Dialogs
{
    /// <summary>
    /// Values passed to and from a dialog.
    /// </summary>
    public interface IDialogParameters
    {
        /// <summary>Adds a parameter; a key may be added only once.</summary>
        void Add(string key, object value);

        /// <summary>The value of <paramref name="key"/> as a T, or default when absent or not a T.</summary>
        T GetValue<T>(string key);

        /// <summary>True with the value when <paramref name="key"/> holds a T or null; false with default otherwise.</summary>
        bool TryGetValue<T>(string key, out T value);
    }

    /// <summary>
    /// The usual <see cref="IDialogParameters"/>; usable with a collection initializer.
    /// </summary>
    public class DialogParameters : ParametersBase, IDialogParameters
    {
    }

    /// <summary>
    /// The button a dialog was closed with.
    /// </summary>
    public enum ButtonResult
    {
        /// <summary>No button (e.g. closed by the window's X).</summary>
        None = 0,
        /// <summary>OK.</summary>
        OK = 1,
        /// <summary>Cancel.</summary>
        Cancel = 2,
        /// <summary>Yes.</summary>
        Yes = 6,
        /// <summary>No.</summary>
        No = 7,
    }

    /// <summary>
    /// What a dialog hands back when it closes.
    /// </summary>
    public interface IDialogResult
    {
        /// <summary>Values returned by the dialog (never null).</summary>
        IDialogParameters Parameters { get; }

        /// <summary>The button the dialog was closed with.</summary>
        ButtonResult Result { get; }
    }

    /// <summary>
    /// The usual <see cref="IDialogResult"/>.
    /// </summary>
    public class DialogResult : IDialogResult
    {
        /// <summary>A result with <see cref="ButtonResult.None"/> and no parameters.</summary>
        public DialogResult()
            : this(ButtonResult.None, null)
        {
        }

        /// <summary>A result with the given button and no parameters.</summary>
        public DialogResult(ButtonResult result)
            : this(result, null)
        {
        }

        /// <summary>A result with the given button and parameters (null becomes empty).</summary>
        public DialogResult(ButtonResult result, IDialogParameters parameters)
        {
            Result = result;
            Parameters = parameters ?? new DialogParameters();
        }

        /// <inheritdoc/>
        public IDialogParameters Parameters { get; }

        /// <inheritdoc/>
        public ButtonResult Result { get; }
    }
}
