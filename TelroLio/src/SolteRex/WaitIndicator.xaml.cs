using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace SolteRex
{
    /// <summary>
    /// Индикатор ожидания: вращающаяся дуга, внутри - процент выполнения.
    /// </summary>
    public partial class WaitIndicator : UserControl
    {
        public WaitIndicator()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Запустить вращение (оборот в секунду, до закрытия окна).
        /// </summary>
        public void Start()
        {
            var rotation = new DoubleAnimation(0, 360, new Duration(TimeSpan.FromSeconds(1)));
            rotation.RepeatBehavior = RepeatBehavior.Forever;
            PART_rotate.BeginAnimation(RotateTransform.AngleProperty, rotation);
        }
    }
}
