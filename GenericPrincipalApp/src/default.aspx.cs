/*
 * Lists the current user's name, whether the user is in the Administrators, Users and Guests
 * roles, and every request cookie with its expiry and value. The user data of a cookie named
 * AuthCookie is also decrypted and shown. The logoff button drops the forms cookie and returns to
 * the application root.
 */
namespace GenericPrincipalApp
{
    using System;
    using System.Web;
    using System.Web.Security;
    using System.Web.UI;
    using System.Web.UI.HtmlControls;
    using System.Web.UI.WebControls;

    public class _default : System.Web.UI.Page
	{
        protected System.Web.UI.WebControls.Label lblStatus;
		protected System.Web.UI.WebControls.Button btnLogoff;

		#region Page_Load
		private void Page_Load(object sender, System.EventArgs e)
		{
			System.Text.StringBuilder sb= new System.Text.StringBuilder(255);
			// When a valid ticket cookie arrived, this is the GenericPrincipal from
			// Application_AuthenticateRequest, so the role checks read the roles stored in the
			// ticket's XML.
			System.Security.Principal.IPrincipal User= System.Web.HttpContext.Current.User;
			sb.Append("Authenticated Identity is: ");
			// Appending an empty string turns a null name into an empty one before encoding.
			sb.Append(Server.HtmlEncode(User.Identity.Name + ""));
			sb.Append("<br><br>");

			if (User.IsInRole("Administrators"))
				sb.Append("User is in the Administrators role<br>");
			else
				sb.Append("User is not in the Administrators role<br>");
			
			if (User.IsInRole("Users"))
				sb.Append("User is in the Users role<br>");
			else
				sb.Append("User is not in the Users role<br>");

			if (User.IsInRole("Guests"))
				sb.Append("User is in the Guests role<br>");
			else
				sb.Append("User is not in the Guests role<br><br>");

			for (int i=0; i < Request.Cookies.Count; i++)
			{
				sb.Append("CookieName:&nbsp;" + Server.HtmlEncode(Request.Cookies[i].Name) + "<br>");
				// Browsers send no expiry with request cookies, so this shows the default DateTime
				// value.
				sb.Append("CookieExpires:&nbsp;" + Request.Cookies[i].Expires + "<br>");
				sb.Append("CookieValue:&nbsp;" + Server.HtmlEncode(Request.Cookies[i].Value) + "<br>");
				// Only a cookie with exactly this name is decrypted. Its user data is HTML-encoded
				// so the XML tags appear as text inside pre.
				if (Request.Cookies[i].Name == "AuthCookie")
				{
					FormsAuthenticationTicket tick=null;
					try
					{
						tick= FormsAuthentication.Decrypt(Request.Cookies[i].Value);
					}
					catch(Exception)
					{
						// A value that fails to decrypt ends the handler before lblStatus.Text is
						// assigned.
						return;
					}
					if (tick != null)
						sb.Append("TicketValueDecrypted:<pre>" + Server.HtmlEncode(tick.UserData) + "</pre><br>");
				}
				sb.Append("<br>");
			}
			lblStatus.Text = sb.ToString();		}

		#endregion

		#region Web Form Designer generated code
		protected override void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.btnLogoff.Click += new System.EventHandler(this.btnLogoff_Click);
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

		#region Event Handlers
		private void btnLogoff_Click(object sender, System.EventArgs e)
		{
			// The redirect makes the next request arrive without the ticket, so
			// Application_AuthenticateRequest sets no principal for it.
			FormsAuthentication.SignOut();
            Response.Redirect(Request.ApplicationPath);		
        }
		#endregion
	}
}
