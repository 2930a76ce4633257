// Stand-in for Ninject (not served here): StandardKernel, NinjectSettings, IKernel and Get<T>()/Get<T>(name).
// Resolves bound services, builds unbound concrete classes itself, and injects constructors.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Ninject.Activation;
using Ninject.Modules;
using Ninject.Planning.Bindings;

namespace Ninject
{
    public class NinjectSettings
    {
        /// <summary>Kept for callers; this container has no extensions to load.</summary>
        public bool LoadExtensions { get; set; } = true;
    }

    public class ActivationException : Exception
    {
        public ActivationException(string message) : base(message) { }
    }

    public interface IKernel
    {
        object Get(Type service, string name = null);
        bool CanResolve(Type service, string name = null);
    }

    public class StandardKernel : IKernel
    {
        readonly List<Binding> bindings = new List<Binding>();
        readonly HashSet<Type> activating = new HashSet<Type>();
        readonly object sync = new object();

        public StandardKernel(params INinjectModule[] modules) : this(new NinjectSettings(), modules) { }

        public StandardKernel(NinjectSettings settings, params INinjectModule[] modules)
        {
            Settings = settings;
            Load(modules);
            Bind<IKernel>().ToMethod(c => this);
        }

        public NinjectSettings Settings { get; }

        /// <summary>Every binding loaded so far, in the order the modules made them.</summary>
        public IEnumerable<Binding> GetBindings() => bindings.ToList();

        public void Load(params INinjectModule[] modules)
        {
            // Loading the same module twice just runs its Load again and doubles its bindings;
            // Ninject throws NotSupportedException when a module with the same name is already
            // loaded.
            foreach (var module in modules)
            {
                module.OnLoad(this);
            }
        }

        public IBindingToSyntax<T> Bind<T>()
        {
            var binding = new Binding(typeof(T));
            AddBinding(binding);
            return new BindingBuilder<T>(binding);
        }

        public void AddBinding(Binding binding)
        {
            lock (sync) bindings.Add(binding);
        }

        public bool CanResolve(Type service, string name = null)
        {
            return Match(service, name).Any() || (name == null && IsSelfBindable(service));
        }

        public object Get(Type service, string name = null)
        {
            var matches = Match(service, name).ToList();
            if (matches.Count > 1)
                throw new ActivationException($"More than one binding of {service.Name}{(name == null ? "" : " named " + name)}");
            if (matches.Count == 1)
                return Activate(matches[0]);
            if (name == null && IsSelfBindable(service))
                return Create(service);
            throw new ActivationException($"No binding of {service.Name}{(name == null ? "" : " named " + name)}");
        }

        IEnumerable<Binding> Match(Type service, string name)
        {
            lock (sync)
                return bindings.Where(b => b.Service == service && (name == null || b.Name == name)).ToList();
        }

        static bool IsSelfBindable(Type type)
        {
            return !type.IsInterface && !type.IsAbstract && !type.IsValueType && type != typeof(string) && !type.ContainsGenericParameters;
        }

        object Activate(Binding binding)
        {
            if (binding.Scope == ScopeKind.Singleton)
            {
                lock (binding)
                {
                    if (binding.Instance == null)
                        binding.Instance = Produce(binding);
                    return binding.Instance;
                }
            }
            return Produce(binding);
        }

        object Produce(Binding binding)
        {
            if (binding.Method != null)
                return binding.Method(new Context(this, binding));
            return Create(binding.Implementation);
        }

        /// <summary>Builds a class through the public constructor with the most parameters this kernel can supply.</summary>
        object Create(Type type)
        {
            lock (activating)
            {
                if (!activating.Add(type))
                    throw new ActivationException($"Cyclical dependency while activating {type.Name}");
            }
            try
            {
                // Constructors marked [Inject] get no preference, and no property or method
                // injection follows construction; Ninject chooses an [Inject]-marked constructor
                // first and injects [Inject] members afterwards.
                var ctor = type.GetConstructors()
                    .Where(c => c.GetParameters().All(p => p.HasDefaultValue || CanResolve(p.ParameterType)))
                    .OrderByDescending(c => c.GetParameters().Length)
                    .FirstOrDefault();
                if (ctor == null)
                    throw new ActivationException($"No constructor of {type.Name} can be satisfied");
                var args = ctor.GetParameters()
                    .Select(p => CanResolve(p.ParameterType) ? Get(p.ParameterType) : p.DefaultValue)
                    .ToArray();
                try
                {
                    return ctor.Invoke(args);
                }
                catch (TargetInvocationException e)
                {
                    throw e.InnerException;
                }
            }
            finally
            {
                lock (activating) activating.Remove(type);
            }
        }
    }

    public static class ResolutionExtensions
    {
        public static T Get<T>(this IKernel kernel) => (T)kernel.Get(typeof(T));

        public static T Get<T>(this IKernel kernel, string name) => (T)kernel.Get(typeof(T), name);
    }
}

namespace Ninject.Activation
{
    /// <summary>What a ToMethod callback is handed.</summary>
    public interface IContext
    {
        IKernel Kernel { get; }
        Binding Binding { get; }
    }

    class Context : IContext
    {
        public Context(IKernel kernel, Binding binding) { Kernel = kernel; Binding = binding; }
        public IKernel Kernel { get; }
        public Binding Binding { get; }
    }
}
