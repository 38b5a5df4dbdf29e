/*
 * Forwards calls to a DllSynchronizer class that is loaded at run time from a versioned folder
 * under the PrireFenLocation environment variable, invoking its public static methods by name
 * through reflection. Every public entry point first calls LoadDllSynchronizer, which loads the
 * assembly, finds the type and registers its resolve handler, caching the result in static fields
 * shared by all callers. Both Run overloads pass the caller's assembly along, and the string-array
 * form also passes the caller's declaring type. The Run overloads wrap failures raised inside the
 * target in LoaderException, while the other forwarders log and rethrow the inner exception.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Xml;
using System.Collections;

namespace PrireFen.DynamicInvoker
{
	/// <summary>
	/// Wraps the exception thrown inside a reflected DllSynchronizer method, which is the
	/// InnerException of the TargetInvocationException, so callers of Run see one exception type
	/// for failures raised by the loaded code.
	/// </summary>
	internal class LoaderException : ApplicationException
    {
        public LoaderException(Exception e)
            : base("Couldn't resolve at least on of Methods, Loader generated unhandled exception.", e)
        {
        }

        /// <summary>
        /// Reaches two levels down and returns the wrapped exception's own inner exception, so it
        /// is null both when nothing is wrapped and when the wrapped exception has no inner
        /// exception.
        /// </summary>
        public Exception AppException
        {
            get
            {
                if (InnerException != null)
                    return InnerException.InnerException;
                else
                    return null;
            }
        }

    }

    public class DynamicInvoker
    {
        /// <summary>
        /// Non-null only after a load has fully succeeded; LoadDllSynchronizer treats it as the
        /// already-loaded flag.
        /// </summary>
        protected static Assembly assemblyImpl = null;
        /// <summary>
        /// Set during the load, then read without locking by every forwarder.
        /// </summary>
        protected static Type dllSyncObj = null;
        /// <summary>
        /// Guards the load so that concurrent first calls do not load the assembly twice.
        /// </summary>
        protected static Object loadingLocker = "";
        protected static string dllSynchronizer = null;
        /// <summary>
        /// Matched against the linkversion element in metadata.xml to choose which release folder
        /// is loaded.
        /// </summary>
        protected static string linkVersion = "0_9";

        public static object Run(Delegate delegate_, params Object[] args_)
        {
            LoadDllSynchronizer();

            // we need the calling assembly here !!!!
            Object[] args = new Object[] { delegate_, args_, Assembly.GetCallingAssembly() };
            object returnObj = null;

            try
            {
                // The three arguments bind positionally to the static DynamicInvoke method; an
                // exception inside it arrives as TargetInvocationException and is rethrown as
                // LoaderException carrying the real cause.
                returnObj = dllSyncObj.InvokeMember("DynamicInvoke", BindingFlags.InvokeMethod | BindingFlags.Static | BindingFlags.Public, null, null, args);
            }
            catch (TargetInvocationException e)
            {
                throw new LoaderException(e.InnerException);
            }
            return returnObj;
        }

        public static ICollection GetAssemblies()
        {
            LoadDllSynchronizer();

            Object[] args = new Object[] { };

            try
            {
                // The as cast yields null rather than throwing when the result is not a
                // collection.
                return dllSyncObj.InvokeMember("GetAssemblies", BindingFlags.InvokeMethod | BindingFlags.Static | BindingFlags.Public, null, null, args) as ICollection;
            }
            catch (TargetInvocationException e)
            {
                Trace.WriteLine("TargetInvocationException :");
                Trace.WriteLine(e.InnerException.Message);
                Trace.WriteLine(e.InnerException.StackTrace);
                throw e.InnerException;
            }
            catch (System.Exception e)
            {
                // Other failures, such as a missing member, are logged and reported as a null
                // result; load errors from LoadDllSynchronizer happen before the try and still
                // propagate.
                Trace.WriteLine(e.Message);
                Trace.WriteLine(e.StackTrace);
                return null;
            }
        }

        public static String GetDllFullName(String assemblyName)
        {
            LoadDllSynchronizer();

            object[] args = new object[] { assemblyName };

            try
            {
                // The cast sits inside the try, so a non-string result is logged by the general
                // handler and then rethrown.
                return (String)dllSyncObj.InvokeMember("GetDllFullName", BindingFlags.InvokeMethod | BindingFlags.Static | BindingFlags.Public, null, null, args);
            }
            catch (TargetInvocationException e)
            {
                Trace.WriteLine("TargetInvocationException :");
                Trace.WriteLine(e.InnerException.Message);
                Trace.WriteLine(e.InnerException.StackTrace);
                throw e.InnerException;
            }
            catch (System.Exception e)
            {
                Trace.WriteLine(e.Message);
                Trace.WriteLine(e.StackTrace);
                throw;
            }
        }

        public static int Run(string[] args)
        {
            LoadDllSynchronizer();

            Type type = null;
            try
            {
                StackTrace stackTrace = new StackTrace();
                // Frame 0 is this method, so frame 1 is the method that called Run; its declaring
                // type is passed on to the loader.
                StackFrame stackFrame = stackTrace.GetFrame(1);
                MethodBase method = stackFrame.GetMethod();
                type = method.DeclaringType;
            }
            catch (System.Security.SecurityException e)
            {
                // Without permission to walk the stack, the call continues and passes a null type.
                Trace.WriteLine("Warning: " + e.Message);
            }

            object[] loaderArgs = { args, Assembly.GetCallingAssembly(), type };

            try
            {
                return (int)dllSyncObj.InvokeMember("Run", BindingFlags.InvokeMethod | BindingFlags.Static | BindingFlags.Public, null, null, loaderArgs);
            }
            catch (TargetInvocationException e)
            {
                throw new LoaderException(e.InnerException);
            }
        }

        public static void LoadDllSynchronizer()
        {
            lock (loadingLocker)
            {
                // After a successful load this returns at once; because the check runs under the
                // lock, late callers wait for a load that is still in progress.
                if (assemblyImpl != null)
                    return;

                Trace.WriteLine("Dynamic Invoker : " + Assembly.GetExecutingAssembly().CodeBase);

                String PrireFenLocation = Environment.GetEnvironmentVariable("PrireFenLocation");
                // Loading cannot proceed without this root folder, and nothing is cached, so later
                // calls check the variable again.
                if (PrireFenLocation == null)
                    throw new Exception("Dynamic Invoker : Couldn't find PrireFenLocation environment variable");

                if (dllSynchronizer == null)
                {
                    string metadataFile = PrireFenLocation + "\\PrireFen\\DllSynchronizer\\metadata.xml";
                    XmlDocument metadata = new XmlDocument();
                    metadata.Load(metadataFile);
                    // Selects the latestversion text of the release whose linkversion equals
                    // linkVersion. For example, linkversion 0_9 with latestversion 0_9_3
                    // yields "0_9_3", which becomes the folder name below.
                    XmlNode latestVersion = metadata.SelectSingleNode("/DllMetadata/releases/release[linkversion/text()='" + linkVersion + "']/latestversion/text()");
                    if (latestVersion == null)
                    {
                        Trace.WriteLine("Error: release " + linkVersion + " could not be found in " + metadataFile);
                        throw new System.ApplicationException(
                            string.Format("Could not load DllSynchronizer assembly, release {0} could not be found in {1}",
                            linkVersion, PrireFenLocation + "\\PrireFen\\DllSynchronizer\\")
                        );
                    }
                    try
                    {
                        // Builds the path
                        // %PrireFenLocation%\PrireFen\DllSynchronizer\<latestversion>\PrireFen.DllSynchronizer.dll.
                        // LoadFrom loads the assembly from that exact file.
                        assemblyImpl = Assembly.LoadFrom(PrireFenLocation + "\\PrireFen\\DllSynchronizer\\" + latestVersion.InnerText + "\\PrireFen.DllSynchronizer.dll");
                        if (assemblyImpl == null)
                        {
                            Trace.WriteLine("Error: cannot load assembly {0}", dllSynchronizer);
                            throw new System.ApplicationException(string.Format("cannot load assembly {0}", dllSynchronizer));
                        }

                        // Passing true for throwOnError turns a missing type into a
                        // TypeLoadException, which the general handler below catches.
                        dllSyncObj = assemblyImpl.GetType("PrireFen.DllSynchronizer.DllSynchronizer", true, false);
                        // Registers the resolve handler once per successful load, before
                        // assemblyImpl stays non-null for later calls.
                        dllSyncObj.InvokeMember("SetupDllResolveEventHandler", System.Reflection.BindingFlags.InvokeMethod | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static, null, null, null);
                    }
                    catch (TargetInvocationException e)
                    {
                        Trace.WriteLine("TargetInvocationException :");
                        Trace.WriteLine(e.InnerException.Message);
                        Trace.WriteLine(e.InnerException.StackTrace);
                        // Clearing the flag makes the next call retry the whole load, instead of
                        // returning early with dllSyncObj unset or unprepared.
                        assemblyImpl = null;
                        throw;
                    }
                    catch (System.Exception e)
                    {
                        Trace.WriteLine(e.Message);
                        Trace.WriteLine(e.StackTrace);
                        assemblyImpl = null;
                        throw;
                    }
                }
            }
        }
	}

    /// <summary>
    /// Has no members, so only its presence on a method carries meaning, and AllowMultiple=false
    /// permits one instance per method.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple=false)]
	public class RunAttribute : System.Attribute
	{
		public RunAttribute()
		{
		}
	}

}
