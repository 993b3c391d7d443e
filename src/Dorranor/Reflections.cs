/*
 * Resolves assemblies, types and members by name at run time, calls methods or property getters on
 * them, and lists public methods for searching. The Invoke overloads share one path: FindType,
 * which falls back on FindAssembly's chain of locations, then FindMethodOrProperty, then
 * MakeInstance when no instance is given, then the MethodInfo call. Member lookup matches argument
 * types exactly, treats null arguments as wildcards, and throws when more than one member matches.
 * Search and MethodMembers walk InterestedAssemblies and fill a methods table with one row per
 * member, each carrying a checksum of its signature. WriteTextFields and ReadTextFields turn
 * public simple-valued fields into name:value text and back through SimpleEncoding.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace Dorranor
{
    /// <summary>
    /// Static helpers with no fields and no shared state; every lookup is redone on each call and
    /// nothing is cached.
    /// </summary>
    public class Reflections
    {
        public static object Invoke(string assemblyName, string typeName, string methodName)
        {
            // The shorter overloads pass a null instance, so an object is built for instance
            // members. They also pass null parameters, which match only members that take no
            // parameters.
            return Invoke(null, assemblyName, typeName, methodName, null, null);
        }

        public static object Invoke(string assemblyName, string typeName, string methodName, object[] parameters)
        {
            return Invoke(null, assemblyName, typeName, methodName, parameters, null);
        }

        public static object Invoke(string assemblyName, string typeName, string methodName, object[] parameters, object[] constructorArguments)
        {
            return Invoke(null, assemblyName, typeName, methodName, parameters, constructorArguments);
        }

        public static object Invoke(object instance, string assemblyName, string typeName, string methodName)
        {
            return Invoke(instance, assemblyName, typeName, methodName, null, null);
        }

        public static object Invoke(object instance, string assemblyName, string typeName, string methodName, object[] parameters)
        {
            return Invoke(instance, assemblyName, typeName, methodName, parameters, null);
        }

        public static object Invoke(object instance, string assemblyName, string typeName, string methodName, object[] parameters, object[] constructorArguments)
        {
            // Resolution runs before the instance is looked at, so a supplied instance still needs
            // an assemblyName and typeName that resolve. The member is looked up on that named
            // type, not on instance.GetType().
            Type type = FindType(assemblyName, typeName);

            MethodInfo methodInfo = FindMethodOrProperty(type, methodName, parameters);

            // For a static member MakeInstance returns null, which MethodInfo.Invoke accepts as
            // the target.
            if (instance == null)
            {
                instance = MakeInstance(type, methodInfo, constructorArguments);
            }

            return Invoke(instance, methodInfo, parameters);
        }

        public static object Invoke(object instance, MethodInfo methodInfo, object[] parameters)
        {
            try
            {
                // The parameters array is passed through unchanged; a null array is only accepted
                // by MethodInfo.Invoke for members with no parameters.
                return methodInfo.Invoke(instance, parameters);
            }
            catch (TargetInvocationException tie)
            {
                // Reflection wraps whatever the target throws, and unwrapping it lets callers
                // catch the target's own exception type.
                if (tie.InnerException != null)
                    throw tie.InnerException;
                else
                    throw tie;
            }
        }

        /// <summary>
        /// The runtime's own resolution is tried first. An assembly-qualified typeName, or a type
        /// already visible by name, skips the assembly search and assemblyName is never read.
        /// </summary>
        public static Type FindType(string assemblyName, string typeName)
        {
            // Lookup using just type name, which may be Assembly qualified
            Type type = Type.GetType(typeName, false, false);
            if (type != null)
                return type;

            // Only reached when the name alone fails. A null from FindAssembly, meaning every
            // location missed, becomes the "Assembly not found" error.
            Assembly assembly = FindAssembly(assemblyName);
            if (assembly == null)
                throw new ApplicationException("Reflections; FindType, Assembly not found:\t" + assemblyName);

            // With throwOnError true a missing type throws; the wrapper adds the assembly location
            // and type name and keeps the original as the inner exception.
            try
            {
                // Get type from assembly
                return assembly.GetType(typeName, true, false);
            }
            catch (Exception e)
            {
                throw new ApplicationException("Reflections; FindType, Type not found:\t" + assembly.Location + "\t" + typeName, e);
            }
        }

        /// <summary>
        /// Tries these sources in order and stops at the first hit. They are an explicit .dll path,
        /// assemblies already loaded in this AppDomain, files beside or references of the calling,
        /// entry and executing assemblies, the configured application directory, a sibling of the
        /// Dorranor-Process directory, and the current directory. Returns null if all of them miss.
        /// </summary>
        public static Assembly FindAssembly(string assemblyName)
        {
            Assembly assembly = null;
            string matchedBy = "";

            //
            // Full path
            //
            if (assemblyName.EndsWith(".dll"))
            {
                // Only a name ending in ".dll" is treated as a path. EndsWith(string) is
                // case-sensitive, so "X.DLL" falls through to the name-based searches.
                assembly = Assembly.LoadFrom(assemblyName);

                if (assembly != null)
                    matchedBy = "Full path specified";
            }

            //
            // Current AppDomain
            //
            if (assembly == null)
            {
                // Matching is on the simple name only, ignoring version, culture and key. Two
                // loaded assemblies with that name make MatchAssembly throw instead of falling
                // through.
                assembly = MatchAssembly(assemblyName, AppDomain.CurrentDomain.GetAssemblies());

                if (assembly != null)
                    matchedBy = "Current Domain";
            }

            //
            // Referenced
            //
            if (assembly == null)
            {
                // Each key doubles as the label appended to matchedBy.
                Dictionary<string, Assembly> startingAssemblies = new Dictionary<string, Assembly>();

                // GetEntryAssembly can return null, for example when the process entry point is
                // unmanaged, hence the null checks before adding.
                Assembly tryAssembly = Assembly.GetCallingAssembly();
                if (tryAssembly != null)
                    startingAssemblies.Add("CallingAssembly", tryAssembly);

                tryAssembly = Assembly.GetEntryAssembly();
                if (tryAssembly != null)
                    startingAssemblies.Add("EntryAssembly", tryAssembly);

                tryAssembly = Assembly.GetExecutingAssembly();
                if (tryAssembly != null)
                    startingAssemblies.Add("ExecutingAssembly", tryAssembly);

                // Pass 0 looks for the file beside each starting assembly and pass 1 searches
                // their reference lists. A file on disk beside any of them therefore wins over a
                // reference.
                for (int loop = 0; loop < 2; loop++)
                {
                    foreach (string message in startingAssemblies.Keys)
                    {
                        tryAssembly = startingAssemblies[message];

                        if (loop == 0)
                            assembly = LocateAssembly(assemblyName, tryAssembly);
                        else
                            assembly = MatchReferencedAssembly(assemblyName, tryAssembly);

                        if (assembly != null)
                        {
                            if (loop == 0)
                                matchedBy = "Located Assembly next to ";
                            else
                                matchedBy = "Referenced Assembly from ";

                            matchedBy += message;

                            // Setting loop to 2 together with break leaves both the foreach and
                            // the enclosing for loop.
                            loop = 2;
                            break;
                        }
                    }
                }
            }

            //
            // Dorranor Applications
            //
            if (assembly == null)
            {
                // A null directory skips to the next source; otherwise the candidate file is
                // directory/assemblyName.dll.
                string directory = Config.ApplicationDirectory(assemblyName, true);  // Don't throw

                if (directory != null)
                {
                    string file = Path.Combine(directory, assemblyName + ".dll");

                    if (File.Exists(file))
                    {
                        assembly = Assembly.LoadFrom(file);
                    }
                    if (assembly != null)
                        matchedBy = "Dorranor Application";
                }
            }

            if (assembly == null)
            {
                // Looks for a folder next to the Dorranor-Process directory that is named after
                // the assembly. For example, if that directory is Apps/Dorranor-Process and the
                // name is Widget, the file tried is Apps/Widget/Widget.dll.
                string startup = Config.ApplicationDirectory("Dorranor-Process", true);

                if (startup != null)
                {
                    string startupParent = Path.GetDirectoryName(startup);
                    string programDirectory = Path.Combine(startupParent, assemblyName);

                    if (Directory.Exists(programDirectory))
                    {
                        string path = Path.Combine(programDirectory, assemblyName + ".dll");

                        if (File.Exists(path))
                            assembly = Assembly.LoadFrom(path);

                        if (assembly != null)
                            matchedBy = "Program Files";
                    }
                }
            }

            //
            // Current Directory
            //
            if (assembly == null)
            {
                // GetFullPath resolves against the process's current working directory, which need
                // not be the application's directory.
                string path = Path.GetFullPath(assemblyName + ".dll");

                if (File.Exists(path))
                    assembly = Assembly.LoadFrom(path);

                if (assembly != null)
                    matchedBy = "Current Directory";
            }

            string hack = "";

            //
            // Found
            //
            if (assembly != null)
            {
                if (assembly.Location != null)
                    hack = assembly.Location;
            }

            // Can be null; FindType turns null into an exception, but other callers must check for
            // it.
            return assembly;
        }

        /// <summary>
        /// Exact, case-sensitive comparison of simple names. A second match throws instead of
        /// returning either assembly.
        /// </summary>
        private static Assembly MatchAssembly(string assemblyName, Assembly[] assemblies) 
        {
            Assembly match = null;

            foreach (Assembly assembly in assemblies)
            {
                AssemblyName name = assembly.GetName();

                if (name.Name == assemblyName)
                {
                    if (match == null)
                        match = assembly;
                    else
                        // Multiple matches, shouldn't happen
                        throw new ApplicationException("Reflections; MatchAssembly Finding Type, Multiple Assembly Name matched:\t" + assemblyName);
                }
            }

            return match;
        }

        /// <summary>
        /// Only the direct references recorded in the assembly's metadata are searched, not their
        /// own references. Assembly.Load receives the full AssemblyName, so the referenced version
        /// is the one requested.
        /// </summary>
        private static Assembly MatchReferencedAssembly(string assemblyName, Assembly assembly)
        {

            Assembly match = null;

            foreach (AssemblyName name in assembly.GetReferencedAssemblies())
            {
                if (name.Name == assemblyName)
                {

                    if (match == null)
                    {
                        match = Assembly.Load(name);
                        if (match == null)
                            throw new ApplicationException("Reflections; MatchReferencedAssembly, Assembly Load failed:\t" + assembly.FullName + "\t" + name.Name + "\t" + assemblyName);
                    }
                    else
                        // Multiple matches, shouldn't happen
                        throw new ApplicationException("Reflections; MatchReferencedAssembly, Multiple Assembly matched:\t" + assemblyName);
                }
            }

            return match;
        }

        private static Assembly LocateAssembly(string assemblyName, Assembly adjacentAssembly)
        {
            // Location is the path the assembly was loaded from; the candidate is that directory
            // plus assemblyName.dll.
            string path = Path.Combine(Path.GetDirectoryName(adjacentAssembly.Location), assemblyName + ".dll");
            if (File.Exists(path))
                return Assembly.LoadFrom(path);

            return null;
        }


        public static object MakeInstance(string assemblyName, string typeName)
        {
            return MakeInstance(assemblyName, typeName, null);
        }

        public static object MakeInstance(string assemblyName, string typeName, object[] constructorArguments)
        {
            // The runtime types of constructorArguments choose the constructor exactly. A null
            // element matches any parameter type, and a null array means the parameterless
            // constructor.
            ConstructorInfo constructorInfo = FindConstructor(FindType(assemblyName, typeName), constructorArguments);
            if (constructorInfo == null)
                throw new ApplicationException("Reflections; MakeInstance, Constructor not found:\t" + assemblyName + "\t" + typeName);

            return constructorInfo.Invoke(constructorArguments);
        }

        /// <summary>
        /// Builds the target for Invoke: a new object for instance members and null for static
        /// ones. For static ones, constructor arguments are refused because no constructor is run.
        /// </summary>
        public static object MakeInstance(Type type, MethodInfo methodInfo, object[] constructorArguments)
        {
            object instance = null;

            if (!methodInfo.IsStatic)
            {
                ConstructorInfo constructorInfo = FindConstructor(type, constructorArguments);
                if (constructorInfo == null)
                    throw new ApplicationException("Reflections; MakeInstance, Constructor not found:\t" + type.Assembly.FullName + "\t" + type.Name);

                instance = constructorInfo.Invoke(constructorArguments);
            }
            else
            {
                if (constructorArguments != null && constructorArguments.Length > 0)
                    throw new ApplicationException("Reflections; MakeInstance, Constructor Arguments not permitted with Static Method or Property:\t" + type.Assembly.FullName + "\t" + type.Name);
            }

            return instance;
        }

        public static MethodInfo FindMethodOrProperty(Type type, string methodName, object[] parameters)
        {
            // Methods are tried first, so a method and a property with the same name resolve to
            // the method. If several methods match, FindMember throws before the property is ever
            // tried.
            MethodInfo methodInfo = FindMethod(type, methodName, parameters);

            if (methodInfo == null)
            {
                // Get the Get Property method

                PropertyInfo propertyInfo = type.GetProperty(methodName);

                if (propertyInfo == null)
                    throw new ApplicationException("Reflections; FindMethodOrProperty, Method or Property not found:\t" + type.Name + "\t" + methodName);

                if (parameters != null && parameters.Length > 0)
                    throw new ApplicationException("Reflections; FindMethodOrProperty, Parameters not permitted with Invoke Property:\t" + type.Name + "\t" + methodName);

                // GetGetMethod() returns only a public getter, so a property with a nonpublic
                // getter or no getter ends in the error below.
                methodInfo = propertyInfo.GetGetMethod();
                if (methodInfo == null)
                    throw new ApplicationException("Reflections; FindMethodOrProperty, Property Get Method not found:\t" + type.Name + "\t" + methodName);
            }

            return methodInfo;
        }

        public static MethodInfo FindMethod(Type type, string methodName, object[] parameters)
        {
            return (MethodInfo)FindMember(type, methodName, MemberTypes.Method, parameters);
        }

        public static MethodInfo FindMethod(Type type, string methodName, Type[] types)
        {
            return (MethodInfo)FindMember(type, methodName, MemberTypes.Method, types);
        }

        public static ConstructorInfo FindConstructor(Type type, object[] parameters)
        {
            // A null name makes MemberMatch accept every constructor, so only the parameter types
            // decide.
            return (ConstructorInfo)FindMember(type, null, MemberTypes.Constructor, parameters);
        }

        public static ConstructorInfo FindConstructor(Type type, Type[] types)
        {
            return (ConstructorInfo)FindMember(type, null, MemberTypes.Constructor, types);
        }

        public static MemberInfo FindMember(Type type, string methodName, MemberTypes memberTypes, object[] parameters)
        {
            Type[] types = null;

            // Each argument becomes its runtime type, and a null argument leaves a null slot that
            // the typed overload accepts for any parameter type. For example, {5, null} becomes
            // {Int32, null} and matches Foo(int, string).
            if (parameters != null)
            {
                types = new Type[parameters.Length];

                for (int i = 0; i < parameters.Length; i++)
                {
                    if (parameters[i] != null)
                        types[i] = parameters[i].GetType();
                }
            }

            return FindMember(type, methodName, memberTypes, types);
        }

        public static MemberInfo FindMember(Type type, string methodName, MemberTypes memberTypes, Type[] types)
        {

            // A null types array means zero parameters, not "any parameters".
            if (types == null)
                types = new Type[0];

            MemberInfo result = null;

            // Only public instance and static members are searched, so nonpublic members are never
            // found. MemberMatch receives methodName as its criteria.
            MemberInfo[] memberInfos = type.FindMembers(memberTypes,
                                                        BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public,
                                                        new MemberFilter(MemberMatch),
                                                        methodName);
            foreach (MemberInfo memberInfo in memberInfos)
            {
                ParameterInfo[] parameterInfos = ParameterInfos(memberInfo);

                // The counts must be equal, so optional parameters and params arrays still have to
                // be supplied in full.
                if (parameterInfos.Length == types.Length)
                {
                    bool match = true;
                    for (int i = 0; i < types.Length; i++)
                    {
                        if (types[i] != null)
                        {
                            // Types must be equal exactly, with no conversion, base class or
                            // interface matching. A string argument does not match an object
                            // parameter, and a boxed Int32 matches int but not long.
                            if (types[i] != parameterInfos[i].ParameterType)
                            {
                                match = false;
                                break;
                            }
                        }
                    }

                    // Every candidate is checked and a second match throws rather than choosing
                    // one. For example, {5, null} matches both Foo(int, string) and Foo(int,
                    // object).
                    if (match)
                    {
                        if (result == null)
                            result = memberInfo;
                        else
                            throw new ApplicationException("Reflections; FindMember, Ambiguous Method matched on parameters:\t" +
                                                            type.Name + "\t" + methodName + "\t" + memberTypes.ToString());
                    }
                }
            }

            return result;
        }

        private static bool MemberMatch(MemberInfo memberInfo, object name)
        {
            // Used as the FindMembers filter. The name is compared case-sensitively, and a null
            // name accepts every member.
            if (name == null || memberInfo.Name == (string)name)
                return true;

            return false;
        }

        private static ParameterInfo[] ParameterInfos(MemberInfo memberInfo)
        {
            ParameterInfo[] parameterInfos;

            // Any other member kind, such as a property from a caller of the public FindMember,
            // ends in the exception below.
            if (memberInfo is MethodInfo)
                parameterInfos = ((MethodInfo)memberInfo).GetParameters();
            else if (memberInfo is ConstructorInfo)
                parameterInfos = ((ConstructorInfo)memberInfo).GetParameters();
            else
                throw new ApplicationException("Reflections; ParameterInfos, MemberInfo was not MethodInfo or ConstructorInfo:\t" +
                                                memberInfo.MemberType.ToString());

            return parameterInfos;
        }


        private static DataTable NewMethodsTable()
        {
            // The first string holds the column names and the second their types, both separated
            // by tabs. Their order must stay in step with the object array AddMember adds; the
            // Parameters column holds one String[][] per row.
            return Data.TextTable.ReadText(new string[]
            {
                "Id\t\tAssembly\tType\tMethod\tParameterText\tParameters\tReturnText\tReturnType\tIsStatic\tIsConstructor\tCheckSum",
                "Int32*\tString\t\tString\tString\tString\t\t\tString[][]\tString\t\tString\t\tBoolean\t\tBoolean\t\t\tString"
            });
        }

        public static DataSet Search(string host, string searchText)
        {
            // Runs the single-argument Search on another host by name, so the assembly, type and
            // method strings must keep matching this class.
            return (DataSet)Call.Now(host, "Dorranor", "Dorranor.Reflections", "Search", new object[] { searchText }, CallFlags.LargeResult);
        }

        public static DataSet Search(string searchText)
        {
            // Both the search text and the names compared against it are lowercased, which makes
            // the match case-insensitive.
            searchText = searchText.ToLower();
            string[] tokens = Text.Split(searchText, ' ', true);

            DataTable table = NewMethodsTable();

            foreach (Assembly assembly in InterestedAssemblies())
            {
                string assemblyName = assembly.GetName().Name;

                foreach (Type type in assembly.GetTypes())
                {
                    // Skips interfaces, types whose direct base is DataSet or Component, and types
                    // nested in a DataSet subclass. Only the direct base is checked, so deeper
                    // subclasses still appear.
                    if (type.IsInterface)
                        continue;

                    if (type.BaseType != null && (type.BaseType == typeof(DataSet) || type.BaseType == typeof(Component))) continue;

                    if (type.DeclaringType != null && type.DeclaringType.BaseType != null && type.DeclaringType.BaseType == typeof(DataSet))
                        continue;

                    bool hasMethods = false;

                    // A hit on the type's full name includes every declared public method of that
                    // type; otherwise each method name must match on its own.
                    bool matchName = Text.MatchWords(type.FullName.ToLower(), tokens);

                    // DeclaredOnly leaves out inherited methods. Property and event accessor
                    // methods are included, because GetMethods returns them.
                    foreach (MethodInfo methodInfo in type.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public))
                    {
                        if (matchName || Text.MatchWords(methodInfo.Name.ToLower(), tokens))
                        {
                            AddMember(table, assemblyName, type, methodInfo);
                            hasMethods = true;
                        }
                    }

                    if (hasMethods)
                    {
                        // Constructors are added only for types that contributed a method.
                        // GetConstructors() with no flags returns public instance constructors
                        // only.
                        foreach (ConstructorInfo constructorInfo in type.GetConstructors())
                        {
                            AddMember(table, assemblyName, type, constructorInfo);
                        }
                    }
                }
            }

            // The table goes out through Data.ADO.WireDataSet, whereas MethodMembers wraps its
            // table in a plain DataSet.
            return Data.ADO.WireDataSet(table);
        }


        /// <summary>
        /// Uses the same row layout as Search but with exact, case-sensitive matches on assembly
        /// simple name, full type name and method name. It yields every overload of one method plus
        /// the type's public constructors.
        /// </summary>
        public static DataSet MethodMembers(string assemblyName, string typeName, string methodName)
        {
            DataTable table = NewMethodsTable();

            foreach (Assembly assembly in InterestedAssemblies())
            {
                if (assembly.GetName().Name != assemblyName)
                    continue;

                foreach (Type type in assembly.GetTypes())
                {
                    if (type.FullName != typeName || type.IsInterface)
                        continue;

                    if (type.BaseType != null && type.BaseType == typeof(DataSet) || type.BaseType == typeof(Component))
                        continue;

                    if (type.DeclaringType != null && type.DeclaringType.BaseType != null && type.DeclaringType.BaseType == typeof(DataSet))
                        continue;

                    bool hasMethods = false;

                    foreach (MethodInfo methodInfo in type.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public))
                    {
                        if (methodInfo.Name == methodName)
                        {
                            AddMember(table, assemblyName, type, methodInfo);
                            hasMethods = true;
                        }
                    }

                    if (hasMethods)
                    {
                        foreach (ConstructorInfo constructorInfo in type.GetConstructors())
                        {
                            AddMember(table, assemblyName, type, constructorInfo);
                        }
                    }
                }
            }

            return new DataSet()
            {
                Tables =
                {
                    table
                }
            };
        }

        /// <summary>
        /// Appends one row describing a method or constructor and returns that row's id.
        /// </summary>
        private static int AddMember(DataTable table, string assemblyName, Type type, MemberInfo member)
        {
            string returnText = "";
            string returnType = "";
            bool isStatic;
            bool isConstructor;

            // Constructors leave ReturnText and ReturnType empty. For methods IsConstructor is
            // false; for the public instance constructors that Search and MethodMembers pass,
            // IsStatic is false.
            if (member is MethodInfo)
            {
                returnText = ((MethodInfo)member).ReturnType.Name;
                returnType = ((MethodInfo)member).ReturnType.AssemblyQualifiedName;
                isStatic = ((MethodInfo)member).IsStatic;
                isConstructor = ((MethodInfo)member).IsConstructor;
            }
            else if (member is ConstructorInfo)
            {
                isStatic = ((ConstructorInfo)member).IsStatic;
                isConstructor = ((ConstructorInfo)member).IsConstructor;
            }
            else
                throw new ApplicationException("MemberInfo was not MethodInfo or ConstructorInfo:\t" + member.MemberType.ToString());

            // Ids run 1, 2, 3 in insertion order, as long as rows are only added through here.
            int id = table.Rows.Count + 1;

            StringBuilder parameterText = new StringBuilder();
            List<string[]> parametersList = new List<string[]>();

            foreach (ParameterInfo parameterInfo in ParameterInfos(member))
            {
                // ParameterText reads like a signature with short type names, e.g. "Int32 count,
                // String name". Each Parameters entry is {assembly-qualified type name, null,
                // parameter name}.
                if (parameterText.Length > 0)
                    parameterText.Append(", ");
                parameterText.Append(parameterInfo.ParameterType.Name);
                parameterText.Append(" ");
                parameterText.Append(parameterInfo.Name);

                parametersList.Add(new string[]{ parameterInfo.ParameterType.AssemblyQualifiedName, null, parameterInfo.Name });
            }

            string paramsString = parameterText.ToString();

            // The checksum covers the declaring type's assembly-qualified name, the member name
            // and the parameter text, one per line. It changes when a parameter is renamed or the
            // assembly version changes, but not when only the return type changes.
            StringBuilder fingerPrint = new StringBuilder();
            fingerPrint.AppendLine(type.AssemblyQualifiedName);
            fingerPrint.AppendLine(member.Name);
            fingerPrint.AppendLine(paramsString);

            string checkSum = Hashing.MD5Hex(fingerPrint.ToString());

            table.Rows.Add(new object[] {
                    id,
                    assemblyName,
                    type.FullName,
                    member.Name,
                    paramsString,
                    parametersList.ToArray(),
                    returnText,
                    returnType,
                    isStatic,
                    isConstructor,
                    checkSum
                });

            return id;
        }

        public static Assembly[] InterestedAssemblies()
        {
            // Always includes "Dorranor", plus the last path segment of the Directory column of
            // each "Lib" application row, taken as an assembly simple name. For example, a
            // Directory ending in Apps/Widget adds Widget.
            List<string> interested = new List<string>();
            interested.Add("Dorranor");

            foreach (DataRow dataRow in Config.Applications().Tables[0].Rows)
            {
                if ((string)dataRow["ApplicationType"] != "Lib")
                    continue;

                string assemblyName = Path.GetFileName((string)dataRow["Directory"]);

                interested.Add(assemblyName);
            }

            List<Assembly> assemblies = new List<Assembly>();

            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                string assemblyName = assembly.GetName().Name;
                // Already-loaded assemblies are reused. Removing the name stops a second loaded
                // copy from being added and leaves only unloaded names for the next loop.
                if (interested.Contains(assemblyName))
                {
                    assemblies.Add(assembly);
                    interested.Remove(assemblyName);
                }
            }

            foreach (string assemblyName in interested)
            {
                // Unloaded names are looked for as applicationDirectory/name.dll. A missing file
                // is logged as a warning and skipped, so the result can hold fewer assemblies than
                // names.
                string path = Path.Combine(Config.ApplicationDirectory(assemblyName), assemblyName + ".dll");
                if (!File.Exists(path))
                {
                    Log.Warning("Reflections InterestedAssemblies; Assembly not found: " + assemblyName + ", " + path);
                    continue;
                }

                assemblies.Add(Assembly.LoadFrom(path));
            }

            return assemblies.ToArray();
        }

        /// <summary>
        /// Reads public fields only, since GetFields() with no flags returns public instance and
        /// static fields. Null values, and values whose runtime type SimpleEncoding does not treat
        /// as simple, are skipped. Output is name:encoded pairs joined by ", ", like
        /// "Count:&lt;value&gt;, Name:&lt;value&gt;".
        /// </summary>
        public static string WriteTextFields(object instance)
        {
            StringBuilder text = new StringBuilder();

            Type type = instance.GetType();

            FieldInfo[] fieldInfos = type.GetFields();

            foreach (FieldInfo fieldInfo in fieldInfos)
            {
                object value = fieldInfo.GetValue(instance);

                if (value == null)
                    continue;

                // Encoding is chosen by the value's runtime type name, whereas ReadTextFields
                // decodes by the field's declared type name.
                Type fieldType = value.GetType();

                if (SimpleEncoding.IsSimple(fieldType))
                {
                    if (text.Length > 0)
                        text.Append(", ");

                    text.Append(fieldInfo.Name);
                    text.Append(":");

                    text.Append(SimpleEncoding.Encode(value, fieldType.Name));
                }
            }

            return text.ToString();
        }

        public static void ReadTextFields(object instance, string text)
        {
            Type type = instance.GetType();

            // Text is split on every comma, and each token on every colon with only the first two
            // pieces used. Text after a second colon is dropped, and a comma inside a value splits
            // it into separate tokens.
            foreach (string token in text.Split(new char[] { ',' }))
            {
                string[] nameValue = token.Split(new char[] { ':' });

                // Tokens without a colon, empty values and unknown field names are skipped, so
                // those fields keep their current values.
                if (nameValue.Length < 2)
                    continue;

                string name = nameValue[0].Trim();
                string valueText = nameValue[1].Trim();

                if (valueText.Length == 0)
                    continue;

                FieldInfo fieldInfo = type.GetField(name);

                if (fieldInfo == null)
                    continue;

                // Decoding goes by the declared field type's short name, and the decoded value is
                // assigned with SetValue.
                object value = SimpleEncoding.Decode(valueText, fieldInfo.FieldType.Name);

                fieldInfo.SetValue(instance, value);
            }
        }

        /// <summary>
        /// Returns distinct names in first-seen order, with overloads collapsed into one entry.
        /// Inherited methods are excluded, and accessor methods such as get_ and set_ are included.
        /// </summary>
        public static string[] MethodNames(Type type)
        {
            List<string> names = new List<string>();
            foreach (MethodInfo methodInfo in type.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public))
            {
                if (!names.Contains(methodInfo.Name))
                    names.Add(methodInfo.Name);
            }
            return names.ToArray();
        }
    }
}
