// Stand-in for the game's REST server and its CDN, which can't be had here: an in-process HTTP
// server on 127.0.0.1 that answers from what it receives. It is also the proxy for the CDN's fixed
// https address: it answers CONNECT and takes TLS on the tunnel with a self-signed certificate.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Stubs
{
	public class GameServer
	{
		#region State
		public readonly Dictionary<string, JToken>		GameData	= new Dictionary<string, JToken>();
		/// <summary>
		/// Keyed by "gameKey/source".
		/// </summary>
		public readonly Dictionary<string, List<string>>	Friends		= new Dictionary<string, List<string>>();
		public readonly JObject							Account		= new JObject { ["lang"] = "en", ["uuid"] = Guid.NewGuid().ToString() };
		public X509Certificate2	Certificate	{ get { return _certificate; } }
		public string			Address		{ get { return "http://127.0.0.1:" + ((IPEndPoint)_listener.LocalEndpoint).Port; } }
		#endregion

		public GameServer(string sessionKey, string version)
		{
			_sessionKey = sessionKey;
			_version = version;
			_certificate = new CertificateRequest("CN=gamecdn.example", ECDsa.Create(), HashAlgorithmName.SHA256).CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1));
		}

		public void Start()
		{
			_listener.Start();
			Task.Run(async () => {
				while (true)
				{
					TcpClient client = await _listener.AcceptTcpClientAsync();
					_ = Task.Run(() => { using (client) Serve(client.GetStream()); });
				}
			});
		}

		public void Stop()
		{
			_listener.Stop();
		}

		/// <summary>
		/// Only a test's own call marks a receipt paid; every other receipt is refused.
		/// </summary>
		public void RegisterPaidReceipt(string receipt, string bundleId, string productSku, int quantity)
		{
			lock (this) _paidReceipts[receipt] = new JObject { ["bundleId"] = bundleId, ["productSku"] = productSku, ["quantity"] = quantity };
		}

		#region HTTP
		private void Serve(Stream stream)
		{
			string[] request = ReadLine(stream).Split(' ');
			Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			for (string line = ReadLine(stream); line != ""; line = ReadLine(stream))
				headers[line.Substring(0, line.IndexOf(':'))] = line.Substring(line.IndexOf(':') + 1).Trim();

			if (request[0] == "CONNECT")
			{
				Write(stream, "HTTP/1.1 200 Connection Established\r\n\r\n");
				SslStream tls = new SslStream(stream);
				tls.AuthenticateAsServer(_certificate);
				Serve(tls);
				return;
			}

			string length;
			byte[] body = new byte[headers.TryGetValue("Content-Length", out length) ? int.Parse(length) : 0];
			stream.ReadExactly(body);
			string encoding;
			if (headers.TryGetValue("Content-Encoding", out encoding) && encoding == "gzip")
			{
				MemoryStream plain = new MemoryStream();
				new GZipStream(new MemoryStream(body), CompressionMode.Decompress).CopyTo(plain);
				body = plain.ToArray();
			}

			// A proxied request names the whole address.
			string path = request[1].StartsWith("http") ? new Uri(request[1]).AbsolutePath : request[1];
			string authorization;
			headers.TryGetValue("Authorization", out authorization);
			(int status, string reply) answer;
			lock (this) answer = Answer(request[0], path, authorization, Encoding.UTF8.GetString(body));

			byte[] content = Encoding.UTF8.GetBytes(answer.reply);
			Write(stream, "HTTP/1.1 " + answer.status + " " + (HttpStatusCode)answer.status + "\r\nContent-Type: " + (answer.status == 404 ? "text/plain" : "application/json")
				+ "\r\nContent-Length: " + content.Length + "\r\nConnection: close\r\n\r\n");
			stream.Write(content);
		}

		private (int, string) Answer(string method, string path, string authorization, string body)
		{
			string[] segments = path.Split('/');
			if (method == "GET" && path == "/game/vt/google/test/currentVersion.txt")
				return (200, new JObject { ["version"] = _version }.ToString());
			if (method == "POST" && path == "/v1/verify_apple_receipt")
			{
				JObject purchase;
				if (_paidReceipts.TryGetValue((string)JObject.Parse(body)["receipt"] ?? "", out purchase))
					return (200, purchase.ToString());
				return (402, Error(2, "receipt not paid"));
			}

			bool isAccount = method == "PUT" && path == "/v1/account";
			bool isGame = method == "PUT" && segments.Length == 5 && segments[1] == "v1" && segments[2] == "game" && (segments[4] == "gamedata" || segments[4] == "friends");
			if (!isAccount && !isGame)
				return (404, "Not Found");
			if (authorization != "Bearer " + _sessionKey)
				return (401, Error(1, "session key not valid"));

			JObject sent = JObject.Parse(body);
			if (isAccount)
			{
				Account.Merge(sent);
				return (200, Account.ToString());
			}
			if (segments[4] == "gamedata")
			{
				GameData[segments[3]] = sent["data"];
				return (200, new JObject { ["hash"] = Hash(sent["data"]) }.ToString());
			}
			Friends[segments[3] + "/" + sent["source"]] = sent["list"].ToObject<List<string>>();
			return (200, "");
		}

		/// <summary>
		/// SHA-256 in hex of the data's compact JSON.
		/// </summary>
		public static string Hash(JToken data)
		{
			return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(data.ToString(Formatting.None))));
		}

		private static string Error(int code, string message)
		{
			return new JObject { ["code"] = code, ["dbg_message"] = message }.ToString();
		}

		private static string ReadLine(Stream stream)
		{
			StringBuilder line = new StringBuilder();
			for (int b = stream.ReadByte(); b != '\n' && b != -1; b = stream.ReadByte())
				if (b != '\r') line.Append((char)b);
			return line.ToString();
		}

		private static void Write(Stream stream, string text)
		{
			stream.Write(Encoding.ASCII.GetBytes(text));
		}
		#endregion

		#region Backing Fields
		private readonly TcpListener		_listener		= new TcpListener(IPAddress.Loopback, 0);
		private readonly Dictionary<string, JObject>	_paidReceipts	= new Dictionary<string, JObject>();
		private readonly X509Certificate2	_certificate;
		private readonly string				_sessionKey;
		private readonly string				_version;
		#endregion
	}
}
