using System.Windows;

namespace EpubWriter
{
    /// <summary>
    /// Shown while the main window waits for a pack or unpack to finish; it closes with its owner.
    /// </summary>
    public partial class MessageWindow : Window
    {
        public MessageWindow()
        {
            InitializeComponent();
        }
    }
}
