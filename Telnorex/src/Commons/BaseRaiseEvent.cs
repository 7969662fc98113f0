namespace Telnorex.Commons
{
    using System.ComponentModel;

    /// <summary>
    /// Base of the view models and bindable models: raises PropertyChanged for a property name.
    /// </summary>
    public class BaseRaiseEvent : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
