// Stand-in for the Unity engine (UnityEngine.WWW, WWWForm): the request is sent synchronously with
// HttpClient through WWW.messageHandler and is done when the constructor returns.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;

namespace UnityEngine
{
	public class WWWForm
	{
		readonly List<string> fields = new List<string>();

		public void AddField(string fieldName, string value)
		{
			fields.Add(Uri.EscapeDataString(fieldName) + "=" + Uri.EscapeDataString(value ?? ""));
		}

		/// <summary>The fields, form-urlencoded.</summary>
		public byte[] data => Encoding.UTF8.GetBytes(string.Join("&", fields));
	}

	public class WWW : IDisposable
	{
		/// <summary>Stand-in only: the handler every request goes through (null = a plain HttpClientHandler).</summary>
		public static HttpMessageHandler messageHandler { get; set; }

		public bool isDone => true;
		public string error { get; private set; }
		public byte[] bytes { get; private set; } = new byte[0];
		public string text => Encoding.UTF8.GetString(bytes);
		public Texture2D texture => bytes.Length > 0 ? new Texture2D(2, 2) : null;
		public Texture2D textureNonReadable => texture;

		public WWW(string url) : this(url, null) { }

		public WWW(string url, WWWForm form)
		{
			HttpMessageHandler handler = messageHandler;
			try
			{
				using (HttpClient client = new HttpClient(handler ?? new HttpClientHandler(), handler == null))
				using (HttpRequestMessage request = new HttpRequestMessage(form == null ? HttpMethod.Get : HttpMethod.Post, url))
				{
					if (form != null)
					{
						request.Content = new ByteArrayContent(form.data);
						request.Content.Headers.ContentType = new MediaTypeHeaderValue("application/x-www-form-urlencoded");
					}
					using (HttpResponseMessage response = client.SendAsync(request).GetAwaiter().GetResult())
					{
						bytes = response.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult();
						if (!response.IsSuccessStatusCode)
						{
							error = (int)response.StatusCode + " " + response.ReasonPhrase;
						}
					}
				}
			}
			catch (Exception e)
			{
				error = e.Message;
			}
		}

		/// <summary>
		/// Does nothing here; Unity's Dispose releases the request.
		/// </summary>
		public void Dispose() { }
	}
}
