/*
 * Runs the utilities window: a left menu bar and command-line arguments both feed keys to
 * SwitchScreen, which either loads a page into the main panel through ChangePage or opens a
 * dialog, external tool or folder. Main registers dependencies, sets up logging and crash
 * handlers, then builds the form from the arguments; the argument constructor resolves the
 * application name, prepares settings and picks the first page. When the form is shown it may
 * demand an Enterprise login before enabling the page. _page and _control hold the one current
 * page key and its control; ChangePage replaces both, and some pages are refused on a TimeSummit
 * Connect database.
 */
using System;
using ExakTime.DependencyResolution;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using dotTime;
using dotTime.Common;
using dotTime.DataLayer;
using dotTime.EntityFramework.Entities;
using dotTime.EntityFramework.QueryRepository;
using dotTime.Logging;
using dotTime.Resources.Icons;
using dotTime.UI.Enterprise;
using dotTime.UI.Utilities;
using Janus.Windows.ExplorerBar;

namespace TimeSummit.Utilities
{
	public class MainForm : Form
	{
		#region Variables
		private readonly System.ComponentModel.IContainer components;
		private System.Windows.Forms.Panel _panelMain;
		/// <summary>
		/// The page control currently docked in _panelMain; its type always matches the key held in
		/// _page.
		/// </summary>
		private Control _control;
		private ExplorerBar _explorerBarMenu;
		/// <summary>
		/// Key of the current page; it starts empty so the first ChangePage call never matches it
		/// and always loads a page.
		/// </summary>
		private string _page = string.Empty;
		private ConnectionChecker connCheck;
		/// <summary>
		/// Connection string read back from the Connection page whenever that page is left without
		/// Cancel.
		/// </summary>
		private string _connection = string.Empty;
		#endregion

		#region C'tor
		public MainForm()
		{
			components = null;
			Connections.ConnectionApp = "TimeSummit Utilities";

			InitializeComponent();

			// Groups[4] is the "Miscellaneous" group, because the groups are added in the order
			// Main, Database, DatabaseUtilities, Folders, Miscellaneous.
			_explorerBarMenu.Groups[4].Items["SendFB"].Icon = dotTime.Resources.Resource.GetIcon(dotTime.Resources.Icons.Icon.ModFeedback16x16, dotTime.Resources.IconSizes.Size16);
		}
		private static void AddDependencyModules()
		{
            // Called first in Main, before logging or the form are created.
            IoC.AddModule<TimeSummitDataDependencyModule>();
		}

		/// <summary>
		/// Runs the parameterless constructor first, so the menu and connCheck exist before the
		/// first page is chosen.
		/// </summary>
		public MainForm(string[] args)
			: this()
		{
			Connections.Application = GetApplicationName(args);			
			ApplicationSettings.ApplicationName = Connections.Application;			
			ApplicationSettings.CreateApplicationDataPath();

			dotTime.Resources.Initialize.CreateXML( ApplicationSettings.ApplicationDataPath );

			_connection = Connections.CurrentConnection;
			
			// With arguments, the first one is tried as a menu key or file path unless the current
			// connection is a TimeSummit Connect one, which always opens Home.
			if ( args.Length == 0 )
			{
                SwitchScreen("Home");
			}
			else
			{
				if ( connCheck.IsTimeSummitConnectConnection() )
                    SwitchScreen("Home");
				else
					SwitchScreen(args[0]);
			}
			Text = string.Format("{0} Utilities", Connections.Application);
			if (OEM.ApplicationID == OEMApplicationID.TimeSummitEnterprise)
			{
				Text = "TimeSummit Enterprise Utilities";
			}
		}

