/*
 * Loads assemblies by file name, caches them for the life of the process, and reads types, enum
 * field values and embedded resource streams (including XML documents) from them. The name-based
 * lookups all go through GetAssemblyByName. It first treats the name as a path. If that file is
 * not found and the name ends in .exe or .dll, it falls back to a path from
 * DynamicInvoker.GetDllFullName, or to a match among the assemblies already loaded in the
 * AppDomain. Cache reads and writes happen under a lock on the shared Hashtable.
 */
using System;
using System.Reflection;
using System.Xml;
using System.IO;
using System.Collections;

using PrireFen.DynamicInvoker;


namespace PrireFen.Tools.Helper {
    public class ReflectHelper {
        public static readonly string ASSEMBLY_EXE_EXTENSION = ".exe";
        public static readonly string ASSEMBLY_DLL_EXTENSION = ".dll";

        private ReflectHelper() {
        }

        /// <summary>
        /// Keyed by the exact string passed in, so "Foo.dll" and "foo.dll" are cached as separate
        /// entries.
        /// </summary>
        private static Hashtable m_asmList = new Hashtable();
        private static string[] m_arsDotNetFileExtensions = { 
            ASSEMBLY_EXE_EXTENSION, ASSEMBLY_DLL_EXTENSION
        };

        /// <summary>
        /// Search for an Assembly if cannot find use the directory path in web.config to search
        /// </summary>
        /// <param name="asmName_"></param>
        public static Assembly GetAssemblyByName(string asmName_) {
            // The whole load runs inside the lock, so two threads asking for the same new name
            // cannot both reach Add, which would throw on the duplicate key.
            lock (m_asmList) {
                // the assembly reference is in the hash list
                if (m_asmList.Contains(asmName_)) {
                    return (Assembly)m_asmList[asmName_];
                }

                // assembly reference is not in the hash list
                // load it
                Assembly asm = null;

                try {
                    // GetAssemblyName treats the argument as a file path. Other failures, such as
                    // a file that is not an assembly, are not caught here.
                    AssemblyName asmName = AssemblyName.GetAssemblyName(asmName_);
                    asm = AppDomain.CurrentDomain.Load(asmName);
                } catch (FileNotFoundException ex) {
                    // Try the support for web.config appsettings key = "AssemblyLocation"
                    string strAssemblyName = null;

                    foreach (string strDotNetFileExt in m_arsDotNetFileExtensions) {
                        if (asmName_.ToLower().EndsWith(strDotNetFileExt)) {
                            // The match is on the lowercased name, so "Report.DLL" becomes
                            // "Report".
                            strAssemblyName = asmName_.Substring(0, asmName_.Length - strDotNetFileExt.Length);
                            break;
                        }
                    }

                    if (strAssemblyName != null) {
                        // Try the support for web.config appsettings key = "AssemblyLocation"
                        string dllFullName = null;
                        try {
                            dllFullName = DynamicInvoker.DynamicInvoker.GetDllFullName(strAssemblyName);

                            if (dllFullName != null) {
                                AssemblyName asmName = AssemblyName.GetAssemblyName(dllFullName);
                                asm = AppDomain.CurrentDomain.Load(asmName);
                            } else {
                                Assembly[] arsAssembly = AppDomain.CurrentDomain.GetAssemblies();

                                foreach (Assembly anAsm in arsAssembly) {
                                    string strFileName = anAsm.GetName().CodeBase;
                                    // A dynamic or in-memory assembly has no CodeBase and no file.
                                    if (strFileName == null) continue;
                                    strFileName = strFileName.Substring(strFileName.LastIndexOf('/') + 1);

                                    if (string.Compare(strFileName, asmName_, true) == 0) {
                                        asm = anAsm;
                                        break;
                                    }
                                }
                            }
                        } catch (NullReferenceException nullRef) {
                            // A null reference during the fallback lookup is reported as a missing
                            // file under the stripped name.
                            throw new System.IO.FileNotFoundException("AssemblyResolver cannot find the assembly with the specified path", strAssemblyName, nullRef);
                        } catch (Exception) {
                            // Any other failure retries with a path built from the directory part
                            // of dllFullName plus the stripped name and ".dll". For example,
                            // "C:\lib\Report.exe" with request "Report.exe" gives
                            // "C:\lib\Report.dll".
                            var strAssemblyPath = dllFullName.Substring(0, dllFullName.LastIndexOfAny(new char[] {'/', '\\'}) + 1) + strAssemblyName + ".dll";

                            var asmName = AssemblyName.GetAssemblyName(strAssemblyPath);
                            asm = AppDomain.CurrentDomain.Load(asmName);
                        }

                        // Reached when no loaded assembly's file name matched.
                        if (asm == null) {
                            throw new System.IO.FileNotFoundException("Unable to find the assembly with the specified path", strAssemblyName);
                        }
                    } else {
                        // Names without .exe or .dll get no fallback, and the original not-found
                        // exception goes to the caller.
                        throw ex;
                    }
                }

                // Only successful loads are cached. A failed name throws before this point and is
                // searched again in full on the next call.
                m_asmList.Add(asmName_, asm);

                return asm;
            }
        }

        public static Type GetTypeFromAssembly(string asmName_, string typeName_) {
            Assembly asm = GetAssemblyByName(asmName_);
            // Assembly.GetType returns null when the type is not in the assembly.
            return asm.GetType(typeName_);
        }

        public static XmlDocument GetXmlDocumentFromAssembly(string asmName_, string docName_) {
            Stream st = GetStreamFromAssembly(asmName_, docName_);

            try {
                XmlDocument doc = new XmlDocument();
                // With no resolver, Load does not fetch external DTDs or entities.
                doc.XmlResolver = null;
                doc.Load(st);
                return doc;
            }
            finally {
                // The stream is closed whether or not parsing succeeds.
                st.Close();
            }
        }

        public static object GetEnumValue(string asmName_, string typeName_, string enumName_) {
            Type objType = GetTypeFromAssembly(asmName_, typeName_);
            // The type needs a public parameterless constructor. GetField matches public fields by
            // exact name and returns null otherwise.
            object objDummy = Activator.CreateInstance(objType);
            FieldInfo fieldInfo = objType.GetField(enumName_);
            return fieldInfo.GetValue(objDummy);
        }

        public static Stream GetStreamFromAssembly(string asmName_, string fileName_) {
            Assembly asm = GetAssemblyByName(asmName_);
            return GetStreamFromAssembly(asm, fileName_);
        }

        public static Stream GetStreamFromAssembly(Assembly asm_, string fileName_) {
            // Takes the full manifest resource name and returns null when there is no such
            // resource.
            return asm_.GetManifestResourceStream(fileName_);
        }

        // remove the assembly exe/dll file extension
        private static string RemoveAssemblyFileExtension(string assemblyName_) {
            // Same stripping as the fallback in GetAssemblyByName, with .exe checked first.
            if (assemblyName_.ToLower().EndsWith(ASSEMBLY_EXE_EXTENSION)) {
                return assemblyName_.Substring(0, assemblyName_.Length - ASSEMBLY_EXE_EXTENSION.Length);
            } else if (assemblyName_.ToLower().EndsWith(ASSEMBLY_DLL_EXTENSION)) {
                return assemblyName_.Substring(0, assemblyName_.Length - ASSEMBLY_DLL_EXTENSION.Length);
            } else {
                return assemblyName_;
            }				
        }
    }
}
