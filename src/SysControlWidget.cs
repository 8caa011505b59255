/*
 * Provides a desktop widget with buttons that shut down, restart or hibernate the machine and open
 * system tools, Office programs and Internet Explorer, plus a settings panel whose toggles are
 * saved to the registry. InitializeWidget creates the registry group and loads saved settings.
 * InitializeWPF then builds the view, wires its events to handlers here, copies the settings into
 * it and starts a background probe. The probe checks one application per run: each completion
 * stores the resolved command, shows or hides that icon and starts the next check. The exec fields
 * and the worker's searchitem are shared state that, after their initializers, only that
 * completion handler assigns.
 */
using System;
using System.Windows.Controls;

namespace melriza
{
	public class SysControlWidget : BaseWidget
	{
		private SysControlWPF wpf;
		/// <summary>
		/// One worker is reused for every probe; its searchitem carries app, cmd and exists from
		/// one run to the next.
		/// </summary>
		private SysControlBackgroundWorker backgroundworker = new SysControlBackgroundWorker();

		/// <summary>
		/// The order of these values sets the probe order, because the completion handler moves to
		/// the next check with app++. Inserting or reordering values changes which application gets
		/// checked next.
		/// </summary>
		public enum SysControlApplication
		{
			CmdShell,
			ControlPanel,
			Notepad,
			ComputerManagement,
			FileManager,
			Word,
			Excel,
			PowerPoint,
			Outlook,
			Access,
			InternetExplorer,
			RemoteDesktop,
			DiskCleanup,
			WindowsUpdate,
			PowerShell
		}
		private SysControlApplication apptocheck;

		/// <summary>
		/// These defaults apply when the registry has no saved value, because ReadRegistry passes
		/// each current value as the fallback.
		/// </summary>
		private bool showshortcuts = true;
		private bool showoffice = true;
		private bool showmgmt = true;
		private bool adminshell = true;

		/// <summary>
		/// Default command names. The completion handler replaces each probed entry with
		/// searchitem.cmd, which may be null, and every launcher skips a null command.
		/// </summary>
		private string mswordexec = "winword.exe";
		private string msexcelexec = "excel.exe";
		private string mspptexec = "powerpnt.exe";
		private string msaccessexec = "msaccess.exe";
		private string msoutlookexec = "outlook.exe";
		private string iexplorerexec = "iexplore.exe";
		private string cmdshellexec = "cmd.exe";
		private string ctrlpanelexec = "control.exe";
		private string notepadexec = "notepad.exe";
		private string compmgmtexec = "compmgmt.msc";
		private string filemgrexec = "explorer.exe";
		private string remotedesktopexec = "mstsc.exe";
		private string diskcleanupexec = "cleanmgr.exe";
		private string windowsupdateexec = "wuapp.exe";
		private string powershellexec = "powershell.exe";

		public SysControlWidget(string n, string t, string r)
			: base(n, t, r)
		{
			// Subscribing in the constructor means the handler is attached before InitializeWPF
			// starts the first run.
			backgroundworker.OnWorkCompleted += SysControlBackgroundWorkerCompleted;
		}

		public override void Dispose()
		{
			// Clears the view and worker references before base cleanup.
			wpf = null;
			backgroundworker = null;
			base.Dispose();
		}

		protected override void InitializeWidget()
		{
			type = WidgetType.SysControl;
			// A frequency of 1 with donotstarttimer set means no timed work runs, which is
			// consistent with the empty UpdateWidget.
			frequency = 1;
			donotstarttimer = true;
			// The registry object and its group must exist before ReadRegistry, which reads
			// through them.
			registry = new Registry(registryname,name);
			registry.CreateGroup();
			ReadRegistry();
		}

		public override void WriteRegistry()
		{
			// All six values are written on every call, so a single checkbox change rewrites the
			// full set.
			registry.WriteRegistry("position", position);
			registry.WriteRegistry("state", active);
			registry.WriteRegistry("showshortcuts",showshortcuts);
			registry.WriteRegistry("showoffice",showoffice);
			registry.WriteRegistry("showmgmt",showmgmt);
			registry.WriteRegistry("adminshell",adminshell);
		}

