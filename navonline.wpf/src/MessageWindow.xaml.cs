/*
 * Displays a list of message strings, feeding the same list to both a list view and a list box.
 */
using System.Collections.Generic;
using System.Windows;

namespace navonline.wpf
{
    /// <summary>
    /// Interaction logic for MessageWindow.xaml
    /// </summary>
    public partial class MessageWindow : Window
    {
        public List<string> MessageList { get; set; }
        public MessageWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Call after setting MessageList, because both controls take the list reference held at
        /// that moment.
        /// </summary>
        public void set()
        {
            MessageListView.ItemsSource = MessageList;
            MessageListBox.ItemsSource = MessageList;

        }
    }
}
