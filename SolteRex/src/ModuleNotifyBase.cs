using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace SolteRex
{
    /// <summary>
    /// Базовый класс моделей, к которым привязан интерфейс: сообщает об изменении свойства.
    /// </summary>
    public class ModuleNotifyBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
