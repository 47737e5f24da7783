/*
 * Wraps an inner TextBox with a hint that is visible only while the box is empty, and keeps the
 * inner text and the Text property in step in both directions.
 */
namespace EpubWriter.Controls {
	using System.Windows;
	using System.Windows.Controls;

	/// <summary>
	/// MyTextBox.xaml の相互作用ロジック
	/// </summary>
	public partial class MyTextBox : UserControl {
		public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(MyTextBox), new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
		public string Text {
			get { return (string)GetValue(TextProperty); }
			set { SetValue(TextProperty, value); }
		}

		public static readonly DependencyProperty HintProperty = DependencyProperty.Register("Hint", typeof(string), typeof(MyTextBox), new UIPropertyMetadata(""));
		public string Hint {
			get { return (string)GetValue(HintProperty); }
			set { SetValue(HintProperty, value); }
		}

		public MyTextBox() {
			InitializeComponent();

			this.Focusable = true;
			// The user control takes focus itself and passes it to the inner TextBox, so keyboard
			// input lands there.
			this.GotFocus += (sender, e) => {
				TextBox.Focus();
			};
		}

		/// <summary>
		/// Hidden, not Collapsed, keeps the hint's layout space. Writing Text back raises
		/// OnPropertyChanged, which puts the same string into the inner TextBox. An unchanged value
		/// raises no further change, so the round trip stops there.
		/// </summary>
		private void TextBox_TextChanged(object sender, TextChangedEventArgs e) {
			TextBox box = (TextBox)sender;
			HintText.Visibility = string.IsNullOrEmpty(box.Text) ? Visibility.Visible : Visibility.Hidden;
			Text = box.Text;
		}

		protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e) {
			switch( e.Property.Name ) {
			case "Text":
				TextBox.Text = (string)e.NewValue;
				break;
			case "Hint":
				HintText.Text = (string)e.NewValue;
				break;
			}
			base.OnPropertyChanged(e);
		}
	}
}
