using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace DarkQuestSilverlight
{
    public partial class MessageBox : UserControl
    {
        private MessageBoxId Id;

        public MessageBox()
        {
            this.InitializeComponent();
            PresentatorFunctions.RegisterForUnderlineMouse(this.ButtonsPanel);
            for (int i = 0; i < this.ButtonsPanel.Children.Count; i++)
            {
                this.ButtonsPanel.Children[i].MouseLeftButtonUp += new MouseButtonEventHandler(MessageBox_MouseLeftButtonUp);
            }
        }

        private void MessageBox_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            switch (this.Id)
            {
                case MessageBoxId.ConfirmExitWindows:
                    if (sender == this.Button1)
                    {
                    }
                    else
                    {
                        this.Hide();
                    }
                    break;
            } // end switch
        }

        public void Hide()
        {
            this.Visibility = Visibility.Collapsed;
#if !XBOX
            App.Singleton.MainPage.MasterGrid.Effect = null;
#endif
        }

        public void Show(MessageBoxId id)
        {
            this.Id = id;
            this.Visibility = Visibility.Visible;
            switch (id)
            {
                case MessageBoxId.ConfirmExitWindows:
                    {
                        this.TitleText.Text = "Exit to Windows"; // Don't change this text
                        this.InfoText.Text = "Are you sure you want to exit to windows?"; // Don't change this text
                    }
                    break;
            } // end switch
        }
    }
}
