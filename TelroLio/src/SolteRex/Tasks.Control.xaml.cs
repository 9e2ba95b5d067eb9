using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace SolteRex
{
    /// <summary>
    /// Вкладка "Задания" прибора: задания в порядке прибора (флажок - выполнять) и итог
    /// выбранного задания. Выполняет задания TasksRunner (меню "Задания"), итоги здесь
    /// обновляются по его TaskChanged.
    /// </summary>
    public partial class TasksControl : UserControl
    {
        /// <summary>
        /// One view model per task type, kept across devices (each builds its own editors).
        /// </summary>
        private readonly Dictionary<TaskType, TaskViewModel> _taskViewModels;
        private readonly ObservableCollection<TaskViewModel> _taskViewModelColl;

        public ObservableCollection<TaskViewModel> TaskViewModelColl
        {
            get { return _taskViewModelColl; }
        }

        /// <summary>
        /// Called with the device model when a task of it is switched on or off.
        /// </summary>
        public TasksCommandControlHandler CallbackTasksChanged { get; set; }

        public static readonly DependencyProperty ModelProperty = DependencyProperty.Register("Model", typeof(MirevelDeviceModel), typeof(TasksControl),
            new PropertyMetadata(OnModelPropertyChanged));
        public MirevelDeviceModel Model
        {
            get { return (MirevelDeviceModel)GetValue(ModelProperty); }
            set { SetValue(ModelProperty, value); }
        }

        public TasksControl()
        {
            _taskViewModels = new Dictionary<TaskType, TaskViewModel>();
            _taskViewModelColl = new ObservableCollection<TaskViewModel>();
            InitializeComponent();
            // A hidden tab is unloaded and hears nothing, so its results are read again when it
            // is shown.
            Loaded += (sender, e) => { TasksRunner.TaskChanged += OnTaskChanged; OnTaskChanged(Model); };
            Unloaded += (sender, e) => TasksRunner.TaskChanged -= OnTaskChanged;
        }

        private static void OnModelPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            ((TasksControl)sender).SetModel((MirevelDeviceModel)e.NewValue);
        }

        /// <summary>
        /// The tasks are listed in the device's order; the task chosen last time on any device
        /// (TaskTypeSaved) is selected again when the device has it.
        /// </summary>
        private void SetModel(MirevelDeviceModel model)
        {
            _taskViewModelColl.Clear();
            if (model == null)
                return;
            TaskType saved = model.TreeStructure.TaskTypeSaved;
            foreach (MirevelDeviceTask task in model.TaskCollOrdered)
            {
                TaskViewModel viewModel;
                if (!_taskViewModels.TryGetValue(task.TaskTyp, out viewModel))
                {
                    viewModel = new TaskViewModel(task.TaskTyp, this);
                    _taskViewModels[task.TaskTyp] = viewModel;
                }
                viewModel.ApplyViewModel(task.TaskIndex, model, task.TaskTyp == saved);
                _taskViewModelColl.Add(viewModel);
            }
        }

        /// <summary>
        /// The runner changed a task of a device; when it is the shown one, the result fields are
        /// read again.
        /// </summary>
        private void OnTaskChanged(object data)
        {
            if (data != Model)
                return;
            foreach (TaskViewModel viewModel in _taskViewModelColl)
                viewModel.Refresh();
        }
    }
}
