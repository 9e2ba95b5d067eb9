/*
 * Presents one device task as a set of WPF list items: a read-only status box, a read-only
 * timestamp box and, for firmware updates only, a file-path editor with a browse button. The
 * constructor builds these controls once, bound back to this object. ApplyViewModel then attaches
 * the object to a device model and fills the item collection, so it must be called before the
 * bound properties show any task data. Property getters and setters pass through to the device
 * task from the model, returning empty strings and ignoring writes while no task is attached.
 * Enabling or disabling the task is reported to the owning TasksControl through its callback.
 */
using Microsoft.Win32;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

using SLibX;

namespace SolteRex
{
    /// <summary>
    /// One instance serves one task type and can be re-pointed at different models by calling
    /// ApplyViewModel again, which reuses the controls built in the constructor.
    /// </summary>
    public class TaskViewModel : ModuleNotifyBase
    {
        /// <summary>
        /// Owner control whose CallbackTasksChanged is invoked when the enabled flag of the task
        /// flips.
        /// </summary>
        private TasksControl _master;
        /// <summary>
        /// Task taken from the current model by type; null while no model is applied, which makes
        /// every Common_ property return empty and ignore writes.
        /// </summary>
        private MirevelDeviceTask _deviceTask;
        private MirevelDeviceModel _model;
        /// <summary>
        /// Zero-based position; TaskName shows it plus one.
        /// </summary>
        private int _taskIndex;
        private TaskType _taskType;
        private bool _isSelected;
        private ObservableCollection<ConfgListItem> _taskPropViewModelColl;

        /// <summary>
        /// List items are created once in the constructor and re-added to the collection on each
        /// ApplyViewModel, so their controls and bindings survive model changes.
        /// </summary>
        private ConfgListItem _listItem_textBoxTaskStatus;
        private ConfgListItem _listItem_textBoxTaskTimestamp;
        private TextBox _textBoxFirmwareUpd_Path;
        private Button _buttonFirmwareUpd_Path;
        private ConfgListItem _listItem_gridFirmwareUpd_Path;

        #region Свойства 
        public ObservableCollection<ConfgListItem> TaskPropViewModelColl
        {
            get { return _taskPropViewModelColl; }
        }

        public int TaskIndex
        {
            get { return _taskIndex; }
        }

        /// <summary>
        /// The localized resource is chosen by task type and prefixed with the one-based index,
        /// e.g. index 0 with FirmwareUpd gives "1. " followed by the writeFirmware resource text.
        /// </summary>
        public string TaskName
        {
            get
            {
                if (_taskType == TaskType.FirmwareUpd)
                {
                    return (_taskIndex + 1) + ". " + Application.Current.FindResource("writeFirmware");
                }
                if (_taskType == TaskType.ClearJWork)
                {
                    return (_taskIndex + 1) + ". " + Application.Current.FindResource("clearWorkRecords");
                }
                if (_taskType == TaskType.ClearJService)
                {
                    return (_taskIndex + 1) + ". " + Application.Current.FindResource("clearServiceRecords");
                }
                if (_taskType == TaskType.BaseAllWrite)
                {
                    return (_taskIndex + 1) + ". " + Application.Current.FindResource("writeConfiguration");
                }
                if (_taskType == TaskType.BaseAllRead)
                {
                    return (_taskIndex + 1) + ". " + Application.Current.FindResource("readConfiguration");
                }
                if (_taskType == TaskType.BaseVerRead)
                {
                    return (_taskIndex + 1) + ". " + Application.Current.FindResource("readFWVersion");
                }
                if (_taskType == TaskType.ClearJTelem)
                {
                    return (_taskIndex + 1) + ". " + Application.Current.FindResource("clearingTelemetry");
                }
                if (_taskType == TaskType.ClearJCoord)
                {
                    return (_taskIndex + 1) + ". " + Application.Current.FindResource("clearingCoordinates");
                }
                if (_taskType == TaskType.DevReboot)
                {
                    return (_taskIndex + 1) + ". " + Application.Current.FindResource("rebootDevice");
                }
                if (_taskType == TaskType.Unknown)
                {
                    return (_taskIndex + 1) + ". " + Application.Current.FindResource("notKnown");
                }
                else
                {
                    // Types without a dedicated resource fall back to the text from ToText.
                    return (_taskIndex + 1) + ". " + _taskType.ToText();
                }
            }
        }