		/// <summary>
		/// Example: argument `-app "Acme"` trims to the same text, "-APP" is found at 0, the
		/// substring from 4 is ` "Acme"`, quotes are stripped and it trims to "Acme". Upper-casing
		/// only locates the switch, so the name keeps its case.
		/// </summary>
		private static string GetApplicationName(System.Collections.Generic.ICollection<string> args)
		{
			var ret = string.Empty;

			if ( args.Count == 0 )
			{
				ret = "TimeSummit";
			}
			else
			{

				foreach ( var arg in args )
				{
					var index = arg.Trim().ToUpper().IndexOf("-APP");

					if ( index != -1 )
					{
						index += 4;
						ret = arg.Trim().Substring(index, arg.Trim().Length - index).Replace("\"", "").Trim();
						break;
					}
				}

			}

			// A bare "-app" with nothing after it leaves an empty name, which also falls back to
			// the default.
			if ( ret == string.Empty )	
				ret = "TimeSummit";

			return ret;
		}
		#endregion

		#region Dispose
		protected override void Dispose(bool disposing)
		{
			// The page control is disposed even on the finalizer path, where disposing is false.
			if ( _control != null )
			{
				_control.Dispose();
				_control = null;
			}
			if ( disposing && components != null )
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		#endregion

		#region InitializeComponent
		private void InitializeComponent()
		{
			var explorerBarGroup5 = new ExplorerBarGroup();
			var explorerBarItem1 = new ExplorerBarItem();
			var resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
			var explorerBarGroup1 = new ExplorerBarGroup();
			var explorerBarItem2 = new ExplorerBarItem();
			var explorerBarItem3 = new ExplorerBarItem();
			var explorerBarItem4 = new ExplorerBarItem();
			var explorerBarItem5 = new ExplorerBarItem();
			var explorerBarItem6 = new ExplorerBarItem();
			var explorerBarItem7 = new ExplorerBarItem();
			var explorerBarGroup2 = new ExplorerBarGroup();
			var explorerBarItem8 = new ExplorerBarItem();
			var explorerBarGroup3 = new ExplorerBarGroup();
			var explorerBarItem9 = new ExplorerBarItem();
			var explorerBarItem10 = new ExplorerBarItem();
			var explorerBarItem11 = new ExplorerBarItem();
			var explorerBarGroup4 = new ExplorerBarGroup();
			var explorerBarItem12 = new ExplorerBarItem();
			var explorerBarItem13 = new ExplorerBarItem();
			var explorerBarItem14 = new ExplorerBarItem();
			var explorerBarItem15 = new ExplorerBarItem();
			var explorerBarItem16 = new ExplorerBarItem();
			var explorerBarItem17 = new ExplorerBarItem();
			_panelMain = new System.Windows.Forms.Panel();
			_explorerBarMenu = new ExplorerBar();
			((System.ComponentModel.ISupportInitialize)(_explorerBarMenu)).BeginInit();
			SuspendLayout();
			// 
			// _panelMain
			// 
			_panelMain.BackColor = System.Drawing.SystemColors.Window;
			_panelMain.Dock = System.Windows.Forms.DockStyle.Fill;
			_panelMain.Location = new System.Drawing.Point(209, 0);
			_panelMain.Name = "_panelMain";
			_panelMain.Size = new System.Drawing.Size(530, 488);
			_panelMain.TabIndex = 3;
			// 
			// _explorerBarMenu
			// 
			_explorerBarMenu.BorderStyle = Janus.Windows.ExplorerBar.BorderStyle.None;
			_explorerBarMenu.Dock = System.Windows.Forms.DockStyle.Left;
			_explorerBarMenu.FlatBorderColor = System.Drawing.SystemColors.ControlDark;
			_explorerBarMenu.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			explorerBarGroup5.Expandable = false;
			explorerBarItem1.Icon = ((System.Drawing.Icon)(resources.GetObject("explorerBarItem1.Icon")));
			explorerBarItem1.Key = "Home";
			explorerBarItem1.Text = "Home";
			explorerBarGroup5.Items.AddRange(new ExplorerBarItem[] {
			explorerBarItem1});
			explorerBarGroup5.Key = "Main";
			explorerBarGroup5.Text = "Main";
			explorerBarGroup1.Expandable = false;
			explorerBarItem2.Icon = ((System.Drawing.Icon)(resources.GetObject("explorerBarItem2.Icon")));
			explorerBarItem2.Key = "Connection";
			explorerBarItem2.Text = "Database Settings";
			explorerBarItem3.Icon = ((System.Drawing.Icon)(resources.GetObject("explorerBarItem3.Icon")));
			explorerBarItem3.Key = "DBBackup";
			explorerBarItem3.Text = "Backup Database";
			explorerBarItem4.Icon = ((System.Drawing.Icon)(resources.GetObject("explorerBarItem4.Icon")));
			explorerBarItem4.Key = "DBRestore";
			explorerBarItem4.Text = "Restore Database";
			explorerBarItem5.Icon = ((System.Drawing.Icon)(resources.GetObject("explorerBarItem5.Icon")));
			explorerBarItem5.Key = "DBUpdate";
			explorerBarItem5.Text = "Update Database";
			explorerBarItem6.Icon = ((System.Drawing.Icon)(resources.GetObject("explorerBarItem6.Icon")));
			explorerBarItem6.Key = "SQLScript";
			explorerBarItem6.Text = "Run SQL Script";
			explorerBarItem7.Icon = ((System.Drawing.Icon)(resources.GetObject("explorerBarItem7.Icon")));
			explorerBarItem7.Key = "DBDetachAttach";
			explorerBarItem7.Text = "Attach Database";
			explorerBarGroup1.Items.AddRange(new ExplorerBarItem[] {
			explorerBarItem2,
			explorerBarItem3,
			explorerBarItem4,
			explorerBarItem5,
			explorerBarItem6,
			explorerBarItem7});
			explorerBarGroup1.Key = "Database";
			explorerBarGroup1.Text = "Database";
			explorerBarGroup2.Expandable = false;
			explorerBarItem8.Icon = ((System.Drawing.Icon)(resources.GetObject("explorerBarItem8.Icon")));
			explorerBarItem8.Key = "DBNetwork";
			explorerBarItem8.Text = "SQL Configuration Manager";
			explorerBarGroup2.Items.AddRange(new ExplorerBarItem[] {
			explorerBarItem8});
			explorerBarGroup2.Key = "DatabaseUtilities";
			explorerBarGroup2.Text = "Database Utilities";
			explorerBarGroup2.Visible = false;
			explorerBarGroup3.Expandable = false;
			explorerBarItem9.Icon = ((System.Drawing.Icon)(resources.GetObject("explorerBarItem9.Icon")));
			explorerBarItem9.Key = "DirAllUsers";
			explorerBarItem9.Text = "All Users";
			explorerBarItem10.Icon = ((System.Drawing.Icon)(resources.GetObject("explorerBarItem10.Icon")));
			explorerBarItem10.Key = "DirPersonal";
			explorerBarItem10.Text = "Personal";
			explorerBarItem11.Icon = ((System.Drawing.Icon)(resources.GetObject("explorerBarItem11.Icon")));
			explorerBarItem11.Key = "DirLogs";
			explorerBarItem11.Text = "Logs";
			explorerBarGroup3.Items.AddRange(new ExplorerBarItem[] {
			explorerBarItem9,
			explorerBarItem10,
			explorerBarItem11});
			explorerBarGroup3.Key = "Folders";
			explorerBarGroup3.Text = "Folders";
			explorerBarGroup4.Expandable = false;
			explorerBarItem12.Icon = ((System.Drawing.Icon)(resources.GetObject("explorerBarItem12.Icon")));
			explorerBarItem12.Key = "Misc";
			explorerBarItem12.Text = "Miscellaneous";
			explorerBarItem13.Image = ((System.Drawing.Image)(resources.GetObject("explorerBarItem13.Image")));
			explorerBarItem13.Key = "Advanced";
			explorerBarItem13.Text = "Advanced";
			explorerBarItem14.Image = ((System.Drawing.Image)(resources.GetObject("explorerBarItem14.Image")));
			explorerBarItem14.Key = "Legacy";
			explorerBarItem14.Text = "Legacy Options";
			explorerBarItem14.Visible = false;
			explorerBarItem15.Image = ((System.Drawing.Image)(resources.GetObject("explorerBarItem15.Image")));
			explorerBarItem15.Key = "SendFB";
			explorerBarItem15.Text = "Send Feedback";
			explorerBarItem15.Visible = false;
			explorerBarItem16.Image = ((System.Drawing.Image)(resources.GetObject("explorerBarItem16.Image")));
			explorerBarItem16.Key = "Mobile";
			explorerBarItem16.Text = "Mobile";
			explorerBarItem16.Visible = false;
			explorerBarItem17.Icon = ((System.Drawing.Icon)(resources.GetObject("explorerBarItem17.Icon")));
			explorerBarItem17.Key = "AdminCS";
			explorerBarItem17.Text = "SQL Administration Settings";
			explorerBarItem17.Visible = false;
			explorerBarGroup4.Items.AddRange(new ExplorerBarItem[] {
			explorerBarItem12,
			explorerBarItem13,
			explorerBarItem14,
			explorerBarItem15,
			explorerBarItem16,
			explorerBarItem17});
			explorerBarGroup4.Key = "Miscellaneous";
			explorerBarGroup4.Text = "Options";
			_explorerBarMenu.Groups.AddRange(new ExplorerBarGroup[] {
			explorerBarGroup5,
			explorerBarGroup1,
			explorerBarGroup2,
			explorerBarGroup3,
			explorerBarGroup4});
			_explorerBarMenu.Location = new System.Drawing.Point(0, 0);
			_explorerBarMenu.Name = "_explorerBarMenu";
			_explorerBarMenu.Size = new System.Drawing.Size(209, 488);
			_explorerBarMenu.TabIndex = 2;
			_explorerBarMenu.Text = "ebMenu";
			_explorerBarMenu.VisualStyleAreas.BackgroundStyle = Janus.Windows.ExplorerBar.VisualStyle.Outlook2007;
			_explorerBarMenu.ItemClick += new ItemEventHandler(ebMenu_ItemClick);
			// 
			// MainForm
			// 
			AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);

			AutoScaleMode = AutoScaleMode.Dpi;
			ClientSize = new System.Drawing.Size(739, 488);
			Controls.Add(_panelMain);
			Controls.Add(_explorerBarMenu);
			DoubleBuffered = true;
			FormBorderStyle = FormBorderStyle.FixedSingle;
			Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			MaximizeBox = false;
			Name = "MainForm";
			StartPosition = FormStartPosition.CenterScreen;
			Text = "TimeSummit Utilities";
		    Shown += new EventHandler(MainForm_Shown);
			((System.ComponentModel.ISupportInitialize)(_explorerBarMenu)).EndInit();
			ResumeLayout(false);
			connCheck = new ConnectionChecker();
		}
		#endregion

