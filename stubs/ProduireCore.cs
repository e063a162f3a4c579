// Stand-in for the script engine ProduireCore, outside code that can't be had here. It holds only
// the members that src/MainClass.cs calls, interprets no script and reports what it was given.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Resources;
using Produire.Parser;
using Produire.TypeModel;

[assembly: AssemblyVersion("1.0.0.0")]

namespace Produire {
	public class ScriptEngine {
		public string[] ApplicationArguments;
		// Nothing for the stand-in to do.
		public void SetDreamer() {}
		public void Run(SourceUnit unit, PluginManager pm) {
			Console.WriteLine("unit " + unit.name);
			foreach (KeyValuePair<string, byte[]> file in unit.files)
				Console.WriteLine("file " + file.Key + " " + file.Value.Length + " bytes");
			foreach (KeyValuePair<string, Assembly> library in pm.standard)
				Console.WriteLine("library " + library.Key + " " + library.Value.FullName);
			foreach (string argument in ApplicationArguments)
				Console.WriteLine("argument " + argument);
		}
	}
}

namespace Produire.TypeModel {
	public class PluginManager {
		internal readonly List<KeyValuePair<string, Assembly>> standard = new List<KeyValuePair<string, Assembly>>();
		/// <summary>
		/// Adds each byte[] entry of the entry assembly's resource sets, under its resource name, for
		/// the assembly of list with the same simple name: the stand-ins can't bear the maker's public
		/// key token that some resource names carry, so their full names differ from those names.
		/// </summary>
		public static Dictionary<string, Assembly> GetResourceAssemblies(Dictionary<string, Assembly> list) {
			Dictionary<string, Assembly> all = new Dictionary<string, Assembly>(list);
			Assembly entry = Assembly.GetEntryAssembly();
			foreach (string set in entry.GetManifestResourceNames()) {
				if (!set.EndsWith(".resources")) continue;
				using (ResourceReader reader = new ResourceReader(entry.GetManifestResourceStream(set)))
					foreach (DictionaryEntry e in reader) {
						if (!(e.Value is byte[])) continue;
						string name = (string)e.Key, simpleName = new AssemblyName(name).Name;
						foreach (Assembly asm in list.Values)
							if (asm.GetName().Name == simpleName) all[name] = asm;
					}
			}
			return all;
		}
		// Nothing for the stand-in to do.
		public static void LoadBaseLibrary() {}
		public void LoadAsStandard(Assembly asm, string fileName) {
			standard.Add(new KeyValuePair<string, Assembly>(fileName, asm));
		}
	}
}

namespace Produire.Parser {
	public class SourceUnit {
		internal string name;
		internal readonly Dictionary<string, byte[]> files = new Dictionary<string, byte[]>();
		public static SourceUnit Load(Assembly asm, string name, string[] files) {
			SourceUnit unit = new SourceUnit();
			unit.name = name;
			foreach (string file in files) {
				Stream stream = asm.GetManifestResourceStream(file);
				if (stream == null) throw new FileNotFoundException("Script file not found: " + file, file);
				using (MemoryStream bytes = new MemoryStream()) {
					stream.CopyTo(bytes);
					unit.files[file] = bytes.ToArray();
				}
			}
			return unit;
		}
	}
}
