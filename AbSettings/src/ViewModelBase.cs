/*
 * Base of the view models: raises PropertyChanged for a property of the instance, and
 * StaticPropertyChanged, the event WPF listens to for static properties, for a static one.
 */
using System;
using System.ComponentModel;

namespace AbSettings
{
    public class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public static event EventHandler<PropertyChangedEventArgs> StaticPropertyChanged;

        public void InvokePropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public static void InvokePropertyChangedStatic(string propertyName)
        {
            var handler = StaticPropertyChanged;
            if (handler != null)
            {
                handler(null, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
