// Stand-in for Ninject, Ninject.Web.Common and Ninject's MVC integration, which are not served here:
// what App_Start/NinjectWebCommon calls. Written for this project from its callers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace Ninject
{
    public interface IContext
    {
        IKernel Kernel { get; }
    }

    public interface IKernel : IContext, IDisposable
    {
        BindingToSyntax<T> Bind<T>();
        object TryGet(Type type);
        IEnumerable<object> GetAll(Type type);
    }

    public class BindingToSyntax<T>
    {
        readonly StandardKernel kernel;

        internal BindingToSyntax(StandardKernel kernel)
        {
            this.kernel = kernel;
        }

        public void To<TImplementation>() where TImplementation : T
        {
            kernel.Add(typeof(T), () => kernel.Create(typeof(TImplementation)));
        }

        public void ToMethod(Func<IContext, T> method)
        {
            kernel.Add(typeof(T), () => method(kernel));
        }
    }

    // Resolves a bound type through its binding, and an unbound concrete class through its widest constructor
    // whose parameters all resolve.
    public class StandardKernel : IKernel
    {
        readonly Dictionary<Type, List<Func<object>>> bindings = new Dictionary<Type, List<Func<object>>>();

        public IKernel Kernel => this;

        public BindingToSyntax<T> Bind<T>() => new BindingToSyntax<T>(this);

        internal void Add(Type type, Func<object> provider)
        {
            if (!bindings.ContainsKey(type))
                bindings[type] = new List<Func<object>>();
            bindings[type].Add(provider);
        }

        public IEnumerable<object> GetAll(Type type) =>
            bindings.TryGetValue(type, out var list) ? list.Select(p => p()).ToList() : new List<object>();

        public object TryGet(Type type)
        {
            if (bindings.TryGetValue(type, out var list))
                return list[0]();
            return type.IsClass && !type.IsAbstract && !type.ContainsGenericParameters ? Create(type) : null;
        }

        internal object Create(Type type)
        {
            foreach (var ctor in type.GetConstructors().OrderByDescending(c => c.GetParameters().Length))
            {
                var args = ctor.GetParameters().Select(p => p.ParameterType == typeof(string) ? null : TryGet(p.ParameterType)).ToArray();
                if (args.All(a => a != null))
                    return ctor.Invoke(args);
            }
            return null;
        }

        public void Dispose()
        {
            bindings.Clear();
        }
    }
}

namespace Ninject.Web.Common
{
    public class Bootstrapper
    {
        static IKernel kernel;

        public IKernel Kernel => kernel;

        // Creates the kernel and lets MVC build controllers (and their repositories) through it.
        public void Initialize(Func<IKernel> createKernel)
        {
            kernel = createKernel();
            DependencyResolver.SetResolver(kernel.TryGet, kernel.GetAll);
        }

        public void ShutDown()
        {
            kernel?.Dispose();
            kernel = null;
        }
    }

    // Initializes the HTTP modules bound in the kernel (HttpApplicationInitializationHttpModule) for each application.
    public class NinjectHttpModule : IHttpModule
    {
        public void Init(HttpApplication context)
        {
            foreach (IHttpModule module in new Bootstrapper().Kernel.GetAll(typeof(IHttpModule)))
                module.Init(context);
        }

        public void Dispose() { }
    }

    // No binding here is scoped to a request or injects into the application: nothing to do at start or end.
    public class OnePerRequestHttpModule : IHttpModule
    {
        public void Init(HttpApplication context) { }

        public void Dispose() { }
    }

    public class HttpApplicationInitializationHttpModule : OnePerRequestHttpModule { }
}
