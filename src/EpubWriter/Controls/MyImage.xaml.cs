/*
 * Holds two image sources and one angle, and copies each dependency property into a named element
 * from the XAML. A binding or caller sets RightImage, LeftImage or Angle, and OnPropertyChanged
 * sends the new value to the matching private setter. That setter writes it into ImageR, ImageL,
 * or both AngleR and AngleL. Each image change then raises a bubbling routed event, so ancestors
 * can react.
 */
namespace EpubWriter.Controls {
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Media;

	/// <summary>
	/// MyImage.xaml の相互作用ロジック
	/// </summary>
	public partial class MyImage : UserControl {
		/// <summary>
		/// Two-way by default, so a plain XAML binding writes changes back to its source. The null
		/// default means RightImageChanged is not raised until a different value arrives.
		/// </summary>
		public static readonly DependencyProperty RightImageProperty = DependencyProperty.Register("RightImage", typeof(ImageSource), typeof(MyImage), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
		public ImageSource RightImage {
			get { return (ImageSource)GetValue(RightImageProperty); }
			set { SetValue(RightImageProperty, value); }
		}

		/// <summary>
		/// Runs only from OnPropertyChanged, after RightImage already holds the new value, so
		/// RightImageChanged handlers read the updated property.
		/// </summary>
		private void SetRightImage(ImageSource imageSource) {
			ImageR.ImageSource = imageSource;
			this.RaiseEvent(new RoutedEventArgs(RightImageChangedEvent, this));
		}

		public static readonly DependencyProperty LeftImageProperty = DependencyProperty.Register("LeftImage", typeof(ImageSource), typeof(MyImage), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
		public ImageSource LeftImage {
			get { return (ImageSource)GetValue(LeftImageProperty); }
			set { SetValue(LeftImageProperty, value); }
		}

		private void SetLeftImage(ImageSource imageSource) {
			ImageL.ImageSource = imageSource;
			this.RaiseEvent(new RoutedEventArgs(LeftImageChangedEvent, this));
		}

		public static readonly DependencyProperty AngleProperty = DependencyProperty.Register("Angle", typeof(double), typeof(MyImage), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
		public double Angle {
			get { return (double)GetValue(AngleProperty); }
			set { SetValue(AngleProperty, value); }
		}

		/// <summary>
		/// Both angle targets always get the same value; there is no separate left and right angle.
		/// </summary>
		private void SetAngle(double angle) {
			AngleR.Angle = angle;
			AngleL.Angle = angle;
		}

		public static readonly RoutedEvent RightImageChangedEvent = EventManager.RegisterRoutedEvent("RightImageChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(MyImage));
		public event RoutedEventHandler RightImageChanged {
			add { AddHandler(RightImageChangedEvent, value); }
			remove { RemoveHandler(RightImageChangedEvent, value); }
		}

		public static readonly RoutedEvent LeftImageChangedEvent = EventManager.RegisterRoutedEvent("LeftImageChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(MyImage));
		public event RoutedEventHandler LeftImageChanged {
			add { AddHandler(LeftImageChangedEvent, value); }
			remove { RemoveHandler(LeftImageChangedEvent, value); }
		}

		public MyImage() {
			InitializeComponent();
		}

		/// <summary>
		/// Runs for every dependency property of the control, including inherited ones. The cases
		/// match the names given to Register, so renaming a registration without its case here
		/// silently stops the copy. The base call must stay so the framework's own handling still
		/// runs.
		/// </summary>
		protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e) {
			switch( e.Property.Name ) {
			case "RightImage":
				SetRightImage((ImageSource)e.NewValue);
				break;
			case "LeftImage":
				SetLeftImage((ImageSource)e.NewValue);
				break;
			case "Angle":
				SetAngle((double)e.NewValue);
				break;
			}
			base.OnPropertyChanged(e);
		}
	}
}
