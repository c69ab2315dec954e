// Stand-in for the Unity container of Microsoft.Practices.Unity (Unity 2), which no registry
// serves in this namespace: it returns the instances the host registered and builds any other
// concrete class anew, resolving the arguments of its widest constructor.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Practices.Unity
{
    public interface IUnityContainer
    {
        IUnityContainer RegisterInstance<T>(T instance);

        T Resolve<T>();
    }

    public class UnityContainer : IUnityContainer
    {
        private readonly Dictionary<Type, object> instances = new Dictionary<Type, object>();

        public IUnityContainer RegisterInstance<T>(T instance)
        {
            instances[typeof(T)] = instance;
            return this;
        }

        public T Resolve<T>()
        {
            return (T)Resolve(typeof(T));
        }

        private object Resolve(Type type)
        {
            if (instances.TryGetValue(type, out object instance))
            {
                return instance;
            }
            if (type.IsInterface || type.IsAbstract)
            {
                throw new InvalidOperationException(type.FullName + " is not registered.");
            }
            var constructor = type.GetConstructors().OrderByDescending(c => c.GetParameters().Length).First();
            return constructor.Invoke(constructor.GetParameters().Select(p => Resolve(p.ParameterType)).ToArray());
        }
    }
}
