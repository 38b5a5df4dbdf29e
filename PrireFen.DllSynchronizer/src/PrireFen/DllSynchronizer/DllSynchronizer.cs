/*
 * Resolves assemblies the runtime cannot find by reading a metadata.xml file under the directory
 * named by the PrireFenLocation environment variable. It picks the latest build listed for the
 * requested major and minor version and loads that file. SetupDllResolveEventHandler must run
 * before such an assembly is needed, so that the runtime calls OnAssemblyResolve.
 * OnAssemblyResolve parses the requested name and calls AutoUpgradeDllByName, which records the
 * chosen path in a shared static table. The handler loads the file only if FileOrUrlExist finds
 * it. Run separately finds one static method marked with a RunAttribute and invokes it with the
 * command-line arguments.
 */
using System;
using System.Threading;
using System.Reflection;
using System.Xml;
using System.Net;
using System.IO;
using System.Collections;

namespace PrireFen.DllSynchronizer
{
    /// <summary>
    /// DLL Auto-Update implementation.
    /// </summary>
    public class DllSynchronizer
    {
        public DllSynchronizer()
        {
        }

        /// <summary>
        /// Scans only the static methods, public and non-public, of the given types, and returns
        /// the single one carrying the run attribute, or null when none does or the array is null.
        /// A second match anywhere in the array throws, so the attribute must be unique across
        /// every type passed in.
        /// </summary>
        protected static MethodInfo GetRunMethod(Type[] typesToConsider_)
        {
            System.Reflection.MethodInfo runMethod_ = null;

            if ( typesToConsider_ != null)
            {
                foreach (System.Type type_ in typesToConsider_)
                {
                    System.Reflection.MethodInfo[] methods_ = type_.GetMethods(
                        System.Reflection.BindingFlags.Public |
                        System.Reflection.BindingFlags.NonPublic |
                        System.Reflection.BindingFlags.Static);

                    foreach (System.Reflection.MethodInfo method_ in methods_)
                    {
                        object[] attributes_ =
                            method_.GetCustomAttributes(false);
                        foreach (object customAttribute_ in attributes_)
                        {
                            // The attribute is matched by its full type name as a string rather
                            // than by type identity, so any attribute class with exactly this name
                            // counts, whichever assembly defines it.
                            if (customAttribute_.GetType().FullName ==
                                "PrireFen.DynamicInvoker.RunAttribute")
                            {
                                if (runMethod_ == null)
                                {
                                    runMethod_ = method_;
                                }
                                else
                                {
                                    throw new System.ApplicationException(
                                        "Error: more than one method has [Main] attribute");
                                }
                            }
                        }
                    }
                }
            }
            return runMethod_;
        }
        public static void SetupDllResolveEventHandler()
        {
            //Lock the current AppDomain so that only one thread can add our event handler
			lock (AppDomain.CurrentDomain)
			{
				// The null check sits inside the lock, so concurrent or repeated callers add the
				// handler only once and OnAssemblyResolve is not raised twice per failed load.
				if (dllResolveEventHandler == null)
				{
                    //Create our handler delegate
                    dllResolveEventHandler = new ResolveEventHandler(OnAssemblyResolve);

                    //Tell the CLR about our event handler
                    AppDomain.CurrentDomain.AssemblyResolve += dllResolveEventHandler;
                }
            }
        }
        /// <summary>
        /// Get Dll full name 
        /// </summary>
        public static string GetDllFullName(string assemblyName_)
        {
            // Returns the path recorded by AutoUpgradeDllByName: an empty string if that lookup
            // failed, or null if the name was never resolved.
            string full_file_url_ = location_dll_table[assemblyName_] as string;
            
            if (full_file_url_ != null && FileOrUrlExist(full_file_url_))
                return full_file_url_;
            else
                return full_file_url_;
        }
        /// <summary>
        /// Calls the delegate with its arguments and returns its result.
        /// </summary>
        public static object DynamicInvoke(Delegate delegate_, object[] args_, System.Reflection.Assembly callingAssembly_)
        {
            return delegate_.DynamicInvoke(args_);
        }
        /// <summary>
        /// Names of the assemblies the loader has resolved to a file; a lookup that failed is
        /// kept in the table with an empty path and is not listed.
        /// </summary>
        public static ICollection GetAssemblies()
        {
            ArrayList names_ = new ArrayList();
            // Enumerating a synchronized Hashtable is not itself thread-safe, so the SyncRoot is
            // held to keep OnAssemblyResolve from writing entries during the loop.
            lock (location_dll_table.SyncRoot)
            {
                foreach (DictionaryEntry entry_ in location_dll_table)
                {
                    // Every value is written by AutoUpgradeDllByName as a string, and an empty
                    // string marks a failed metadata lookup.
                    if (((string)entry_.Value).Length > 0)
                        names_.Add(entry_.Key);
                }
            }
            return names_;
        }
        /// <summary>
        /// Runs the method with RunAttribute.
        /// </summary>
        public static int Run(string[] args_, System.Reflection.Assembly callingAssembly_, System.Type appMainClass_)
        {
            int returnValue = 0;
            try
            {
                System.Reflection.MethodInfo runMethod_ = null;

                //Uses RunAttribute if specified.
                if (appMainClass_ != null)
                {
                    // The class given by the caller is searched first, so a marked method there
                    // wins without the whole assembly being scanned, and duplicates elsewhere are
                    // not seen.
                    runMethod_ = GetRunMethod(new Type[]{appMainClass_});
                }

                //Searches the entire assembly for [Run] if could not find 
                //in specified class.
                if (runMethod_ == null)
                {
                    // Reached whenever the class search found nothing, so callingAssembly_ must be
                    // non-null in that case.
                    runMethod_ = GetRunMethod(callingAssembly_.GetTypes());
                }

                // If no marked method exists anywhere, nothing is invoked and Run returns 0.
                if (runMethod_ != null)
                {
                    //must be static
                    if (runMethod_.IsStatic)
                    {
                        //has parameters?
                        System.Reflection.ParameterInfo[] runMethodParameters_ =
                            runMethod_.GetParameters();
                        object[] parameters_ = null;
                        if (runMethodParameters_ != null &&
                            runMethodParameters_.Length > 0)
                        {
                            // Any parameter list makes the whole args_ array the single argument,
                            // so the marked method is expected to take one string[] parameter.
                            parameters_ = new object[] {args_};
                        }

                        //determine return type
                        if (runMethod_.ReturnType == typeof(int))
                        {
                            // Only an int return type is passed back to the caller; any other
                            // return value is discarded and Run returns 0.
                            returnValue = (int)
                                runMethod_.Invoke(null, parameters_);
                        }
                        else
                        {
                            //void
                            runMethod_.Invoke(null, parameters_);
                        }
                    }
                    else
                    {
                        throw new System.ApplicationException(
                            "Error: method with [Run] attribute must be static");
                    }
                }
            }
            catch (System.Reflection.TargetInvocationException e)
            {
                // Rewraps the reflection wrapper with the marked method's own exception as
                // InnerException, so callers see the original failure one level down.
                throw new System.Reflection.TargetInvocationException("AppMain [MSDEMain] method generated unhandled exception.", e.InnerException);
            }
            return returnValue;
        }

