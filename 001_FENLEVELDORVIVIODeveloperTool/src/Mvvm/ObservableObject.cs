using System.ComponentModel;

namespace FENLEVEL.DORVIVIO.Mvvm.Wpf
{
    /// <summary>
    /// Base class for objects that tell bindings when a property changed.
    /// </summary>
    public abstract class ObservableObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
