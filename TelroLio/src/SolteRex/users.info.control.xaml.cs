/*
 * Holds a user control whose only code-behind state is the Model dependency property, a
 * MirevelDeviceModel that the markup loaded by InitializeComponent can bind against; storing it
 * through SetValue lets WPF bindings see each change.
 */
namespace SolteRex
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for UsersInfoControl.xaml
    /// </summary>
    public partial class UsersInfoControl : UserControl
    {
        #region DependencyProperties
        /// <summary>
        /// Registered without metadata, so no change callback runs when Model is set.
        /// </summary>
        public static DependencyProperty ModelProperty =
        DependencyProperty.Register("Model"
        , typeof(MirevelDeviceModel)
        , typeof(UsersInfoControl));

        public MirevelDeviceModel Model
        {
            get { return (MirevelDeviceModel)this.GetValue(ModelProperty); }
            set { this.SetValue(ModelProperty, value); }
        }
        #endregion DependencyProperties

        public UsersInfoControl()
        {
            InitializeComponent();
        }
    }
}
