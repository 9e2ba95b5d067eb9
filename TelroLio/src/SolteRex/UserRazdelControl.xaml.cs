/*
 * One numbered tile. Setting Number shows it in the text block, and setting Enable to false dims
 * the tile to 30% opacity while true restores full opacity.
 */
namespace SolteRex
{
    #region Using Directives

    using System.Windows;
    using System.Windows.Controls;

    #endregion

    public partial class UserRazdelControl : UserControl
    {
        #region Fields

        private int _number;
        private bool _enable;
        #endregion

        #region Properties
        public int Number
        {
            get
            {
                return _number;
            }
            set
            {
                _number = value;
                textBlock1.Text = value.ToString();                
            }
        }

        public bool Enable
        {
            get
            {
                return _enable;
            }
            set
            {
                _enable = value;
                if (!value)
                {
                    Opacity = 0.3;
                }
                else
                {
                    Opacity = 1.0;
                }
            }
        }
        #endregion

        #region Construction
        public UserRazdelControl()
        {
            InitializeComponent();
            // Goes through the setter, so the text block shows 0 until the number is reassigned.
            Number = 0;
        }
        #endregion
    }
}
