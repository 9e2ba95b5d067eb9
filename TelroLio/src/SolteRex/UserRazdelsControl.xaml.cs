/*
 * Groups four numbered tiles into a bit mask exposed as the Mask dependency property, where tile
 * number n maps to bit n-1. Clicking a tile toggles its state and writes the recomputed mask back
 * to Mask. Setting Mask from outside runs the change callback, which enables or disables every
 * tile from its bit. IsDisableSetValue blocks only the click path, so Mask can still be set while
 * clicks are ignored.
 */
namespace SolteRex
{
    #region Using Directives

    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    #endregion

    public partial class UserRazdelsControl : UserControl
    {
        #region Fields

        List<UserRazdelControl>    _items;
        #endregion

        #region Properties
        public List<UserRazdelControl> Items
        {
            get
            {
                return _items;
            }
        }

        public static DependencyProperty MaskProperty;
        public uint Mask
        {
            get
            {
                return (uint)GetValue(MaskProperty);
            }
            set
            {
                SetValue(MaskProperty, value);
            }
        }

        public static DependencyProperty IsDisableSetValueProperty;
        public bool IsDisableSetValue
        {
            get
            {
                return (bool)GetValue(IsDisableSetValueProperty);
            }
            set
            {
                SetValue(IsDisableSetValueProperty, value);
            }
        }
        #endregion

        #region Construction
        static UserRazdelsControl()
        {
            MaskProperty = DependencyProperty.Register(
                "Mask", typeof(uint), typeof(UserRazdelsControl),
                new PropertyMetadata(OnMaskPropertyChanged));

            IsDisableSetValueProperty = DependencyProperty.Register(
                "IsDisableSetValue", typeof(bool), typeof(UserRazdelsControl));
        }

        public UserRazdelsControl()
        {
            InitializeComponent();

            _items = new List<UserRazdelControl>();
            _items.Add(PART_user1);
            _items.Add(PART_user2); 
            _items.Add(PART_user3);
            _items.Add(PART_user4);

            // Numbers 1 to 4 fix each tile's bit for SetMask and GetMask. All tiles start
            // disabled.
            for (int i = 0; i < _items.Count; i++)
            {
                _items[i].Number = i + 1;
                _items[i].Enable = false;
            }
        }


        void user_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (!IsDisableSetValue)
            {
                (sender as UserRazdelControl).Enable = !(sender as UserRazdelControl).Enable;
                // Writing Mask fires the change callback, which reapplies the same states through
                // SetMask, so the tiles and the mask stay in step.
                Mask = GetMask();
            }
        }

        private static void OnMaskPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            // WPF calls this only when the value actually changes, so setting the same mask again
            // does nothing.
            uint newMask = (uint)e.NewValue;
            (sender as UserRazdelsControl).SetMask(newMask);
        }

        private void SetMask(uint mask)
        {
            foreach (var userControl in _items)
            {
                // Bits above the fourth are ignored. For mask 0x6, tiles 2 and 3 are enabled and
                // tiles 1 and 4 are disabled.
                uint bit = 1u << (userControl.Number - 1);
                if ((mask & bit) != 0)
                {
                    userControl.Enable = true;
                }
                else
                {
                    userControl.Enable = false;
                }
            }
        }

        private uint GetMask()
        {
            // Starts from zero and sets only the bits of enabled items, so bits 4..31
            // always stay clear. Example: with items 1 and 3 enabled the result is 0x00000005.
            uint mask = 0;
            foreach (var userControl in _items)
            {
                uint bit = 1u << (userControl.Number - 1);
                if (userControl.Enable)
                {
                    mask |= bit;
                }
            }
            return mask;
        }
        #endregion
    }
}
