/*
 * Holds a progress value, a message and a result text. Only the Result setter calls
 * OnPropertyChanged, with the name "Result". Progress is a plain field, and setting Message raises
 * nothing.
 */
using System;

namespace SolteRex
{
    public class DeviceBaseStatus : ModuleNotifyBase
    {
        private string _message;

        private string _result;

        public double Progress;

        public string Message
        {
            get { return _message; }
            set { _message = value; }
        }

        public string Result
        {
            get { return _result; }
            set
            {
                _result = value;
                OnPropertyChanged("Result");
            }
        }

        public DeviceBaseStatus(double progress, string message)
        {
            Progress = progress;
            Message = message;
        }
    }
}
