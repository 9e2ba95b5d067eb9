using SLibX;
using System;
using System.Windows;
using System.Threading;
using System.Windows.Input;

namespace SolteRex
{
	/// <summary>
	/// Логика взаимодействия для WindowRouteRielta.xaml
	/// </summary>
	public partial class WindowRouteRielta: Window
	{
		private ModuleThreadBase _thread;
		private MirevelDeviceModel _model;
		private MirevelDeviceConnect _device;

		private int _addrPhySensor;
		private int _addrPhyRouter;
		private bool _isAdd;
		private bool _allComplete;
		public ReltaRouteState RouteResult { get; set; }
		public string RouteResultStr { get; set; }

		public bool AllComplete
		{
			get
			{
				return _allComplete;
			}
		}

		// Конструктор
		public WindowRouteRielta(MirevelDeviceModel model, int addrPhySensor, int addrPhyRouter, bool isAdd)
		{
			_thread = null;
			_allComplete = false;
			RouteResult = ReltaRouteState.Unknown;
			RouteResultStr = "";
			_addrPhySensor = addrPhySensor;
			_addrPhyRouter = addrPhyRouter;
			_isAdd = isAdd;
			_model = model;
			_device = null;
			InitializeComponent();
			// размещение окна
			Owner = Program.CurrentWindow;
			ShowInTaskbar = false;

			// даже если делать в конструкторе, то лучше использовать RelativeSource={RelativeSource Self}
			DataContext = this;
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			PART_okCancelControl.PART_buttonOk.IsEnabled = false;
			StartThread();
		}

		private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			StopThread();
		}

		// Запуск потока
		private void StartThread()
		{
			// A second start while a run is in progress is ignored, so repeated clicks never
			// create parallel routing threads.
			if(_thread == null)
			{
				// поток маршрутизации датчика
				_thread = new ModuleThreadBase("RouteRielta", ExecuteThread);
				_thread.Finished += OnThreadFinished;
				_thread.Callback += OnThreadCallback;
				_thread.StartThread(Thread.CurrentThread.CurrentUICulture);

				// выполняется маршрутизация
				progressBarSearch.IsIndeterminate = true;
				PART_buttonRoute.IsEnabled = false;
				PART_buttonRoute.Content = Application.Current.FindResource("run").ToString() + "...";
				// выполняется маршрутизация
				labelResult.Content = "Для ускорения маршрутизации нажмите и отпустите 'тампер' роутера";
			}
		}

		// Остановка потока
		private void StopThread()
		{
			if(_thread != null)
			{
				// Finished is unsubscribed before stopping so OnThreadFinished does not run for a
				// cancelled thread and cannot close the window or overwrite the "cancelled" label.
				_thread.Finished -= new ModuleThreadDelegate(OnThreadFinished);
				_thread.StopThread();
				_thread = null;

				progressBarSearch.IsIndeterminate = false;
				PART_buttonRoute.IsEnabled = true;
				PART_buttonRoute.Content = "Маршрутизация";
				// Маршрутизация отменена
				labelResult.Content = "Маршрутизация отменена";
			}
		}
		// Вызывается в основном потоке приложения
		private void OnThreadCallback(object sender, object data)
		{
			// Callback data is shown only when it is a string; other payloads are ignored.
			string errs = data as string;
			if(errs != null)
			{
				// ошибка маршрутизации
				WindowMessageBox.ShowError(errs);
			}
		}

		// Вызывается в основном потоке приложения
		private void OnThreadFinished(object sender, object data)
		{
			_thread = null;
			progressBarSearch.IsIndeterminate = false;
			PART_buttonRoute.IsEnabled = true;
			PART_buttonRoute.Content = "Маршрутизация";

			// Only a completed add or remove closes the window by itself; any other result stays
			// visible so the user can retry.
			if((RouteResult == ReltaRouteState.CompleteAdd) || (RouteResult == ReltaRouteState.CompleteRemove))
			{
				_allComplete = true;
				Close();
				return;
			}

			// показываем результат маршрутизации
			labelResult.Content = RouteResultStr;
		}

