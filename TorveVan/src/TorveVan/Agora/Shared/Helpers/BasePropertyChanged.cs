/*
 * Raises PropertyChanged for the calling member, so a property setter that calls
 * OnPropertyChanged() with no argument reports its own name.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace TorveVan.Agora.Shared.Helpers
{
    public class BasePropertyChanged : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged([CallerMemberName]string name = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
