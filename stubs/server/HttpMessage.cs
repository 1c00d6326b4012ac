// Stand-in for the app's server (a replacement written from the app's scripts, not the real server).
// Minimal HTTP/1.1: one request per connection, target in proxy form ("POST http://host:80/app/x
// HTTP/1.1") or origin form ("/app/x"), Content-Length body, url-encoded or multipart form.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace StubServer
{
	internal sealed class HttpRequest
	{
		public string Path;
		public readonly Dictionary<string, string> Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		public readonly Dictionary<string, string> Form = new Dictionary<string, string>();

		/// <summary>A form field, or "" when absent.</summary>
		public string Field(string name)
		{
			return Form.TryGetValue(name, out string value) ? value : string.Empty;
		}

		private string Header(string name)
		{
			return Headers.TryGetValue(name, out string value) ? value : string.Empty;
		}

		/// <summary>Reads one request from input; null if the peer sent nothing.</summary>
		public static HttpRequest Read(Stream input)
		{
			string line = ReadLine(input);
			if (line == null)
			{
				return null;
			}
			string[] parts = line.Split(' ');
			if (parts.Length != 3 || !parts[2].StartsWith("HTTP/1.", StringComparison.Ordinal))
			{
				throw new InvalidDataException("bad request line");
			}
			HttpRequest request = new HttpRequest();
			string target = parts[1];
			if (!target.StartsWith("/", StringComparison.Ordinal) && target.Contains("://"))
			{
				int slash = target.IndexOf('/', target.IndexOf("://", StringComparison.Ordinal) + 3);
				target = slash < 0 ? "/" : target.Substring(slash);
			}
			int mark = target.IndexOf('?');
			if (mark >= 0)
			{
				ParseUrlEncoded(target.Substring(mark + 1), request.Form);
				target = target.Substring(0, mark);
			}
			// "//app/x" is "/app/x".
			request.Path = Uri.UnescapeDataString("/" + string.Join("/", target.Split('/', StringSplitOptions.RemoveEmptyEntries)));
			while ((line = ReadLine(input)) != string.Empty)
			{
				int colon = line == null ? throw new InvalidDataException("headers cut short") : line.IndexOf(':');
				if (colon > 0)
				{
					request.Headers[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
				}
			}
			// A missing Content-Length reads as no body, since "0" + "" parses to 0. A chunked
			// body is not read, unlike HTTP/1.1, which lets a request send its body in chunks.
			int length = int.Parse("0" + request.Header("Content-Length"));
			byte[] body = new byte[length];
			input.ReadExactly(body, 0, length);
			string type = request.Header("Content-Type");
			if (type.StartsWith("multipart/form-data", StringComparison.OrdinalIgnoreCase))
			{
				ParseMultipart(body, HeaderParam(type, "boundary") ?? throw new InvalidDataException("no boundary"), request);
			}
			else
			{
				ParseUrlEncoded(Encoding.UTF8.GetString(body), request.Form);
			}
			return request;
		}

		/// <summary>Reads a CRLF- or LF-ended line as UTF-8; null at end of stream.</summary>
		private static string ReadLine(Stream input)
		{
			MemoryStream line = new MemoryStream();
			for (int b = input.ReadByte(); b != '\n'; b = input.ReadByte())
			{
				if (b < 0)
				{
					return line.Length == 0 ? null : throw new InvalidDataException("line cut short");
				}
				line.WriteByte((byte)b);
			}
			return Encoding.UTF8.GetString(line.ToArray()).TrimEnd('\r');
		}

		private static void ParseUrlEncoded(string text, Dictionary<string, string> form)
		{
			foreach (string pair in text.Split('&', StringSplitOptions.RemoveEmptyEntries))
			{
				int eq = pair.IndexOf('=');
				form[WebUtility.UrlDecode(eq < 0 ? pair : pair.Substring(0, eq))] = eq < 0 ? string.Empty : WebUtility.UrlDecode(pair.Substring(eq + 1));
			}
		}

		/// <summary>Parts without a filename go to Form; files (the uploaded recording) are not kept.</summary>
		private static void ParseMultipart(byte[] body, string boundary, HttpRequest request)
		{
			byte[] delimiter = Encoding.ASCII.GetBytes("\r\n--" + boundary);
			int start = IndexOf(body, delimiter.AsSpan(2).ToArray(), 0);
			if (start < 0)
			{
				return;
			}
			start += delimiter.Length - 2;
			// After each delimiter comes "\r\n" and a part, or "--" at the end.
			while (start + 2 <= body.Length && body[start] != '-')
			{
				start += 2;
				int next = IndexOf(body, delimiter, start);
				int headEnd = IndexOf(body, Encoding.ASCII.GetBytes("\r\n\r\n"), start);
				if (next < 0 || headEnd < 0 || headEnd > next)
				{
					break;
				}
				string head = Encoding.UTF8.GetString(body, start, headEnd - start);
				byte[] data = body.AsSpan(headEnd + 4, next - headEnd - 4).ToArray();
				string name = HeaderParam(head, "name");
				if (name != null && HeaderParam(head, "filename") == null)
				{
					request.Form[name] = Encoding.UTF8.GetString(data);
				}
				start = next + delimiter.Length;
			}
		}

		/// <summary>key=value or key="value" after a ';' or space in a header value.</summary>
		private static string HeaderParam(string header, string key)
		{
			Match match = Regex.Match(header, "[;\\s]" + key + "=(?:\"([^\"]*)\"|([^;\\s]*))", RegexOptions.IgnoreCase);
			return !match.Success ? null : match.Groups[1].Success ? match.Groups[1].Value : match.Groups[2].Value;
		}

		private static int IndexOf(byte[] data, byte[] pattern, int from)
		{
			int found = from > data.Length ? -1 : data.AsSpan(from).IndexOf(pattern);
			return found < 0 ? -1 : from + found;
		}
	}

	internal sealed class HttpResponse
	{
		private readonly int status;
		private readonly string contentType;
		private readonly byte[] body;

		public HttpResponse(int status, string contentType, byte[] body)
		{
			this.status = status;
			this.contentType = contentType;
			this.body = body;
		}

		public void WriteTo(Stream output)
		{
			// Any status other than 200, 400 and 404 gets the phrase "Internal Server Error",
			// unlike HTTP/1.1, where each code has its own phrase (401 is "Unauthorized").
			string reason = status == 200 ? "OK" : status == 400 ? "Bad Request" : status == 404 ? "Not Found" : "Internal Server Error";
			output.Write(Encoding.ASCII.GetBytes("HTTP/1.1 " + status + " " + reason + "\r\nContent-Type: " + contentType
				+ "\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n"));
			output.Write(body);
			output.Flush();
		}
	}
}
