/*
 * Backs a WPF control that lists and edits shl entries, with ShlVM as the view model and the
 * control itself as DataContext so XAML binds to its properties. Setting Model goes through
 * OnModelPropertyChanged to SetModel. SetModel loads the view model, removes or restores optional
 * grid columns by device type and partition visibility, and shows or hides the upper panel and the
 * index editor. Two click handlers open a WindowPromt listing free shl numbers from the device's
 * used-shl array, apply the choice and reload the view model. Image clicks toggle a fire flag's
 * opacity, and mouse-wheel events over the list are passed to its parent.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace SolteRex
{
    /// <summary>
    /// Контрол конфигурирования шлейфов
    /// </summary>
    public partial class ShlControl : System.Windows.Controls.UserControl
    {
        private ShlViewModel _shlVM;

        public ShlViewModel ShlVM { get { return _shlVM; } }
        
        /// <summary>
        /// A removed column of PART_gridViewShl is kept in its _gvcHidden field so it can be
        /// reinserted; null means the column is currently shown.
        /// </summary>
        private GridViewColumn _gvcHiddenText = null;
        /// <summary>
        /// Each index is the column's current position: removing the text column lowers the other
        /// two, e.g. Razdel 4 to 3 and Playlist 5 to 4, and reinserting raises them again.
        /// </summary>
        private int _gvcIndexText = 3;
        private GridViewColumn _gvcHiddenRazdel = null;
        private int _gvcIndexRazdel = 4;
        private GridViewColumn _gvcHiddenPlaylist = null;
        private int _gvcIndexPlaylist = 5;
        public Visibility UpperPanelVisibility
        {
            get { return (Visibility)GetValue(UpperPanelVisibilityProperty); }
            set { SetValue(UpperPanelVisibilityProperty, value); }
        }

        /// <summary>
        /// Read by SetModel and both prompt handlers when they call ApplyViewModel, so it must be
        /// set before Model is assigned to take effect.
        /// </summary>
        public bool IsForExtensionDevice { get; set; }

        public ShlControl()
        {
            IsForExtensionDevice = false;
            _shlVM = new ShlViewModel();
            // Collapsed until a model arrives; SetModel decides the real visibility.
            this.UpperPanelVisibility = Visibility.Collapsed;
            this.InitializeComponent();
            // The control is its own DataContext, so bindings resolve against ShlVM and the image
            // properties below.
            this.DataContext = this;
        }

        /// <summary>
        /// The change callback routes every new Model value, including null, into SetModel.
        /// </summary>
        public static DependencyProperty ModelProperty = DependencyProperty.Register("Model",
            typeof(MirevelDeviceModel), typeof(ShlControl),
            new PropertyMetadata(OnModelPropertyChanged));

        public static DependencyProperty UpperPanelVisibilityProperty = DependencyProperty.Register("UpperPanelVisibility",
            typeof(Visibility), typeof(ShlControl));

        public MirevelDeviceModel Model
        {
            get { return (MirevelDeviceModel)GetValue(ModelProperty); }
            set { SetValue(ModelProperty, value); }
        }

        static private void OnModelPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            MirevelDeviceModel newValue = (MirevelDeviceModel)e.NewValue;
            (sender as ShlControl).SetModel(newValue);
        }

        private void SetModel( MirevelDeviceModel model)
        {
            if (model != null)
            {
                // The view model is loaded before the grid layout is adjusted.
                ShlVM.ApplyViewModel(model, IsForExtensionDevice);
                // Types outside this list lose the text column; the null check makes repeated
                // calls remove it only once rather than taking out the next column.
                if (model.Typ != MirevelDeviceTyp.ППКУП_ТОР &&
                    model.Typ != MirevelDeviceTyp.ППКУП_ТОР_НВ &&
                    model.Typ != MirevelDeviceTyp.ППКУП_МИРАЖ &&
                    model.Typ != MirevelDeviceTyp.ППКУП_ТОР_01 &&
                    model.Typ != MirevelDeviceTyp.ППКУП_ТОР_02 &&
                    model.Typ != MirevelDeviceTyp.ППКУП_ТОР_01A &&
                    model.Typ != MirevelDeviceTyp.ППКУП_ТОР_02A &&
                    model.Typ != MirevelDeviceTyp.ППКУП_ТОР_01N)
                {
                    if (_gvcHiddenText == null)
                    {
                        _gvcHiddenText = PART_gridViewShl.Columns[_gvcIndexText];
                        PART_gridViewShl.Columns.Remove(_gvcHiddenText);
                        _gvcIndexRazdel--;
                        _gvcIndexPlaylist--;
                    }
                }
                else
                {
                    if (_gvcHiddenText != null)
                    {
                        PART_gridViewShl.Columns.Insert(_gvcIndexText, _gvcHiddenText);
                        _gvcHiddenText = null;
                        _gvcIndexRazdel++;
                        _gvcIndexPlaylist++;
                    }
                }
                // Runs after the text-column step because _gvcIndexRazdel has already been shifted
                // by it.
                if (!model.IsPartitionsVisible())
                {
                    if (_gvcHiddenRazdel == null)
                    {
                        _gvcHiddenRazdel = PART_gridViewShl.Columns[_gvcIndexRazdel];
                        PART_gridViewShl.Columns.Remove(_gvcHiddenRazdel);
                        _gvcIndexPlaylist--;
                    }
                }
                else
                {
                    if (_gvcHiddenRazdel != null)
                    {
                        PART_gridViewShl.Columns.Insert(_gvcIndexRazdel, _gvcHiddenRazdel);
                        _gvcHiddenRazdel = null;
                        _gvcIndexPlaylist++;
                    }
                }
                // The playlist column is taken out on the first non-null model; no shown line puts
                // it back.
                if (_gvcHiddenPlaylist == null)
                {
                    _gvcHiddenPlaylist = PART_gridViewShl.Columns[_gvcIndexPlaylist];
                    PART_gridViewShl.Columns.Remove(_gvcHiddenPlaylist);
                }
                // The listed types run without the upper panel; all other types show it.
                if (model.Typ == MirevelDeviceTyp.ППКУП_ТОР ||
                    model.Typ == MirevelDeviceTyp.ППКУП_ТОР_НВ ||
                    model.Typ == MirevelDeviceTyp.ППКУП_МИРАЖ ||
                    model.Typ == MirevelDeviceTyp.ППКУП_ТОР_01 ||
                    model.Typ == MirevelDeviceTyp.ППКУП_ТОР_01A ||
                    model.Typ == MirevelDeviceTyp.ППКУП_ТОР_02A ||
                    model.Typ == MirevelDeviceTyp.ППКУП_ТОР_01N)
                {
                    UpperPanelVisibility = Visibility.Collapsed;
                }
                else
                {
                    UpperPanelVisibility = Visibility.Visible;
                }
                // The shl index editor is hidden for these two types, or when DeviceSti reports
                // flexible sensor numbers.
                bool bIsIndexEditable = (model.Typ != MirevelDeviceTyp.ППКУП_ТОР_02A_222ШПС) && (model.Typ != MirevelDeviceTyp.ППКУП_ОПУ_02_01);
                if (model.DeviceSti != null)
                {
                    if (model.DeviceSti.IsSensorNumbersFlexible() == true)
                    {
                        bIsIndexEditable = false;
                    }
                }
                this.PART_labelShlIndex.Visibility = bIsIndexEditable ? Visibility.Visible : Visibility.Collapsed;
                this.PART_textBoxShlIndex.Visibility = bIsIndexEditable ? Visibility.Visible : Visibility.Collapsed;
                this.PART_buttonShlIndex.Visibility = bIsIndexEditable ? Visibility.Visible : Visibility.Collapsed;
            }
            else
            {
                // A null model still clears the view model, but the grid columns keep their last
                // layout.
                ShlVM.ApplyViewModel(null, IsForExtensionDevice);
            }



        }

        /// <summary>
        /// Marks the wheel event handled and raises a copy on the ListView's parent, so scrolling
        /// over the list moves the enclosing container.
        /// </summary>
        private void ListViewReRiseEvent_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if ((sender is System.Windows.Controls.ListView) && (!e.Handled))
            {
                e.Handled = true;
                // A fresh event args instance is built because the original is now marked handled.
                MouseWheelEventArgs eventArg = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta);
                eventArg.RoutedEvent = MouseWheelEvent;
                eventArg.Source = sender;

                UIElement parent = ((System.Windows.Controls.ListView)sender).Parent as UIElement;


                parent.RaiseEvent(eventArg);
            }

        }

        /// <summary>
        /// Each image property returns the Source of the matching GuiImages element for binding.
        /// </summary>
        public ImageSource ShlGuardQuickPng
        {
            get { return ((ImageSource)GuiImages.ShlGuardQuick.Source); }
        }
        public ImageSource ShlGuardPausePng
        {
            get { return ((ImageSource)GuiImages.ShlGuardPause.Source); }
        }
        public ImageSource ShlGuardAutoPng
        {
            get { return ((ImageSource)GuiImages.ShlGuardAuto.Source); }
        }
        public ImageSource ShlGuardAlwaysPng
        {
            get { return ((ImageSource)GuiImages.ShlGuardAlways.Source); }
        }
        public ImageSource ShlGuardQuietPng
        {
            get { return ((ImageSource)GuiImages.ShlGuardQuiet.Source); }
        }
        public ImageSource ShlGuardNightPng
        {
            get { return ((ImageSource)GuiImages.ShlGuardNight.Source); }
        }
        public ImageSource ShlGuardSchedPng
        {
            get { return ((ImageSource)GuiImages.ShlGuardSched.Source); }
        }
        public ImageSource ShlInvertPng
        {
            get { return ((ImageSource)GuiImages.ShlInvert.Source); }
        }
        public ImageSource ShlFireTwoSmokePng
        {
            get { return ((ImageSource)GuiImages.ShlFireTwoSmoke.Source); }
        }
        public ImageSource ShlFireOneSmokePng
        {
            get { return ((ImageSource)GuiImages.ShlFireOneSmoke.Source); }
        }
        public ImageSource ShlFireTwoHotPng
        {
            get { return ((ImageSource)GuiImages.ShlFireTwoHot.Source); }
        }
        public ImageSource ShlFireOnePng
        {
            get { return ((ImageSource)GuiImages.ShlFireOne.Source); }
        }


        /// <summary>
        /// An image with opacity 0.3 becomes 1; any other opacity becomes 0.3. ShlUpdateFire then
        /// reacts to the new state.
        /// </summary>
        private void Image_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Keyboard.Focus(this.PART_textBoxKeyboardFocusParking);
            Image img = sender as Image;
            if (img.Opacity == 0.3)
            {
                img.Opacity = 1;
            }
            else
            {
                img.Opacity = 0.3;
            }
            ShlVM.ShlUpdateFire();
        }

        private void PART_buttonShlIndex_Click(object sender, RoutedEventArgs e)
        {
            var model = this.Model;
            if (model == null)
            {
                WindowMessageBox.ShowError(Application.Current.FindResource("deviceNotSel").ToString());
                return;
            }
            // Used shls are read from DeviceSti when present, otherwise from the model itself.
            var deviceShl = model.DeviceSti == null ? model : model.DeviceSti;
            var usedShls = deviceShl.GetShlsUsed(model.Razdel);

            var promt = new WindowPromt(Application.Current.FindResource("selIniShl")?.ToString());

            // ShlIndex is shown 1-based; curIndex is the zero-based start of the current block of
            // curShlsCount shls.
            var curIndex = ShlVM.ShlIndex.ToIntEx() - 1;
            var curShlsCount = MirevelDeviceModelConst.GetShlsCount(model.Typ);

            var maxShlsCount = deviceShl.GetShlMaxCount();
            // Lists every start ix where curShlsCount consecutive shls fit below maxShlsCount and
            // none is used, except by the current block. Example: max 8, count 2, curIndex 2, used
            // 2, 3 and 5 gives 1, 2, 3, 4 and 7.
            for (int ix = 0; ix < maxShlsCount; ix++)
            {
                int i;
                for (i = 0; i < curShlsCount; i++)
                {
                    if ((ix + i >= maxShlsCount) || ((usedShls[ix + i] == true) && ((ix + i < curIndex) || (ix + i >= curIndex + curShlsCount))))
                    {
                        break;
                    }
                }
                // i reaches curShlsCount only when the inner loop found no conflict.
                if (i >= curShlsCount)
                {
                    promt.PART_comboBox.Items.Add((ix + 1).ToString());
                }
            }
            // The current position is preselected, shown 1-based.
            promt.PART_comboBox.SelectedValue = (curIndex + 1).ToString();

            // Only a confirmed dialog changes ShlIndex; the view model is then reapplied so the
            // grid reflects the new index.
            if (promt.ShowDialog().Value)
            {
                this.ShlVM.ShlIndex = promt.PART_comboBox.Text;
                this.ShlVM.ApplyViewModel(model, IsForExtensionDevice);
            }
        }

        private void OnChangeFlexibleShlNumberClick(object sender, RoutedEventArgs e)
        {
            var textHiper = sender as TextLink;
            var deviceShl = this.Model;
            var device = deviceShl != null && deviceShl.DeviceSti != null ? deviceShl.DeviceSti : deviceShl;
            if ((textHiper != null) && (deviceShl != null))
            {
                // The link's Tag carries the shl index whose flexible number is being changed.
                var shlIndex = textHiper.Tag.ToString().ToIntEx();
                var flexIndex = deviceShl.ShlCommonBlockGet(shlIndex).Index;
                var newIndex = -1;
                var razdelIndex = -1;
                // The row with matching Ix gives the partition; razdelIndex is its selected
                // partition number minus the device's own partition number.
                foreach (var shlVM in _shlVM.ShlViewModelColl)
                {
                    if (shlVM.Ix == shlIndex)
                    {
                        razdelIndex = shlVM.RazdelItemSelected.ToIntEx() - device.PartiteGetSelfNumber();
                        break;
                    }
                }
                // No matching row leaves razdelIndex at -1 and nothing is changed.
                if (razdelIndex == -1)
                {
                    return;
                }

                var usedShls = device.GetShlsUsed(razdelIndex);
                var promt = new WindowPromt(Application.Current.FindResource("selectShlNumberFromList").ToString());
                int defIx = -1;
                // Every unused number is offered 1-based; the first free one becomes the default,
                // and defIx stays -1 when none is free.
                for (int ix = 0, max = device.GetShlMaxCount(); ix < max; ix++)
                {
                    if (usedShls[ix] != true)
                    {
                        promt.PART_comboBox.Items.Add((ix + 1).ToString());
                        if (defIx == -1)
                        {
                            defIx = ix + 1;
                        }
                    }
                }
                promt.PART_comboBox.SelectedValue = defIx.ToString();
                if (promt.ShowDialog().Value)
                {
                    // The chosen number is converted back to zero-based before the old flexible
                    // slot (flexIndex - 1) is moved to it within the partition.
                    newIndex = promt.PART_comboBox.Text.ToIntEx() - 1;
                    device.SetNewFlexibleIndexWithRepetitionDel(flexIndex - 1, (ushort)newIndex, razdelIndex);
                    this.ShlVM.ApplyViewModel(deviceShl, IsForExtensionDevice);
                }
            }
        }
    }
}