		protected override void ReadRegistry()
		{
			// Each read passes the field's current value as its default, so a missing key leaves
			// the initial value in place.
			position = registry.ReadRegistryInteger("position", position);
			active = registry.ReadRegistryString("state", active);
			showshortcuts = registry.ReadRegistryBoolean("showshortcuts", showshortcuts);
			showoffice = registry.ReadRegistryBoolean("showoffice", showoffice);
			showmgmt = registry.ReadRegistryBoolean("showmgmt", showmgmt);
			adminshell = registry.ReadRegistryBoolean("adminshell", adminshell);
		}

		protected override void InitializeWPF()
		{
			wpf = new SysControlWPF();
			// wpfcontrol must be assigned before it is handed to the status flyout as its content.
			wpfcontrol = wpf;
			statuswpf.WidgetUserControl = wpfcontrol;
			statuswpf.Header = name+" Log";
			statuswpf.OnFlyOutCompleted += OnFlyOutCompleted;
			statuswpf.FlyOutHeight = 150;
			statuswpf.FlyOutWidth = 250;
			statuswpf.MaxLines = 50;

			if(wpf != null){
				wpf.OnFlyOutWPF += OnFlyOut;
				wpf.OnShutdown += OnShutdown;
				wpf.OnStandby += OnStandby;
				wpf.OnRestart += OnRestart;
				wpf.OnOpenCommandPrompt += OnOpenCommandPrompt;
				wpf.OnOpenFileManager += OnOpenFileManager;
				wpf.OnOpenControlPanel += OnOpenControlPanel;
				wpf.OnOpenComputerManagement += OnOpenComputerManagement;
				wpf.OnOpenNotepad += OnOpenNotepad;
				wpf.OnOpenInternetExplorer += OnOpenInternetExplorer;
				wpf.OnOpenMSOfficeApplication += OnOpenMSOfficeApplication;
				wpf.OnOpenRemoteDesktop += OnOpenRemoteDesktop;
				wpf.OnOpenDiskCleanup += OnOpenDiskCleanup;
				wpf.OnOpenPowerShell += OnOpenPowerShell;
				wpf.OnOpenWindowsUpdate += OnOpenWindowsUpdate;
				wpf.OnApply += OnApply;
				wpf.OnMoveUp += MoveUp;
				wpf.OnShowShortcutsChecked += OnShowShortcutsChecked;
				wpf.OnShowShortcutsUnChecked += OnShowShortcutsUnChecked;
				wpf.OnShowOfficeChecked += OnShowOfficeChecked;
				wpf.OnShowOfficeUnChecked += OnShowOfficeUnChecked;
				wpf.OnShowMgmtChecked += OnShowMgmtChecked;
				wpf.OnShowMgmtUnChecked += OnShowMgmtUnChecked;
				wpf.OnAdminChecked+=OnAdminChecked;
				wpf.OnAdminUnChecked+=OnAdminUnChecked;

				// Pushes the loaded settings into the view after the handlers are attached, so the
				// panel opens showing the saved state.
				wpf.Title = title;
				wpf.Frequency = frequency;

				wpf.ShowShortcuts = showshortcuts;
				wpf.ShowMgmt = showmgmt;
				wpf.ShowOffice = showoffice;
				wpf.AdminShell = adminshell;
			}
			AppendLineToLog("WPF Initialized...");
			// Seeds the probe with CmdShell, the first enum value, so the chain walks the enum
			// from its start.
			backgroundworker.searchitem.cmd = cmdshellexec;
			backgroundworker.searchitem.app = SysControlApplication.CmdShell;
			backgroundworker.RunWorkerAsync();
		}

		protected override void UpdateWidget()
		{
		}

		private void FindProgramFiles()
		{
		}