		#region Main
		/// <summary>
		/// The order of these calls matters: SetCompatibleTextRenderingDefault must run before any
		/// window exists, and the handlers are attached before the form is built.
		/// </summary>
		[STAThread]
		private static void Main(params string[] args)
		{
			AddDependencyModules();
            Log.ConfigureLogName("TimeSummit Utilities");
            // Runs before the form constructor assigns ApplicationSettings.ApplicationName, so
            // logging takes whatever value that setting holds at startup.
            InitLogger();
            Log.Settings = new LogSettings("TimeSummit Utilities", TraceLevel.Verbose);
            Log.WriteDocumentHeader();
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
            Application.ThreadException += new System.Threading.ThreadExceptionEventHandler(Application_ThreadException);
			Application.SetCompatibleTextRenderingDefault( false );
			Application.EnableVisualStyles();

			Application.Run(new MainForm(args));
		}

	    private static void InitLogger()
        {
            var ver = System.Reflection.Assembly.GetEntryAssembly().GetName().Version;
            var version = $"Version {ver.Major}.{ver.Minor}.{ver.Build} revision{ver.Revision}";
            string address = "", machineName = Dns.GetHostName();

            // Takes the first host address whose text has no colon, which skips IPv6 entries;
            // address stays empty if only IPv6 entries exist.
            for (int i = 0; i < Dns.GetHostEntry(machineName).AddressList.GetLength(0); i++)
            {
                if (!Dns.GetHostEntry(machineName).AddressList[i].ToString().Contains(":"))
                {
                    address = Dns.GetHostEntry(machineName).AddressList[i].ToString();
                    break;
                }
            }
            Log.Init("", ApplicationSettings.ApplicationName, version, address);
        }

