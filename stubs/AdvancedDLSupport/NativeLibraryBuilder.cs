// Stand-in for the AdvancedDLSupport library, which NuGet does not serve here: it binds an
// interface to a native library by emitting one P/Invoke method per interface method.
using System;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace AdvancedDLSupport
{
    [Flags]
    public enum ImplementationOptions
    {
        None = 0,
        /// <summary>
        /// Exports are resolved on their first call; without it a missing export fails activation.
        /// </summary>
        UseLazyBinding = 1
    }

    /// <summary>
    /// Names the exports of an interface: Prefix goes before each method name, and Underscore
    /// turns a name such as HandleEventsCompleted into handle_events_completed first.
    /// </summary>
    [AttributeUsage(AttributeTargets.Interface)]
    public sealed class NativeSymbolsAttribute : Attribute
    {
        public string Prefix { get; set; } = string.Empty;
        public bool Underscore { get; set; }
    }

    public class NativeLibraryBuilder
    {
        /// <summary>
        /// A library whose internal interfaces are bound names this assembly in InternalsVisibleTo.
        /// </summary>
        public const string BindingAssemblyName = "AdvancedDLSupport.Bindings";

        private static readonly ModuleBuilder Module = AppDomain.CurrentDomain
            .DefineDynamicAssembly(new AssemblyName(BindingAssemblyName), AssemblyBuilderAccess.Run)
            .DefineDynamicModule(BindingAssemblyName);
        private static int count;

        private readonly ImplementationOptions options;

        public NativeLibraryBuilder(ImplementationOptions options = ImplementationOptions.None)
        {
            this.options = options;
        }

        /// <summary>
        /// Throws DllNotFoundException when the library cannot be loaded, and EntryPointNotFoundException
        /// for a missing export unless binding is lazy.
        /// </summary>
        public T ActivateInterface<T>(string libraryName) where T : class
        {
            var symbols = typeof(T).GetCustomAttribute<NativeSymbolsAttribute>() ?? new NativeSymbolsAttribute();
            TypeBuilder type;
            lock (Module)
            {
                type = Module.DefineType(typeof(T).Name + "_" + Interlocked.Increment(ref count), TypeAttributes.Public | TypeAttributes.Sealed | TypeAttributes.Class);
            }
            type.AddInterfaceImplementation(typeof(T));

            var index = 0;
            foreach (var method in typeof(T).GetMethods())
            {
                var parameters = method.GetParameters();
                var types = parameters.Select(p => p.ParameterType).ToArray();
                var entry = symbols.Prefix + (symbols.Underscore ? ToUnderscore(method.Name) : method.Name);

                var native = type.DefinePInvokeMethod("native" + index++ + "_" + method.Name, libraryName, entry,
                    MethodAttributes.Public | MethodAttributes.Static | MethodAttributes.PinvokeImpl | MethodAttributes.HideBySig,
                    CallingConventions.Standard, method.ReturnType, types, CallingConvention.Winapi, CharSet.Auto);
                native.SetImplementationFlags(MethodImplAttributes.PreserveSig);
                CopyMarshalling(method.ReturnParameter, native.DefineParameter(0, ParameterAttributes.None, null));
                for (var i = 0; i < parameters.Length; i++)
                {
                    var p = parameters[i];
                    CopyMarshalling(p, native.DefineParameter(i + 1, p.Attributes & (ParameterAttributes.In | ParameterAttributes.Out), p.Name));
                }

                var impl = type.DefineMethod(method.Name, MethodAttributes.Public | MethodAttributes.Virtual | MethodAttributes.Final | MethodAttributes.HideBySig | MethodAttributes.NewSlot,
                    method.ReturnType, types);
                var il = impl.GetILGenerator();
                for (var i = 1; i <= types.Length; i++) il.Emit(OpCodes.Ldarg, (short)i);
                il.Emit(OpCodes.Call, native);
                il.Emit(OpCodes.Ret);
                type.DefineMethodOverride(impl, method);
            }

            var created = type.CreateType();
            var natives = created.GetMethods(BindingFlags.Public | BindingFlags.Static);
            foreach (var native in natives)
            {
                try
                {
                    Marshal.Prelink(native);
                }
                catch (EntryPointNotFoundException) when (options.HasFlag(ImplementationOptions.UseLazyBinding))
                {
                    // The library loaded; the missing export fails on its first call.
                }
            }
            return (T)Activator.CreateInstance(created);
        }

        private static string ToUnderscore(string name)
        {
            var s = new StringBuilder();
            foreach (var c in name)
            {
                if (char.IsUpper(c) && s.Length > 0) s.Append('_');
                s.Append(char.ToLowerInvariant(c));
            }
            return s.ToString();
        }

        private static void CopyMarshalling(ParameterInfo from, ParameterBuilder to)
        {
            var m = from.GetCustomAttribute<MarshalAsAttribute>();
            if (m == null) return;
            var ctor = typeof(MarshalAsAttribute).GetConstructor(new[] { typeof(UnmanagedType) });
            to.SetCustomAttribute(new CustomAttributeBuilder(ctor, new object[] { m.Value }));
        }
    }
}
