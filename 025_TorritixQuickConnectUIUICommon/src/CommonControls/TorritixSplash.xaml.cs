namespace Torritix.QuickConnect.UI.UICommon.CommonControls
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Media;
    using Torritix.QuickConnect.UnifiedConnectorModel.UI;

    /// <summary>
    /// Interaction logic for TorritixSplash.xaml
    /// </summary>
    public partial class TorritixSplash : AdvancedUserControl
    {
        /// <summary>
        /// Gets or sets a value indicating whether splash is On
        /// </summary>
        public bool IsOn
        {
            get { return (bool)GetValue(IsOnProperty); }
            set { SetValue(IsOnProperty, value); }
        }

        /// <summary>
        /// Gets or sets a number of strokes in a circle
        /// </summary>
        public int StrokesCount
        {
            get { return (int)GetValue(StrokesCountProperty); }
            set { SetValue(StrokesCountProperty, value); }
        }

        /// <summary>
        /// Gets or sets a diameter of a circle
        /// </summary>
        public double InnerDiameter
        {
            get { return (double)GetValue(InnerDiameterProperty); }
            set { SetValue(InnerDiameterProperty, value); }
        }

        /// <summary>
        /// Gets or sets a width of a stroke
        /// </summary>
        public double StrokeWidth
        {
            get { return (double)GetValue(StrokeWidthProperty); }
            set { SetValue(StrokeWidthProperty, value); }
        }

        /// <summary>
        /// Gets or sets a length of a stroke
        /// </summary>
        public double StrokeLength
        {
            get { return (double)GetValue(StrokeLengthProperty); }
            set { SetValue(StrokeLengthProperty, value); }
        }

        /// <summary>
        /// Gets or sets a stroke color
        /// </summary>
        public Color StrokeColor
        {
            get { return (Color)GetValue(StrokeColorProperty); }
            set { SetValue(StrokeColorProperty, value); }
        }

        /// <summary>
        /// Gets or sets a stroke minimum opacity
        /// </summary>
        public double StrokeMinOpacity
        {
            get { return (double)GetValue(StrokeMinOpacityProperty); }
            set { SetValue(StrokeMinOpacityProperty, value); }
        }

        /// <summary>
        /// Gets or sets a stroke maximum opacity
        /// </summary>
        public double StrokeMaxOpacity
        {
            get { return (double)GetValue(StrokeMaxOpacityProperty); }
            set { SetValue(StrokeMaxOpacityProperty, value); }
        }

        /// <summary>
        /// Gets or sets an opacity update interval in milliseconds
        /// </summary>
        public double StrokeUpdateInterval
        {
            get { return (double)GetValue(StrokeUpdateIntervalProperty); }
            set { SetValue(StrokeUpdateIntervalProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether splash spin is clock-wised  
        /// </summary>
        public bool SpinClockwise
        {
            get { return (bool)GetValue(SpinClockwiseProperty); }
            set { SetValue(SpinClockwiseProperty, value); }
        }

        /// <summary>
        /// Gets or sets a collection of splash strokes 
        /// </summary>
        public List<Stroke> Strokes
        {
            get
            {
                return _strokes;
            }
            set
            {
                _strokes = value;
                Notify("Strokes");
            }
        }

        bool isInitialized = false;

        public TorritixSplash()
        {
            InitializeComponent();
        }

        private List<Stroke> _strokes;
        #region Data

        /// <summary>
        /// Only this property has a change callback. Turning it on starts the animation, and
        /// turning it off stops it.
        /// </summary>
        public static readonly DependencyProperty IsOnProperty = DependencyProperty.Register("IsOn", typeof(bool), typeof(TorritixSplash), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange | FrameworkPropertyMetadataOptions.AffectsRender, IsOnChanged));

        public static readonly DependencyProperty StrokesCountProperty = DependencyProperty.Register("StrokesCount", typeof(int), typeof(TorritixSplash), new FrameworkPropertyMetadata(12));

        public static readonly DependencyProperty InnerDiameterProperty = DependencyProperty.Register("InnerDiameter", typeof(double), typeof(TorritixSplash), new FrameworkPropertyMetadata(20.0));

        public static readonly DependencyProperty StrokeWidthProperty = DependencyProperty.Register("StrokeWidth", typeof(double), typeof(TorritixSplash), new FrameworkPropertyMetadata(2.0));

        public static readonly DependencyProperty StrokeLengthProperty = DependencyProperty.Register("StrokeLength", typeof(double), typeof(TorritixSplash), new FrameworkPropertyMetadata(11.0));

        public static readonly DependencyProperty StrokeColorProperty = DependencyProperty.Register("StrokeColor", typeof(Color), typeof(TorritixSplash), new FrameworkPropertyMetadata(Colors.White));

        public static readonly DependencyProperty StrokeMinOpacityProperty = DependencyProperty.Register("StrokeMinOpacity", typeof(double), typeof(TorritixSplash), new FrameworkPropertyMetadata(0.25));

        public static readonly DependencyProperty StrokeMaxOpacityProperty = DependencyProperty.Register("StrokeMaxOpacity", typeof(double), typeof(TorritixSplash), new FrameworkPropertyMetadata(0.85));

        public static readonly DependencyProperty StrokeUpdateIntervalProperty = DependencyProperty.Register("StrokeUpdateInterval", typeof(double), typeof(TorritixSplash), new FrameworkPropertyMetadata(70.0));

        public static readonly DependencyProperty SpinClockwiseProperty = DependencyProperty.Register("SpinClockwise", typeof(bool), typeof(TorritixSplash), new FrameworkPropertyMetadata(true));

        private int _updateIndex;
        #endregion

        #region Event Handlers

        /// <summary>
        /// This function is invoked when IsOn property is changed to True or False
        /// </summary>
        /// <param name="d">The dependency object (Splash)</param>
        /// <param name="e">The event arguments which contains new status (On or Off)</param>
        public static void IsOnChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
                // The callback is registered only for TorritixSplash, so the cast yields the
                // control here.
                TorritixSplash control = d as TorritixSplash;
                // If the userControl is on, start the animation. Otherwise stop the animation
                if ((bool)e.NewValue)
                {
                    control.StartAnimation();
                }
                else
                {
                    control.StopAnimation();                    
                }
        }


        private System.Timers.Timer _timer;     
        
        #endregion

        #region Class Members

        /// <summary>
        /// Function initializes the control based on its properties. Called, when animation is initialized.
        /// </summary>
        private void Initialize()
        {
            // Angle between neighbouring strokes, in radians. With the default 12 strokes, 360 /
            // 12 = 30 degrees, about 0.5236 rad.
            double alphaAngle = 360.0 / StrokesCount * Math.PI / 180;
            // Every point is offset by StrokeLength + innerRadius, the outer radius, so the whole
            // circle lies in positive coordinates. With the defaults, 11 + 10 = 21, which puts the
            // centre at (21, 21) in a 42 by 42 box.
            double innerRadius = InnerDiameter / 2;
            double angle = 0;              // Angle of the current stroke

            // x uses sine and y uses cosine, so angle 0 points straight down and rising angles
            // turn anticlockwise on screen. Inserting at the front reverses that order, so a
            // rising list index runs clockwise.
            List<Stroke> strokes = new List<Stroke>();

            // Calculating all strokes
            for (int i = 0; i < StrokesCount; i++)
            {
                // Form a new stroke and drop it into the list. Every stroke is a line connecting two points - P1 {x, y} and P2 {x, y}
                strokes.Insert(0, new Stroke
                 {
                     // Beginning of the stroke, on the inner circle
                     P1 = new Point(
                                 (StrokeLength + innerRadius) + (innerRadius) * Math.Sin(angle),
                                 (StrokeLength + innerRadius) + (innerRadius) * Math.Cos(angle)),

                     // End of the stroke, on the outer circle
                     P2 = new Point(
                                 (StrokeLength + innerRadius) + (innerRadius + StrokeLength) * Math.Sin(angle),
                                 (StrokeLength + innerRadius) + (innerRadius + StrokeLength) * Math.Cos(angle)),

                     FillBrush = new System.Windows.Media.SolidColorBrush(StrokeColor) { Opacity = StrokeMinOpacity }
                 }
                    );

                // Rotate to alpha for the next stroke
                angle += alphaAngle;
            }

            // Initializing Strokes opacity
            InitializeOpacity(strokes);

            // Assigning through the property raises the "Strokes" notification, after the list is
            // complete and its opacities are set.
            Strokes = strokes;

            // The interval is in milliseconds and is read only here. Timers.Timer raises Elapsed
            // on a thread-pool thread, so the handler passes the work to the control's dispatcher.
            _timer = new System.Timers.Timer(StrokeUpdateInterval);
            _timer.Elapsed += (s, e) =>
            {
                this.Dispatcher.Invoke(
                     new Action<List<Stroke>>(UpdateOpacity),
                     System.Windows.Threading.DispatcherPriority.Normal,
                     _strokes
                     );
            };

        }

        /// <summary>
        /// Function starts the animation. Called, when IsOn = True
        /// </summary>
        private void StartAnimation()
        {
            // If the userControl is not initiaized, call Initialize method (Load strokes + define opacity)
            if (!isInitialized)
            {
                // Strokes, opacities and the timer are built once, on the first start. Later
                // changes to count, size, colour, opacity range or interval do not reshape them.
                Initialize();
                isInitialized = true;
            }

            _timer.Start();

        }
        /// <summary>
        /// Function stops the animation. Called when IsOn = False
        /// </summary>
        private void StopAnimation()
        {
            // _timer is created on the first start. IsOn defaults to false and its callback fires
            // only on a change, so a stop always follows a start.
            _timer.Stop();

        }

        /// <summary>
        /// This method initializes opacity
        /// </summary>       
        /// <param name="strokes"> Strokes to initialize opacity at </param>        
        private void InitializeOpacity(List<Stroke> strokes)
        {
            _updateIndex = 0;

            // Only half the strokes get a graded opacity, and the rest keep StrokeMinOpacity. With
            // the defaults, 12 / 2 = 6 strokes and the step is (0.85 - 0.25) / 6 = 0.1, giving
            // 0.35 up to 0.85 clockwise, or 0.85 down to 0.35 anticlockwise.
            int strokesCount = strokes.Count / 2;
            // Define the opacity step between neighbouring strokes
            double deltaOpacity = (StrokeMaxOpacity - StrokeMinOpacity) / strokesCount * (SpinClockwise ? 1 : (-1));
            double currentOpacity = SpinClockwise ? (StrokeMinOpacity + deltaOpacity) : StrokeMaxOpacity;

            for (int i = 0; i < strokesCount; i++)                                                                      // Go through half of strokes
            {
                strokes[i].SetNewOpacity(currentOpacity);

                currentOpacity += deltaOpacity;

            }
        }

        /// <summary>
        /// This function updates the opacity
        /// </summary>
        /// <param name="strokes"> Strokes to update opacity at </param>
        private void UpdateOpacity(List<Stroke> strokes)
        {
            int strokesCount = strokes.Count / 2;
            // Reset the current stroke and move to the next one: +1 if spinning is clockwise, -1 if spinning is anticlockwise
            strokes[_updateIndex].SetNewOpacity(StrokeMinOpacity);
            // Adding strokes.Count keeps the index non-negative, since C# % can return a negative
            // value. Stepping back from 0 with 12 strokes gives (0 - 1 + 12) % 12 = 11.
            _updateIndex = (_updateIndex + (SpinClockwise ? 1 : (-1)) + strokes.Count) % strokes.Count;

            // Define the opacity step between neighbouring strokes
            double deltaOpacity = (StrokeMaxOpacity - StrokeMinOpacity) / strokesCount * (SpinClockwise ? 1 : (-1));
            // Start from the minimum opacity if spinning clockwise, from the maximum otherwise
            double currentOpacity = SpinClockwise ? StrokeMinOpacity : StrokeMaxOpacity;

            // The first lit stroke sits one step past the starting opacity, as in
            // InitializeOpacity. Clockwise, the lit window moves from k..k+5 to k+1..k+6, so
            // stroke k, reset above, is the only one that leaves it.
            currentOpacity += deltaOpacity;

            //Change opacity of strokes
            for (int i = 0; i < strokesCount; i++)
            {
                // The modulo wraps the window past the end of the list back to index 0.
                strokes[(_updateIndex + i) % strokes.Count].SetNewOpacity(currentOpacity);

                currentOpacity += deltaOpacity;
            }
        }


        #endregion  
        
        /// <summary>
        /// Walks up from the parent of dpob and returns the nearest ancestor whose type derives
        /// from Window, or null at the root. IsSubclassOf is false for Window itself, so a plain
        /// Window is passed over.
        /// </summary>
        public static System.Windows.Window GetObjectOfTypeInVisualTree<T>(DependencyObject dpob) where T : DependencyObject      
        {
            DependencyObject parent = VisualTreeHelper.GetParent(dpob);
            if (parent == null)
            {
                return null;
            }

            if (parent.GetType().IsSubclassOf(typeof(System.Windows.Window)))
            {
                return parent as System.Windows.Window;
            }

            // No match found; walk up to next visual level
            return GetObjectOfTypeInVisualTree<T>(parent);
        }
    }
}
