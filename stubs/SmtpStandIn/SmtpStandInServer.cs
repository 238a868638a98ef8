// Stand-in for a mail server: an SMTP server on 127.0.0.1 (the protocol is the SmtpServer package's)
// that takes AUTH with one user name and password without TLS and saves each message as an .eml file.
using System.Buffers;
using System.Net;
using System.Net.Sockets;
using MimeKit;
using SmtpServer;
using SmtpServer.Authentication;
using SmtpServer.ComponentModel;
using SmtpServer.Mail;
using SmtpServer.Protocol;
using SmtpServer.Storage;

namespace SmtpStandIn;

public sealed class SmtpStandInServer : IDisposable
{
    private readonly CancellationTokenSource _stopping = new();
    private readonly Task _running;

    private SmtpStandInServer(int port, string userName, string password, string folder)
    {
        Port = port;
        Folder = folder;
        Directory.CreateDirectory(folder);

        var options = new SmtpServerOptionsBuilder()
            .ServerName("localhost")
            .Endpoint(endpoint => endpoint
                .Endpoint(new IPEndPoint(IPAddress.Loopback, port))
                .AuthenticationRequired()
                .AllowUnsecureAuthentication())
            .Build();

        var services = new SmtpServer.ComponentModel.ServiceProvider();
        services.Add(new DelegatingUserAuthenticator((user, pass) => user == userName && pass == password));
        services.Add(new FolderMessageStore(folder));

        _running = new SmtpServer.SmtpServer(options, services).StartAsync(_stopping.Token);
    }

    public int Port { get; }

    public string Folder { get; }

    /// <summary>Starts a server; port 0 takes a free port.</summary>
    public static SmtpStandInServer Start(int port, string userName, string password, string folder)
    {
        if (port == 0)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
        }

        return new SmtpStandInServer(port, userName, password, folder);
    }

    public Task WaitAsync() => _running;

    public void Dispose()
    {
        _stopping.Cancel();
        try
        {
            _running.Wait(TimeSpan.FromSeconds(5));
        }
        catch (AggregateException)
        {
            // cancelled
        }
    }

    private sealed class FolderMessageStore : MessageStore
    {
        private readonly string _folder;

        public FolderMessageStore(string folder) => _folder = folder;

        public override async Task<SmtpResponse> SaveAsync(ISessionContext context, IMessageTransaction transaction,
            ReadOnlySequence<byte> buffer, CancellationToken cancellationToken)
        {
            var file = Path.Combine(_folder, $"{DateTime.UtcNow:yyyyMMddHHmmssfff}-{Guid.NewGuid():N}.eml");
            await File.WriteAllBytesAsync(file, buffer.ToArray(), cancellationToken);

            var message = await MimeMessage.LoadAsync(file, cancellationToken);
            Console.WriteLine($"from {transaction.From.AsAddress()} to {string.Join(", ", transaction.To.Select(to => to.AsAddress()))} subject \"{message.Subject}\" saved {file}");

            return SmtpResponse.Ok;
        }
    }
}
