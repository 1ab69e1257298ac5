namespace GenericPrincipalApp.Tests
{
	using System;
	using System.Diagnostics;
	using System.IO;
	using System.Net;
	using System.Text;
	using System.Text.RegularExpressions;
	using System.Threading;

	/// <summary>
	/// Starts the site with start.sh, as the README does, waits until it answers, and stops it by
	/// process id.
	/// </summary>
	public class Site : IDisposable
	{
		public const string Root = "http://127.0.0.1:8080/";
		private readonly Process _start;

		public Site()
		{
			string top = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../..");
			_start = Process.Start(new ProcessStartInfo("bash", "start.sh") { WorkingDirectory = top, UseShellExecute = false });
			for (int seconds = 0; seconds < 120; seconds++, Thread.Sleep(1000))
			{
				try
				{
					// nginx answers 502 until fastcgi-mono-server4 listens.
					if (new Browser().Send("WebForm1.aspx").Status != HttpStatusCode.BadGateway)
						return;
				}
				catch (WebException)
				{
				}
			}
			Dispose();
			throw new TimeoutException("The site did not answer on " + Root);
		}

		public void Dispose()
		{
			Process.Start("kill", _start.Id.ToString()).WaitForExit();
			_start.WaitForExit();
		}
	}

	/// <summary>
	/// What the tests need of a browser: a cookie jar, and forms posted back with their hidden fields.
	/// </summary>
	public class Browser
	{
		public readonly CookieContainer Cookies = new CookieContainer();

		public (HttpStatusCode Status, string Location, Cookie AuthCookie, string Text) Send(string path, string form = null)
		{
			HttpWebRequest request = (HttpWebRequest)WebRequest.Create(Site.Root + path);
			request.AllowAutoRedirect = false;
			request.CookieContainer = Cookies;
			if (form != null)
			{
				request.Method = "POST";
				request.ContentType = "application/x-www-form-urlencoded";
				byte[] body = Encoding.ASCII.GetBytes(form);
				using (Stream stream = request.GetRequestStream())
					stream.Write(body, 0, body.Length);
			}
			HttpWebResponse response;
			try
			{
				response = (HttpWebResponse)request.GetResponse();
			}
			catch (WebException e) when (e.Response != null)
			{
				response = (HttpWebResponse)e.Response;
			}
			using (response)
			using (StreamReader reader = new StreamReader(response.GetResponseStream()))
				return (response.StatusCode, response.Headers["Location"], response.Cookies["AuthCookie"], reader.ReadToEnd());
		}

		/// <summary>
		/// Gets the page, then posts its form back with __VIEWSTATE, __EVENTVALIDATION and the given
		/// name and value pairs (a null value leaves its field out), as a click on one of its buttons does.
		/// </summary>
		public (HttpStatusCode Status, string Location, Cookie AuthCookie, string Text) Post(string path, params string[] fields)
		{
			StringBuilder form = new StringBuilder();
			foreach (Match hidden in Regex.Matches(Send(path).Text, "name=\"(__\\w+)\" id=\"\\w+\" value=\"([^\"]*)\""))
				form.Append(hidden.Groups[1].Value + "=" + WebUtility.UrlEncode(hidden.Groups[2].Value) + "&");
			for (int i = 0; i < fields.Length; i += 2)
				if (fields[i + 1] != null)
					form.Append(fields[i] + "=" + WebUtility.UrlEncode(fields[i + 1]) + "&");
			return Send(path, form.ToString());
		}

		public (HttpStatusCode Status, string Location, Cookie AuthCookie, string Text) SignOn(string name, string password, bool persist)
		{
			return Post("WebForm1.aspx?ReturnUrl=%2fdefault.aspx", "txtUserName", name, "txtPassword", password,
				"cbxPersist", persist ? "on" : null, "btnLogon", "Logon");
		}
	}
}
