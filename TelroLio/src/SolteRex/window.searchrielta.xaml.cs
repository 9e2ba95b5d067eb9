/*
 * Runs a search, add or delete of a radio sensor on a device on a worker thread and shows its
 * progress and result. The caller sets OpCode and the address, category and index properties
 * before the window loads. Window_Loaded starts the worker, and ExecuteThread connects to the
 * device and retries the chosen operation every 300 ms while the device answers that the command
 * is still executing. The worker puts its results in the Sensor…Found properties and
 * SensorLiviList, and OnThreadFinished reads them to close the window with AllComplete set, or to
 * show why it cannot. For Livi sensors a search fills a selectable list, each checked row is given
 * a free slot and number, and OK switches OpCode to LiviBind and runs the worker again to bind the
 * checked rows.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace SolteRex {
  /// <summary>
  /// Логика взаимодействия для WindowSearchRielta.xaml
  /// </summary>
  public partial class WindowSearchRielta : Window {
    /// <summary>
    /// Worker for the current operation. It is non-null only while an operation is running, so
    /// StartThread ignores a second start and StopThread ignores a stop when nothing runs.
    /// </summary>
    private ModuleThreadBase _thread;
    private MirevelDeviceModel _model;
    /// <summary>
    /// Connection kept between runs and passed back to GetDeviceConnect, so a repeated search can
    /// reuse it.
    /// </summary>
    private MirevelDeviceConnect _device;
    /// <summary>
    /// Set by the worker only when the found sensor's physical and logical addresses match
    /// RieltaAddrPhy and RieltaAddrLog. Null means nothing usable was found.
    /// </summary>
    public DeviceBlockRieltaSensor SensorRieltaFound { get; set; }
    public DeviceBlockPyronixSensor SensorFound { get; set; }
    public DeviceBlockLiviSensor SensorLiviFound { get; set; }
    /// <summary>
    /// Replaced on each LiviSearch run by the list the device returns. It stays null until the
    /// first successful search, and LiviBind reads the rows the user checked in it.
    /// </summary>
    public ObservableCollection<LiviSearchInfo> SensorLiviList { get; set; }
    /// <summary>
    /// Slot indexes reserved for key fobs, counted from the end of the slot table.
    /// LookForEmptyIndex treats them as taken even though no row of the list shows them.
    /// </summary>
    public List<int> LiviBusyListInvisible { get; set; }
    /// <summary>
    /// Result the caller reads after the window closes. It is true only when the operation finished
    /// or the user forced a delete, and it is cleared on cancel unless the sensor was already
    /// absent.
    /// </summary>
    private bool _allComplete;
    public bool AllComplete { get { return _allComplete; } }
    /// <summary>
    /// Set by the worker when a delete fails with the "devResAbsentInConf" message, so the caller
    /// can treat the delete as done.
    /// </summary>
    private bool _allCompleteAlreadyDeleted; // true - при удалении, когда датчик уже был убит
    public bool AllCompleteAlreadyDeleted { get { return _allCompleteAlreadyDeleted; } }
    /// <summary>
    /// Selects which branch ExecuteThread runs. OkClick and buttonSearch_Click switch it between
    /// LiviSearch and LiviBind.
    /// </summary>
    public RadioSensorOpCode OpCode { get; set; }
    public int RieltaAddrPhy { get; set; }
    public int RieltaAddrLog { get; set; }
    public UInt16 RieltaTimeLink { get; set; }
    public int SensorCategory { get; set; }
    public int SensorIndex { get; set; }
    /// <summary>
    /// -1 means sensors get numbers from their slot index. Any other value is the first flex number
    /// from which LookForEmptyFlexNumber looks for a free one.
    /// </summary>
    public int SensorNumberFlex { get; set; }
    public UInt16 SensorOpKey { get; set; }
    /// <summary>
    /// When true, an added sensor is accepted whatever category the device reports.
    /// </summary>
    public bool IsSkipPyroCategoryCompare { get; set; }
    /// <summary>
    /// Counters filled by the LiviBind branch and read by OnThreadFinished to choose the message
    /// about sensors that were not added.
    /// </summary>
    private int _liviCountAdded;
    private int _liviCountNotAdded;

    /// <summary>
    /// Level images exposed for the XAML bindings, which work because DataContext is set to the
    /// window.
    /// </summary>
    public ImageSource Lvl020Png { get { return GuiImages.Lvl020.Source; } }
    public ImageSource Lvl040Png { get { return GuiImages.Lvl040.Source; } }
    public ImageSource Lvl060Png { get { return GuiImages.Lvl060.Source; } }
    public ImageSource Lvl080Png { get { return GuiImages.Lvl080.Source; } }
    public ImageSource Lvl100Png { get { return GuiImages.Lvl100.Source; } }

    /// <summary>
    /// Set by a double-click on a list row. The following mouse-up handler then toggles the row and
    /// runs OK.
    /// </summary>
    private bool _isDblClick;

    /// <summary>
    /// Sets defaults only. OpCode and the other parameters are meant to be assigned after
    /// construction, because Window_Loaded reads them to set the title and start the worker.
    /// </summary>
    public WindowSearchRielta( MirevelDeviceModel model ) {
      _thread = null;
      _allComplete = false;
      _allCompleteAlreadyDeleted = false;
      SensorRieltaFound = null;
      SensorFound = null;
      SensorLiviFound = null;
      SensorLiviList = null;
      RieltaAddrPhy = 0;
      RieltaAddrLog = 0;
      RieltaTimeLink = 0;
      SensorCategory = 0;
      SensorIndex = 0;
      SensorNumberFlex = -1;
      SensorOpKey = 0;
      _model = model;
      _device = null;
      OpCode = RadioSensorOpCode.RieltaSearch;
      IsSkipPyroCategoryCompare = false;
      LiviBusyListInvisible = new List<int>();
      _liviCountAdded = 0;
      _liviCountNotAdded = 0;

      _isDblClick = false;

      InitializeComponent();

      Owner = Program.CurrentWindow;
      ShowInTaskbar = false;

      // The window is its own binding source, so the XAML reads the public properties above.
      DataContext = this;
    }

    #region Control events

    /// <summary>
    /// Sets the delete or search wording and shows the force-delete button only for deletes. It
    /// then starts the worker at once, without waiting for a button press.
    /// </summary>
    private void Window_Loaded( object sender, RoutedEventArgs e ) {
      PART_expander.Visibility = Visibility.Hidden;
      // OK stays disabled until a Livi row is checked, see
      // ActivateOkButtonIfAtLeastOneSensorSelected.
      PART_okCancelControl.PART_buttonOk.IsEnabled = false;

      if ( OpCode == RadioSensorOpCode.SensorDelete ||
          OpCode == RadioSensorOpCode.LiviDelete ) {
        Title = Application.Current.FindResource( "removingSensor" ).ToString();
        buttonSearch.Content = Application.Current.FindResource( "removal" ).ToString();
        PART_buttonForceDelete.Visibility = Visibility.Visible;
      }
      else {
        PART_buttonForceDelete.Visibility = Visibility.Hidden;
        if ( OpCode == RadioSensorOpCode.LiviSearch )
          Title = Application.Current.FindResource( "searchSensors" )?.ToString();
      }

      StartThread();
    }

    /// <summary>
    /// Stops a running worker so that no device operation outlives the window.
    /// </summary>
    private void Window_Closing( object sender, CancelEventArgs e ) {
      StopThread();
    }

    /// <summary>
    /// Creates and starts the worker and locks the controls that could start a second operation.
    /// For LiviSearch it also drops the old list from the view, because the worker clears and
    /// replaces it.
    /// </summary>
    private void StartThread() {
      if ( _thread == null ) {
        _thread = new ModuleThreadBase( "SearchRielta", ExecuteThread );
        _thread.Finished += OnThreadFinished;
        _thread.Callback += OnThreadCallback;
        // The UI culture is handed to the worker, presumably so resource texts it looks up match
        // the window's language.
        _thread.StartThread( System.Threading.Thread.CurrentThread.CurrentUICulture );

        progressBarSearch.IsIndeterminate = true;
        buttonSearch.IsEnabled = false;
        PART_okCancelControl.PART_buttonOk.IsEnabled = false;
        PART_listView.IsEnabled = false;
        if ( OpCode == RadioSensorOpCode.LiviSearch ) {
          PART_listView.ItemsSource = null;
          PART_expander.IsExpanded = false;
          PART_expander.Visibility = Visibility.Hidden;
        }

        if ( OpCode == RadioSensorOpCode.SensorDelete ||
            OpCode == RadioSensorOpCode.LiviDelete ) {
          buttonSearch.Content = Application.Current.FindResource( "deleteInProgress" )?.ToString();
          labelResult.Content = "";
        }
        else {
          buttonSearch.Content = Application.Current.FindResource( "searchInProgress" )?.ToString();
          if ( OpCode == RadioSensorOpCode.LiviSearch )
            labelResult.Content = Application.Current.FindResource( "toSuccessfullySearchSensorsResetThemMakeSureTheyFlashingBlue" )?.ToString();
          else
            labelResult.Content = Application.Current.FindResource( "toSuccessfullyCompleteSensorSearchResetIt" )?.ToString();
        }
      }
    }

    /// <summary>
    /// Cancels the running operation and restores the controls.
    /// </summary>
    private void StopThread() {
      if ( _thread != null ) {
        // Finished is unhooked before stopping, so OnThreadFinished cannot run afterwards and
        // overwrite the "canceled" message with a result. Callback stays hooked.
        _thread.Finished -= OnThreadFinished;
        _thread.StopThread();
        _thread = null;

        progressBarSearch.IsIndeterminate = false;
        buttonSearch.IsEnabled = true;
        // After a cancel, OK depends again only on whether a Livi row is checked.
        ActivateOkButtonIfAtLeastOneSensorSelected();
        PART_listView.IsEnabled = true;

        if ( OpCode == RadioSensorOpCode.SensorDelete ||
            OpCode == RadioSensorOpCode.LiviDelete ) {
          buttonSearch.Content = Application.Current.FindResource( "removal" ).ToString();
          labelResult.Content = Application.Current.FindResource( "deletionCanceledSensorNotDeleted" ).ToString();
        }
        else {
          buttonSearch.Content = Application.Current.FindResource( "search" )?.ToString();
          labelResult.Content = Application.Current.FindResource( "searchCanceledSensorNotFound" ).ToString();
        }
      }
    }

    /// <summary>
    /// Shows the error text the worker sent with RaiseCallbackAsync. Data that is not a string is
    /// ignored.
    /// </summary>
    private void OnThreadCallback( object sender, object data ) {
      string s = data as string;
      if ( s != null ) WindowMessageBox.ShowError( s );
    }

    /// <summary>
    /// Reads what ExecuteThread left in the result fields and either closes the window with
    /// _allComplete set or shows why it stays open.
    /// </summary>
    private void OnThreadFinished( object sender, object data ) {
      _thread = null;

      progressBarSearch.IsIndeterminate = false;
      buttonSearch.IsEnabled = true;
      ActivateOkButtonIfAtLeastOneSensorSelected();
      PART_listView.IsEnabled = true;

      if ( OpCode == RadioSensorOpCode.SensorDelete ||
          OpCode == RadioSensorOpCode.LiviDelete ) {
        buttonSearch.Content = Application.Current.FindResource( "removal" ).ToString();

        // A sensor that is already absent counts as removed, but the window stays open showing
        // that message. OK, Cancel or Escape keep _allComplete true because
        // _allCompleteAlreadyDeleted is set.
        if ( _allCompleteAlreadyDeleted ) {
          _allComplete = true;
          labelResult.Content = Application.Current.FindResource( "removalCompletedSensorAlreadyRemoved" ).ToString();
        }
        else if ( SensorRieltaFound == null &&
            SensorFound == null &&
            SensorLiviFound == null )
          labelResult.Content = Application.Current.FindResource( "removalCompletedSensorNotRemoved" ).ToString();
        else {
          // The delete succeeded, so the window closes by itself with a positive result.
          _allComplete = true;
          Close();
        }
      }
      else {
        buttonSearch.Content = Application.Current.FindResource( "search" )?.ToString();

        // Nothing was found at all. For LiviBind this test never matches because the list from the
        // preceding search is still set.
        if ( SensorRieltaFound == null &&
            SensorFound == null &&
            SensorLiviList == null ) {
          labelResult.Content = Application.Current.FindResource( "searchCompletedSensorNotFound" ).ToString();
        }
        else if ( OpCode == RadioSensorOpCode.LiviSearch ) {
          // An empty list leaves the expander hidden. The worker has already shown the "not found"
          // text.
          if ( SensorLiviList != null && SensorLiviList.Count > 0 ) {
            PART_listView.ItemsSource = SensorLiviList;
            PART_expander.Visibility = Visibility.Visible;
            PART_expander.IsExpanded = true;
          }
        }
        else if ( OpCode == RadioSensorOpCode.LiviBind && _liviCountNotAdded != 0 ) {
          if ( _liviCountAdded != 0 ) {
            labelResult.Content = _liviCountNotAdded > 1 ?
              Application.Current.FindResource( "severalSensorsAreNotAddedMakeSureTheyAreBlinkingBlueAndPressOKAgain" )?.ToString() :
              Application.Current.FindResource( "oneOfSensorsIsNotAddedMakeSureItIsBlinkingBlueAndPressOKAgain" )?.ToString();
          }
          else {
            labelResult.Content = _liviCountNotAdded > 1 ?
              Application.Current.FindResource( "sensorsNotAddedMakeSureSensorsAreFlashingBlueAndClickOKAgain" )?.ToString() :
              Application.Current.FindResource( "sensorIsNotAddedMakeSureSensorIsBlinkingBlueAndPressOKAgain" )?.ToString();
          }
        }
        else {
          // Reached after a successful Rielta search, a sensor add, or a LiviBind with no
          // failures.
          _allComplete = true;
          Close();
        }
      }
    }

    /// <summary>
    /// Worker body: it locks the model, connects, runs the branch chosen by OpCode, then
    /// disconnects and unlocks. It touches controls and the list only through Dispatcher.Invoke,
    /// because it does not run on the UI thread.
    /// </summary>
    private void ExecuteThread() {
      _allComplete = false;
      _allCompleteAlreadyDeleted = false;
      DeviceBlockRieltaSensor sensorRielta = null;
      DeviceBlockPyronixSensor sensor = null;
      DeviceBlockLiviSensor sensorLivi = null;
      SensorRieltaFound = null;
      SensorFound = null;
      SensorLiviFound = null;

      // Operations go through the DeviceSti model when there is one, while the sensor addresses
      // still come from _model.Addr.
      MirevelDeviceModel m = ( _model.DeviceSti != null ) ? _model.DeviceSti : _model;
      if ( m == null ) {
        _thread.RaiseCallbackAsync( Application.Current.FindResource( "deviceNotSel" ).ToString() );
        return;
      }

      // Stops with a message when the model is already locked, so two exchanges never run on one
      // model at the same time.
      if ( !m.ModelLockTry() ) {
        _thread.RaiseCallbackAsync( Application.Current.FindResource( "dataExInProgr" ).ToString() );
        return;
      }

      bool isOk = true;
      _device = m.GetDeviceConnect( _device );
      if ( _device == null ) {
        _thread.RaiseCallbackAsync( m.GetDeviceConnectNullReason() );
        isOk = false;
      }

      if ( isOk ) {
        if ( !_device.IsConnected )
          _device.Connect( m.Typ, m.Serial, _thread.EventInterruptThread );
        if ( _device.IsConnected ) {
          // The device calls get true on the first call of an operation and false on the retries
          // that follow.
          bool firstTime = true;
          if ( OpCode == RadioSensorOpCode.RieltaSearch ) {
            int cntTry = 0;
            // Retry loop used by every branch. A null result whose error contains the
            // "devResCmdExe" text means the device is still working, so the loop waits 300 ms and
            // asks again. Any other error ends the loop; a cancel ends it silently and other
            // errors are shown.
            while ( true ) {
              if ( !_thread.IsRun ) break;
              sensorRielta = _device.SearchRieltaSensor( _model.Addr, (byte)RieltaAddrPhy, (byte)RieltaAddrLog, RieltaTimeLink, firstTime );
              firstTime = false;
              if ( sensorRielta != null ) break;
              else if ( !_device.LastError.Message.Contains( Application.Current.FindResource( "devResCmdExe" ).ToString() ) ) {
                if ( _device.LastError.Message.Contains( Application.Current.FindResource( "modResOperCancel" ).ToString() ) ) break;
                else _thread.RaiseCallbackAsync( _device.LastError.Message );
                break;
              }

              // short delay before next cycle
              if ( _thread.WaitEvent( 300 ) == ThreadWaitResult.ThreadStop ) break;
              cntTry++;
            }

            // A reply whose addresses differ from the requested ones is not accepted. It is
            // reported as a wrong-format reply and SensorRieltaFound stays null.
            if ( sensorRielta != null &&
                sensorRielta.AdrPhy == (byte)RieltaAddrPhy &&
                sensorRielta.AdrLog == (byte)RieltaAddrLog ) {
              SensorRieltaFound = sensorRielta;
              // Classifying the sensor sets the label, so it runs on the UI thread. Invoke blocks
              // the worker until it is done, so the fields are set before the thread finishes.
              Application.Current.Dispatcher.Invoke( () => {
                // Rielta2 blocks use the shared radio-sensor table and map each sensor type to a
                // loop type and marks. Other blocks use the Rielta table, and only the light type
                // changes there.
                if ( ( _model.Config.BlockDvn as DeviceBlockDvnBase ).IsRielta2 ) {
                  RadioSensor rs;
                  rs = RadioSensorsTypes.GetRadioSensorsByType( sensorRielta.Clver, sensorRielta.Info, _model.Config.BlockDvn as DeviceBlockDvnBase );
                  if ( rs.Typ == RadioSensorTyp.Light ) {
                    sensorRielta.Shl.Typ = MirevelShlTyp.Pyronix;
                  }
                  else if ( rs.Typ == RadioSensorTyp.Bell ) {
                    sensorRielta.Shl.Typ = MirevelShlTyp.ShlRadio;
                    sensorRielta.Shl.IsMark_Kts = true;
                  }
                  else if ( rs.Typ == RadioSensorTyp.Terminal ) {
                    sensorRielta.Shl.Typ = MirevelShlTyp.ShlRadio;
                  }
                  else if ( rs.Typ == RadioSensorTyp.Dispatcher ) {
                    sensorRielta.Shl.Typ = MirevelShlTyp.ShlRadio;
                  }
                  else if ( rs.Typ == RadioSensorTyp.Map ) {
                    sensorRielta.Shl.Typ = MirevelShlTyp.ShlRadio;
                  }
                  else if ( rs.Typ == RadioSensorTyp.Key ) {
                    sensorRielta.Shl.Typ = MirevelShlTyp.ShlRadio;
                  }
                  else if ( rs.Typ == RadioSensorTyp.Water ) {
                    sensorRielta.Shl.Typ = MirevelShlTyp.ShlRadio;
                    sensorRielta.Shl.IsMark_Water = true;
                  }
                  else if ( rs.Typ == RadioSensorTyp.Gas ) {
                    sensorRielta.Shl.Typ = MirevelShlTyp.ShlRadio;
                    sensorRielta.Shl.IsMark_Gas = true;
                  }
                  // The detailed type is worked out from the type and marks set above. The four
                  // overrides then replace it for sensor types the marks cannot express.
                  sensorRielta.Shl.DecideShlTypDetailed();
                  if ( rs.Typ == RadioSensorTyp.Dispatcher ) sensorRielta.Shl.TypDetailedOverride = MirevelShlTypDetailed.ShlRadioDisp;
                  if ( rs.Typ == RadioSensorTyp.Terminal ) sensorRielta.Shl.TypDetailedOverride = MirevelShlTypDetailed.ShlRadioTerm;
                  if ( rs.Typ == RadioSensorTyp.Map ) sensorRielta.Shl.TypDetailedOverride = MirevelShlTypDetailed.ShlRadioMap;
                  if ( rs.Typ == RadioSensorTyp.Key ) sensorRielta.Shl.TypDetailedOverride = MirevelShlTypDetailed.ShlRadioKey;
                  labelResult.Content = Application.Current.FindResource( "sensorFound" )?.ToString() + ": " + rs.Title;
                }
                else {
                  RieltaSensor rieltaSensor;
                  rieltaSensor = RieltaSensorsTypes.GetRieltaSensorsByType( sensorRielta.Clver, sensorRielta.Info, sensorRielta.Desc );
                  if ( rieltaSensor.Typ == RadioSensorTyp.Light ) {
                    sensorRielta.Shl.Typ = MirevelShlTyp.Pyronix;
                  }
                  labelResult.Content = Application.Current.FindResource( "sensorFound" )?.ToString() + ": " + rieltaSensor.Title;
                }
              } );
            }
            else if ( sensorRielta != null )
              _thread.RaiseCallbackAsync( "Неправильный формат ответа поиска датчика" );
          }
          else if ( OpCode == RadioSensorOpCode.SensorAdd ) {
            int cntTry = 0;
            while ( true ) {
              if ( !_thread.IsRun ) break;
              sensor = _device.OperateSensor( _model.Addr,
                (byte)SensorCategory, (byte)SensorIndex, SensorOpKey, firstTime );
              firstTime = false;
              if ( sensor != null ) break;
              else if ( !_device.LastError.Message.Contains( Application.Current.FindResource( "devResCmdExe" ).ToString() ) ) {
                if ( _device.LastError.Message.Contains( Application.Current.FindResource( "modResOperCancel" ).ToString() ) ) break;
                else _thread.RaiseCallbackAsync( _device.LastError.Message );
                break;
              }

              // short delay before next cycle
              if ( _thread.WaitEvent( 300 ) == ThreadWaitResult.ThreadStop ) break;
              cntTry++;
            }

            // The device's category is zero-based and SensorCategory one-based, so for example
            // SensorCategory 3 accepts only PyroCategory 2.
            if ( sensor != null &&
                ( ( !IsSkipPyroCategoryCompare && sensor.PyroCategory + 1 == (byte)SensorCategory ) ||
                IsSkipPyroCategoryCompare ) ) {
              SensorFound = sensor;
              Application.Current.Dispatcher.Invoke( () => {
                // The type table is looked up with 0 as its first argument and the Pyronix type as
                // the info value.
                RadioSensor rs = RadioSensorsTypes.GetRadioSensorsByType( 0, (int)sensor.PyroType, _model.Config.BlockDvn as DeviceBlockDvnBase );
                if ( rs.Typ == RadioSensorTyp.Light ) {
                  sensor.Shl.Typ = MirevelShlTyp.Pyronix;
                }
                else if ( rs.Typ == RadioSensorTyp.Bell ) {
                  sensor.Shl.Typ = MirevelShlTyp.ShlRadio;
                  sensor.Shl.IsMark_Kts = true;
                }
                else if ( rs.Typ == RadioSensorTyp.Terminal ) {
                  sensor.Shl.Typ = MirevelShlTyp.ShlRadio;
                }
                else if ( rs.Typ == RadioSensorTyp.Dispatcher ) {
                  sensor.Shl.Typ = MirevelShlTyp.ShlRadio;
                }
                else if ( rs.Typ == RadioSensorTyp.Water ) {
                  sensor.Shl.Typ = MirevelShlTyp.ShlRadio;
                  sensor.Shl.IsMark_Water = true;
                }
                else if ( rs.Typ == RadioSensorTyp.Gas ) {
                  sensor.Shl.Typ = MirevelShlTyp.ShlRadio;
                  sensor.Shl.IsMark_Gas = true;
                }
                sensor.Shl.DecideShlTypDetailed();
                if ( rs.Typ == RadioSensorTyp.Dispatcher ) sensor.Shl.TypDetailedOverride = MirevelShlTypDetailed.ShlRadioDisp;
                if ( rs.Typ == RadioSensorTyp.Terminal ) sensor.Shl.TypDetailedOverride = MirevelShlTypDetailed.ShlRadioTerm;
                labelResult.Content = Application.Current.FindResource( "sensorFound" )?.ToString() + ": " + rs.Title;
              } );
            }
            else if ( sensor != null )
              _thread.RaiseCallbackAsync( "Неправильный формат ответа поиска датчика" );
          }
          else if ( OpCode == RadioSensorOpCode.SensorDelete ) {
            // Delete uses the same call as add with the caller's key. Every error except a cancel
            // is shown, and a "devResAbsentInConf" error also marks the sensor as already deleted.
            int cntTry = 0;
            while ( true ) {
              if ( !_thread.IsRun ) break;
              sensor = _device.OperateSensor( _model.Addr,
                (byte)SensorCategory, (byte)SensorIndex, SensorOpKey, firstTime );
              firstTime = false;
              if ( sensor != null ) break;
              else if ( !_device.LastError.Message.Contains( Application.Current.FindResource( "devResCmdExe" ).ToString() ) ) {
                if ( !_device.LastError.Message.Contains( Application.Current.FindResource( "modResOperCancel" ).ToString() ) )
                  _thread.RaiseCallbackAsync( _device.LastError.Message );
                if ( _device.LastError.Message.Contains( Application.Current.FindResource( "devResAbsentInConf" ).ToString() ) ) {
                  _allCompleteAlreadyDeleted = true;
                  break;
                }
                else
                  break;
              }

              // short delay before next cycle
              if ( _thread.WaitEvent( 300 ) == ThreadWaitResult.ThreadStop ) break;
              cntTry++;
            }

            // Null here, because of a failure or a cancel, tells OnThreadFinished that the sensor
            // was not removed.
            SensorFound = sensor;
          }
          else if ( OpCode == RadioSensorOpCode.LiviSearch ) {
            int cntTry = 0;
            while ( true ) {
              if ( !_thread.IsRun ) break;
              // The old rows are cleared on the UI thread because the list may be bound to the
              // ListView. _isDblClick is reset so a stale double-click cannot trigger OK on the
              // new list.
              if ( SensorLiviList != null )
                Application.Current.Dispatcher.Invoke( () => {
                  _isDblClick = false;
                  SensorLiviList.Clear();
                } );
              SensorLiviList = _device.LiviSensorGetList( _model.Addr, firstTime );
              firstTime = false;
              if ( SensorLiviList != null ) break;
              else if ( !_device.LastError.Message.Contains( Application.Current.FindResource( "devResCmdExe" ).ToString() ) ) {
                if ( _device.LastError.Message.Contains( Application.Current.FindResource( "modResOperCancel" ).ToString() ) ) break;
                else _thread.RaiseCallbackAsync( _device.LastError.Message );
                break;
              }

              // short delay before next cycle
              if ( _thread.WaitEvent( 300 ) == ThreadWaitResult.ThreadStop ) break;
              cntTry++;
            }

            // The label chooses between the not-found, one-found and several-found texts by list
            // size. Each row gets the block configuration, which the row may need for its display.
            if ( SensorLiviList != null )
              Application.Current.Dispatcher.Invoke( () => {
                string s = Application.Current.FindResource( "sensorFound" )?.ToString();
                if ( SensorLiviList.Count == 0 )
                  s = Application.Current.FindResource( "sensorNotFound" )?.ToString();
                else if ( SensorLiviList.Count > 1 )
                  s = Application.Current.FindResource( "sensorsFound" )?.ToString();
                labelResult.Content = s;

                foreach ( LiviSearchInfo sensorLiviInfo in SensorLiviList )
                  sensorLiviInfo.BlDvn = _model.Config.BlockDvn;
              } );
          }
          else if ( OpCode == RadioSensorOpCode.LiviBind ) {
            // Binds every checked row one by one and counts successes and failures for
            // OnThreadFinished.
            _liviCountAdded = 0;
            _liviCountNotAdded = 0;
            int countBind = 0;
            // The count is read once on the UI thread, so the loop uses the list size from the
            // start of the bind.
            Application.Current.Dispatcher.Invoke( () => {
              countBind = SensorLiviList.Count;
            } );
            for ( int indexBind = 0; indexBind < countBind; indexBind++ ) {
              int senIndex = -1;
              uint senSrl = 0;

              Application.Current.Dispatcher.Invoke( () => {
                LiviSearchInfo sensorLiviInfo = SensorLiviList[indexBind];
                // Only main-channel rows (LNumCh 0) that are checked and still enabled are bound.
                // senIndex stays -1 for the others, so they are skipped.
                if ( sensorLiviInfo.LNumCh == 0 &&
                    sensorLiviInfo.SelectedToAdd &&
                    sensorLiviInfo.EnabledToAdd ) {
                  labelResult.Content = Application.Current.FindResource( "adding" ).ToString() + " " + sensorLiviInfo.TypeStrAfterAdd + "...";
                  senIndex = sensorLiviInfo.IndexAfterAdd;
                  senSrl = sensorLiviInfo.LSrl;
                }
              } );

              if ( senIndex != -1 ) {
                // Each sensor starts its own exchange, so the first call for every sensor is sent
                // with firstTime true.
                firstTime = true;
                int cntTry = 0;
                while ( true ) {
                  if ( !_thread.IsRun ) break;
                  // Binding sends category 1 and key 0 with the slot chosen by OnSensorSelChanged
                  // and the sensor's serial.
                  sensorLivi = _device.OperateLiviSensor( _model.Addr,
                    1, (byte)senIndex, 0, firstTime, senSrl );
                  firstTime = false;
                  if ( sensorLivi != null ) break;
                  else if ( !_device.LastError.Message.Contains( Application.Current.FindResource( "devResCmdExe" ).ToString() ) ) {
                    // A cancel or an interface that does not respond ends the retries without a
                    // message. The sensor then counts as not added.
                    if ( _device.LastError.Message.Contains( Application.Current.FindResource( "modResOperCancel" ).ToString() ) ||
                        _device.LastError.Message.Contains( Application.Current.FindResource( "devResIfaceNotResp" ).ToString() ) )
                      break;
                    else _thread.RaiseCallbackAsync( _device.LastError.Message );
                    break;
                  }

                  // short delay before next cycle
                  if ( _thread.WaitEvent( 300 ) == ThreadWaitResult.ThreadStop ) break;
                  cntTry++;
                }

                Application.Current.Dispatcher.Invoke( () => {
                  LiviSearchInfo sensorLiviInfo = SensorLiviList[indexBind];
                  if ( sensorLivi != null ) {
                    labelResult.Content = "Датчик " + sensorLiviInfo.TypeStrAfterAdd + " добавлен";
                    sensorLiviInfo.DblSensor.Buffer = sensorLivi.Buffer;
                    // A bound row is disabled, so pressing OK again after a partial failure binds
                    // only the rows that are still missing.
                    sensorLiviInfo.EnabledToAdd = false;
                    _liviCountAdded++;
                  }
                  else {
                    labelResult.Content = "Датчик " + sensorLiviInfo.TypeStrAfterAdd + " не добавлен";
                    _liviCountNotAdded++;
                  }
                } );
              }
            }
          }
          else if ( OpCode == RadioSensorOpCode.LiviDelete ) {
            // Livi delete follows the Pyronix delete: serial 0, the caller's category, index and
            // key, and the same already-absent handling.
            int cntTry = 0;
            while ( true ) {
              if ( !_thread.IsRun ) break;
              sensorLivi = _device.OperateLiviSensor( _model.Addr,
                (byte)SensorCategory, (byte)SensorIndex, SensorOpKey, firstTime, 0 );
              firstTime = false;
              if ( sensorLivi != null ) break;
              else if ( !_device.LastError.Message.Contains( Application.Current.FindResource( "devResCmdExe" ).ToString() ) ) {
                if ( !_device.LastError.Message.Contains( Application.Current.FindResource( "modResOperCancel" ).ToString() ) )
                  _thread.RaiseCallbackAsync( _device.LastError.Message );
                if ( _device.LastError.Message.Contains( Application.Current.FindResource( "devResAbsentInConf" ).ToString() ) ) {
                  _allCompleteAlreadyDeleted = true;
                  break;
                }
                else
                  break;
              }

              // short delay before next cycle
              if ( _thread.WaitEvent( 300 ) == ThreadWaitResult.ThreadStop ) break;
              cntTry++;
            }

            SensorLiviFound = sensorLivi;
          }
        }
        else if ( !_device.LastError.Message.Contains( Application.Current.FindResource( "modResOperCancel" ).ToString() ) )
          _thread.RaiseCallbackAsync( _device.LastError.Message );
      }

      // Cleanup runs on every path after the model was locked, including failed connects and
      // cancels.
      if ( _device != null ) {
        // GPRS connections are kept open; other links are closed after each operation.
        if ( _device.ConnectTyp != DeviceConnectTyp.Gprs && _device.IsConnected )
          _device.Disconnect( false );
        // release lock of 'MirevelDeviceConnect' class
        if ( _device.IsLocked ) {
          _device.IsLocked = false;
          Monitor.Exit( _device.Lock );
        }
      }
      // Matches the ModelLockTry above.
      m.ModelUnlock();
    }

    /// <summary>
    /// A bind has no separate restart, so this button always runs a fresh Livi search.
    /// </summary>
    private void buttonSearch_Click( object sender, RoutedEventArgs e ) {
      if ( OpCode == RadioSensorOpCode.LiviBind )
        OpCode = RadioSensorOpCode.LiviSearch;
      StartThread();
    }

    /// <summary>
    /// Closes and reports success without talking to the device, so the caller removes the sensor
    /// from its configuration anyway.
    /// </summary>
    private void PART_buttonForceDelete_Click( object sender, RoutedEventArgs e ) {
      _allComplete = true;
      Close();
    }

    /// <summary>
    /// For a Livi search, OK turns the finished search into a bind of the checked rows and runs the
    /// worker again.
    /// </summary>
    private void OkClick( object sender, RoutedEventArgs e ) {
      if ( OpCode == RadioSensorOpCode.LiviSearch )
        OpCode = RadioSensorOpCode.LiviBind;
      StartThread();
    }

    /// <summary>
    /// Cancel reports failure unless the device already reported the sensor as absent. Closing also
    /// stops a running worker through Window_Closing.
    /// </summary>
    private void CancelClick( object sender, RoutedEventArgs e ) {
      if ( !_allCompleteAlreadyDeleted )
        _allComplete = false;
      Close();
    }

    private void Window_KeyDown( object sender, KeyEventArgs e ) {
      if ( e.Key == Key.Escape ) {
        if ( !_allCompleteAlreadyDeleted )
          _allComplete = false;
        Close();
      }
    }

    /// <summary>
    /// Walks the slot table in a circle from searchIdx, forward or backward, visiting each slot
    /// once. It returns the first slot whose type is 0 that no list row and no key-fob reservation
    /// holds, or -1. For example, with 8 slots and a forward start at 6 it checks 6, 7, 0, 1 and so
    /// on up to 5.
    /// </summary>
    private int LookForEmptyIndex( int searchIdx, bool isReverse ) {
      int ret = -1;
      int cnt = _model.GetRadioSensorsAbsoluteCount();
      for ( int i = 0; i < cnt; i++ ) {
        if ( _model.GetRadioSensorAbsolute( searchIdx ).LTyp == 0 ) {
          bool isBusy = false;
          foreach ( LiviSearchInfo sensorLiviInfoChk in SensorLiviList )
            if ( sensorLiviInfoChk.IndexAfterAdd == searchIdx ) {
              isBusy = true;
              break;
            }
          if ( !isBusy ) {
            foreach ( int busyIndex in LiviBusyListInvisible )
              if ( busyIndex == searchIdx ) {
                isBusy = true;
                break;
              }
          }
          if ( !isBusy )
            ret = searchIdx;
        }

        if ( ret != -1 )
          break;

        if ( isReverse ) {
          searchIdx--;
          if ( searchIdx < 0 )
            searchIdx = cnt - 1;
        }
        else {
          searchIdx++;
          if ( searchIdx >= cnt )
            searchIdx = 0;
        }
      }
      return ret;
    }

    /// <summary>
    /// Circular search like LookForEmptyFlexNumber's slot search, over loop numbers of section 0.
    /// It returns the first number the model reports unused and no row has claimed, or -1 if all of
    /// them are taken.
    /// </summary>
    private int LookForEmptyFlexNumber( int sensorNumberFlex ) {
      int ret = -1;
      int sectionIndex = 0;
      bool[] flexUsed = _model.GetShlsUsed( sectionIndex, false );
      int cnt = _model.GetShlMaxCount();
      for ( int i = 0; i < cnt; i++ ) {
        if ( !flexUsed[sensorNumberFlex] ) {
          bool isBusy = false;
          foreach ( LiviSearchInfo sensorLiviInfoChk in SensorLiviList )
            if ( sensorLiviInfoChk.NumberFlexAfterAdd == sensorNumberFlex ) {
              isBusy = true;
              break;
            }
          if ( !isBusy )
            ret = sensorNumberFlex;
        }

        if ( ret != -1 )
          break;

        sensorNumberFlex++;
        if ( sensorNumberFlex >= cnt )
          sensorNumberFlex = 0;
      }
      return ret;
    }

    /// <summary>
    /// The checkbox Tag holds the row's position in SensorLiviList.
    /// </summary>
    private void CheckBox_Click( object sender, RoutedEventArgs e ) {
      CheckBox chk = (CheckBox)sender;
      int indexInFound = Int32.Parse( chk.Tag.ToString() );
      OnSensorSelChanged( indexInFound, chk.IsChecked.GetValueOrDefault() );
    }

    /// <summary>
    /// Checking a row reserves a slot and number for it; unchecking releases them. Out-of-range
    /// indexes are ignored.
    /// </summary>
    private void OnSensorSelChanged( int indexInFound, bool isSelected ) {
      if ( indexInFound >= 0 && indexInFound < SensorLiviList.Count ) {
        LiviSearchInfo sensorLiviInfo = SensorLiviList[indexInFound];

        if ( isSelected ) {
          // Without flex numbering a sensor's number is its slot plus this base. For example, 8
          // loops, ShleifsIndex 0 and slot 2 give number 11.
          int zoneSensorBegin = MirevelDeviceModelConst.GetShlsCount( _model.Typ ) + 1 + _model.ShleifsIndex;
          // The search starts at SensorIndex, so rows take the free slots after the caller's index
          // first.
          int idx = LookForEmptyIndex( SensorIndex, false );
          if ( idx == -1 ) {
            sensorLiviInfo.SelectedToAdd = false;
            WindowMessageBox.ShowError( Application.Current.FindResource( "errAddSens" )?.ToString() );
            return;
          }
          sensorLiviInfo.IndexAfterAdd = idx;

          if ( SensorNumberFlex != -1 ) {
            sensorLiviInfo.NumberFlexAfterAdd = LookForEmptyFlexNumber( SensorNumberFlex );
            if ( sensorLiviInfo.NumberFlexAfterAdd == -1 ) {
              sensorLiviInfo.SelectedToAdd = false;
              WindowMessageBox.ShowError( "Ошибка при добавлении датчика, нет свободных номеров датчиков в разделе" );
              return;
            }
            // Flex numbers are zero-based but shown one-based, so flex 4 is displayed as 5.
            sensorLiviInfo.NumberAfterAdd = ( sensorLiviInfo.NumberFlexAfterAdd + 1 ).ToString();
          }
          else
            sensorLiviInfo.NumberAfterAdd = ( zoneSensorBegin + idx ).ToString();

          // A key fob also needs a second free slot, searched backward from the last one and kept
          // only in LiviBusyListInvisible. If none is free, the row's whole selection is undone.
          if ( sensorLiviInfo.DblSensor.LiviIsKeyFob ) {
            int cnt = _model.GetRadioSensorsAbsoluteCount() - 1;
            int idxKeyFob = LookForEmptyIndex( cnt, true );
            if ( idxKeyFob == -1 ) {
              sensorLiviInfo.SelectedToAdd = false;
              sensorLiviInfo.NumberFlexAfterAdd = -1;
              sensorLiviInfo.IndexAfterAdd = -1;
              sensorLiviInfo.NumberAfterAdd = "";
              WindowMessageBox.ShowError( Application.Current.FindResource( "errAddSens" )?.ToString() + " " + Application.Current.FindResource( "errAddSensNoPlace" )?.ToString() );
              return;
            }
            LiviBusyListInvisible.Add( idxKeyFob );
          }

          // Checking a multichannel sensor's main row enables its extra-channel rows, which share
          // its serial.
          if ( sensorLiviInfo.DblSensor.LiviIsMultichannel &&
              sensorLiviInfo.LNumCh == 0 ) {
            foreach ( LiviSearchInfo o in SensorLiviList )
              if ( o.LSrl == sensorLiviInfo.LSrl &&
                  o.LNumCh != 0 )
                o.EnabledToAdd = true;
          }
        }
        else {
          sensorLiviInfo.NumberFlexAfterAdd = -1;
          sensorLiviInfo.IndexAfterAdd = -1;
          sensorLiviInfo.NumberAfterAdd = "";

          // Unchecking a key fob frees the smallest reserved index in LiviBusyListInvisible.
          if ( sensorLiviInfo.DblSensor.LiviIsKeyFob ) {
            int delKeyFobIdx = -1;
            foreach ( int o in LiviBusyListInvisible )
              if ( delKeyFobIdx == -1 ||
                  o < delKeyFobIdx )
                delKeyFobIdx = o;
            if ( delKeyFobIdx != -1 )
              LiviBusyListInvisible.Remove( delKeyFobIdx );
          }

          // Unchecking the main row resets and disables all of its extra-channel rows.
          if ( sensorLiviInfo.DblSensor.LiviIsMultichannel &&
              sensorLiviInfo.LNumCh == 0 ) {
            foreach ( LiviSearchInfo o in SensorLiviList )
              if ( o.LSrl == sensorLiviInfo.LSrl &&
                  o.LNumCh != 0 ) {
                o.NumberFlexAfterAdd = -1;
                o.IndexAfterAdd = -1;
                o.NumberAfterAdd = "";
                o.SelectedToAdd = false;
                o.EnabledToAdd = false;
              }
          }
        }

        ActivateOkButtonIfAtLeastOneSensorSelected();
      }
    }

    /// <summary>
    /// OK is enabled only when at least one row is one that the LiviBind branch would bind.
    /// </summary>
    private void ActivateOkButtonIfAtLeastOneSensorSelected() {
      bool isSensorToAdd = false;
      if ( SensorLiviList != null ) {
        foreach ( LiviSearchInfo sensorLiviInfo in SensorLiviList )
          if ( sensorLiviInfo.LNumCh == 0 &&
              sensorLiviInfo.SelectedToAdd &&
              sensorLiviInfo.EnabledToAdd ) {
            isSensorToAdd = true;
            break;
          }
      }

      PART_okCancelControl.PART_buttonOk.IsEnabled = isSensorToAdd;
    }

    /// <summary>
    /// Clicking anywhere inside a row toggles its check. The visual tree is walked up from the
    /// clicked element to find out whether a ListViewItem was hit.
    /// </summary>
    private void PART_listView_MouseLeftButtonUp( object sender, MouseButtonEventArgs e ) {
      bool uiElementFound = false;
      DependencyObject dep = (DependencyObject)e.OriginalSource;
      while ( ( dep != null ) && ( dep != PART_listView ) ) {
        if ( dep.GetType() == typeof( ListViewItem ) ) {
          uiElementFound = true;
          break;
        }
        dep = VisualTreeHelper.GetParent( dep );
      }
      if ( uiElementFound ) {
        if ( PART_listView.SelectedItems.Count == 1 ) {
          LiviSearchInfo livi = PART_listView.SelectedItems[0] as LiviSearchInfo;
          if ( livi != null ) {
            bool isDisableClick = false;
            // After a double-click, a checked enabled row is not toggled again, so the second
            // click of the pair leaves it checked. A disabled row clears the flag, so OK is not
            // run. Without a double-click, only enabled rows toggle.
            if ( _isDblClick ) {
              if ( !livi.EnabledToAdd )
                _isDblClick = false;
              else if ( livi.SelectedToAdd )
                isDisableClick = true;
            }
            else if ( !livi.EnabledToAdd )
              isDisableClick = true;

            if ( !isDisableClick ) {
              bool isNewSelVal = !livi.SelectedToAdd;
              livi.SelectedToAdd = isNewSelVal;
              OnSensorSelChanged( livi.IndexInFound, isNewSelVal );
            }

            // A double-click on a usable row checks it and starts the bind at once.
            if ( _isDblClick ) {
              _isDblClick = false;
              OkClick( sender, e );
            }
          }
        }
      }
    }

    /// <summary>
    /// Only marks the double-click; the mouse-up handler that follows acts on it.
    /// </summary>
    private void PART_listView_MouseDoubleClick( object sender, MouseButtonEventArgs e ) {
      bool uiElementFound = false;
      DependencyObject dep = (DependencyObject)e.OriginalSource;
      while ( ( dep != null ) && ( dep != PART_listView ) ) {
        if ( dep.GetType() == typeof( ListViewItem ) ) {
          uiElementFound = true;
          break;
        }
        dep = VisualTreeHelper.GetParent( dep );
      }
      if ( uiElementFound )
        _isDblClick = true;
    }

    /// <summary>
    /// Re-centers the window vertically in the work area when the list opens, and never lets it go
    /// above the top. A height under 300 is increased by 300 to allow for the expanded list. For
    /// example, with a work area starting at 0 with height 1000 and a window height of 250, the
    /// height used is 550 and Top becomes 225.
    /// </summary>
    private void PART_expander_Expanded( object sender, RoutedEventArgs e ) {
      Rect rect = SystemParameters.WorkArea;
      double height = Height;
      if ( height < 300 )
        height += 300;
      Top = Math.Max( rect.Y, rect.Y + ( rect.Height - height ) / 2 );
    }

    #endregion
  }
}
