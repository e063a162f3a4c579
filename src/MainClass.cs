using System;
using System.Collections.Generic;
using System.Reflection;
using System.Resources;
using System.Windows.Forms;

using Produire;
using Produire.TypeModel;
using Produire.Parser;

/// <summary>
/// MainClass is the launcher: it loads the library assemblies stored as byte arrays in its own
/// resources, registers them with a PluginManager, and then hands the embedded script to a
/// ScriptEngine.
/// </summary>
internal class MainClass {
	/// <summary>
	/// Created in RunCode once every library has been registered with the plugin manager.
	/// </summary>
	private static ScriptEngine se;
	/// <summary>
	/// Maps each assembly's FullName to the loaded assembly. The static constructor and Resolve
	/// fill it, RunCode replaces it with what GetResourceAssemblies returns, and the LoadAsStandard
	/// calls then look up entries by key.
	/// </summary>
	public static Dictionary<string,Assembly> list;
	/// <summary>
	/// Reads the embedded resource set. Each entry's object is cast to a byte array and passed to
	/// Assembly.Load.
	/// </summary>
	private static ResourceManager rm;
	/// <summary>
	/// Handles AppDomain.AssemblyResolve, which the runtime raises when it cannot find an assembly
	/// itself. The requested name is looked up in list, and on a miss the handler tries to load a
	/// resource with that name.
	/// </summary>
	private static Assembly Resolve(object sender,ResolveEventArgs args) {
		string name = args.Name;
		Assembly asm = null;
		// A newly loaded assembly is stored under its FullName, so the lookup below finds it only
		// when the requested name equals that FullName exactly.
		if(!list.ContainsKey(name)) {
			try {
				// If there is no resource by that name, the cast yields null and Load throws.
				// Bytes that are not a valid assembly also throw. The empty catch swallows either
				// case, so list stays unchanged and null is returned.
				asm = Assembly.Load((byte[])rm.GetObject(name));
				list[asm.FullName] = asm;
			} catch {}
		}
		Assembly found;
		// Returning null tells the runtime this handler cannot supply the assembly.
		return list.TryGetValue(name, out found) ? found : null;
	}
	/// <summary>
	/// As a static constructor this runs before Main, so Resolve is hooked and the libraries are
	/// loaded before RunCode touches PluginManager or ScriptEngine.
	/// </summary>
	static MainClass() {
		list = new Dictionary<string, Assembly>();
		rm = new ResourceManager("降車ボタン早押し選手権.PApplication", typeof(MainClass).Assembly);
		// Hooked before the loads below, so any later request the runtime cannot satisfy on its
		// own is routed to Resolve.
		AppDomain.CurrentDomain.AssemblyResolve += Resolve;
		// Here a missing resource or bad bytes is not caught. The exception leaves the static
		// constructor, and the type then fails to initialise.
		Assembly asm = Assembly.Load((byte[])rm.GetObject("utopiatHost"));
		list[asm.FullName] = asm;
		asm = Assembly.Load((byte[])rm.GetObject("utopiatControl"));
		list[asm.FullName] = asm;
		asm = Assembly.Load((byte[])rm.GetObject("ProduireCore"));
		list[asm.FullName] = asm;
		// The string must match the resource entry name exactly. RunCode later indexes list with
		// the same string, which works only if it also equals the loaded assembly's FullName.
		asm = Assembly.Load((byte[])rm.GetObject("Produire.Crypto, Version=1.0.0.0, Culture=neutral, PublicKeyToken=cdfd51753ea89a11"));
		list[asm.FullName] = asm;
		asm = Assembly.Load((byte[])rm.GetObject("Produire.Data.Base, Version=1.0.0.0, Culture=neutral, PublicKeyToken=cdfd51753ea89a11"));
		list[asm.FullName] = asm;
		asm = Assembly.Load((byte[])rm.GetObject("Produire.Data, Version=1.0.0.0, Culture=neutral, PublicKeyToken=cdfd51753ea89a11"));
		list[asm.FullName] = asm;
		asm = Assembly.Load((byte[])rm.GetObject("Produire.Data.Grid, Version=1.0.0.0, Culture=neutral, PublicKeyToken=cdfd51753ea89a11"));
		list[asm.FullName] = asm;
		asm = Assembly.Load((byte[])rm.GetObject("Produire.Data.MySQL, Version=1.0.0.0, Culture=neutral, PublicKeyToken=cdfd51753ea89a11"));
		list[asm.FullName] = asm;
		asm = Assembly.Load((byte[])rm.GetObject("Produire.Data.Oracle, Version=1.0.0.0, Culture=neutral, PublicKeyToken=cdfd51753ea89a11"));
		list[asm.FullName] = asm;
		asm = Assembly.Load((byte[])rm.GetObject("Produire.Data.PgSql, Version=1.0.0.0, Culture=neutral, PublicKeyToken=cdfd51753ea89a11"));
		list[asm.FullName] = asm;
		asm = Assembly.Load((byte[])rm.GetObject("Produire.Data.SQLite, Version=1.0.0.0, Culture=neutral, PublicKeyToken=cdfd51753ea89a11"));
		list[asm.FullName] = asm;
		asm = Assembly.Load((byte[])rm.GetObject("Produire.File, Version=1.0.0.0, Culture=neutral, PublicKeyToken=cdfd51753ea89a11"));
		list[asm.FullName] = asm;
		asm = Assembly.Load((byte[])rm.GetObject("Produire.GamePad, Version=1.0.0.0, Culture=neutral, PublicKeyToken=cdfd51753ea89a11"));
		list[asm.FullName] = asm;
		asm = Assembly.Load((byte[])rm.GetObject("Produire.msil, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null"));
		list[asm.FullName] = asm;
		asm = Assembly.Load((byte[])rm.GetObject("Produire.Multimedia, Version=1.0.0.0, Culture=neutral, PublicKeyToken=cdfd51753ea89a11"));
		list[asm.FullName] = asm;
		asm = Assembly.Load((byte[])rm.GetObject("Produire.Network, Version=1.0.0.0, Culture=neutral, PublicKeyToken=cdfd51753ea89a11"));
		list[asm.FullName] = asm;
		asm = Assembly.Load((byte[])rm.GetObject("Produire.Network.FTP, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null"));
		list[asm.FullName] = asm;
		asm = Assembly.Load((byte[])rm.GetObject("Produire.Network.Mail, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null"));
		list[asm.FullName] = asm;
		asm = Assembly.Load((byte[])rm.GetObject("Produire.Network.SimpleFTP, Version=1.0.0.0, Culture=neutral, PublicKeyToken=cdfd51753ea89a11"));
		list[asm.FullName] = asm;
		asm = Assembly.Load((byte[])rm.GetObject("Produire.Office, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null"));
		list[asm.FullName] = asm;
		asm = Assembly.Load((byte[])rm.GetObject("Produire.PGraphics, Version=1.0.0.0, Culture=neutral, PublicKeyToken=cdfd51753ea89a11"));
		list[asm.FullName] = asm;
		asm = Assembly.Load((byte[])rm.GetObject("Produire.SystemInfo, Version=1.0.0.0, Culture=neutral, PublicKeyToken=cdfd51753ea89a11"));
		list[asm.FullName] = asm;
		asm = Assembly.Load((byte[])rm.GetObject("Produire.WinControl, Version=1.0.0.0, Culture=neutral, PublicKeyToken=cdfd51753ea89a11"));
		list[asm.FullName] = asm;
	}
	/// <summary>
	/// Windows Forms needs the main thread to be single-threaded apartment.
	/// </summary>
	[STAThread]
	public static void Main(string[] args) {
		Application.EnableVisualStyles();
		// Must be set before any control is created, which is why it comes before RunCode.
		Application.SetCompatibleTextRenderingDefault(false);
		new MainClass().RunCode(args);
	}
	internal void RunCode(string[] args) {
		// From here on, list holds the dictionary that PluginManager returns for the current one,
		// and every key lookup below reads from it.
		list = PluginManager.GetResourceAssemblies(list);
		// Resolve is unhooked before any library is registered, so later unresolved loads no
		// longer fall back to the resources.
		AppDomain.CurrentDomain.AssemblyResolve -= Resolve;
		// Called before any LoadAsStandard call.
		PluginManager.LoadBaseLibrary();
		PluginManager pm = new PluginManager();
		// Each call pairs a loaded assembly with a file name. A key absent from list throws
		// KeyNotFoundException and stops startup before the engine is created.
		pm.LoadAsStandard(list["Produire.Crypto, Version=1.0.0.0, Culture=neutral, PublicKeyToken=cdfd51753ea89a11"], "Produire.Crypto.dll");
		pm.LoadAsStandard(list["Produire.Data.Base, Version=1.0.0.0, Culture=neutral, PublicKeyToken=cdfd51753ea89a11"], "Produire.Data.Base.dll");
		pm.LoadAsStandard(list["Produire.Data, Version=1.0.0.0, Culture=neutral, PublicKeyToken=cdfd51753ea89a11"], "Produire.Data.dll");
		pm.LoadAsStandard(list["Produire.Data.Grid, Version=1.0.0.0, Culture=neutral, PublicKeyToken=cdfd51753ea89a11"], "Produire.Data.Grid.dll");
		pm.LoadAsStandard(list["Produire.Data.MySQL, Version=1.0.0.0, Culture=neutral, PublicKeyToken=cdfd51753ea89a11"], "Produire.Data.MySQL.dll");
		pm.LoadAsStandard(list["Produire.Data.Oracle, Version=1.0.0.0, Culture=neutral, PublicKeyToken=cdfd51753ea89a11"], "Produire.Data.Oracle.dll");
		pm.LoadAsStandard(list["Produire.Data.PgSql, Version=1.0.0.0, Culture=neutral, PublicKeyToken=cdfd51753ea89a11"], "Produire.Data.PgSql.dll");
		pm.LoadAsStandard(list["Produire.Data.SQLite, Version=1.0.0.0, Culture=neutral, PublicKeyToken=cdfd51753ea89a11"], "Produire.Data.SQLite.dll");
		pm.LoadAsStandard(list["Produire.File, Version=1.0.0.0, Culture=neutral, PublicKeyToken=cdfd51753ea89a11"], "Produire.File.dll");
		pm.LoadAsStandard(list["Produire.GamePad, Version=1.0.0.0, Culture=neutral, PublicKeyToken=cdfd51753ea89a11"], "Produire.GamePad.dll");
		pm.LoadAsStandard(list["Produire.msil, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null"], "Produire.msil.dll");
		pm.LoadAsStandard(list["Produire.Multimedia, Version=1.0.0.0, Culture=neutral, PublicKeyToken=cdfd51753ea89a11"], "Produire.Multimedia.dll");
		pm.LoadAsStandard(list["Produire.Network, Version=1.0.0.0, Culture=neutral, PublicKeyToken=cdfd51753ea89a11"], "Produire.Network.dll");
		pm.LoadAsStandard(list["Produire.Network.FTP, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null"], "Produire.Network.FTP.dll");
		pm.LoadAsStandard(list["Produire.Network.Mail, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null"], "Produire.Network.Mail.dll");
		pm.LoadAsStandard(list["Produire.Network.SimpleFTP, Version=1.0.0.0, Culture=neutral, PublicKeyToken=cdfd51753ea89a11"], "Produire.Network.SimpleFTP.dll");
		pm.LoadAsStandard(list["Produire.Office, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null"], "Produire.Office.dll");
		pm.LoadAsStandard(list["Produire.PGraphics, Version=1.0.0.0, Culture=neutral, PublicKeyToken=cdfd51753ea89a11"], "Produire.PGraphics.dll");
		pm.LoadAsStandard(list["Produire.SystemInfo, Version=1.0.0.0, Culture=neutral, PublicKeyToken=cdfd51753ea89a11"], "Produire.SystemInfo.dll");
		pm.LoadAsStandard(list["Produire.WinControl, Version=1.0.0.0, Culture=neutral, PublicKeyToken=cdfd51753ea89a11"], "Produire.WinControl.dll");
		// Created after pm is fully populated, because Run receives pm together with the script.
		se = new ScriptEngine();
		// The process's command-line arguments are handed to the script.
		se.ApplicationArguments = args;
		se.SetDreamer();
		// The entry assembly carries the embedded script.
		se.Run(SourceUnit.Load(Assembly.GetEntryAssembly(), "降車ボタン早押し選手権", new string[] { "降車ボタン早押し選手権.rdrx" }), pm);
	}
}
