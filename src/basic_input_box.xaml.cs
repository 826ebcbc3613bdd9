/*
 * WPF dialog that uses a basic_input_box_vm as its DataContext. The button sets DialogResult to
 * true so ShowDialog reports confirmation, and Dispose closes the window so it can be used in a
 * using block.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Autodesk.AutoCAD.ApplicationServices;

namespace FenneTro {
    /// <summary>
    /// Interaktionslogik für basic_input_box.xaml
    /// </summary>
    public partial class basic_input_box : Window, IDisposable {

        public basic_input_box(basic_input_box_vm _vm) {
            InitializeComponent();
            vm = _vm;
            this.DataContext = vm;
        }

        basic_input_box_vm vm;

        public void Dispose() {
            this.Close();
        }

        private void Button_Click(object sender, RoutedEventArgs e) {
            this.DialogResult = true;
            this.Close();
        }


    }
}
