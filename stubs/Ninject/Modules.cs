// Stand-in for Ninject (not served here): NinjectModule and the Bind().To().InXScope().Named() syntax.
using System;
using Ninject.Activation;
using Ninject.Planning.Bindings;

namespace Ninject.Modules
{
    public interface INinjectModule
    {
        void OnLoad(StandardKernel kernel);
    }

    public abstract class NinjectModule : INinjectModule
    {
        public StandardKernel Kernel { get; private set; }

        public abstract void Load();

        /// <summary>
        /// Takes the concrete StandardKernel here, where Ninject's NinjectModule.OnLoad takes an
        /// IKernel; as in Ninject, it stores the kernel before calling Load.
        /// </summary>
        public void OnLoad(StandardKernel kernel)
        {
            Kernel = kernel;
            Load();
        }

        protected IBindingToSyntax<T> Bind<T>() => Kernel.Bind<T>();
    }
}

namespace Ninject.Planning.Bindings
{
    public enum ScopeKind { Transient, Singleton }

    public class Binding
    {
        public Binding(Type service) { Service = service; Implementation = service; }
        public Type Service { get; }
        public Type Implementation { get; set; }
        public Func<IContext, object> Method { get; set; }
        public ScopeKind Scope { get; set; }
        public string Name { get; set; }
        internal object Instance;
    }

    public interface IBindingToSyntax<T>
    {
        IBindingInSyntax<T> ToSelf();
        IBindingInSyntax<T> To<TImplementation>() where TImplementation : T;
        IBindingInSyntax<T> ToMethod(Func<IContext, T> method);
        IBindingInSyntax<T> ToConstant(T value);
    }

    public interface IBindingInSyntax<T> : IBindingNamedSyntax<T>
    {
        IBindingNamedSyntax<T> InSingletonScope();
        IBindingNamedSyntax<T> InTransientScope();
    }

    public interface IBindingNamedSyntax<T>
    {
        /// <summary>
        /// Returns nothing in this stub, so no With or On call can follow; in Ninject, Named
        /// returns a syntax that allows further binding configuration.
        /// </summary>
        void Named(string name);
    }

    class BindingBuilder<T> : IBindingToSyntax<T>, IBindingInSyntax<T>
    {
        readonly Binding binding;

        public BindingBuilder(Binding binding) { this.binding = binding; }

        public IBindingInSyntax<T> ToSelf() { binding.Implementation = typeof(T); return this; }

        public IBindingInSyntax<T> To<TImplementation>() where TImplementation : T { binding.Implementation = typeof(TImplementation); return this; }

        public IBindingInSyntax<T> ToMethod(Func<IContext, T> method) { binding.Method = c => method(c); return this; }

        public IBindingInSyntax<T> ToConstant(T value) { binding.Method = c => value; binding.Scope = ScopeKind.Singleton; return this; }

        public IBindingNamedSyntax<T> InSingletonScope() { binding.Scope = ScopeKind.Singleton; return this; }

        public IBindingNamedSyntax<T> InTransientScope() { binding.Scope = ScopeKind.Transient; return this; }

        public void Named(string name) { binding.Name = name; }
    }
}
