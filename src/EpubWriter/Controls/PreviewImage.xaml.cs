/*
 * Shows one image by passing its ImageSource to the RightImage slot of an inner MyImage; the left
 * slot and the angle are not set here.
 */
namespace EpubWriter.Controls {
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Media;

	/// <summary>
	/// PreviewImage.xaml の相互作用ロジック
	/// </summary>
	public partial class PreviewImage : UserControl {
		public static readonly DependencyProperty ImageSourceProperty = DependencyProperty.Register("ImageSource", typeof(ImageSource), typeof(PreviewImage), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
		public ImageSource ImageSource {
			get { return (ImageSource)GetValue(ImageSourceProperty); }
			set { SetValue(ImageSourceProperty, value); }
		}

		public PreviewImage() {
			InitializeComponent();
		}

		/// <summary>
		/// Assigning RightImage goes through MyImage's own change handling, so its
		/// RightImageChanged event fires too.
		/// </summary>
		protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e) {
			switch( e.Property.Name ) {
			case "ImageSource":
				MyImage1.RightImage = (ImageSource)e.NewValue;
				break;
			}
			base.OnPropertyChanged(e);
		}
	}
}
