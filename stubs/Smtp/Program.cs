// Stand-in for the mail server that MailCustomer sends to: an SMTP server on the SmtpServer package,
// listening on 127.0.0.1, offering STARTTLS and AUTH LOGIN/PLAIN (any user and password), and writing
// each message it receives (sender, recipients, subject, body) to its output.
// Usage: Smtp <port> <certificate.pem> <key.pem>
namespace Smtp
{
    using System;
    using System.Buffers;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Security.Cryptography.X509Certificates;
    using System.Threading;
    using System.Threading.Tasks;
    using MimeKit;
    using SmtpServer;
    using SmtpServer.Authentication;
    using SmtpServer.Protocol;
    using SmtpServer.Storage;

    public class Program
    {
        public static void Main(string[] args)
        {
            X509Certificate2 certificate = X509Certificate2.CreateFromPemFile(args[1], args[2]);
            ISmtpServerOptions options = new SmtpServerOptionsBuilder()
                .ServerName("localhost")
                .Endpoint(builder => builder
                    .Endpoint(new IPEndPoint(IPAddress.Loopback, int.Parse(args[0])))
                    .Certificate(certificate)
                    .AllowUnsecureAuthentication(false))
                .Build();
            global::SmtpServer.ComponentModel.ServiceProvider services = new global::SmtpServer.ComponentModel.ServiceProvider();
            services.Add(new PrintingMessageStore());
            services.Add(new AnyUserAuthenticator());
            Console.WriteLine("SMTP stand-in listening on 127.0.0.1:" + args[0]);
            new global::SmtpServer.SmtpServer(options, services).StartAsync(CancellationToken.None).Wait();
        }
    }

    public class PrintingMessageStore : MessageStore
    {
        public override Task<SmtpResponse> SaveAsync(ISessionContext context, IMessageTransaction transaction, ReadOnlySequence<byte> buffer, CancellationToken cancellationToken)
        {
            MimeMessage message = MimeMessage.Load(new MemoryStream(buffer.ToArray()));
            Console.WriteLine("=== MAIL FROM " + transaction.From.User + "@" + transaction.From.Host);
            Console.WriteLine("To: " + string.Join(", ", transaction.To.Select(to => to.User + "@" + to.Host)));
            Console.WriteLine("Subject: " + message.Subject);
            Console.WriteLine(message.HtmlBody ?? message.TextBody);
            // Every message gets 250 OK and is only printed, whereas a real mail server would
            // queue and deliver it or could refuse it.
            return Task.FromResult(SmtpResponse.Ok);
        }
    }

    public class AnyUserAuthenticator : UserAuthenticator
    {
        public override Task<bool> AuthenticateAsync(ISessionContext context, string user, string password, CancellationToken cancellationToken)
        {
            return Task.FromResult(true);
        }
    }
}