		// Поток выполняется
		private void ExecuteThread()
		{
			// результат выполнения
			_allComplete = false;
			RouteResult = ReltaRouteState.Unknown;
			RouteResultStr = "";

			// ссылка на связное устройство
			MirevelDeviceModel model = (_model.DeviceSti != null) ? _model.DeviceSti : _model;

			// модель устройства не выбрана
			if(model == null)
			{
				// устройство не выбрано!
				_thread.RaiseCallbackAsync(Application.Current.FindResource("deviceNotSel").ToString());
				// выход
				return;
			}

			// захватываем модель
			if(!model.ModelLockTry())
			{
				RouteResultStr = Application.Current.FindResource("dataExInProgr").ToString();
				// сообщение
				_thread.RaiseCallbackAsync(RouteResultStr);
				return;
			}

			//----------------

			// результат выполнения
			bool complete = true;

			// получаем ссылку
			_device = model.GetDeviceConnect(_device);

			// устройство не выбрано
			if(_device == null)
			{
				RouteResultStr = model.GetDeviceConnectNullReason();
				// сообщение
				_thread.RaiseCallbackAsync(RouteResultStr);
				complete = false;
			}

			if(complete)
			{
				// если устройство не подключено, то подключаем его
				if(!_device.IsConnected)
				{
					// подключение
					_device.Connect(model.Typ, model.Serial, _thread.EventInterruptThread);
				}

				if(_device.IsConnected)
				{
					// признак первой итерации в течении времени расчета маршрута
					bool first = true;

					int step = 0;

					while(true)
					{
						// прерывание расчета маршрутизации
						if(!_thread.IsRun)
						{
							RouteResultStr = "Маршрутизация прервана";
							// прерывание вызванное при остановке верхнего потока
							break;
						}

						// запрос
						RouteResult = _device.RouteRieltaSensor(_model.Addr, (byte)_addrPhySensor, (byte)_addrPhyRouter, (byte)((_isAdd == true) ? 1 : 0), first);
						// Only the first request of a routing run is sent with first set; later
						// polls reuse the same run on the device.
						first = false;

						// ошибка
						if(RouteResult == ReltaRouteState.Unknown)
						{
							// устройство ещё выполняет команду - продолжаем и ждем
							if(!((ModuleBase)_device).LastError.Message.Contains(Application.Current.FindResource("devResCmdExe").ToString()))
							{
								RouteResultStr = ((ModuleBase)_device).LastError.Message;

								// прерывание операции изменения
								if(((ModuleBase)_device).LastError.Message.Contains(Application.Current.FindResource("modResOperCancel").ToString()))
								{
									break;
								}

								// сообщение об ошибке
								_thread.RaiseCallbackAsync(RouteResultStr);
								break;
							}
						}
						else
						{
							RouteResultStr = Attributes.ToText(RouteResult);
							break;
						}

						// ожидаем
						if(_thread.WaitEvent(300) == ThreadWaitResult.Event)
						{
							// прерывание
							RouteResultStr = "Маршрутизация прервана";
							break;
						}

						// следующий шаг
						step++;
					}
				}
				else
				{
					RouteResultStr = ((ModuleBase)_device).LastError.Message;
					// при изменении сообщение выдаем в родительском потоке
					if(!((ModuleBase)_device).LastError.Message.Contains(Application.Current.FindResource("modResOperCancel").ToString()))
					{
						// сообщение о незавершении связи с устройствами
						_thread.RaiseCallbackAsync(RouteResultStr);
					}
				}
			}

			//----------------

			// выход
			if(_device != null)
			{
				// если соединения однократного, то блокируем только если связь разорвана
				if((_device.ConnectTyp != DeviceConnectTyp.Permanent) && (_device.IsConnected == true))
				{
					// отключение
					_device.Disconnect(false);
				}

				// разблокируем устройство
				if(_device.IsLocked == true)
				{
					_device.IsLocked = false;
					// The device lock is released here because GetDeviceConnect may return it
					// held; IsLocked is cleared first so the same Monitor is never exited twice.
					Monitor.Exit(_device.Lock);
				}
			}

			// разблокируем модель
			model.ModelUnlock();
		}

		private void PART_buttonRouteClick(object sender, RoutedEventArgs e)
		{
			StartThread();
		}

		private void OkClick(object sender, RoutedEventArgs e)
		{
			Close();
		}

		private void CancelClick(object sender, RoutedEventArgs e)
		{
			// Cancel and Escape clear the completion flag so the caller does not treat a closed
			// window as successful routing.
			_allComplete = false;
			Close();
		}

		private void Window_KeyDown(object sender, KeyEventArgs e)
		{
			if(e.Key == Key.Escape)
			{
				_allComplete = false;
				Close();
				return;
			}
		}
	}
}
