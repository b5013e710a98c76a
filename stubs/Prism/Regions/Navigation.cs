// Stand-in for Prism (not served here): the navigation types of Prism.Regions.
using System;
using Prism.Common;

namespace Prism.Regions
{
    /// <summary>
    /// Values passed along with a navigation request; usable with a collection initializer.
    /// </summary>
    public class NavigationParameters : ParametersBase
    {
    }

    /// <summary>
    /// What a navigation is about: its target and parameters.
    /// </summary>
    public class NavigationContext
    {
        /// <summary>Creates a context for <paramref name="target"/>; null parameters become an empty set.</summary>
        public NavigationContext(string target, NavigationParameters parameters)
        {
            Target = target;
            Parameters = parameters ?? new NavigationParameters();
        }

        /// <summary>The requested view name.</summary>
        public string Target { get; }

        /// <summary>The parameters of the request (never null).</summary>
        public NavigationParameters Parameters { get; }
    }

    /// <summary>
    /// The outcome of a navigation request.
    /// </summary>
    public class NavigationResult
    {
        /// <summary>Creates a result: true when navigated, false when cancelled.</summary>
        public NavigationResult(NavigationContext context, bool? result)
        {
            Context = context;
            Result = result;
        }

        /// <summary>Creates the result of a failed navigation (Result is false).</summary>
        public NavigationResult(NavigationContext context, Exception error)
        {
            Context = context;
            Error = error;
            Result = false;
        }

        /// <summary>The navigation's context.</summary>
        public NavigationContext Context { get; }

        /// <summary>True when navigated, false when cancelled or failed.</summary>
        public bool? Result { get; }

        /// <summary>The failure, or null.</summary>
        public Exception Error { get; }
    }

    /// <summary>
    /// Implemented by a view or its view model to take part in navigation.
    /// </summary>
    public interface INavigationAware
    {
        /// <summary>Called after the view became the active one.</summary>
        void OnNavigatedTo(NavigationContext navigationContext);

        /// <summary>Answers whether this existing view should be reused for the request.</summary>
        bool IsNavigationTarget(NavigationContext navigationContext);

        /// <summary>Called when navigation leaves this view.</summary>
        void OnNavigatedFrom(NavigationContext navigationContext);
    }

    /// <summary>
    /// Implemented by an active view or its view model to confirm or refuse leaving it.
    /// </summary>
    public interface IConfirmNavigationRequest : INavigationAware
    {
        /// <summary>Calls <paramref name="continuationCallback"/> with true to go on, false to cancel.</summary>
        void ConfirmNavigationRequest(NavigationContext navigationContext, Action<bool> continuationCallback);
    }
}
