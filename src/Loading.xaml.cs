using System;
using System.Collections.Generic;
using System.Windows;

namespace RJ_Academic_Situation
{
    /// <summary>
    /// The small modal window shown on its own thread while a request runs; label says what is
    /// being waited for. It is kept in App.Dic["loading"] for the caller to close.
    /// </summary>
    public partial class Loading : Window
    {
        public Loading()
        {
            InitializeComponent();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // A closed window no longer stands in App.Dic, so the next wait opens a new one.
            App.Dic.Remove(new KeyValuePair<string, object>("loading", this));
        }
    }
}