		/// <summary>
		/// Runs after each probe. It stores the result for the application just checked, updates
		/// its icon and the log, loads the command for the next application and restarts the
		/// worker. Trace: after CmdShell, the result goes into cmdshellexec, cmd becomes
		/// ctrlpanelexec and app advances to ControlPanel.
		/// </summary>
		private void SysControlBackgroundWorkerCompleted(object sender, EventArgs eventargs)
		{
			try{
				// Stores the resolved command for the application that was just checked, replacing
				// its default.
				switch(backgroundworker.searchitem.app){
				case SysControlApplication.CmdShell:
					cmdshellexec = backgroundworker.searchitem.cmd;
					break;
				case SysControlApplication.ControlPanel:
					ctrlpanelexec = backgroundworker.searchitem.cmd;
					break;
				case SysControlApplication.Notepad:
					notepadexec = backgroundworker.searchitem.cmd;
					break;
				case SysControlApplication.ComputerManagement:
					compmgmtexec = backgroundworker.searchitem.cmd;
					break;
				case SysControlApplication.FileManager:
					filemgrexec = backgroundworker.searchitem.cmd;
					break;
				case SysControlApplication.Word:
					mswordexec = backgroundworker.searchitem.cmd;
					break;
				case SysControlApplication.Excel:
					msexcelexec = backgroundworker.searchitem.cmd;
					break;
				case SysControlApplication.PowerPoint:
					mspptexec = backgroundworker.searchitem.cmd;
					break;
				case SysControlApplication.Outlook:
					msoutlookexec = backgroundworker.searchitem.cmd;
					break;
				case SysControlApplication.Access:
					msaccessexec = backgroundworker.searchitem.cmd;
					break;
				case SysControlApplication.RemoteDesktop:
					remotedesktopexec = backgroundworker.searchitem.cmd;
					break;
				case SysControlApplication.DiskCleanup:
					diskcleanupexec = backgroundworker.searchitem.cmd;
					break;
				case SysControlApplication.PowerShell:
					powershellexec = backgroundworker.searchitem.cmd;
					break;
				case SysControlApplication.InternetExplorer:
					iexplorerexec = backgroundworker.searchitem.cmd;
					break;
				case SysControlApplication.WindowsUpdate:
					windowsupdateexec = backgroundworker.searchitem.cmd;
					break;
				}

				string output="";
				// The icon update and the "Exists" line need the view, so they are skipped when it
				// has not been built.
				if(wpf!=null){
					wpf.SetIconVisibility(backgroundworker.searchitem.app,backgroundworker.searchitem.exists);
					output += "-- " + backgroundworker.searchitem.app.ToString() + " Exists: "+backgroundworker.searchitem.exists.ToString();
					AppendLineToLog(output);
				}
				if(backgroundworker.searchitem.cmd!=null)
					AppendLineToLog(backgroundworker.searchitem.cmd);
				// For most cases this loads the command of the application that follows in enum
				// order, so that after app++ the cmd and app fields match. For example, Access
				// loads iexplorerexec and app then becomes InternetExplorer.
				switch(backgroundworker.searchitem.app){
				case SysControlApplication.CmdShell:
					backgroundworker.searchitem.cmd = ctrlpanelexec;
					break;
				case SysControlApplication.ControlPanel:
					backgroundworker.searchitem.cmd = notepadexec;
					break;
				case SysControlApplication.Notepad:
					backgroundworker.searchitem.cmd = compmgmtexec;
					break;
				case SysControlApplication.ComputerManagement:
					backgroundworker.searchitem.cmd = filemgrexec;
					break;
				case SysControlApplication.FileManager:
					backgroundworker.searchitem.cmd = mswordexec;
					break;
				case SysControlApplication.Word:
					backgroundworker.searchitem.cmd = msexcelexec;
					break;
				case SysControlApplication.Excel:
					backgroundworker.searchitem.cmd = mspptexec;
					break;
				case SysControlApplication.PowerPoint:
					backgroundworker.searchitem.cmd = msoutlookexec;
					break;
				case SysControlApplication.Outlook:
					backgroundworker.searchitem.cmd = msaccessexec;
					break;
				case SysControlApplication.Access:
					backgroundworker.searchitem.cmd = iexplorerexec;
					break;
				case SysControlApplication.RemoteDesktop:
					backgroundworker.searchitem.cmd = remotedesktopexec;
					break;
				case SysControlApplication.DiskCleanup:
					backgroundworker.searchitem.cmd = diskcleanupexec;
					break;
				case SysControlApplication.PowerShell:
					backgroundworker.searchitem.cmd = powershellexec;
					break;
				case SysControlApplication.WindowsUpdate:
					backgroundworker.searchitem.cmd = windowsupdateexec;
					break;
				}
				// When the finished check is InternetExplorer, no new run starts and the chain
				// ends. The values after it in the enum (RemoteDesktop, DiskCleanup,
				// WindowsUpdate, PowerShell) are never reached from this chain, so they keep their
				// defaults and their icons are not set here.
				if(backgroundworker.searchitem.app!=SysControlApplication.InternetExplorer){
					AppendLineToLog("Checking:  "+backgroundworker.searchitem.cmd);
					backgroundworker.searchitem.app++;
					backgroundworker.RunWorkerAsync();
				}
			}
			catch(Exception){
			}
			// Runs even after a swallowed exception and adds a blank separator line to the log. An
			// exception thrown before RunWorkerAsync ends the probe chain silently.
			AppendLineToLog(" ");
		}

