// Stand-in for Caliburn.Micro 3.x: the service locator that the bootstrapper points at its
// container.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Caliburn.Micro
{
    public static class IoC
    {
        public static Func<Type, string, object> GetInstance = (service, key) =>
            throw new InvalidOperationException("IoC is not initialized.");

        public static Func<Type, IEnumerable<object>> GetAllInstances = service =>
            throw new InvalidOperationException("IoC is not initialized.");

        public static Action<object> BuildUp = instance =>
            throw new InvalidOperationException("IoC is not initialized.");

        public static T Get<T>(string key = null) => (T)GetInstance(typeof(T), key);

        public static IEnumerable<T> GetAll<T>() => GetAllInstances(typeof(T)).Cast<T>();
    }
}
