// Stand-in for the Eto platform (Gtk, Wpf, WinForms or Mac) that the host application supplies at
// run time. No Eto platform package is served here, so this one draws nothing: it stores property
// values and records every other call made on a handler.
using System.Reflection;

namespace EtoStandIn
{
    /// <summary>
    /// An Eto platform whose handlers are recording proxies, one for every public nested IHandler
    /// interface of the Eto assembly.
    /// </summary>
    public class StandInPlatform : Eto.Platform
    {
        /// <summary>
        /// Every handler call that is not a property get or set, in order, as its name and arguments.
        /// </summary>
        public static List<(string Name, object?[] Args)> Calls { get; } = new();

        /// <summary>The platform ID.</summary>
        public override string ID => "StandIn";

        /// <summary>
        /// Registers a recording proxy for every public nested IHandler interface.
        /// </summary>
        public StandInPlatform()
        {
            var handlerTypes = typeof(Eto.Platform).Assembly.GetTypes()
                .Where(t => t.IsInterface && t.IsNestedPublic && t.Name == "IHandler");
            foreach (Type handlerType in handlerTypes)
            {
                Add(handlerType, () => DispatchProxy.Create(handlerType, typeof(RecordingHandler)));
            }
        }

        /// <summary>
        /// A handler that stores property values and records every other call.
        /// </summary>
        public class RecordingHandler : DispatchProxy
        {
            private readonly Dictionary<string, object?> _values = new();

            /// <summary>
            /// A setter stores its value, a getter returns the stored value or the type's default,
            /// and any other call is recorded and returns the default.
            /// </summary>
            protected override object? Invoke(MethodInfo? targetMethod, object?[]? args)
            {
                MethodInfo method = targetMethod!;
                args ??= Array.Empty<object?>();
                bool isGetter = method.IsSpecialName && method.Name.StartsWith("get_");
                if (method.IsSpecialName && method.Name.StartsWith("set_"))
                {
                    _values[method.Name[4..]] = args[^1];
                    return null;
                }
                if (isGetter && _values.TryGetValue(method.Name[4..], out object? value))
                {
                    return value;
                }
                if (!isGetter)
                {
                    Calls.Add((method.Name, args));
                }
                Type returnType = method.ReturnType;
                return returnType.IsValueType && returnType != typeof(void) ? Activator.CreateInstance(returnType) : null;
            }
        }
    }
}