		/// <summary>
		/// Handles only the Office applications and Internet Explorer; any other value falls
		/// through and does nothing. A null command is skipped rather than run.
		/// </summary>
		public void RunApplication(AppEventArgs args)
		{
			switch(args.Application){
			case SysControlApplication.Word:
				if (mswordexec != null)
					Utilities.commands.RunCommand(mswordexec, "", false, false);
				break;
			case SysControlApplication.Excel:
				if (msexcelexec != null)
					Utilities.commands.RunCommand(msexcelexec, "", false, false);
				break;
			case SysControlApplication.Access:
				if (msaccessexec != null)
					Utilities.commands.RunCommand(msaccessexec, "", false, false);
				break;
			case SysControlApplication.Outlook:
				if (msoutlookexec != null)
					Utilities.commands.RunCommand(msoutlookexec, "", false, false);
				break;
			case SysControlApplication.PowerPoint:
				if (mspptexec != null)
					Utilities.commands.RunCommand(mspptexec, "", false, false);
				break;
			case SysControlApplication.InternetExplorer:
				if (iexplorerexec != null)
					Utilities.commands.RunCommand(iexplorerexec, "", false, false);
				break;
			}
		}

		public void OnApply(object sender, EventArgs e)
		{
			// Applies the interval entered in the view, closes the settings panel and then saves
			// every setting.
			ResetFrequency(wpf.Frequency);
			wpf.ShowSettings = false;
			WriteRegistry();
		}

		public void OnShowShortcutsChecked(object sender, EventArgs e)
		{
			// Each checkbox handler updates its flag and saves at once, so changes persist without
			// pressing Apply.
			showshortcuts = true;
			WriteRegistry();
		}

		public void OnShowShortcutsUnChecked(object sender, EventArgs e)
		{
			showshortcuts = false;
			WriteRegistry();
		}

		public void OnShowOfficeChecked(object sender, EventArgs e)
		{
			showoffice = true;
			WriteRegistry();
		}

		public void OnShowOfficeUnChecked(object sender, EventArgs e)
		{
			showoffice = false;
			WriteRegistry();
		}

		public void OnShowMgmtChecked(object sender, EventArgs e)
		{
			showmgmt = true;
			WriteRegistry();
		}

		public void OnShowMgmtUnChecked(object sender, EventArgs e)
		{
			showmgmt = false;
			WriteRegistry();
		}		
		
		public void OnAdminChecked(object sender, EventArgs e)
		{
			// adminshell is passed as an extra argument to RunCommand only when opening the
			// command shell and PowerShell.
			adminshell = true;
			WriteRegistry();
		}

		public void OnAdminUnChecked(object sender, EventArgs e)
		{
			adminshell = false;
			WriteRegistry();
		}

		public void OnShutdown(object sender, EventArgs e)
		{
			AppendLineToLog(DateTime.Now.ToLongTimeString() + ": Command Shutdown");
			// "/s /f /t 0" shuts down with no delay and forces running applications to close. The
			// full path to the shutdown tool is used.
			Utilities.commands.RunCommand("c:\\windows\\system32\\shutdown", "/s /f /t 0",true,true);
		}

