// Stand-in for the Twitch IRC/chat connection (online service): it reaches only a chat server on this machine, named by
// the TWITCH_CHAT_SERVER environment variable ("127.0.0.1:6667"); with none set, Connect fails as an unreachable server would.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace TwitchChat
{
    public class TwitchChatClient
    {
        public const string ServerVariable = "TWITCH_CHAT_SERVER";

        // The server's welcome (IRC 001): the account name it authenticated.
        public event Action<string> Authenticated;

        // A chat message: nickname, text.
        public event Action<string, string> MessageReceived;

        public bool IsConnected => _client != null && _client.Connected;

        private TcpClient _client;
        private StreamWriter _writer;

        public bool Connect()
        {
            Disconnect();
            string server = Environment.GetEnvironmentVariable(ServerVariable);
            int colon = string.IsNullOrEmpty(server) ? -1 : server.LastIndexOf(':');
            if (colon < 0 || !int.TryParse(server.Substring(colon + 1), out int port))
            {
                return false;
            }
            try
            {
                IPAddress[] addresses = Dns.GetHostAddresses(server.Substring(0, colon).Trim('[', ']'));
                if (addresses.Length == 0 || !addresses.All(IPAddress.IsLoopback))
                {
                    return false;
                }
                var client = new TcpClient();
                if (!client.ConnectAsync(addresses, port).Wait(2000))
                {
                    client.Dispose();
                    return false;
                }
                _client = client;
                NetworkStream stream = client.GetStream();
                _writer = new StreamWriter(stream) { AutoFlush = true, NewLine = "\r\n" };
                // These credentials are fixed. Twitch's chat server expects PASS with the
                // account's OAuth token and NICK with its login name.
                _writer.WriteLine("PASS oauth:local");
                _writer.WriteLine("NICK streamer");
                var reader = new StreamReader(stream);
                new Thread(() => ReadLines(client, reader)) { IsBackground = true }.Start();
                return true;
            }
            catch (Exception)
            {
                Disconnect();
                return false;
            }
        }

        public void Disconnect()
        {
            _client?.Dispose();
            _client = null;
            _writer = null;
        }

        // Hands one IRC line from the server to the client: welcome, PING and PRIVMSG are understood.
        private void ReceiveLine(string line)
        {
            if (line.StartsWith("@"))
            {
                line = line.Substring(line.IndexOf(' ') + 1);
            }
            string prefix = "";
            if (line.StartsWith(":"))
            {
                int space = line.IndexOf(' ');
                prefix = line.Substring(1, space - 1);
                line = line.Substring(space + 1);
            }
            int textStart = line.IndexOf(" :");
            string text = textStart < 0 ? "" : line.Substring(textStart + 2);
            string[] words = (textStart < 0 ? line : line.Substring(0, textStart)).Split(' ');
            switch (words[0])
            {
                case "PING":
                    _writer?.WriteLine("PONG :" + text);
                    break;
                case "001":
                    _writer?.WriteLine("JOIN #" + words[1]);
                    Authenticated?.Invoke(words[1]);
                    break;
                case "PRIVMSG":
                    int bang = prefix.IndexOf('!');
                    Receive(bang < 0 ? prefix : prefix.Substring(0, bang), text);
                    break;
            }
        }

        private void Receive(string nickname, string message)
        {
            MessageReceived?.Invoke(nickname, message);
        }

        private void ReadLines(TcpClient client, StreamReader reader)
        {
            try
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    ReceiveLine(line);
                }
            }
            catch (Exception)
            {
            }
            if (_client == client)
            {
                Disconnect();
            }
        }
    }
}