		/// <summary>
		/// Catch unhandled exceptions raised on the thread that created the window.
		/// </summary>
		private static void Application_ThreadException(object sender, System.Threading.ThreadExceptionEventArgs e)
		{
            Log.Error(e.Exception.Message + "\r\n\r\n" + e.Exception.StackTrace, e.Exception);
			// Flushed before the report dialog so the entry is written even if the dialog or the
			// exit fails.
			Log.Flush();

			DisplayUnhandledExceptionReport(e.Exception);

			Application.Exit();
		}

		/// <summary>
		/// Catch unhandled exceptions for all other cases.
		/// </summary>
		private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
		{
			var exception = (Exception) e.ExceptionObject;
            Log.Error(exception.Message + "\r\n\r\n" + exception.StackTrace, exception);
			Log.Flush();

			DisplayUnhandledExceptionReport(exception);

			Application.Exit();
		}

		/// <summary>
		/// Display an unhandled exception dialog box.
		/// </summary>
		private static void DisplayUnhandledExceptionReport(Exception ex)
		{
			UnhandledException.Report(dotTime.Resources.Resource.GetIcon(dotTime.Resources.Icons.Icon.NetBikiniBarchart32X32), "TimeSummit Utilities", "TimeSummit", System.Reflection.Assembly.GetEntryAssembly().GetName().Version.ToString(), ex);
		}
		#endregion

