// Stand-in for LayuiWPFStyle.LayWindow, the styled window of the LayuiWPFStyle library, which no
// registry here serves. It is a plain Window with the two fields that the program's windows set.
using System.Windows;

namespace LayuiWPFStyle
{
    public class LayWindow : Window
    {
        public bool flag;
        public bool big;
    }
}
