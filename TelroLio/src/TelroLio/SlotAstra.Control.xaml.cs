/*
 * Lists the Astra sensors configured in a device and lets the user add or remove them. Setting the
 * Model dependency property calls SetModel, which walks all 192 sensor slots, keeps one view model
 * per slot in an array filled on demand, and shows the slots whose Rpu is nonzero. Adding proposes
 * a free number from 5 to 196, lets the user change it, validates it, initialises that slot's view
 * model and calls SetModel again. Deleting clears the selected sensors' values and removes them
 * from the shown list. A slot index is always the sensor number minus 5.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using SolteRex;


namespace TelroLio
{
    public partial class SlotAstraControl : UserControl
    {
        /// <summary>
        /// Registered in the static constructor with OnModelPropertyChanged as its callback, so
        /// assigning Model, in code or by binding, rebuilds the list.
        /// </summary>
        public static DependencyProperty ModelProperty;
        
        /// <summary>
        /// Indexed by slot. Entries are created on first need and then reused, so a removed
        /// sensor's view model stays here and is used again if that number is added later.
        /// </summary>
        private          SlotAstraViewModel[]                 _astraShlViewModelAll;
        /// <summary>
        /// Holds the sensors currently shown; SetModel makes this collection the DataContext.
        /// </summary>
        private          ObservableCollection<SlotAstraViewModel> _astraShlViewModelColl;
        
        public MirevelDeviceModel Model 
        { 
            get 
            { 
                return (MirevelDeviceModel)GetValue(ModelProperty); 
            } 
            set
            { 
                SetValue (ModelProperty, value);
            }
        }

        //========================================================================================
        //  DependencyProperty
        //========================================================================================

        static SlotAstraControl()
        {
            ModelProperty = DependencyProperty.Register("Model",
                typeof(MirevelDeviceModel),
                typeof(SlotAstraControl),
                new PropertyMetadata(OnModelPropertyChanged));
        }

        //========================================================================================
        //  SlotAstraControl
        //========================================================================================

        public SlotAstraControl()
        {
            InitializeComponent();
            //---------------------------
            System.Windows.Controls.Image addImg = new System.Windows.Controls.Image();
            addImg.Source = GuiImages.IconAdd.Source;
            PART_buttonAdd.Content = addImg;
            //---------------------------
            System.Windows.Controls.Image delImg = new System.Windows.Controls.Image();
            delImg.Source = GuiImages.IconDelete.Source;
            PART_buttonDel.Content = delImg;
            //---------------------------
            _astraShlViewModelAll = new SlotAstraViewModel[192];
            _astraShlViewModelColl = new ObservableCollection<SlotAstraViewModel>();
        }

        //========================================================================================
        //  Properties
        //========================================================================================

        static private void OnModelPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            MirevelDeviceModel model = (MirevelDeviceModel)e.NewValue;
            (sender as SlotAstraControl).SetModel(model);
        }
        
        private void SetModel(MirevelDeviceModel model)
        {
            // DataContext is cleared first so the view lets go of the collection while it is
            // rebuilt. With a null model it stays null.
            DataContext = null;
            _astraShlViewModelColl.Clear();
            if (model != null)
            {
                for (int num = 0; num < 192; num++)
                {
                    // Slot num reads Sensors[num+1] and stands for sensor 5+num; for example, slot
                    // 0 reads Sensors[1] and is sensor 5.
                    if (model.Config.BlockDvn.Astra.Sensors[num+1].Rpu != 0)
                    {
                        if (_astraShlViewModelAll[num] == null)
                        {
                            _astraShlViewModelAll[num] = new SlotAstraViewModel(5 + num);
                        }
                        // ApplyViewModel runs on every reload, so reused view models take their
                        // values from the current model.
                        _astraShlViewModelAll[num].ApplyViewModel(model);
                        _astraShlViewModelColl.Add(_astraShlViewModelAll[num]);
                    }
                }
                DataContext = _astraShlViewModelColl;
            }
        }

        //========================================================================================
        //  Events
        //========================================================================================

        private void buttonAdd_Click(object sender, RoutedEventArgs e)
        {
            // The add is refused once all 192 slots are shown.
            if (_astraShlViewModelColl.Count < 192)
            {
                WindowPromt wind = new WindowPromt(Application.Current.FindResource("enterSensorNumberFrom").ToString() +
                                                   " " + 5.ToString() +
                                                   " " + Application.Current.FindResource("before").ToString() +
                                                   " " + (196).ToString(), false, false);
                // The default is one past the highest shown number; for example, shown sensors 5,
                // 9 and 12 give 13. If that reaches 197, the lowest free number from 5 upward is
                // used instead.
                int      num = System.Convert.ToInt32(5);
                foreach (SlotAstraViewModel shlMod in _astraShlViewModelColl)
                {
                    if (shlMod.Num >= num)
                        num = shlMod.Num + 1;
                }
                if (num >= 197)
                {
                    num = System.Convert.ToInt32(5);
                    while (num < 197)
                    {
                        if (!IsSensorAlreadyExist(num))
                            break;
                        num++;
                    }
                }
                if (num >= 197)
                {
                    WindowMessageBox.ShowError("Ошибка при добавлении датчика");
                    return;
                }
                wind.Text = num.ToString();
                
                // Whatever the user typed is parsed, checked against the 5 to 196 range and
                // checked for duplicates. Each failure shows a message and adds nothing.
                if (wind.ShowDialog() == true)
                {
                    try
                    {
                        // Convert.ToInt32 throws on text that is not a number or does not fit an
                        // int, and the handler shows that exception's message.
                        num = System.Convert.ToInt32(wind.Text);
                    }
                    catch (Exception ex)
                    {
                        WindowMessageBox.ShowError(ex.Message);
                        return;
                    }
                    if ((num < 5) || (num >= 197))
                    {
                        WindowMessageBox.ShowError(Application.Current.FindResource("valOutOfRange").ToString());
                        return;
                    }
                    if (IsSensorAlreadyExist(num))
                    {
                        WindowMessageBox.ShowError(Application.Current.FindResource("senNumDupl").ToString());
                        return;
                    }
                    // -----------------------------------
                    int n = num - 5;
                    if (_astraShlViewModelAll[n] == null)
                    {
                        _astraShlViewModelAll[n] = new SlotAstraViewModel(5 + n);
                    }
                    _astraShlViewModelAll[n].ApplyViewModel(Model);
                    // -----------------------------------
                    SlotAstraViewModel shlMod = _astraShlViewModelAll[n];
                    // After these values are set, SetModel rebuilds the list from the model. The
                    // sensor stays shown only if the settings reach that slot's Rpu in the model.
                    shlMod.Razdel = "1";
                    shlMod.Rpu    = "1";
                    _astraShlViewModelColl.Add(shlMod);
                    // SetModel clears and refills the collection, so the Add just above is
                    // replaced by the rebuilt list.
                    SetModel(Model);
                }
            }
            else
            {
                WindowMessageBox.ShowWarning(Application.Current.FindResource("cantAddMore").ToString() +
                                         " " + (192).ToString() +
                                         " " + Application.Current.FindResource("snsrs").ToString());
            }
        }

        /// <summary>
        /// Checks only the sensors currently shown, not every slot in the array.
        /// </summary>
        private bool IsSensorAlreadyExist(int num)
        {
            foreach (SlotAstraViewModel shlMod in _astraShlViewModelColl)
            {
                if (shlMod.Num == num)
                    return true;
            }
            return false;
        }

        private void buttonDel_Click(object sender, RoutedEventArgs e)
        {
            // The selection is copied to a list first, because removing items from the bound
            // collection changes SelectedItems during the loop.
            List<SlotAstraViewModel> itemsSelected = new List<SlotAstraViewModel>();
            foreach (SlotAstraViewModel shlMod in PART_listView.SelectedItems)
            {
                itemsSelected.Add(shlMod);
            }
            if (itemsSelected.Count > 0)
            {
                MessageBoxResult res;
                if (itemsSelected.Count > 1)
                    res = WindowMessageBox.ShowQuestion(Application.Current.FindResource("removeSensors").ToString() + "?");
                else
                    res = WindowMessageBox.ShowQuestion(Application.Current.FindResource("removeSensor").ToString() + "?");

                if (res == MessageBoxResult.Yes)
                {
                    for (int i = 0; i < itemsSelected.Count; i++)
                    {
                        // AdrLog is zeroed and RazdelRpuClear is called before removal. The view
                        // model object itself stays in _astraShlViewModelAll for later reuse.
                        itemsSelected[i].AdrLog = 0;
                        itemsSelected[i].RazdelRpuClear();
                        _astraShlViewModelColl.Remove(itemsSelected[i]);
                    }
                }
            }
            else
            {
                WindowMessageBox.ShowInformation(Application.Current.FindResource("toRemoveOneOrMoreSensorsMakeSelectionFromListThenClickDelete").ToString());
            }
        }
    }
}
