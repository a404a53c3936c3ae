/*
 * WPF window that only builds the layout declared in its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace RJ_Academic_Situation
{
    /// <summary>
    /// Splashy.xaml 的交互逻辑
    /// </summary>
    public partial class Splashy : Window
    {
        public Splashy()
        {
            // Without this call, none of the XAML content appears.
            InitializeComponent();
        }
    }
}
