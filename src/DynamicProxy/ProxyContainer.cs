/*
 * Lazily created singleton that owns one ProxyGenerator and one set of generation options for all
 * proxies. Every proxy's virtual methods are routed to InterceptorSelector, which picks the
 * interceptors per method. When a caller passes no interceptors, one shared ActionLogInterceptor
 * is used, so every such proxy shares its _startTime field.
 */
using System;
using System.Windows.Forms;
using Castle.DynamicProxy;

namespace SysaLix.Authority.DynamicProxy
{
    public class ProxyContainer
    {
        private static readonly Lazy<ProxyContainer> _lazy = new(() => new ProxyContainer());

        private readonly ProxyGenerator _generator;
        private readonly ProxyGenerationOptions _generationOptions;
        private readonly BaseProxyInterceptor _actionLogInterceptor;

        public static ProxyContainer Instance
        {
            get { return _lazy.Value; }
        }

        public ProxyContainer()
        {
            _generator = new ProxyGenerator();
            // Castle's AllMethodsHook proxies every virtual method, so the choice of which methods
            // are actually intercepted is left to InterceptorSelector.
            _generationOptions = new ProxyGenerationOptions { Hook = new AllMethodsHook(), Selector = new InterceptorSelector() };
            _actionLogInterceptor = new ActionLogInterceptor();
        }

        public TClass CreateClassProxyWithTarget<TClass>(TClass classInstance, params BaseProxyInterceptor[] interceptors) where TClass : class
        {
            if (interceptors == null)
            {
                // Only null is replaced with the default. An empty array stays empty, so the proxy
                // has no interceptors.
                interceptors = new[] { _actionLogInterceptor };
            }
            return _generator.CreateClassProxyWithTarget(classInstance, _generationOptions, interceptors);
        }

        public TClass CreateClassProxy<TClass>(BaseProxyInterceptor[] interceptors, params object[] constructorArguments) where TClass : class
        {
            if (interceptors == null)
            {
                interceptors = new[] { _actionLogInterceptor };
            }
            // With constructor arguments, the non-generic overload is used to pick a matching
            // constructor. Otherwise the parameterless constructor is used.
            if (constructorArguments != null && constructorArguments.Length != 0)
            {
                return (TClass)_generator.CreateClassProxy(typeof(TClass), _generationOptions, constructorArguments, interceptors);
            }
            return _generator.CreateClassProxy<TClass>(_generationOptions, interceptors);
        }
    }
}