		#region Menu
		private void ebMenu_ItemClick(object sender, ItemEventArgs e)
		{
			// Item keys set in InitializeComponent must match the case labels in SwitchScreen
			// exactly; any other key falls through to file handling.
			SwitchScreen(e.Item.Key);
		}
		#endregion

		#region Functions
		#region ProcessCommandLine
		/// <summary>
		/// Returns true whenever a suffix matched, even if ChangePage then refused the page, so the
		/// caller does not fall back to Home in that case.
		/// </summary>
		private bool ProcessCommandLine(string key)
		{
			bool retVal = true;
			// Only the last four characters are matched, upper-cased, so "x.bak" and "X.BAK" both
			// open Restore. "CKUP" matches any key ending in "backup", whatever its case. Keys
			// that match no suffix open Home.
			switch ( StringManipulation.Right(key,4).ToUpper() )
			{
				// backup
				case ".DTB":
				case ".BAK":
					// The full argument is passed as the page parameter, so the page receives the
					// file path.
					ChangePage("DBRestore", key);
					break;
				// connection
				case ".DCS":
					ChangePage("Connection", key);
					break;
				// run sql script
				case ".DSS":
					ChangePage("SQLScript", key);
					break;
				case "CKUP":
					ChangePage("DBBackup", key);
					break;
				default:
					retVal = false;
					break;
			}
			return retVal;
		}
		#endregion

		#region SwitchScreen
		private void SwitchScreen(string key)
		{
			// Menu keys and file arguments share this path: a key is looked up among the menu
			// keys first, and only a key that is none of them is taken as a file argument.
			switch ( key )
			{
				case "Home":
				case "DBBackup":
				case "DBRestore":
				case "SQLScript":
				case "DBUpdate":
				case "DBDetachAttach":
				case "Misc":
				case "Advanced":
				case "Mobile":
					ChangePage(key);
					break;
				case "Connection":
					ChangePage(key);
					break;
				case "AdminCS":
					// After a successful login, only the Home and Backup pages refresh their
					// messages; the casts depend on _page naming the type of _control.
					using ( var login = new SQLLogin() )
					{
						if ( login.ShowDialog() == DialogResult.OK )
						{
							switch ( _page )
							{
								case "Home":
									((Home) _control).SetWarning();
									break;
								case "DBBackup":
									((BackupDatabase) _control).SetBackupMessage();
									break;
							}
						}
					}
					break;
				// feedback
				case "SendFB":
					Feedback.Report(Icon, ApplicationSettings.ApplicationName, ApplicationSettings.ApplicationName, System.Reflection.Assembly.GetEntryAssembly().GetName().Version.ToString());
					break;
				// network
				case "DBNetwork":
					var ptrSize = Marshal.SizeOf(typeof (IntPtr));
					// Pointer size 8 means a 64-bit process, which looks in SysWOW64; otherwise
					// system32 is used.
					if (ptrSize == 8)
					    StartSqlTool("SQLServerManager.msc", "C:\\Windows\\SysWOW64", "SQL Server Configuration Manager");
					else
					    StartSqlTool("SQLServerManager.msc", "C:\\Windows\\system32", "SQL Server Configuration Manager");
					break;
				// all users
				case "DirAllUsers":
					LaunchApp("Explorer", ApplicationSettings.CommonPath);
					break;
				// personal
				case "DirPersonal":
					LaunchApp("Explorer", ApplicationSettings.UserPath);
					break;
				// logs
				case "DirLogs":
					LaunchApp("Explorer", Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "ExakTime", "Logs"));
					break;
				// file argument, else home
				default:
					if ( !ProcessCommandLine(key) )
						ChangePage("Home");
					break;
			}
		}
		#endregion

