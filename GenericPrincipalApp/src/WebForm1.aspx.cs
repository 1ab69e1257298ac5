namespace GenericPrincipalApp
{
	using System;
	using System.Configuration;
	using System.ComponentModel;
	using System.Data;
	using System.Data.SqlClient;
    using System.Web;
    using System.Web.SessionState;
    using System.Web.Security;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using GenericPrincipalApp.Cargos;

	/// <summary>
	/// Logon page. It checks the credentials, loads the roles, and issues an encrypted forms ticket
	/// whose user data is the roles XML that Global parses on each request.
	/// </summary>
	public class WebForm1 : System.Web.UI.Page
	{
        protected System.Web.UI.WebControls.Label Label1;
		protected System.Web.UI.WebControls.Label Label2;
		protected System.Web.UI.WebControls.TextBox txtUserName;
		protected System.Web.UI.WebControls.TextBox txtPassword;
		protected System.Web.UI.WebControls.Button btnLogon;
		protected System.Web.UI.WebControls.CheckBox cbxPersist;
		protected System.Web.UI.WebControls.Label lblStatus;

		private SqlConnection _conn = null;

		#region Page_Init
		private void Page_Init(object sender, System.EventArgs e)
		{
		}
		#endregion

		#region Page_Load
		private void Page_Load(object sender, System.EventArgs e)
		{
			// A new connection is built on every load. Each command opens and closes it around its
			// own call.
			_conn= new System.Data.SqlClient.SqlConnection(GetDbConnStr());
		}
		#endregion

		#region IsAuthenticated
		private bool IsAuthenticated(string username,
			string password)
		{
			// Create a SqlCommand that will call a
			// stored procedure to authenticate the
			// user, and return the user id (if the
			// user is authenticated) or a -1 (if the
			// user does not exist in the database).
			System.Data.SqlClient.SqlCommand cmd= new System.Data.SqlClient.SqlCommand("CheckLogin", _conn);
			cmd.CommandType= CommandType.StoredProcedure;

			System.Data.SqlClient.SqlParameter parmUserName = new System.Data.SqlClient.SqlParameter("@UserName", username);
			cmd.Parameters.Add(parmUserName);

			System.Data.SqlClient.SqlParameter parmPassword = new System.Data.SqlClient.SqlParameter("@Password", password);
			cmd.Parameters.Add(parmPassword);

			// BigInt matches the long.Parse used on the result below.
			System.Data.SqlClient.SqlParameter parmUserId = new System.Data.SqlClient.SqlParameter("@UserID",SqlDbType.BigInt);
			parmUserId.Direction= ParameterDirection.Output;
			cmd.Parameters.Add(parmUserId);

			// This stored procedure returns the UserID as an Output parameter,
			// but if more fields need to be returned, this method can easily
			// be changed to return a dataset
			_conn.Open();
			try
			{
				cmd.ExecuteNonQuery();
			}
			finally
			{
				_conn.Close();
			}

			// The return value of this method should be based on the
			// datatype of the Output parameter (ie. if int, then check
			// for 0 or -1, if a string, check for empty string, etc...
			if (parmUserId.Value != System.DBNull.Value
				&& long.Parse(parmUserId.Value.ToString().Trim()) > 0)
				return true;
			else
				return false;
		}
		#endregion

		#region GetRoles
		/// <summary>
		/// Builds the roles XML stored in the ticket. The command takes its values from txtUserName
		/// and txtPassword.
		/// </summary>
		private string GetRoles(string username,
			string password,
			bool persist)
		{
			// This method calls a stored procedure that
			// returns all the roles that a user belongs to.
			System.Data.SqlClient.SqlCommand cmd= new System.Data.SqlClient.SqlCommand("GetRoles", _conn);
			cmd.CommandType= CommandType.StoredProcedure;

			System.Data.SqlClient.SqlParameter parmUserName = new System.Data.SqlClient.SqlParameter("@UserName", txtUserName.Text);
			cmd.Parameters.Add(parmUserName);

			System.Data.SqlClient.SqlParameter parmPassword= new System.Data.SqlClient.SqlParameter("@Password", txtPassword.Text);
			cmd.Parameters.Add(parmPassword);

			// Create the DataAdapter & DataTable
			System.Data.SqlClient.SqlDataAdapter da= new System.Data.SqlClient.SqlDataAdapter(cmd);
			DataTable dt= new DataTable("Roles");		
			
			// Open the database connection & fill the DataTable
			_conn.Open();
			try
			{
				da.Fill(dt);
			}
			finally
			{
				_conn.Close();
			}

			// Construct the rolesXml string from the persist flag
			// and the user's roles
			System.Text.StringBuilder sbRoles= new System.Text.StringBuilder("<root>" + Environment.NewLine,255);
			
			sbRoles.Append("<persist>" + persist.ToString() + "</persist>" + Environment.NewLine);

			sbRoles.Append("<roles>");
			for (int intCounter=0; intCounter < dt.Rows.Count; intCounter++)
			{
				sbRoles.Append("<role>");
				// The GetRoles procedure must return a RoleName column. Names are appended
				// unescaped, so they must not contain XML markup characters.
				sbRoles.Append(dt.Rows[intCounter]["RoleName"].ToString());
				sbRoles.Append("</role>");
			}
			sbRoles.Append("</roles>" + Environment.NewLine);
		
			sbRoles.Append("</root>");

			return(sbRoles.ToString());
		}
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
			this.btnLogon.Click += new System.EventHandler(this.btnLogon_Click);
			this.Load += new System.EventHandler(this.Page_Load);
			this.Init += new System.EventHandler(this.Page_Init);
		}
		#endregion

		#region Event Handlers
		private void btnLogon_Click(object sender,
			System.EventArgs e)
		{
			if (IsAuthenticated(txtUserName.Text, txtPassword.Text))
			{
				// Retrieve the user's roles from the database
				string roles= GetRoles(txtUserName.Text,
					txtPassword.Text,
					cbxPersist.Checked);

				// Create the authentication ticket
				DateTime ticketExpires = DateTime.Now;
				// Persistent logins last 365 days and others last 30 minutes. The ticket and the
				// cookie share this expiry.
				if (cbxPersist.Checked)
					ticketExpires = DateTime.Now.AddDays(365);
				else
					ticketExpires = DateTime.Now.AddMinutes(30);

				// The whole roles XML is carried in the cookie, so its encrypted size grows with
				// the number of roles.
				FormsAuthenticationTicket tick = new FormsAuthenticationTicket(1,              //version
					txtUserName.Text,                             // user name
					DateTime.Now,                                 // creation
					ticketExpires,                                // Expiration
					cbxPersist.Checked,                          // Persistent
					roles);		                                  // User data        

				// Encrypt the ticket.
				string encryptedTicket=FormsAuthentication.Encrypt(tick);

				// Create a cookie and add the encrypted ticket to the
				// cookie as data.                
				HttpCookie faCookie= new HttpCookie(FormsAuthentication.FormsCookieName,
					encryptedTicket);
				// Global re-sends this cookie on later requests and keeps an expiry only for
				// persistent logins.
				faCookie.Expires = ticketExpires;
				
				// Add the cookie to the outgoing cookies collection.
				Response.Cookies.Add(faCookie);

				//redirect to originally requested URL
				Response.Redirect(FormsAuthentication.GetRedirectUrl(txtUserName.Text, cbxPersist.Checked));
			}
			else
			{
				// A failed logon also clears any existing forms cookie before returning to the
				// application root.
				FormsAuthentication.SignOut();
				Response.Redirect(Request.ApplicationPath);
			}
		}
		#endregion

		#region Private Methods
		private string GetDbConnStr()
		{
			// The connection string comes from the "SettingsCargo" configuration section.
			SettingsCargo cargoLocal = (SettingsCargo) ConfigurationSettings.GetConfig("SettingsCargo");
			return cargoLocal.DbConnStr;
		}
		#endregion
	}
}
