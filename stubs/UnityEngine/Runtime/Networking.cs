// Stand-in for Unity's web requests (UnityEngine.Networking) and WWWForm: real HTTP through System.Net.Http.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
	// Fields only give a url-encoded form; with binary data the form is multipart, as in Unity.
	public class WWWForm
	{
		private readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

		private readonly List<(string name, byte[] data, string fileName, string mimeType)> files = new List<(string, byte[], string, string)>();

		public void AddField(string fieldName, string value)
		{
			this.fields.Add(new KeyValuePair<string, string>(fieldName, value));
		}

		public void AddBinaryData(string fieldName, byte[] contents, string fileName = null, string mimeType = null)
		{
			this.files.Add((fieldName, contents, fileName ?? fieldName + ".dat", mimeType ?? "application/octet-stream"));
		}

		internal HttpContent ToContent()
		{
			if (this.files.Count == 0)
			{
				return new FormUrlEncodedContent(this.fields);
			}
			MultipartFormDataContent content = new MultipartFormDataContent();
			foreach (KeyValuePair<string, string> field in this.fields)
			{
				content.Add(new StringContent(field.Value, Encoding.UTF8), field.Key);
			}
			foreach ((string name, byte[] data, string fileName, string mimeType) file in this.files)
			{
				ByteArrayContent part = new ByteArrayContent(file.data);
				part.Headers.ContentType = MediaTypeHeaderValue.Parse(file.mimeType);
				content.Add(part, file.name, file.fileName);
			}
			return content;
		}
	}
}

namespace UnityEngine.Networking
{
	public class UnityWebRequest : IDisposable
	{
		public enum Result
		{
			InProgress,
			Success,
			ConnectionError,
			ProtocolError,
			DataProcessingError
		}

		private static readonly HttpClient client = new HttpClient();

		private readonly HttpRequestMessage request;

		private readonly UploadContent upload;

		private readonly CancellationTokenSource cancel = new CancellationTokenSource();

		private volatile bool done;

		private UnityWebRequest(HttpMethod method, string url, HttpContent content)
		{
			this.request = new HttpRequestMessage(method, url);
			if (content != null)
			{
				this.upload = new UploadContent(content);
				this.request.Content = this.upload;
			}
		}

		public DownloadHandler downloadHandler { get; } = new DownloadHandler();

		public string error { get; private set; }

		public Result result { get; private set; }

		public bool isDone
		{
			get { return this.done; }
		}

		// The share of the request body handed to the connection so far.
		public float uploadProgress
		{
			get { return this.upload == null ? 1f : this.upload.Progress; }
		}

		public static UnityWebRequest Post(string uri, WWWForm formData)
		{
			return new UnityWebRequest(HttpMethod.Post, uri, formData.ToContent());
		}

		public static UnityWebRequest Get(string uri)
		{
			return new UnityWebRequest(HttpMethod.Get, uri, null);
		}

		// The address; it can be changed until the request is sent.
		public string url
		{
			get { return this.request.RequestUri.ToString(); }
			set { this.request.RequestUri = new Uri(value); }
		}

		// Sends on a worker thread; the answer is in once isDone.
		public UnityWebRequestAsyncOperation SendWebRequest()
		{
			// A second call does not throw here as it does in Unity: HttpClient refuses to send
			// the same request message twice, so the repeated send fails on the worker thread and
			// is reported as a ConnectionError.
			Task.Run(this.Send);
			return new UnityWebRequestAsyncOperation(this);
		}

		private async Task Send()
		{
			try
			{
				using (HttpResponseMessage response = await UnityWebRequest.client.SendAsync(this.request, this.cancel.Token))
				{
					this.downloadHandler.data = await response.Content.ReadAsByteArrayAsync();
					if (response.IsSuccessStatusCode)
					{
						this.result = Result.Success;
					}
					else
					{
						this.result = Result.ProtocolError;
						this.error = "HTTP/1.1 " + (int)response.StatusCode + " " + response.ReasonPhrase;
					}
				}
			}
			catch (Exception e)
			{
				this.result = Result.ConnectionError;
				this.error = e is OperationCanceledException ? "Request aborted" : e.GetBaseException().Message;
			}
			this.done = true;
		}

		public void Dispose()
		{
			this.cancel.Cancel();
			this.request.Dispose();
		}

		// The body, sent in pieces so that the progress can be told.
		private sealed class UploadContent : HttpContent
		{
			private readonly byte[] body;

			private long sent;

			internal UploadContent(HttpContent content)
			{
				this.body = content.ReadAsByteArrayAsync().Result;
				this.Headers.ContentType = content.Headers.ContentType;
			}

			internal float Progress
			{
				get { return this.body.Length == 0 ? 1f : (float)Interlocked.Read(ref this.sent) / this.body.Length; }
			}

			protected override async Task SerializeToStreamAsync(Stream stream, TransportContext context)
			{
				for (int offset = 0; offset < this.body.Length; offset += 65536)
				{
					int count = Math.Min(65536, this.body.Length - offset);
					await stream.WriteAsync(this.body, offset, count);
					Interlocked.Exchange(ref this.sent, offset + count);
				}
			}

			protected override bool TryComputeLength(out long length)
			{
				length = this.body.Length;
				return true;
			}
		}
	}

	public class UnityWebRequestAsyncOperation : AsyncOperation
	{
		internal UnityWebRequestAsyncOperation(UnityWebRequest request)
		{
			this.webRequest = request;
		}

		public UnityWebRequest webRequest { get; }

		internal override bool IsDone()
		{
			return this.webRequest.isDone;
		}
	}

	public class DownloadHandler
	{
		public byte[] data { get; internal set; }

		public string text
		{
			get { return this.data == null ? null : Encoding.UTF8.GetString(this.data); }
		}
	}
}