        #region LaunchApp
        private void LaunchApp(string app, string args)
        {
            try
            {
                // Start failures are reported in a message box and not rethrown, so a missing
                // folder never ends the application.
                Process.Start(app, args);
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message + "\r\n\r\n" + app, "Directories", MessageBoxButtons.OK, MessageBoxIcon.Stop);
            }
        }
        #endregion

		#region StartSqlTool
		private static void StartSqlTool(string app, string path, string description)
		{
			string file = Path.Combine(path, app);
			try
			{
				// A missing file and any error while starting it show the same message.
				if (File.Exists(file))
					Process.Start(file);
				else
					MessageBox.Show(string.Format("Please make sure that: {0} is installed.", description), "Database Utilities", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
			}
			catch 
			{
				MessageBox.Show(string.Format("Please make sure that: {0} is installed.", description), "Database Utilities", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
			}
		}		
		#endregion

		#region ChangePage
		private void ChangePage(string page, string param)
		{
			// The parameter is applied only when the page actually changed; if the page is already
			// open or was refused, param is dropped.
			if ( ChangePage(page) )
				( (IUtilities) _control ).Parameters = param;
		}

		private bool ChangePage(string page)
		{
			var control = _control;
			var retVal = false;

			// Choosing the page already shown does nothing and returns false.
			if ( _page != page )
			{
				// Leaving the Connection page reads its connection string after the prompt.
				// Answering Cancel stays on the page.
				if ( control  != null && control.GetType() == typeof(Connection) )
				{
					var conn = (Connection) control;
					// When the page reports nothing to save, no prompt appears and it is handled
					// like No.
					var answer = conn.CanSave ? MessageBox.Show( "Do you want to save changes?", "Connection Settings", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question ) : DialogResult.No;
					if (answer == DialogResult.Cancel)
						return false;
					_connection = conn.ConnectionString;

					if (answer == DialogResult.Yes)
							conn.Save();
				}

				// Connect restrictions are checked only after the Connection page has been read,
				// so a refused change still records _connection.
				if ( CanChangeScreen(page, connCheck.IsTimeSummitConnectConnection()) )
				{
					retVal = true;
					// _page is set before the new control is built, so it already names the new
					// page.
					_page = page;

					switch ( page )
					{
						case "Mobile":
							_control = new Mobile();
							break;
						case "DBBackup":
							_control = new BackupDatabase(true);
							break;
						case "DBRestore":
							_control = new RestoreDatabase();
							((RestoreDatabase)_control).ShowBackupScreen += MainForm_ShowBackupScreen;
							break;
						case "Home":
							_control = new Home();
							break;
						case "Connection":
							_control = new Connection();
							break;
						case "SQLScript":
							_control = new SQLScript();
							break;
						case "DBUpdate":
							_control = new UpdateDatabase();
							break;
						case "Advanced":
							_control = new Advanced();
							break;
						case "Misc":
							_control = new Miscellaneous();
							break;
						case "DBDetachAttach":
							_control = new DetachAttachDatabase();
							break;
					}

					// The old control is disposed only after the new one is docked, so the panel
					// is never left empty.
					_control.Parent = _panelMain;
					_control.Dock = DockStyle.Fill;
					if ( control != null )
						control.Dispose();
				}
				else
				{
					MessageBox.Show(this, "This functionality can not be used for TimeSummit Connect database.", "TimeSummit Connect Database restriction.",  MessageBoxButtons.OK, MessageBoxIcon.Information);
				}
			}
			return retVal;
		}

		/// <summary>
		/// Raised by the Restore page to move the user to Backup; it goes through the same checks
		/// as a menu click.
		/// </summary>
		private void MainForm_ShowBackupScreen(object sender, EventArgs e)
		{
			ChangePage("DBBackup");
		}
		#endregion

		#region MainForm_Shown
		private void MainForm_Shown(object sender, EventArgs e)
		{
			try
			{
				dotTime.Security.DataLayer.Connection.CurrentConnection = Connections.CurrentConnection;
				// Arguments may have left no page loaded, so Home is opened here as a fallback.
				if (_control == null)
					SwitchScreen("Home");

				Cursor = Cursors.WaitCursor;

				if ( _control != null )
					_control.Enabled = false;
				// Lets the wait cursor and the disabled page paint before the connection check
				// blocks the UI thread.
				Application.DoEvents();

				var validConnection = Connections.ValidConnection(10);
				// The login is required only when the connection is valid, Enterprise is enabled
				// and administrators exist; otherwise the page is simply re-enabled.
				if (validConnection && Enterprise.Enabled &&
					Enterprise.CheckAdministratorsExist(dotTime.Security.SecurityGUIDs.TimeSummit_AppSecID, dotTime.Security.SecurityRole.TimeSummit_AdministratorRoleGuid))
				{
					using (var loginForm = new Login(dotTime.Security.SecurityGUIDs.TimeSummit_AppSecID, false))
					{
						var loginResult = loginForm.ShowDialog();

						if (loginResult != DialogResult.OK || !Enterprise.HasPermission(dotTime.Security.SecurityGUIDs.TimeSummit_AppSecID, "TSUtilities"))
						{
							// Cancel closes silently; a failed or unauthorised login also shows
							// the access message.
							if (loginResult != DialogResult.Cancel)
								MessageBox.Show("This account does not have access to TimeSummit Utilities.", "Security", MessageBoxButtons.OK, MessageBoxIcon.Stop);
							Close();
						}
					}

					SetLoggingUser();
				}

				if ( _control != null )
					_control.Enabled = true;
			}
			catch ( Exception ex )
			{
                // Startup errors are only logged; the cursor is still reset below.
                Log.Error(ex.Message, ex);
			}

			Cursor = Cursors.Default;
		}
		#endregion

		#region SetLoggingUser
		private static void SetLoggingUser() 
        {
			var companyName = "";

			using (var appRepository = new ApplicationQueryRepository())
			{
				// Uses the first Company row, or an empty name when there is none.
				var crmCompany = appRepository.GetAll<Company>().FirstOrDefault();
			    if (crmCompany != null)
				    companyName = crmCompany.Name;
			}

			var userName = "";

			if (string.IsNullOrEmpty(userName))
			{

				// The user name stays empty unless a user is logged in, that is, LoggedInUser is
				// not Guid.Empty.
				if (UserContext.LoggedInUser != Guid.Empty)
				{

					using (var employee = new Employee(UserContext.LoggedInUser))
					{
						userName = employee.DisplayName;
					}
				}
			}

            Log.SetUserNameAndCompany(userName, companyName);
			
		}
		#endregion

		#region CanChangeScreen
		private bool CanChangeScreen(string page, bool isTimeSummitConnectDatabase)
		{
			// Every page is allowed unless the database is a TimeSummit Connect one; then only the
			// listed keys are refused.
			bool retVal = true;

			if( isTimeSummitConnectDatabase)
			{
				switch (page)
				{
					case "DBBackup":
					case "DBRestore":
					case "DBUpdate":
					case "DBDetachAttach":
					case ".DTB":
					case ".BAK":
					case "CKUP":
					case "Advanced":
					case "SQLScript":
					case ".DSS":
						retVal = false;
						break;
				}
			}

			return retVal;
		}

		#endregion
		#endregion

	}
}
