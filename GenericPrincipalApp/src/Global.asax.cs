/*
 * Rebuilds the request's user from the forms authentication cookie on each request. The ticket is
 * decrypted, and its user data is read as XML holding a persist flag and a role list. A
 * GenericPrincipal with those roles then replaces Context.User. The other application and session
 * handlers are empty.
 */
namespace GenericPrincipalApp
{
	using System;
    using System.Security.Principal;
    using System.Web;
    using System.Web.SessionState;
    using System.Web.Security;
    using System.Xml;

    public class Global : System.Web.HttpApplication
	{
        public Global() => this.InitializeComponent();

		protected void Application_Start(Object sender, EventArgs e)
		{
		}
	
		protected void Session_Start(Object sender, EventArgs e)
		{
		}

		protected void Application_BeginRequest(Object sender, EventArgs e)
		{
		}

		protected void Application_EndRequest(Object sender, EventArgs e)
		{
		}

        protected void Application_AuthenticateRequest(Object sender, EventArgs e)
        {
            var authenticationCookieName = FormsAuthentication.FormsCookieName;
            HttpCookie authenticationCookie = this.Context.Request.Cookies[authenticationCookieName];
            // Without the cookie the handler returns and leaves Context.User untouched, as do the
            // other early returns below.
            if (authenticationCookie == null)
                return;

            FormsAuthenticationTicket cookieTicket = null;
            try
            {
                cookieTicket = FormsAuthentication.Decrypt(authenticationCookie.Value);
            }
            catch (Exception)
            {
                // A value that cannot be decrypted is handled like a missing cookie instead of
                // failing the request.
                return; // Invalid cookie encryption
            }

            if (cookieTicket == null)
                return;

            string serializedUserdata = cookieTicket.UserData;
            if (serializedUserdata == null)
                return;

            var userdataXml = new XmlDocument();
            // Expects the layout GetRoles builds at logon:
            // <root><persist>True</persist><roles><role>Users</role></roles></root> gives persist
            // = true and roles = {"Users"}.
            userdataXml.LoadXml(serializedUserdata);
            var persistNode = userdataXml.SelectSingleNode("/root/persist");
            var persist = Boolean.Parse(persistNode.InnerText);

            var rolesNodes = userdataXml.SelectNodes("/root/roles/role");
            // An empty roles element yields a zero-length array, so IsInRole returns false for
            // every role.
            var roles = new string[rolesNodes.Count];
            for (var i = 0; i < rolesNodes.Count; i++)
                roles[i] = rolesNodes[i].InnerText;

            // A persistent login gets its expiry moved 365 days past now on every request. Request
            // cookies carry no expiry, so a non-persistent one is sent back as a session cookie.
            if (persist)
                authenticationCookie.Expires = DateTime.Now.AddDays(365);
            this.Context.Response.Cookies.Set(authenticationCookie);

            var formsIdentity = new FormsIdentity(cookieTicket);
            var genericPrincipal = new GenericPrincipal(formsIdentity, roles);
            this.Context.User = genericPrincipal;
        }

		protected void Application_Error(Object sender, EventArgs e)
		{
		}

		protected void Session_End(Object sender, EventArgs e)
		{
		}

		protected void Application_End(Object sender, EventArgs e)
		{
		}

		private void InitializeComponent()
		{    
		}
	}
}
