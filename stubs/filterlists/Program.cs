// Stand-in for easylist.to and the HWID registration server, which these machines can't reach: an
// HTTPS proxy on loopback that the product's HttpClient finds through HTTPS_PROXY. It serves
// easylist.to from the lists folder beside it, signed by a CA it makes at start and writes to a file
// for SSL_CERT_FILE, and refuses every other host, so the registration server always refuses.
// Usage: filterlists PORT CA_FILE
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace filterlists
{
    public static class Program
    {
        private const string ServedHost = "easylist.to";

        public static async Task Main(string[] args)
        {
            var listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
            listener.Start();

            // Made once the port listens, since the CA file tells the test command it is ready.
            var leaf = MakeCertificates(args[1]);
            var listFolder = Path.Combine(AppContext.BaseDirectory, "lists");
            while (true)
            {
                var client = await listener.AcceptTcpClientAsync();
                _ = Task.Run(async () =>
                {
                    using (client)
                    {
                        try
                        {
                            await ServeAsync(client.GetStream(), leaf, listFolder);
                        }
                        catch (Exception e) when (e is IOException || e is AuthenticationException)
                        {
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Makes a CA, writes it as PEM to caFile, and returns a certificate for easylist.to that it
        /// signed.
        /// </summary>
        private static X509Certificate2 MakeCertificates(string caFile)
        {
            var now = DateTimeOffset.UtcNow;
            using var caKey = RSA.Create(2048);
            var caRequest = new CertificateRequest("CN=filterlists stand-in CA", caKey, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            caRequest.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
            caRequest.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.KeyCertSign, true));
            using var ca = caRequest.CreateSelfSigned(now.AddDays(-1), now.AddDays(1));

            using var leafKey = RSA.Create(2048);
            var leafRequest = new CertificateRequest("CN=" + ServedHost, leafKey, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            var names = new SubjectAlternativeNameBuilder();
            names.AddDnsName(ServedHost);
            leafRequest.CertificateExtensions.Add(names.Build());
            leafRequest.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(
                new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") }, false));
            using var signed = leafRequest.Create(ca, now.AddDays(-1), now.AddDays(1), RandomNumberGenerator.GetBytes(8));

            File.WriteAllText(caFile + ".tmp", ca.ExportCertificatePem());
            File.Move(caFile + ".tmp", caFile, true);
            return signed.CopyWithPrivateKey(leafKey);
        }

        private static async Task ServeAsync(Stream stream, X509Certificate2 leaf, string listFolder)
        {
            var request = await ReadHeadAsync(stream);
            var target = request.Split(' ')[1];
            if (!request.StartsWith("CONNECT ") || target != ServedHost + ":443")
            {
                await WriteAsync(stream, "403 Forbidden", Array.Empty<byte>());
                return;
            }

            await WriteAsync(stream, "200 Connection established", null);
            using var tls = new SslStream(stream);
            await tls.AuthenticateAsServerAsync(leaf);

            // Only the last part of the path names the file, so a path can't leave the folder.
            var path = (await ReadHeadAsync(tls)).Split(' ')[1];
            var file = Path.Combine(listFolder, Path.GetFileName(path));
            if (File.Exists(file))
                await WriteAsync(tls, "200 OK", await File.ReadAllBytesAsync(file));
            else
                await WriteAsync(tls, "404 Not Found", Array.Empty<byte>());
        }

        /// <summary>
        /// Reads a request's head up to its blank line and returns its first line.
        /// </summary>
        private static async Task<string> ReadHeadAsync(Stream stream)
        {
            var head = new StringBuilder();
            var one = new byte[1];
            while (!head.ToString().EndsWith("\r\n\r\n"))
            {
                if (await stream.ReadAsync(one) == 0)
                    throw new IOException("The client closed before the end of its request.");
                head.Append((char)one[0]);
            }
            return head.ToString().Split("\r\n")[0];
        }

        /// <summary>
        /// A null body opens a tunnel: the answer has no length and the connection stays open.
        /// </summary>
        private static async Task WriteAsync(Stream stream, string status, byte[] body)
        {
            var head = "HTTP/1.1 " + status + "\r\n" +
                (body == null ? "" : "Content-Length: " + body.Length + "\r\nConnection: close\r\n") + "\r\n";
            await stream.WriteAsync(Encoding.ASCII.GetBytes(head));
            if (body != null)
                await stream.WriteAsync(body);
            await stream.FlushAsync();
        }
    }
}
