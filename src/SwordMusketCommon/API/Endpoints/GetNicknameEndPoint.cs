using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;

namespace SwordMusketCommon.API.Endpoints
{
	/// <summary>
	/// Asks the nickname service for a player's nickname. The service's address is the setting
	/// SM_API_URL (environment), by default a loopback address.
	/// </summary>
	public class GetNicknameEndPoint
	{
		public const string DefaultUrl = "http://127.0.0.1:5080/nickname";

		private static readonly HttpClient Client = new HttpClient { Timeout = TimeSpan.FromSeconds(3) };

		private List<Tuple<string, string>> _args = new List<Tuple<string, string>>();

		public Response response { get; } = new Response();

		public void SetArgs(List<Tuple<string, string>> args)
		{
			_args = args;
		}

		/// <summary>
		/// A blocking GET with the args as query string. response.data is the body of a 200 answer,
		/// and null for any other answer or when the service cannot be reached.
		/// </summary>
		public void Request()
		{
			string url = (Environment.GetEnvironmentVariable("SM_API_URL") ?? DefaultUrl) + "?"
				+ string.Join("&", _args.Select(arg => Uri.EscapeDataString(arg.Item1) + "=" + Uri.EscapeDataString(arg.Item2)));
			try
			{
				using HttpResponseMessage answer = Client.GetAsync(url).GetAwaiter().GetResult();
				response.data = answer.StatusCode == HttpStatusCode.OK ? answer.Content.ReadAsStringAsync().GetAwaiter().GetResult() : null;
			}
			catch (Exception)
			{
				response.data = null;
			}
		}

		public class Response
		{
			public string data;
		}
	}
}
