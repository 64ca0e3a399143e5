/*
 * A spinner control whose stroke width, size, colours and text are dependency properties, so they
 * can be bound or styled. Its "spinnerAnimation" storyboard is started when the control
 * initializes and again each time the control becomes visible, and it is removed when the control
 * is hidden. The storyboard is begun as controllable so that the later removal can act on it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace WorkSpacesClient.Windows.UseCases.FileTransferUseCase
{
    public partial class TransitionControl
    {
        #region DependencyProperties

        public static readonly DependencyProperty StrokeProperty = DependencyProperty.Register(
            nameof(Stroke),
            typeof(double),
            typeof(TransitionControl),
            new PropertyMetadata(6d));

        public double Stroke
        {
            get => (double)GetValue(StrokeProperty);
            set => SetValue(StrokeProperty, value);
        }

        public static readonly DependencyProperty SizeProperty = DependencyProperty.Register(
            nameof(Size),
            typeof(double),
            typeof(TransitionControl),
            new PropertyMetadata(90d));

        public double Size
        {
            get => (double)GetValue(SizeProperty);
            set => SetValue(SizeProperty, value);
        }

        /// <summary>
        /// Center is half of Size, which gives 45 with the default 90. It is a plain property, so
        /// nothing notifies bindings when Size changes.
        /// </summary>
        public double Center => (double)GetValue(SizeProperty) / 2;

        /// <summary>
        /// The defaults are a white back brush and black front and text brushes; they apply until a
        /// value is set or bound.
        /// </summary>
        public static readonly DependencyProperty BackColorProperty = DependencyProperty.Register(
            nameof(BackColor),
            typeof(Brush),
            typeof(TransitionControl),
            new PropertyMetadata(Brushes.White));

        public Brush BackColor
        {
            get => (Brush)GetValue(BackColorProperty);
            set => SetValue(BackColorProperty, value);
        }

        public static readonly DependencyProperty FrontColorProperty = DependencyProperty.RegisterAttached(
            nameof(FrontColor),
            typeof(Brush),
            typeof(TransitionControl),
            new PropertyMetadata(Brushes.Black));

        public Brush FrontColor
        {
            get => (Brush)GetValue(FrontColorProperty);
            set => SetValue(FrontColorProperty, value);
        }

        public static readonly DependencyProperty TextProperty = DependencyProperty.RegisterAttached(
            nameof(Text),
            typeof(string),
            typeof(TransitionControl),
            new PropertyMetadata(""));

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public static readonly DependencyProperty TextColorProperty = DependencyProperty.RegisterAttached(
            nameof(TextColor),
            typeof(Brush),
            typeof(TransitionControl),
            new PropertyMetadata(Brushes.Black));

        public Brush TextColor
        {
            get => (Brush)GetValue(TextColorProperty);
            set => SetValue(TextColorProperty, value);
        }

        #endregion

        public TransitionControl()
        {
            InitializeComponent();
        }

        void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Only the new value decides. True begins the storyboard on this control, with the
            // second argument making it controllable so that Remove(this) can later find it; false
            // removes it, which stops the animation while the control is hidden.
            if ((bool)e.NewValue == true)
            {
                ((Storyboard)FindResource("spinnerAnimation")).Begin(this, true);
            }
            else
            {
                ((Storyboard)FindResource("spinnerAnimation")).Remove(this);
            }
        }

        /// <summary>
        /// Also starts the animation at initialization, before any visibility change is seen.
        /// FindResource throws if the storyboard key cannot be resolved.
        /// </summary>
        private void UserControl_Initialized(object sender, EventArgs e)
        {
            ((Storyboard)FindResource("spinnerAnimation")).Begin(this, true);
        }
    }
}
