using Pegasus.Client.Modules.AppBase;
using Unity;

namespace Pegasus.Client.Modules.CustomMethod
{
    /// <summary>
    /// Registers the module's views with their view models for navigation, and its processors, in
    /// the shell's container.
    /// </summary>
    public class CustomMethodModule
    {
        public void RegisterTypes(IUnityContainer container)
        {
            RegisterProcessors(container);
            RegisterViews(container);
        }

        /// <summary>
        /// One instance per processor type, under the name the run view model asks for.
        /// </summary>
        public static void RegisterProcessors(IUnityContainer container)
        {
            container.RegisterSingleton<IAppProcessor, CustomMethodWithFormulaMeasureProcessor>(nameof(CustomMethodWithFormulaMeasureProcessor));
            container.RegisterSingleton<IAppProcessor, CustomMethodWithStandardsMeasureProcessor>(nameof(CustomMethodWithStandardsMeasureProcessor));
            container.RegisterSingleton<IAppProcessor, CustomsHistoryProcessor>(nameof(CustomsHistoryProcessor));
        }

        /// <summary>
        /// Each view is handed out with its view model as DataContext, by type and by view name.
        /// </summary>
        private static void RegisterViews(IUnityContainer container)
        {
            container.RegisterFactory<CustomSetup>(c => new CustomSetup { DataContext = c.Resolve<CustomSetupViewModel>() });
            container.RegisterFactory<CustomRunView>(c => new CustomRunView { DataContext = c.Resolve<CustomRunViewModel>() });
            container.RegisterFactory<CustomEditorView>(c => new CustomEditorView { DataContext = c.Resolve<CustomEditorViewModel>() });
            container.RegisterFactory<CustomStandardsEditorView>(c => new CustomStandardsEditorView { DataContext = c.Resolve<CustomStandardsEditorViewModel>() });
            container.RegisterFactory<object>(nameof(CustomSetup), c => c.Resolve<CustomSetup>());
            container.RegisterFactory<object>(nameof(CustomRunView), c => c.Resolve<CustomRunView>());
            container.RegisterFactory<object>(nameof(CustomEditorView), c => c.Resolve<CustomEditorView>());
            container.RegisterFactory<object>(nameof(CustomStandardsEditorView), c => c.Resolve<CustomStandardsEditorView>());
        }
    }
}
