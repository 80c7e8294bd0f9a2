using System.Windows;
using System.Windows.Media;

namespace Shared.Database.Driver.InMemoryFilesystem;

/// <summary>
/// Status window of the database server: its state and the addresses of the connected clients. The
/// server updates it from its client tasks, so each update is handed to the window's thread.
/// </summary>
public partial class ConnectionStatus : Window
{
    public enum Status
    {
        Disconnected,
        Connecting,
        Connected
    }

    private static ConnectionStatus? _instance;

    private ConnectionStatus()
    {
        InitializeComponent();
    }

    public static ConnectionStatus GetInstance()
    {
        if (_instance == null)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                _instance = new ConnectionStatus();
                _instance.Show();
            });
        }

        return _instance;
    }

    public void UpdateServerStatus(Status status, string text)
    {
        Dispatcher.InvokeAsync(() =>
        {
            ServerStatus.Text = text;
            ServerStatus.Foreground = status switch
            {
                Status.Connected => Brushes.Green,
                Status.Connecting => Brushes.Orange,
                _ => Brushes.Red
            };
        });
    }

    public void UpdateServerConnectedClients(List<string> clients)
    {
        Dispatcher.InvokeAsync(() => Clients.ItemsSource = clients);
    }
}
