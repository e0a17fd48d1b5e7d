// Stand-in for UnityEngine's WWW (Unity engine): an HTTP request through HttpClient (GET, or POST when
// there is a body), done in the background; coroutines that yield it resume when it is done.
// responseHeaders has the status line under "STATUS", header names upper-cased; error is null on
// success, else e.g. "404 Not Found".

namespace UnityEngine
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Net.Http;
	using System.Text;
	using System.Threading;
	using System.Threading.Tasks;

	public sealed class WWW : IDisposable
	{
		static readonly HttpClient client = new HttpClient();

		readonly CancellationTokenSource cancel = new CancellationTokenSource();
		readonly object gate = new object();
		volatile bool done;
		byte[] data = new byte[0];
		string errorText;
		Dictionary<string, string> headers = new Dictionary<string, string>();
		long received;
		long expected = -1;
		string textValue;
		Texture2D textureValue;

		public WWW(string url) : this(url, null, null)
		{
		}

		public WWW(string url, byte[] postData) : this(url, postData, null)
		{
		}

		public WWW(string url, byte[] postData, Dictionary<string, string> headers)
		{
			Task.Run(() => Run(url, postData, headers));
		}

		async Task Run(string url, byte[] postData, Dictionary<string, string> requestHeaders)
		{
			try
			{
				using (HttpRequestMessage request = new HttpRequestMessage(postData != null ? HttpMethod.Post : HttpMethod.Get, url))
				{
					if (postData != null)
						request.Content = new ByteArrayContent(postData);
					if (requestHeaders != null)
					{
						foreach (KeyValuePair<string, string> h in requestHeaders)
						{
							if (!request.Headers.TryAddWithoutValidation(h.Key, h.Value) && request.Content != null)
							{
								request.Content.Headers.Remove(h.Key);
								request.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
							}
						}
					}
					if (request.Content != null && request.Content.Headers.ContentType == null)
						request.Content.Headers.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");
					using (HttpResponseMessage response = await client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cancel.Token))
					{
						Dictionary<string, string> h = new Dictionary<string, string>();
						h["STATUS"] = "HTTP/" + response.Version + " " + (int)response.StatusCode + " " + response.ReasonPhrase;
						foreach (KeyValuePair<string, IEnumerable<string>> pair in response.Headers)
							h[pair.Key.ToUpperInvariant()] = string.Join(", ", pair.Value);
						foreach (KeyValuePair<string, IEnumerable<string>> pair in response.Content.Headers)
							h[pair.Key.ToUpperInvariant()] = string.Join(", ", pair.Value);
						lock (gate)
							headers = h;
						expected = response.Content.Headers.ContentLength ?? -1;
						using (Stream stream = await response.Content.ReadAsStreamAsync(cancel.Token))
						using (MemoryStream buffer = new MemoryStream())
						{
							byte[] chunk = new byte[16384];
							int n;
							while ((n = await stream.ReadAsync(chunk, 0, chunk.Length, cancel.Token)) > 0)
							{
								buffer.Write(chunk, 0, n);
								received += n;
							}
							data = buffer.ToArray();
						}
						if (!response.IsSuccessStatusCode)
							errorText = (int)response.StatusCode + " " + response.ReasonPhrase;
					}
				}
			}
			catch (OperationCanceledException)
			{
				errorText = "Aborted";
			}
			catch (Exception e)
			{
				errorText = e.InnerException != null ? e.InnerException.Message : e.Message;
				if (string.IsNullOrEmpty(errorText))
					errorText = "Couldn't connect to server";
			}
			finally
			{
				done = true;
			}
		}

		public bool isDone
		{
			get { return done; }
		}

		public float progress
		{
			get
			{
				if (done)
					return 1f;
				if (expected > 0)
					return Math.Min(0.99f, (float)received / expected);
				return 0f;
			}
		}

		public int bytesDownloaded
		{
			get { return (int)received; }
		}

		public string error
		{
			get { return done ? errorText : null; }
		}

		public byte[] bytes
		{
			get { return done ? data : new byte[0]; }
		}

		public string text
		{
			get
			{
				if (!done)
					return "";
				if (textValue == null)
					textValue = Encoding.UTF8.GetString(data);
				return textValue;
			}
		}

		public Dictionary<string, string> responseHeaders
		{
			get
			{
				lock (gate)
					return new Dictionary<string, string>(headers);
			}
		}

		/// <summary>A blank texture, sized from the data when it is a PNG.</summary>
		public Texture2D texture
		{
			get
			{
				// Unlike Unity, which makes a new Texture2D on every read, this stub keeps the
				// first one, even if it was made before the download ended.
				if (textureValue == null)
				{
					textureValue = new Texture2D(64, 64);
					textureValue.LoadImage(bytes);
				}
				return textureValue;
			}
		}

		public void Dispose()
		{
			if (!done)
				cancel.Cancel();
		}
	}
}
