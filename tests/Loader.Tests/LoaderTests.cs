using System;
using System.CodeDom.Compiler;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.CSharp;
using PrireFen.DynamicInvoker;
using Xunit;

namespace Loader.Tests
{
    /// <summary>
    /// The start chain of PrireFen.DllSynchronizer and PrireFen.DynamicInvoker: DynamicInvoker finds the loader through the folder that
    /// PrireFenLocation names (laid out by the build), and the loader resolves the rest from there.
    /// </summary>
    public class LoaderTests
    {
        static readonly string s_location = MakeLocation();

        // A copy of the build's layout, so that the test can add an assembly of its own.
        static string MakeLocation()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(dir, "build", "PrireFenLocation")))
                dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
            string built = Path.Combine(dir, "build", "PrireFenLocation", "PrireFen", "DllSynchronizer");
            string location = Path.Combine(Path.GetTempPath(), "PrireFenLocation-" + Guid.NewGuid().ToString("N"));
            string target = Path.Combine(location, "PrireFen", "DllSynchronizer");
            Directory.CreateDirectory(Path.Combine(target, "0_9_3"));
            File.Copy(Path.Combine(built, "metadata.xml"), Path.Combine(target, "metadata.xml"));
            File.Copy(Path.Combine(built, "0_9_3", "PrireFen.DllSynchronizer.dll"), Path.Combine(target, "0_9_3", "PrireFen.DllSynchronizer.dll"));
            Environment.SetEnvironmentVariable("PrireFenLocation", location);
            return location;
        }

        [Fact]
        public void RunWithDelegateCallsItAndReturnsItsResult()
        {
            Func<int, int, int> add = (a, b) => a + b;
            Assert.Equal(5, DynamicInvoker.Run(add, 2, 3));
        }

        [Fact]
        public void FailureInsideTheDelegateComesBackAsLoaderException()
        {
            Func<int> fail = () => { throw new InvalidOperationException("inner"); };
            Exception e = Assert.ThrowsAny<ApplicationException>(() => DynamicInvoker.Run(fail));
            Assert.Equal("LoaderException", e.GetType().Name);
        }

        [Fact]
        public void AssemblyNotBesideTheExeIsResolvedFromItsMetadata()
        {
            string folder = Path.Combine(s_location, "Loader", "Probe");
            Directory.CreateDirectory(Path.Combine(folder, "0_9_3"));
            File.WriteAllText(Path.Combine(folder, "metadata.xml"),
                "<DllMetadata><releases><release><linkversion>0_9</linkversion><latestversion>0_9_3</latestversion></release></releases></DllMetadata>");
            CompilerParameters options = new CompilerParameters();
            options.OutputAssembly = Path.Combine(folder, "0_9_3", "Loader.Probe.dll");
            CompilerResults built = new CSharpCodeProvider().CompileAssemblyFromSource(options,
                "[assembly: System.Reflection.AssemblyVersion(\"0.9.3.0\")] namespace Loader { public class Probe { public static string Ping() { return \"pong\"; } } }");
            Assert.Empty(built.Errors);

            DynamicInvoker.LoadDllSynchronizer();
            Assembly probe = Assembly.Load("Loader.Probe, Version=0.9.3.0, Culture=neutral, PublicKeyToken=null");

            Assert.Equal("pong", probe.GetType("Loader.Probe").GetMethod("Ping").Invoke(null, null));
            Assert.Contains("Loader.Probe", DynamicInvoker.GetAssemblies().Cast<string>());
            Assert.Equal(Path.GetFullPath(options.OutputAssembly), Path.GetFullPath(DynamicInvoker.GetDllFullName("Loader.Probe").Replace('\\', '/')));
        }

        [Fact]
        public void UnknownAssemblyIsLeftToTheRuntime()
        {
            DynamicInvoker.LoadDllSynchronizer();
            Assert.Throws<FileNotFoundException>(() => Assembly.Load("Loader.Missing, Version=0.9.0.0, Culture=neutral, PublicKeyToken=null"));
            Assert.Null(DynamicInvoker.GetDllFullName("Loader.Unresolved"));
            Assert.DoesNotContain("Loader.Missing", DynamicInvoker.GetAssemblies().Cast<string>());
        }
    }
}
