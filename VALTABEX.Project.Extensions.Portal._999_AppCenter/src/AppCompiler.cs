/*
 * Builds a Windows executable at run time from C# sources embedded in this assembly and returns
 * its bytes. The constructor sets the compiler settings, a per-instance output folder and the
 * reference list. It also copies embedded dependency assemblies to a shared local folder, so they
 * are both referenced by and embedded in the generated program. Callers then fill ReplacementMap
 * and call Compile once. Compile substitutes placeholders into each source, writes the icon,
 * compiles, logs errors, reads the result into memory and deletes the output folder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.CodeDom.Compiler;
using System.Drawing;

using Microsoft.CSharp;

using ExtDirectStack;

namespace VALTABEX.Project.Extensions.Portal._999_AppCenter
{
    public class AppCompiler
    {
        private CSharpCodeProvider _CSharpCodeProvider;
        private CompilerParameters _CompilerParameters;
        /// <summary>
        /// Switches are collected here and joined into CompilerParameters.CompilerOptions only in
        /// Compile. That way the switches added by the constructor, by dependency copying and by
        /// the icon step all end up on one command line.
        /// </summary>
        private List<String> _CompilerOptions = new List<String>();
        private Assembly _ThisAssembly;

        private string _DependenciesPath;
        private string _OutputPath;
        private Icon _AppIcon;

        /// <summary>
        /// Prefix for manifest resource names inside the generated program: this assembly's simple
        /// name followed by ".CompileResources.". Each dependency file is embedded under this
        /// prefix plus its file name.
        /// </summary>
        private string _ResourcesPrefix;

        public string AssemblyName { get; set; }
        /// <summary>
        /// Maps placeholder text to replacement text and is applied to every source in GetSources.
        /// Only the dictionary reference is fixed, so callers add entries through a collection
        /// initializer.
        /// </summary>
        public Dictionary<String, String> ReplacementMap { get; private set; }

        public AppCompiler(String assemblyName, Icon appIcon)
        {
            this._ThisAssembly = System.Reflection.Assembly.GetExecutingAssembly();

            this.AssemblyName = assemblyName;
            this._AppIcon = appIcon;

            this.ReplacementMap = new Dictionary<string, string>();

            // Shared by all instances: dependency files written here once are reused by later
            // compiles.
            this._DependenciesPath = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    "NORRETOR-Leittechnik GmbH",
                    this._ThisAssembly.GetName().Name,
                    "Compile-Dependencies");
            // A new GUID per instance gives each compile its own folder, so concurrent compiles do
            // not write the same output file.
            this._OutputPath = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    "NORRETOR-Leittechnik GmbH",
                    this._ThisAssembly.GetName().Name,
                    "Output",
                    System.Guid.NewGuid().ToString());

            this._ResourcesPrefix = String.Format("{0}.{1}.", this._ThisAssembly.GetName().Name, "CompileResources");

            if (!Directory.Exists(this._OutputPath))
            {
                Directory.CreateDirectory(this._OutputPath);
            }

            this._CSharpCodeProvider = new CSharpCodeProvider(new Dictionary<string, string>() { { "CompilerVersion", "v4.0" }, { "target", "exe" } });
            this._CompilerParameters = new CompilerParameters();

            this._CompilerOptions.Add("/target:winexe");
            this._CompilerOptions.Add("/platform:x86");

            this._CompilerParameters.GenerateExecutable = true;
            this._CompilerParameters.IncludeDebugInformation = false;

            this._CompilerOptions.Add("/optimize");

            this._CompilerParameters.ReferencedAssemblies.AddRange(new string[]{
                "Microsoft.CSharp.dll",
                "System.dll",
                "System.Core.dll",
                "System.Data.dll",
                "System.Data.DataSetExtensions.dll",
                "System.Deployment.dll",
                "System.Drawing.dll",
                "System.Windows.Forms.dll",
                "System.Xml.dll",
                "System.Xml.Linq.dll"
            });

            // Must run after ReferencedAssemblies has its framework entries, because it appends
            // the copied dependency paths to the same collection.
            PrepareDependencies();
        }

        private void PrepareDependencies() 
        {
            Directory.CreateDirectory(this._DependenciesPath);

            var resourceNamespacePart = "VALTABEX.Project.Extensions.Portal._999_AppCenter.CompileResources.Dependencies.";
            var resourceNames = this._ThisAssembly.GetManifestResourceNames().Where((resourceName) => resourceName.StartsWith(resourceNamespacePart));

            String targetFileName;
            foreach (var resourceName in resourceNames) 
            {
                
                // Strips the resource namespace, so a resource ending in "Dependencies.Some.dll"
                // is written as "Some.dll". Files that already exist are kept because overrideFile
                // is false.
                targetFileName = Path.Combine(this._DependenciesPath, resourceName.Replace(resourceNamespacePart, ""));
                CopyEmbeddedResourceToFile(resourceName, targetFileName, false);
                this._CompilerParameters.ReferencedAssemblies.Add(targetFileName);
            }
        }
        /// <summary>
        /// Writes an embedded resource to disk unless the file exists and overrideFile is false.
        /// Then, whenever the file exists, it adds a /resource switch that embeds the file in the
        /// generated program. If the resource is missing, an empty file is still left behind and
        /// embedded too.
        /// </summary>
        private void CopyEmbeddedResourceToFile(String resourceName, String filePath, bool overrideFile)
        {
            if(File.Exists(filePath))
            {
                if (overrideFile)
                {
                    File.Delete(filePath);
                }
            }
            
            if(!File.Exists(filePath)) 
            {
                using (var fs = System.IO.File.OpenWrite(filePath))
                {
                    using (var res = this._ThisAssembly.GetManifestResourceStream(resourceName))
                    {
                        if(res != null)
                            res.CopyTo(fs);
                    }
                }
            }

            if(File.Exists(filePath))
            {
                this._CompilerOptions.Add(
                    String.Format("/resource:\"{0}\",{1}", filePath, (this._ResourcesPrefix + Path.GetFileName(filePath))));
            }
        }

        public Stream Compile()
        {
            var iconFileName = Path.GetTempFileName();
            using (var fs = System.IO.File.OpenWrite(iconFileName))
            {
                this._AppIcon.Save(fs);
            }
            this._CompilerOptions.Add("/win32icon:\"" + iconFileName + "\"");
            // An ".exe" suffix is added unless AssemblyName already ends with it, so "Viewer"
            // becomes "Viewer.exe". The check is case-sensitive.
            this._CompilerParameters.OutputAssembly = Path.Combine(this._OutputPath, this.AssemblyName.EndsWith(".exe") ? this.AssemblyName : this.AssemblyName + ".exe");

            this._CompilerParameters.CompilerOptions = String.Join(" ", this._CompilerOptions);

            var compilationResult = this._CSharpCodeProvider.CompileAssemblyFromSource(this._CompilerParameters, this.GetSources().ToArray());
            System.IO.File.Delete(iconFileName);
            // Compilation errors are only logged. The method still returns, with an empty stream
            // when no output file was produced.
            compilationResult.Errors.Cast<CompilerError>().ToList().ForEach((error) => DebugHandler.Cle(error.ErrorText, EventLogEntryType.Error));
            MemoryStream compiled = new MemoryStream();
            if (System.IO.File.Exists(this._CompilerParameters.OutputAssembly))
            {
                using (var f = System.IO.File.OpenRead(this._CompilerParameters.OutputAssembly))
                {
                    // Capacity is preset to the file size so the copy does not need to grow the
                    // buffer. Position is then reset so the caller reads from the start.
                    compiled.Capacity = (int)f.Length;
                    f.CopyTo(compiled);
                }
                compiled.Position = 0;
            }
            // Removes the per-instance output folder, so one instance serves a single Compile
            // call.
            Directory.Delete(this._OutputPath, true);
            return compiled;
        }

        /// <summary>
        /// Reads every embedded resource under the Sources namespace as text and applies each
        /// ReplacementMap entry with String.Replace, which replaces all occurrences. Entries are
        /// applied in dictionary order, so text inserted by one entry can be rewritten by a later
        /// one.
        /// </summary>
        private List<String> GetSources()
        {
            var sourceFileNamespacePart = "VALTABEX.Project.Extensions.Portal._999_AppCenter.CompileResources.Sources.";
            var resourceNames = this._ThisAssembly.GetManifestResourceNames().Where((resourceName) => resourceName.StartsWith(sourceFileNamespacePart));

            var sources = new List<String>();
            String resourceContent;

            foreach (var resourceName in resourceNames)
            {
                using (var resStream = this._ThisAssembly.GetManifestResourceStream(resourceName))
                using (var sr = new StreamReader(resStream))
                {
                    resourceContent = sr.ReadToEnd();
                    foreach (var repl in this.ReplacementMap)
                    {
                        resourceContent = resourceContent.Replace(repl.Key, repl.Value);
                    }
                    sources.Add(resourceContent);
                }
            }

            return sources;
        }
    }
}
