// Stand-in for Xwt.Backends (Xwt toolkit): the registry that maps a custom widget's backend
// interface to the class an engine registered for it, and the hosts that create those backends.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Xwt.Backends
{
    public interface IWidgetBackend
    {
        void Initialize();
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class BackendTypeAttribute : Attribute
    {
        public BackendTypeAttribute(Type type) => Type = type;
        public Type Type { get; }
    }

    public class BackendHost
    {
        private object _backend;

        public Widget Parent { get; internal set; }

        /// <summary>The backend registered for the [BackendType] of the widget's class, made on first use.</summary>
        public object Backend => _backend ??= CreateBackend();

        private object CreateBackend()
        {
            var type = Parent?.GetType().GetCustomAttributes<BackendTypeAttribute>(true).FirstOrDefault()?.Type;
            if (type == null)
                return null;
            var backend = ToolkitEngineBackend.CreateBackend(type);
            if (backend is IWidgetBackend widgetBackend)
                widgetBackend.Initialize();
            return backend;
        }
    }

    public class BackendHost<T, B> : BackendHost where T : Widget
    {
        public new B Backend => (B)base.Backend;
        public new T Parent => (T)base.Parent;
    }

    public abstract class ToolkitEngineBackend
    {
        private static readonly Dictionary<Type, ToolkitEngineBackend> Engines = new Dictionary<Type, ToolkitEngineBackend>();
        private readonly Dictionary<Type, Type> _backends = new Dictionary<Type, Type>();

        public static T GetToolkitBackend<T>() where T : ToolkitEngineBackend, new()
        {
            lock (Engines)
            {
                if (!Engines.TryGetValue(typeof(T), out var engine))
                    Engines[typeof(T)] = engine = new T();
                return (T)engine;
            }
        }

        public void RegisterBackend<TBackend, TImplementation>() where TImplementation : TBackend
        {
            _backends[typeof(TBackend)] = typeof(TImplementation);
        }

        internal static object CreateBackend(Type backendType)
        {
            lock (Engines)
            {
                foreach (var engine in Engines.Values)
                {
                    if (engine._backends.TryGetValue(backendType, out var impl))
                        return Activator.CreateInstance(impl);
                }
            }

            throw new InvalidOperationException($"No backend registered for {backendType.Name}");
        }
    }
}
