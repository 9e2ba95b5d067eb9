/*
 * Wraps one device block as a bindable read or write entry, where the flag given at construction
 * picks which of the block's states Title and Check use. Setting Check stores the value on the
 * block, asks the host window to apply it to a group when Shift or Control is held, then raises
 * PropertyChanged.
 */
using System.Windows;
using System.ComponentModel;
using System.Windows.Forms;


namespace SolteRex
{
    public class ExecCommand : INotifyPropertyChanged
    {
        private DeviceBlockBase _block;
        private bool _isRead;
        private WindowWriteReadCommand _hostObj;

        public string Title
        {
            // Builds the text from the "read" or "write" application resource, then the block's
            // Desc in single quotes.
            get =>
                (_isRead ? System.Windows.Application.Current.FindResource("read").ToString() + " '" : System.Windows.Application.Current.FindResource("write").ToString() + " '") + _block.Desc + "'";
        }

        public bool Check
        {
            get =>
                _isRead ? _block.IsRead : _block.IsWrite;
            set
            {
                if (_isRead)
                {
                    if (_block.IsRead != value)
                    {
                        _block.IsRead = value;
                        // The modifier keys are read when the value is set, so the group update
                        // depends on the keyboard state at that moment.
                        if ((Control.ModifierKeys & Keys.Shift) == Keys.Shift || (Control.ModifierKeys & Keys.Control) == Keys.Control)
                            _hostObj.CommandSetGroup(_isRead, value);
                        // Raised only when the stored value actually changed.
                        NotifyPropertyChanged(nameof(Check)); 
                    }
                }
                else
                {
                    if (_block.IsWrite != value)
                    {
                        _block.IsWrite = value;
                        if ((Control.ModifierKeys & Keys.Shift) == Keys.Shift || (Control.ModifierKeys & Keys.Control) == Keys.Control)
                            _hostObj.CommandSetGroup(_isRead, value);
                        NotifyPropertyChanged(nameof(Check)); 
                    }
                }
            }
        }

        public bool IsRead =>
            _isRead;

        public event PropertyChangedEventHandler PropertyChanged;

        public ExecCommand(WindowWriteReadCommand hostObj, DeviceBlockBase block, bool isRead)
        {
            _hostObj = hostObj;
            _block = block;
            _isRead = isRead;
        }

        private void NotifyPropertyChanged(string propName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }
    }
}
