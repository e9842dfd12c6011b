using FENLEVEL.DORVIVIO.Mvvm.Wpf;

namespace FENLEVEL.DORVIVIO.DeveloperTool.ViewModels
{
    /// <summary>
    /// The base class for view models that use the app-wide schema object.
    /// </summary>
    public abstract class SchemaViewModelBase : ObservableObject
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SchemaViewModelBase"/> class.
        /// </summary>
        protected SchemaViewModelBase()
        {
            // Every derived view model reloads on "UpdateModelData" without registering the
            // handler itself.
            App.Messenger.Register("UpdateModelData", LoadSchema);
        }

        /// <summary>
        /// Loads a new instance of the schema object.
        /// </summary>
        protected abstract void LoadSchema();
    }
}
