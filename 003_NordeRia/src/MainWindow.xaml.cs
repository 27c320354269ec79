using System.Windows;

namespace NordeRia
{
    /// <summary>
    /// The upload window. A PasswordBox's password cannot be bound, so it is copied to and from
    /// the view model here.
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            PasswordInput.Password = ((MainWindowViewModel)DataContext).Password ?? string.Empty;
        }

        private void PasswordInput_PasswordChanged(object sender, RoutedEventArgs e)
        {
            ((MainWindowViewModel)DataContext).Password = PasswordInput.Password;
        }
    }
}
