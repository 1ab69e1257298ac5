/*
 * Checks the running site end to end over HTTP. Each test makes its own Browser, so cookies never
 * leak between tests, signs on through the logon form, and reads redirect targets, the AuthCookie
 * a response sets, and the status page text. The Site fixture starts the site once for the whole
 * class, and the tests rely on the users alice, bob and guest and their roles.
 */
namespace GenericPrincipalApp.Tests
{
	using System;
	using System.Net;
	using Xunit;

	/// <summary>
	/// What a user does on the site, through HTTP against the started site.
	/// </summary>
	public class SiteTests : IClassFixture<Site>
	{
		[Fact]
		public void AnonymousRequestIsSentToSignOn()
		{
			// No cookie is sent, and Browser does not follow redirects, so the 302 and its
			// Location can be checked directly.
			var reply = new Browser().Send("default.aspx");
			Assert.Equal(HttpStatusCode.Found, reply.Status);
			Assert.Equal("/WebForm1.aspx?ReturnUrl=%2fdefault.aspx", reply.Location);
		}

		[Fact]
		public void SignOnLandsOnStatusPageWithNameRolesAndTicket()
		{
			Browser browser = new Browser();
			// On success the site redirects to the ReturnUrl carried in the form path that SignOn
			// posts to.
			Assert.Equal("/default.aspx", browser.SignOn("alice", "alice-pw", false).Location);
			string page = browser.Send("default.aspx").Text;
			Assert.Contains("Authenticated Identity is: alice<br>", page);
			Assert.Contains("User is in the Administrators role", page);
			Assert.Contains("User is in the Users role", page);
			Assert.Contains("User is not in the Guests role", page);
			Assert.Contains("TicketValueDecrypted:<pre>&lt;root&gt;", page);
			Assert.Contains("&lt;roles&gt;&lt;role&gt;Administrators&lt;/role&gt;&lt;role&gt;Users&lt;/role&gt;&lt;/roles&gt;", page);
		}

		[Theory]
		[InlineData(true)]
		[InlineData(false)]
		public void PersistentCookieKeepsAYearAheadAndPlainOneBecomesASessionCookie(bool persist)
		{
			Browser browser = new Browser();
			Cookie signedOn = browser.SignOn("bob", "bob-pw", persist).AuthCookie;
			Cookie next = browser.Send("default.aspx").AuthCookie;
			// A persistent ticket should expire a year ahead and a plain one thirty minutes ahead;
			// one minute either side allows for time passing during the requests.
			DateTime expected = persist ? DateTime.Now.AddDays(365) : DateTime.Now.AddMinutes(30);
			Assert.InRange(signedOn.Expires, expected.AddMinutes(-1), expected.AddMinutes(1));
			// Sent again on the next request, a plain cookie carries no expiry, which Cookie
			// reports as DateTime.MinValue.
			if (persist)
				Assert.InRange(next.Expires, expected.AddMinutes(-1), expected.AddMinutes(1));
			else
				Assert.Equal(DateTime.MinValue, next.Expires);
		}

		[Theory]
		[InlineData("bob", "alice-pw")]
		[InlineData("", "")]
		public void FailedSignOnGoesToRootWithoutTicket(string name, string password)
		{
			var reply = new Browser().SignOn(name, password, false);
			Assert.Equal("/", reply.Location);
			// Even a failed sign-on sets AuthCookie, already expired, so the browser drops any
			// ticket it held.
			Assert.True(reply.AuthCookie.Expired);
		}

		[Fact]
		public void LogoffClearsCookieAndNextRequestIsAnonymous()
		{
			Browser browser = new Browser();
			browser.SignOn("guest", "guest-pw", false);
			var reply = browser.Post("default.aspx", "btnLogoff", "Logoff");
			Assert.Equal("/", reply.Location);
			Assert.True(reply.AuthCookie.Expired);
			// With the ticket gone, the next request is sent back to sign-on.
			Assert.StartsWith("/WebForm1.aspx", browser.Send("default.aspx").Location);
		}

		[Fact]
		public void DamagedCookieLeavesRequestAnonymous()
		{
			string ticket = new Browser().SignOn("alice", "alice-pw", false).AuthCookie.Value;
			Browser browser = new Browser();
			// Overwriting the first four characters spoils the ticket.
			browser.Cookies.Add(new Cookie("AuthCookie", "AAAA" + ticket.Substring(4), "/", "127.0.0.1"));
			Assert.StartsWith("/WebForm1.aspx", browser.Send("default.aspx").Location);
			// Sent after a good ticket, the damaged cookie is still listed on the status page.
			browser.Cookies.Add(new Cookie("AuthCookie", ticket, "/default.aspx", "127.0.0.1"));
			// With both cookies held, the request is authenticated as alice again.
			Assert.Contains("Authenticated Identity is: alice<br>", browser.Send("default.aspx").Text);
		}
	}
}
