/*
 * Modal dialog that asks for a folder name. Typing keeps the trimmed text in FolderName, and OK or
 * Enter closes with a true result. The close button, or any other close, gives false. Callers read
 * FolderName only after ShowDialog returns true.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace BelleLia.View.FileFolderOperation
{
    /// <summary>
    /// Interaction logic for GetFolderName.xaml
    /// </summary>
    public partial class GetFolderName : Window
    {
        public GetFolderName()
        {
            InitializeComponent();
            // The text box gets focus on open, so the name can be typed and confirmed with Enter
            // without using the mouse.
            TXFolderName.Focus();

        }
        public string FolderName { get; set; }
        private void BTNClose_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        private void TXFolderName_TextChanged(object sender, TextChangedEventArgs e)
        {
          FolderName = TXFolderName.Text.Trim();
        }

        /// <summary>
        /// Runs on every close; a close without OK or Enter counts as cancelled, and their true
        /// result is kept.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (this.DialogResult == null)
                this.DialogResult = false;
        }

        private void BTNOK_Click(object sender, RoutedEventArgs e)
        {
            // The text is read again here rather than trusting TextChanged, so FolderName always
            // matches the box at the moment of confirming.
            FolderName = TXFolderName.Text.Trim();
            this.DialogResult = true;
            this.Close();

        }

        private void TXFolderName_KeyDown(object sender, KeyEventArgs e)
        {
            if(e.Key == Key.Enter)
            {
                // Enter behaves exactly like OK; other keys pass through to the text box
                // unchanged.
                FolderName = TXFolderName.Text.Trim();
                this.DialogResult = true;
                this.Close();
            }
        }

      
    }
}