		public void OnRestart(object sender, EventArgs e)
		{
			AppendLineToLog(DateTime.Now.ToLongTimeString() + ": Command Restart");
			// "/r /f /t 0" restarts immediately and forces applications to close.
			Utilities.commands.RunCommand("c:\\windows\\system32\\shutdown", "/r /f /t 0",true,true);
		}

		public void OnStandby(object sender, EventArgs e)
		{
			AppendLineToLog(DateTime.Now.ToLongTimeString() + ": Command Standby");
			// Despite the handler name, shutdown "/h" hibernates the machine.
			Utilities.commands.RunCommand("c:\\windows\\system32\\shutdown", "/h", true, true);
		}

		public void OnOpenFileManager(object sender, EventArgs e)
		{
			AppendLineToLog(DateTime.Now.ToLongTimeString() + ": Open FileManager");
			if(filemgrexec!=null)
				Utilities.commands.RunCommand(filemgrexec,"", false, false);
		}

		public void OnOpenCommandPrompt(object sender, EventArgs e)
		{
			AppendLineToLog(DateTime.Now.ToLongTimeString() + ": Open Command Shell");
			if(cmdshellexec!=null)
				Utilities.commands.RunCommand(cmdshellexec,"", false,false,adminshell);
		}

		public void OnOpenControlPanel(object sender, EventArgs e)
		{
			AppendLineToLog(DateTime.Now.ToLongTimeString() + ": Open Control Panel");
			if(ctrlpanelexec!=null)
				Utilities.commands.RunCommand(ctrlpanelexec, "",false,false);
		}

		public void OnOpenComputerManagement(object sender, EventArgs e)
		{
			AppendLineToLog(DateTime.Now.ToLongTimeString() + ": Open Computer Management");
			if(compmgmtexec!=null)
				Utilities.commands.RunCommand(compmgmtexec,"",false,false);
		}

		public void OnOpenNotepad(object sender, EventArgs e)
		{
			AppendLineToLog(DateTime.Now.ToLongTimeString() + ": Open Notepad");
			if(notepadexec!=null)
				Utilities.commands.RunCommand(notepadexec,"",false,false);
		}

		public void OnOpenInternetExplorer(object sender, EventArgs e)
		{
			AppendLineToLog(DateTime.Now.ToLongTimeString() + ": Open Internet Explorer");
			if(iexplorerexec!=null)
				Utilities.commands.RunCommand(iexplorerexec,"",false,false);
		}

		public void OnOpenRemoteDesktop(object sender, EventArgs e)
		{
			AppendLineToLog(DateTime.Now.ToLongTimeString()+": Open RemoteDesktop");
			if(remotedesktopexec!=null)
				Utilities.commands.RunCommand(remotedesktopexec,"",false,false);
		}

		public void OnOpenDiskCleanup(object sender, EventArgs e)
		{
			AppendLineToLog(DateTime.Now.ToLongTimeString() + ": Open Disk Cleanup");
			if(diskcleanupexec!=null)
				Utilities.commands.RunCommand(diskcleanupexec,"",false,false);
		}

		public void OnOpenPowerShell(object sender, EventArgs e)
		{
			AppendLineToLog(DateTime.Now.ToLongTimeString() + ": Open PowerShell");
			if(powershellexec!=null)
				Utilities.commands.RunCommand(powershellexec,"",false,false,adminshell);
		}

		public void OnOpenWindowsUpdate(object sender, EventArgs e)
		{
			AppendLineToLog(DateTime.Now.ToLongTimeString() + ": Open Windows Update");
			if(windowsupdateexec!=null)
				Utilities.commands.RunCommand(windowsupdateexec,"",false,false);
		}

		public void OnOpenMSOfficeApplication(object sender, AppEventArgs e)
		{
			// Logs the enum name (for example "Open Word"), then delegates to RunApplication,
			// which picks the matching command.
			AppendLineToLog(DateTime.Now.ToLongTimeString() + ": Open " + e.Application.ToString());
			RunApplication(e);
		}

		public override void UpdateDisplay()
		{
			base.UpdateDisplay();
			// The arrow is pushed to the view only when the base class has flagged a change. The
			// flag is cleared on every call so the next call does not repeat the update.
			if (showarrowchanged)
				wpf.ShowUpArrow = showarrow;
			showarrowchanged = false;
		}
	}
}