        /// <summary>
        /// Returns the recorded path if the name is in the table, otherwise a directory path built
        /// from the dotted name. For example, with prireFenLocation "R" and name "Foo.Bar", the
        /// result is "R\Foo\Bar". The version argument plays no part.
        /// </summary>
        protected static string GetAssemblyFullName(string name, string version)
        {
            string full_url_ = location_dll_table[name] as string;
            //create full url
            if (full_url_ == null)
            {
                //The way how framework use assembly makes it impossible to bring up full urls 
                //or remote assemblies

                //Everithing relies on getting available dll chunks -
                //subsequently removing dots from full urls.

                //Here we getting available dll chunks from file system or http

                char[] name_tokens_ = new char[1] { '.' };   
                string[] chunks_ = name.Split(name_tokens_);
                full_url_ = prireFenLocation;
                foreach(string chunk_ in chunks_)
                    full_url_ = full_url_  + "\\" + chunk_;
            }
            return full_url_;
        }
        
        /// <summary>
        /// Runs on each failed load: it parses the name, always calls AutoUpgradeDllByName even for
        /// names already in the table, and loads the resulting path. Returning null tells the
        /// runtime this handler could not supply the assembly.
        /// </summary>
        protected static Assembly OnAssemblyResolve (Object sender, System.ResolveEventArgs args)
        {
            string assemblyName_ = "";
            string majorVersion_ = "";
            string minorVersion_ = "";

            //Get name of the assembly that  wasn't resolved
            int separator_ = args.Name.IndexOf (",");
            if (separator_ != -1)
            {
                assemblyName_ =
                    args.Name.Substring (0, separator_);
                string version_and_culture_ = args.Name.Substring (args.Name.IndexOf ("Version=") + "Version=".Length);
                string[] splitted_by_dot_ = version_and_culture_.Split('.');
                majorVersion_ = splitted_by_dot_[0];
                minorVersion_ = splitted_by_dot_[1];
            }

            //Auto - upgrade
            string assembly_full_name_ =
                AutoUpgradeDllByName(assemblyName_, majorVersion_, minorVersion_);

            Assembly assembly_ = null;
            // A failed metadata lookup yields an empty path, for which File.Exists is false, so
            // the handler returns null.
            if (FileOrUrlExist(assembly_full_name_))
            {
                //Try to load the assembly from the storage
                try
                {
                    assembly_ = Assembly.LoadFrom (assembly_full_name_);
                }
                catch (System.Exception ex_)
                {
                    throw ex_;
                }
            }
            else
            {
                //Not in the storage: null lets the runtime go on with its own fallbacks
                return null;
            }

            return assembly_;
        }
        /// <summary>
        /// Builds the path of the newest build for a link version and stores it in the shared table
        /// under dllName, overwriting any earlier entry. For example, with location "R", name
        /// "Foo.Bar" and version 2 and 1, it reads "R\Foo\Bar\metadata.xml" and takes the
        /// latestversion of the release whose linkversion is "2_1". If that value is "2.1.5", the
        /// result is "R\Foo\Bar\2.1.5\Foo.Bar.dll".
        /// </summary>
        protected static string AutoUpgradeDllByName(string dllName, string majorVersion, string minorVersion)
        {
            
            XmlDocument xmlDoc = new XmlDocument();
            
            string fullUrl = "";

            try
            {
                XmlReaderSettings settings = new XmlReaderSettings();
                settings.DtdProcessing = DtdProcessing.Ignore;
                // DtdProcessing.Ignore makes the reader skip any DOCTYPE declaration instead of
                // processing it.
                using (XmlReader reader = XmlReader.Create(prireFenLocation + "\\" + dllName.Replace(".", "\\") + "\\metadata.xml", settings))
                {
                    xmlDoc.Load(reader);
                }
                XmlNode nodeToAccess = xmlDoc.SelectSingleNode(
                    "/DllMetadata/releases/release[linkversion/text  ()='" +
                    majorVersion + "_" + minorVersion + "']/latestversion/text ()");

                fullUrl = prireFenLocation + "\\" + dllName.Replace(".","\\") + "\\" + nodeToAccess.InnerText + "\\" + dllName + ".dll";

            }
            catch (WebException)
            {}
            catch (IOException)
            {}

            // On a WebException or IOException, fullUrl is still empty here, so the table records
            // the name with an empty path, which GetAssemblies leaves out.
            location_dll_table[dllName] = fullUrl;

            return fullUrl;
        }
        protected static void ParseAssemblyName (ResolveEventArgs args_, out string assemblyName_, out string version_, out string culture_)
        {
            string name_ = "";
            string version_string_ = "";
            string culture_string_ = "neutral";
            // Splits a requested assembly name into simple name, "major.minor" version and
            // culture. The culture defaults to "neutral" and stays so when Culture is the last
            // field, since only text ending at a following comma is taken. A name without a comma
            // is returned whole, with an empty version.
            int separator_ = args_.Name.IndexOf (",");
            if (separator_ != -1)
            {
                name_ =
                    args_.Name.Substring (0, separator_);
                version_string_ = args_.Name.Substring (args_.Name.IndexOf ("Version=") + "Version=".Length);
                int position_of_culture_ =
                    args_.Name.IndexOf ("Culture=");
                if (position_of_culture_ != -1 && args_.Name.Length >
                    args_.Name.IndexOf ("Culture=")+"Culture=".Length)
                {
                    // "Culture=neutral, PublicKeyToken=null" becomes "neutral,
                    // PublicKeyToken=null", and the text before the next comma, "neutral", is
                    // kept.
                    string culture_cut_off_ = args_.Name.Substring (args_.Name.IndexOf ("Culture=") + "Culture=".Length);
                    separator_ = culture_cut_off_.IndexOf (",");
                    if (separator_ !=-1)
                        culture_string_ = culture_cut_off_.Substring (0,separator_);
                }

                //Prepare version
                char[] separator = { '.' };
                string [] ver = version_string_.Split (separator,3);
                string major_version_ = ver [0];
                string minor_version_ = ver [1];
                version_string_ = major_version_ + "." + minor_version_;
            }
            else
                name_ = args_.Name;

            assemblyName_ = name_;
            version_ = version_string_;
            culture_ = culture_string_;
        }
        /// <summary>
        /// Text without "://" is treated as a local path and checked with File.Exists. Otherwise an
        /// HTTP request is sent, and only a 200 OK response counts as existing.
        /// </summary>
        protected static bool FileOrUrlExist (string url_)
        {
            //Is relative url?
            if (url_.IndexOf("://") == -1 || url_.StartsWith("file://"))
            {
                //Look for local file
                if (System.IO.File.Exists (url_))
                    return true;
            }
            else
            {
                //Try to connect to the url to see if the file exists...
                try
                {
                    // WebRequest.Create returns a non-HTTP request type for other schemes, so the
                    // as-cast gives null and the method returns false.
                    HttpWebRequest client_request = (System.Net.WebRequest.Create(url_) as System.Net.HttpWebRequest);
                    if (client_request != null)
                    {
                        using (HttpWebResponse response = (client_request.GetResponse() as System.Net.HttpWebResponse))
                        {
                            if (response != null && response.StatusCode == HttpStatusCode.OK)
                            {
                                return true;
                            }
                        }
                    }
                }
                catch (WebException e)
                {
                    // Connection failures and error status codes surface as WebException from
                    // GetResponse and are rethrown as a plain Exception naming the URL.
                    throw new Exception("Cannot connect " + url_ + " - " + e.Message);
                }
            }
            return false;
        }
        /// <summary>
        /// Maps a simple assembly name to the resolved file path, or to an empty string after a
        /// failed lookup. It is shared by all threads through the synchronized wrapper.
        /// </summary>
        protected static Hashtable location_dll_table = Hashtable.Synchronized(new Hashtable());
        protected static ResolveEventHandler dllResolveEventHandler = null;
        /// <summary>
        /// Read once when the class is initialized; if the variable is unset this is null, which
        /// string concatenation treats as empty, so built paths then start with a backslash.
        /// </summary>
        protected static string prireFenLocation = Environment.GetEnvironmentVariable("PrireFenLocation");
    }
}