        /// <summary>
        /// Reads and writes the enabled flag of the attached task; with no task it reads false and
        /// ignores writes.
        /// </summary>
        public bool TaskFlag
        {
            get
            {
                if (_deviceTask == null)
                {
                    return false;
                }
                return _deviceTask.TaskIsEnabled;
            }

            set
            {
                if (_deviceTask == null)
                {
                    return;
                }

                // Only a real change touches the task, so setting the same value again neither
                // resets fields nor fires the callback.
                if (_deviceTask.TaskIsEnabled != value)
                {
                    _deviceTask.TaskIsEnabled = value;
                    // Disabling zeroes the error code, while enabling clears the previous status
                    // and timestamp and notifies the bound boxes so they show empty.
                    if (!value)
                    {
                        _deviceTask.TaskError = 0;
                    }
                    else
                    {
                        _deviceTask.TaskStatus = "";
                        _deviceTask.TaskTimestamp = "";
                        OnPropertyChanged("Common_Timestamp");
                        OnPropertyChanged("Common_TaskStatus");
                    }

                    // The callback receives the model, not the task, so the owner can react at
                    // device level.
                    if (_master.CallbackTasksChanged != null)
                    {
                        _master.CallbackTasksChanged(_model);
                    }
                }
            }
        }

        public Visibility TaskVisibility
        {
            get
            {
                return Visibility.Visible;
            }
        }

        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                // Selection is ignored until a model is applied, so a selection made before then
                // is not kept.
                if (_model == null)
                {
                    return;
                }
                _isSelected = value;
                if (value)
                {
                    // Selecting records the task type in the model's tree state; deselecting
                    // leaves the saved type as it was.
                    _model.TreeStructure.TaskTypeSaved = _taskType;
                }
            }
        }

        public string Common_TaskStatus
        {
            get
            {
                if (_deviceTask != null)
                {
                    return _deviceTask.TaskStatus;
                }
                else
                {
                    return "";
                }
            }

            // Null writes are dropped; this setter raises no change notification, so the displayed
            // value updates when Refresh or ApplyViewModel raises it.
            set
            {
                if (value == null || _deviceTask == null)
                {
                    return;
                }

                if (_deviceTask.TaskStatus != value)
                {
                    _deviceTask.TaskStatus = value;
                }
            }
        }

        /// <summary>
        /// Falls back to the taskCompletionInformation resource while the status is empty.
        /// </summary>
        public string Common_TaskStatusTooltip
        {
            get
            {
                string result = Common_TaskStatus;
                if (result == "")
                {
                    return Application.Current.FindResource("taskCompletionInformation").ToString();
                }
                else
                {
                    return result;
                }
            }
        }

        public string Common_Timestamp
        {
            get
            {
                if (_deviceTask != null)
                {
                    return _deviceTask.TaskTimestamp;
                }
                else
                {
                    return "";
                }
            }

            set
            {
                if (value == null || _deviceTask == null)
                {
                    return;
                }

                if (_deviceTask.TaskTimestamp != value)
                {
                    _deviceTask.TaskTimestamp = value;
                }
            }
        }

        public string Common_TaskParam1
        {
            get
            {
                if (_deviceTask != null)
                {
                    return _deviceTask.TaskParam1;
                }
                else
                {
                    return "";
                }
            }

            set
            {
                if (value == null || _deviceTask == null)
                {
                    return;
                }

                // A real change stores the path in TaskParam1 and notifies both the path text and
                // its tooltip, which depends on it.
                if (_deviceTask.TaskParam1 != value)
                {
                    _deviceTask.TaskParam1 = value;
                    OnPropertyChanged("Common_TaskParam1");
                    OnPropertyChanged("Common_TaskParam1Tooltip");
                }
            }
        }

        /// <summary>
        /// Shows the enterPathSelectSbinFile hint while no path is set, otherwise the path itself.
        /// </summary>
        public string Common_TaskParam1Tooltip
        {
            get
            {
                string result = Common_TaskParam1;
                if (result == "")
                {
                    return Application.Current.FindResource("enterPathSelectSbinFile").ToString();
                }
                else
                {
                    return result;
                }
            }
        }
        #endregion

        /// <summary>
        /// Builds all controls for the task type here; the model and task stay null until
        /// ApplyViewModel is called.
        /// </summary>
        public TaskViewModel(TaskType taskType, TasksControl master)
        {
            _taskIndex = 0;
            _taskType = taskType;
            _master = master;
            _model = null;
            _isSelected = false;
            _taskPropViewModelColl = new ObservableCollection<ConfgListItem>();

            #region Элементы управления для задачи
            // Status box is read-only and limited to 512 characters; its key handler lets arrow,
            // Enter and Tab keys move focus between boxes.
            TextBox textBox = new TextBox();
            textBox.MaxLength = 512;
            textBox.IsReadOnly = true;
            textBox.SetBinding(TextBox.TextProperty, new Binding("Common_TaskStatus") { Source = this });
            textBox.SetBinding(TextBox.ToolTipProperty, new Binding("Common_TaskStatusTooltip") { Source = this });
            textBox.PreviewKeyDown += OnTextBox_PreviewKeyDown;
            _listItem_textBoxTaskStatus = new ConfgListItem(
                Application.Current.FindResource("state").ToString(), 
                Application.Current.FindResource("executionResult").ToString(),
                textBox, "");

            textBox = new TextBox();
            textBox.MaxLength = 512;
            textBox.IsReadOnly = true;
            textBox.SetBinding(TextBox.TextProperty, new Binding("Common_Timestamp") { Source = this });
            textBox.PreviewKeyDown += OnTextBox_PreviewKeyDown;
            _listItem_textBoxTaskTimestamp = new ConfgListItem(
                Application.Current.FindResource("state").ToString(),
                Application.Current.FindResource("dateTimeOfResult").ToString(),
                textBox, "");

            // The path editor exists only for firmware updates; for other types its fields stay
            // null, and ApplyViewModel checks the same condition before adding it.
            if (_taskType == TaskType.FirmwareUpd)
            {
                Grid gridFirmwareUpd_Path = new Grid();
                gridFirmwareUpd_Path.ColumnDefinitions.Add(new ColumnDefinition());
                gridFirmwareUpd_Path.ColumnDefinitions.Add(new ColumnDefinition());
                // The text box takes the width left over while the browse button keeps a fixed 30
                // units.
                gridFirmwareUpd_Path.ColumnDefinitions[0].Width = new GridLength(10, GridUnitType.Star);
                gridFirmwareUpd_Path.ColumnDefinitions[1].Width = new GridLength(30);

                _textBoxFirmwareUpd_Path = new TextBox();
                _textBoxFirmwareUpd_Path.SetValue(Grid.ColumnProperty, 0);
                _textBoxFirmwareUpd_Path.Margin = new Thickness(0, 0, 4, 0);
                _textBoxFirmwareUpd_Path.MaxLength = 512;
                // PropertyChanged trigger writes every keystroke straight into TaskParam1 instead
                // of waiting for focus loss.
                _textBoxFirmwareUpd_Path.SetBinding(TextBox.TextProperty, new Binding("Common_TaskParam1") { Source = this, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged});
                _textBoxFirmwareUpd_Path.SetBinding(TextBox.ToolTipProperty, new Binding("Common_TaskParam1Tooltip") { Source = this });
                gridFirmwareUpd_Path.Children.Add(_textBoxFirmwareUpd_Path);

                _buttonFirmwareUpd_Path = new Button();
                _buttonFirmwareUpd_Path.Content = "...";
                _buttonFirmwareUpd_Path.ToolTip = Application.Current.FindResource("selectSbinFile").ToString();
                _buttonFirmwareUpd_Path.SetValue(Grid.ColumnProperty, 1);
                _buttonFirmwareUpd_Path.Click += ButtonFirmwareUpd_Path_Click;
                gridFirmwareUpd_Path.Children.Add(_buttonFirmwareUpd_Path);

                _listItem_gridFirmwareUpd_Path = new ConfgListItem(
                    Application.Current.FindResource("menuSettings").ToString(), 
                    Application.Current.FindResource("pathSbinFile").ToString(),
                    gridFirmwareUpd_Path, "");
            }
            #endregion
        }

        /// <summary>
        /// Re-points this object at a model: stores index and selection, looks up the matching
        /// task, rebuilds the item list and re-raises change notifications so the reused controls
        /// show the new task's data.
        /// </summary>
        public void ApplyViewModel(int taskIndex, MirevelDeviceModel model, bool isSelected)
        {
            _taskIndex = taskIndex;
            // Clearing first prevents duplicate items when the method is called repeatedly on the
            // same instance.
            _taskPropViewModelColl.Clear();
            _model = model;
            _isSelected = isSelected;
            if (_model != null)
            {
                // With a null model the task is also cleared, so the controls show empty values
                // rather than those of the previous model.
                _deviceTask = _model.GetTaskOrderedByType(_taskType);
            }
            else
            {
                _deviceTask = null;
            }

            // Order of adding sets display order: status, timestamp, then the path item for
            // firmware updates.
            _taskPropViewModelColl.Add(_listItem_textBoxTaskStatus);
            OnPropertyChanged("Common_TaskStatus");
            OnPropertyChanged("Common_TaskStatusTooltip");
            _taskPropViewModelColl.Add(_listItem_textBoxTaskTimestamp);
            OnPropertyChanged("Common_Timestamp");

            if (_taskType == TaskType.FirmwareUpd)
            {
                _taskPropViewModelColl.Add(_listItem_gridFirmwareUpd_Path);
                OnPropertyChanged("Common_TaskParam1");
                OnPropertyChanged("Common_TaskParam1Tooltip");
            }

            // Перерисовка результата
            ICollectionView view = CollectionViewSource.GetDefaultView(_taskPropViewModelColl);
            if (view != null)
            {
                // Existing group descriptions are cleared before adding, since the default view is
                // shared and would otherwise gain another Category grouping on each call.
                view.GroupDescriptions.Clear();
                view.GroupDescriptions.Add(new PropertyGroupDescription("Category"));
            }
        }

        /// <summary>
        /// Re-reads status and timestamp from the task, whose setters do not notify by themselves.
        /// </summary>
        public void Refresh()
        {
            OnPropertyChanged("Common_TaskStatus");
            OnPropertyChanged("Common_TaskStatusTooltip");
            OnPropertyChanged("Common_Timestamp");
        }

        /// <summary>
        /// Browsing is only possible with a model applied; cancelling the dialog leaves the path
        /// unchanged.
        /// </summary>
        private void ButtonFirmwareUpd_Path_Click(object sender, RoutedEventArgs e)
        {
            if (_model != null)
            {
                // Диалог для открытия файла
                OpenFileDialog openFileDialog = new OpenFileDialog();
                // Filter shows files with extensions .sbin or .sbinx under the localized
                // controllerSoftware label.
                openFileDialog.Filter = Application.Current.FindResource("controllerSoftware").ToString() + " (*.sbin;*.sbinx)|*.sbin;*.sbinx";
                if (openFileDialog.ShowDialog() == true)
                {
                    // Assigning through the property stores the path in the task as well as
                    // updating the text box.
                    Common_TaskParam1 = openFileDialog.FileName;
                    OnPropertyChanged("Common_TaskParam1");
                    OnPropertyChanged("Common_TaskParam1Tooltip");
                }
            }
        }

        /// <summary>
        /// Moves focus among list items whose content is a TextBox, wrapping at both ends; the
        /// firmware path item holds a Grid, so it is never a target.
        /// </summary>
        private void OnTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            if (textBox != null)
            {
                TextBox textBoxFirst = null;
                TextBox textBoxPrev = null;
                TextBox textBoxCurr = null;
                TextBox textBoxNext = null;
                TextBox textBoxLast = null;
                // One pass finds the first and last boxes, the one that raised the event, the box
                // just before it and the first box after it.
                foreach (ConfgListItem cli in _taskPropViewModelColl)
                {
                    TextBox tb = cli.Content as TextBox;
                    if (tb != null)
                    {
                        if (textBoxFirst == null)
                        {
                            textBoxFirst = tb;
                        }
                        textBoxLast = tb;

                        if (tb == textBox)
                        {
                            textBoxCurr = tb;
                        }
                        else
                        {
                            // Before the current box is met this keeps being overwritten, so it
                            // ends as the immediate predecessor.
                            if (textBoxCurr == null)
                            {
                                textBoxPrev = tb;
                            }
                            else
                            {
                                if (textBoxNext == null)
                                {
                                    textBoxNext = tb;
                                }
                            }
                        }
                    }
                }
                TextBox textBoxTarget = null;
                if (e.Key == Key.Up)
                {
                    // Up goes to the predecessor or wraps to the last box; with status and
                    // timestamp, Up on status focuses timestamp.
                    textBoxTarget = (textBoxPrev != null) ? textBoxPrev : textBoxLast;
                }
                else if (e.Key == Key.Down || e.Key == Key.Enter || e.Key == Key.Tab)
                {
                    // Down, Enter and Tab go to the next box or wrap to the first; Down on
                    // timestamp goes back to status.
                    textBoxTarget = (textBoxNext != null) ? textBoxNext : textBoxFirst;
                }
                // The key is marked handled only when focus actually moves, so with a single box
                // the key keeps its default behaviour.
                if (textBoxTarget != null && textBoxTarget != textBox)
                {
                    textBoxTarget.SelectAll();
                    textBoxTarget.Focus();
                    e.Handled = true;
                }
            }
        }
    }
}
